/*
 * Asks one human player's client to play a named sound tied to an entity, looped or not. The
 * OwnerEn overload asserts that the owner is human, resolves the Player and drops the call
 * silently when none exists. The Player overload writes entity, name and loop flag in that order
 * after the header and sends to that client alone.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("SoundManager")]
	public class RSoundManager
	{
		public RSoundManager()
		{
		}
		public static void PlaySound(OwnerEn player, Entity go, string name, bool isLooped)
		{
			LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: SoundManager.PlaySound");
			var playerRef = NetworkServer.Instance.GetPlayer(player);
			if (playerRef == null)
				return;
			PlaySound(playerRef, go, name, isLooped);
		}
		public static void PlaySound(Player player, Entity go, string name, bool isLooped)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send SoundManager.PlaySound({0}, {1}, {2})", go, name, isLooped);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(8171);
			Factory<Entity>.Instance.SerializeComplete(go, writer, null);
			Factory<string>.Instance.SerializeComplete(name, writer, null);
			Factory<bool>.Instance.SerializeComplete(isLooped, writer, null);
			
			NetworkServer.Instance.SendToClient(player, writer);
		}
	}
}
