/*
 * Keeps the client's notifications keyed by id, filled by a bulk sync and by single add and delete
 * RPCs, and hands them out ordered by creation time. Deletions are requested through
 * RNotificationManager and take effect only when the delete RPC comes back. Notification supplies
 * the text parameters used in localized messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class NotificationManagerClient : ManagerBehaviour<NotificationManagerClient>
	{
		public event Action<Notification> OnNotificationAdded;
		public event Action<int> OnNotificationDeleted;

		private Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();

		[RPCTarget]
		private void SynchNotifications(List<Notification> notificationsList)
		{
			// Merges the list: ids already present keep their stored entry, and no event fires for
			// anything merged here.
			for (int i = 0; i < notificationsList.Count; i++)
			{
				Notification notification = notificationsList[i];
				if (!notifications.ContainsKey(notification.id))
				{
					notifications.Add(notificationsList[i].id, notificationsList[i]);
				}
			}
		}

		public bool HasNotifications
		{
			get { return notifications.Count > 0; }
		}

		public IEnumerable<Notification> GetAllNotifications()
		{
			return notifications.Values.OrderBy(n => n.creationTime);
		}

		[RPCTarget]
		private void NotificationAdded(Notification notification)
		{
			// Dictionary.Add throws if the id is already present, so a repeated add fails instead
			// of replacing the entry.
			notifications.Add(notification.id, notification);
			if (OnNotificationAdded != null)
				OnNotificationAdded(notification);
		}

		public static void DeleteNotification(int id)
		{
			var man = GetInstance(OwnerClient.Myself);
			if (man != null)
				RNotificationManager.DeleteNotification(man, id);
		}

		[RPCTarget]
		private void NotificationDeleted(int id)
		{
			// The deleted event fires only when the id was actually present.
			if (notifications.Remove(id))
				if (OnNotificationDeleted != null)
					OnNotificationDeleted(id);
		}
	}

	public class Notification : ILocaProviderGeneric, ILocaProvider<Seltalia.Shared.Loca.Notification>
	{
		public int id;
		public GameObject target;
		public Pos targetPos;
		public float amount;
		public string message;
		public NotificationType type;

		public bool permanent;
		public float creationTime;

		/// <summary>
		/// Maps a parameter name to text and returns null for unknown names. GoldCost rounds
		/// amount, so 2.6 gives "3". ResearchName passes a roman-numeral entry as the Level value,
		/// for example roman_3 for an amount of 3.
		/// </summary>
		public string GetLoca(string param)
		{
			switch (param)
			{
				case "GoldCost": return Mathf.RoundToInt(amount).ToString();
				case "TargetName":
					{
						if (target == null) return LocaManager.Get(Seltalia.Shared.Loca.name_unknown);
						UnitClient unitClient = target.GetComponent<UnitClient>();
						if (unitClient == null) return LocaManager.Get(Seltalia.Shared.Loca.name_unknown);
						return unitClient.FullName;
					}
				case "ResearchName":
					{
						Seltalia.Shared.Loca.EntryP<Seltalia.Shared.Loca.ResearchLevel> research = new Seltalia.Shared.Loca.EntryP<Seltalia.Shared.Loca.ResearchLevel>(){ id = this.message };
						return LocaManager.GetDirect(research, "Level", LocaManager.Get(new Seltalia.Shared.Loca.Entry() { id = "roman_" + Mathf.RoundToInt(amount) }));
					}
				case "TutorialName":
					{
						return LocaManager.Get(new Seltalia.Shared.Loca.Entry() { id = this.message + "_title" });
					}
			}
			return null;
		}
	}
}
