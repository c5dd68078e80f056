/*
 * Broadcasts a reward popup for an entity to all clients: a localization entry that takes a Number
 * parameter, plus the float to show. The Entity and IComponent overloads reduce their argument to
 * the entity id and forward it to the private form, which writes id, entry and number in that
 * order.
 */
using Seltalia;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("RewardClient")]
	public class RRewardClient
	{
		public RRewardClient()
		{
		}

		public static void PopupText(Entity entity, EntryP<Number> popupText, float number)
		{
			PopupText(entity.Id, popupText, number);
		}


		public static void PopupText(IComponent comp, EntryP<Number> popupText, float number)
		{
			PopupText(comp.Entity.Id, popupText, number);
		}


		private static void PopupText(int entityID, EntryP<Number> popupText, float number)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send RewardClient.PopupText({0}, {1})", popupText, number);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(6885);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<EntryP<Number>>.Instance.SerializeComplete(popupText, writer, null);
			Factory<float>.Instance.SerializeComplete(number, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
