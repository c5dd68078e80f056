/*
 * Sends three notification calls for an entity to every connected client: a full list sync, one
 * added notification and one deletion by id. Each call has three overloads. The public Entity and
 * IComponent forms only reduce their argument to an entity id and forward it to the private int
 * form. That form logs the call, opens an RPC writer with a header number unique to that call
 * within this class, writes the entity id and then the arguments, and broadcasts the message. No
 * state is kept between calls.
 */
using System.Collections.Generic;
using Seltalia;
using Seltalia.Shared;
using Seltalia.Internal.Server;


/// DO NOT MODIFY! Auto-generated file.

namespace Seltalia.Server
{
	[RemoteStubFor("NotificationManagerClient")]
	public class RNotificationManagerClient
	{
		public RNotificationManagerClient()
		{
		}

		/// <summary>
		/// Reading entity.Id throws NullReferenceException when entity is null, before anything is
		/// logged or sent; the IComponent form also throws if comp or comp.Entity is null.
		/// </summary>
		public static void SynchNotifications(Entity entity, List<Notification> notificationsList)
		{
			SynchNotifications(entity.Id, notificationsList);
		}


		public static void SynchNotifications(IComponent comp, List<Notification> notificationsList)
		{
			SynchNotifications(comp.Entity.Id, notificationsList);
		}


		private static void SynchNotifications(int entityID, List<Notification> notificationsList)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send NotificationManagerClient.SynchNotifications({0})", notificationsList);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(5596);
			// The entity id goes first and the list second; changing this order or a serialized
			// type changes the byte layout every client receives.
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<List<Notification>>.Instance.SerializeComplete(notificationsList, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void NotificationAdded(Entity entity, Notification notification)
		{
			NotificationAdded(entity.Id, notification);
		}


		public static void NotificationAdded(IComponent comp, Notification notification)
		{
			NotificationAdded(comp.Entity.Id, notification);
		}


		private static void NotificationAdded(int entityID, Notification notification)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send NotificationManagerClient.NotificationAdded({0})", notification);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(4500);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<Notification>.Instance.SerializeComplete(notification, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}



		public static void NotificationDeleted(Entity entity, int id)
		{
			NotificationDeleted(entity.Id, id);
		}


		public static void NotificationDeleted(IComponent comp, int id)
		{
			NotificationDeleted(comp.Entity.Id, id);
		}


		private static void NotificationDeleted(int entityID, int id)
		{
			LoggingBase<IComponent>.RpcDebug(entityID, "Send NotificationManagerClient.NotificationDeleted({0})", id);
			
			var writer = NetworkServer.Instance.SerializeRpcHeader(7085);
			Factory<int>.Instance.SerializeComplete(entityID, writer, null);
			Factory<int>.Instance.SerializeComplete(id, writer, null);
			
			NetworkServer.Instance.SendToAllClients(writer);
		}


	}
}
