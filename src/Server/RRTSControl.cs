/*
 * Tells one human player's client to play a move effect for an order, given a position, a target
 * entity and the OrderType. The OwnerEn overload asserts that the owner is human, resolves it to a
 * Player and forwards the call. The Player overload writes position, target and type after the
 * header and sends only to that client.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("RTSControl")]
	public class RRTSControl
	{
		public RRTSControl()
		{
		}
		public static void PlayMoveEffect(OwnerEn player, Pos position, Entity target, OrderType type)
		{
			LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: RTSControl.PlayMoveEffect");
			var playerRef = NetworkServer.Instance.GetPlayer(player);
			// With no matching Player the call ends here and nothing is sent.
			if (playerRef == null)
				return;
			PlayMoveEffect(playerRef, position, target, type);
		}
		public static void PlayMoveEffect(Player player, Pos position, Entity target, OrderType type)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send RTSControl.PlayMoveEffect({0}, {1}, {2})", position, target, type);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6040);
			Factory<Pos>.Instance.SerializeComplete(position, writer, null);
			Factory<Entity>.Instance.SerializeComplete(target, writer, null);
			Factory<OrderType>.Instance.SerializeComplete(type, writer, null);
			
			NetworkServer.Instance.SendToClient(player, writer);
		}
	}
}
