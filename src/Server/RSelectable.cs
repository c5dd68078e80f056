/*
 * Broadcasts whether an entity can be selected. The Entity and IComponent overloads reduce their
 * argument to the entity id and forward it to the private overload, which logs the call, writes
 * the id and then the flag after the header, and sends the message to every client.
 */
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("Selectable")]
	public class RSelectable
	{
		public RSelectable()
		{
		}

		public static void SetSelectable(Entity entity, bool selectable)
		{
			SetSelectable(entity.Id, selectable);
		}


		public static void SetSelectable(IComponent comp, bool selectable)
		{
			SetSelectable(comp.Entity.Id, selectable);
		}


		private static void SetSelectable(int entityID, bool selectable)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send Selectable.SetSelectable({0})", selectable);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7872);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<bool>.Instance.SerializeComplete(selectable, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
