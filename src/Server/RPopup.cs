/*
 * Sends popup and floating display calls to clients. Add is the only call aimed at a single
 * player: its OwnerEn overload asserts that the owner is human, resolves it to a Player and
 * forwards to the Player overload, which sends to that client alone. Every other call writes its
 * arguments in parameter order after its own header number and broadcasts to all clients. None of
 * these calls writes a separate entity id; targets travel as serialized Entity or Pos values, and
 * debug logging always passes 0 as the id.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("Popup")]
	public class RPopup
	{
		public RPopup()
		{
		}

		public static void Add(OwnerEn player, LocaContext text)
		{
			LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: Popup.Add");
			var playerRef = NetworkServer.Instance.GetPlayer(player);
			// If no Player is found for the owner, the popup is dropped with no message sent and
			// no error raised.
			if (playerRef == null)
				return;
			Add(playerRef, text);
		}
		/// <summary>
		/// Callers that already hold a Player can use this overload directly, which skips both the
		/// human assertion and the lookup.
		/// </summary>
		public static void Add(Player player, LocaContext text)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send Popup.Add({0})", text);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(5151);
			Factory<LocaContext>.Instance.SerializeComplete(text, writer, null);
			
			NetworkServer.Instance.SendToClient(player, writer);
		}



		/// <summary>
		/// Damage is written as the given float next to its DamageTypeEn; nothing here rounds or
		/// bounds it, so a negative value is sent unchanged.
		/// </summary>
		public static void CombatDamageOn(Entity target, float damage, DamageTypeEn damageType)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send Popup.CombatDamageOn({0}, {1}, {2})", target, damage, damageType);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7812);
			Factory<Entity>.Instance.SerializeComplete(target, writer, null);
			Factory<float>.Instance.SerializeComplete(damage, writer, null);
			Factory<DamageTypeEn>.Instance.SerializeComplete(damageType, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		/// <summary>
		/// The At calls position their content by a world Pos, the On calls by an Entity; within
		/// each pair, the first serialized field and the header number are the only differences in
		/// layout.
		/// </summary>
		public static void FloatingTextAt(Pos position, LocaContext text)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send Popup.FloatingTextAt({0}, {1})", position, text);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6056);
			Factory<Pos>.Instance.SerializeComplete(position, writer, null);
			Factory<LocaContext>.Instance.SerializeComplete(text, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void FloatingTextOn(Entity target, LocaContext text)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send Popup.FloatingTextOn({0}, {1})", target, text);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6484);
			Factory<Entity>.Instance.SerializeComplete(target, writer, null);
			Factory<LocaContext>.Instance.SerializeComplete(text, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		/// <summary>
		/// The payload is position, number, type in that order, matching FloatingNumberOn except
		/// that the first field is a Pos instead of an Entity.
		/// </summary>
		public static void FloatingNumberAt(Pos position, float number, FloatingNumber type)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send Popup.FloatingNumberAt({0}, {1}, {2})", position, number, type);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7364);
			Factory<Pos>.Instance.SerializeComplete(position, writer, null);
			Factory<float>.Instance.SerializeComplete(number, writer, null);
			Factory<FloatingNumber>.Instance.SerializeComplete(type, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void FloatingNumberOn(Entity target, float number, FloatingNumber type)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send Popup.FloatingNumberOn({0}, {1}, {2})", target, number, type);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7792);
			Factory<Entity>.Instance.SerializeComplete(target, writer, null);
			Factory<float>.Instance.SerializeComplete(number, writer, null);
			Factory<FloatingNumber>.Instance.SerializeComplete(type, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
