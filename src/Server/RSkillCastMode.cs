/*
 * Answers one human player's client on whether a skill could be performed on a given entity. The
 * OwnerEn overload asserts that the owner is human, looks up the Player and returns without
 * sending if none is found. The Player overload writes the entity and then the bool after the
 * header and sends to that client only.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("SkillCastMode")]
	public class RSkillCastMode
	{
		public RSkillCastMode()
		{
		}
		public static void AnswerCouldPerform(OwnerEn player, Entity obj, bool couldPerform)
		{
			LoggingBase<IComponent>.Assert(player.IsHuman(), "Non-human player calling receiver required RPC: SkillCastMode.AnswerCouldPerform");
			var playerRef = NetworkServer.Instance.GetPlayer(player);
			if (playerRef == null)
				return;
			AnswerCouldPerform(playerRef, obj, couldPerform);
		}
		public static void AnswerCouldPerform(Player player, Entity obj, bool couldPerform)
		{
			LoggingBase<IComponent>.RpcDebug(0, "Send SkillCastMode.AnswerCouldPerform({0}, {1})", obj, couldPerform);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(241);
			Factory<Entity>.Instance.SerializeComplete(obj, writer, null);
			Factory<bool>.Instance.SerializeComplete(couldPerform, writer, null);
			
			NetworkServer.Instance.SendToClient(player, writer);
		}
	}
}
