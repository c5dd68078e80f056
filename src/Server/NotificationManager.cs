namespace Seltalia.Server
{
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Shared;

	/// <summary>
	/// Plain data record of one notification, keyed by id in NotificationManager.
	/// </summary>
	public class Notification
	{
		/// <summary>
		/// Notification id.
		/// </summary>
		public int id;

		/// <summary>
		/// This notification's target.
		/// </summary>
		public Entity target;

		/// <summary>
		/// This notification's position if no entity is present.
		/// </summary>
		public Pos targetPos;

		/// <summary>
		/// A number for the notification.
		/// </summary>
		public float amount;

		/// <summary>
		/// Our message string (just the id).
		/// </summary>
		public string message;

		/// <summary>
		/// Event type for the notification.
		/// </summary>
		public NotificationType type;

		/// <summary>
		/// A flag if the event is just a notification or should be kept for a longer time.
		/// </summary>
		public bool permanent;

		/// <summary>
		/// time the event was created.
		/// </summary>
		public float creationTime;
	}

	/// <summary>
	/// Simple Server Componentent that manages events.
	/// </summary>
	public class NotificationManager : ManagerComponent<NotificationManager>, IComponentCreationCallback
	{
		/// <summary>
		/// Id generator.
		/// </summary>
		[Persist]
		private int id;

		/// <summary>
		/// Timestamp of when the heroes entered the last time.
		/// </summary>
		[Persist]
		private float nextTimeHeroesEnteredDungeon = 0;

		/// <summary>
		/// All notifications.
		/// </summary>
		[Persist]
		private Dictionary<int, Notification> notifications = new Dictionary<int, Notification>();

		/// <summary>
		/// When was a notification of this type last thrown.
		/// </summary>
		[Persist]
		private Dictionary<NotificationType, float> lastThrown = new Dictionary<NotificationType, float>();

		/// <summary>
		/// The time until a temporary notification gets deleted.
		/// </summary>
		[Persist]
		private float lifeTime = 10;

		/// <summary>
		/// The time until a specific type can be thrown again after it was added.
		/// </summary>
		[Persist]
		private float cooldown = 30;

		public void OnEndCreate(bool isNewCreated)
		{
			// Sends the whole set on every creation, including loads, so the client starts from
			// the persisted state.
			RNotificationManagerClient.SynchNotifications(this, this.notifications.Values.ToList());
		}

		public static void NotifyAll(NotificationType type, Entity target = null)
		{
			foreach (var nm in World.CmpList<NotificationManager>())
			{
				nm.Notify(type, target);
			}
		}

		public static void NotifyAllExcept(OwnerEn owner, NotificationType type, Entity target = null)
		{
			foreach (var nm in World.CmpList<NotificationManager>())
			{
				// Managers of the given owner are skipped.
				if (nm.Entity.Owner != owner)
				{
					nm.Notify(type, target);
				}
			}
		}

		/// <summary>
		/// Sets a new event.
		/// </summary>
		/// <param name="type">Event n type.</param>
		/// <param name="target">O target.</param>
		/// <param name="message">O message.</param>
		/// <param name="amount">O amount.</param>
		/// <returns>Returns the ID of the notification created or -1 if the same notification
		/// was set very recently.</returns>
		public int Notify(NotificationType type, Entity target = null, string message = null, float amount = 0)
		{
			return this.CreateNotification(type, target, Pos.Zero, message, amount);
		}

		public int Notify(NotificationType type, Pos target)
		{
			return this.CreateNotification(type, null, target, null);
		}

		public int Notify(NotificationType type, string message)
		{
			return this.CreateNotification(type, null, Pos.Zero, message);
		}

		public int Notify(NotificationType type, float amount)
		{
			return this.CreateNotification(type, null, Pos.Zero, null, amount);
		}

		public void NotifyIfNotAlreadyPresent(NotificationType type, string message)
		{
			foreach (var notification in this.notifications.Values)
			{
				// Messages compare by string value.
				if (notification.type == type && notification.message == message)
				{
					return;
				}
			}

			this.Notify(type, message);
		}

		private int CreateNotification(NotificationType type, Entity target, Pos targetPos, string message, float amount = 0)
		{
			if (type == NotificationType.HeroesEnteredDungeon)
			{
				if (AI.Time < this.nextTimeHeroesEnteredDungeon)
				{
					return -1;
				}
				else
				{
					// Limits this type to once per 8 units of AI.Time: a call at 10 passes and
					// blocks further calls until 18. Refused calls do not extend the window.
					this.nextTimeHeroesEnteredDungeon = AI.Time + 8.0f;
				}
			}

			if (type == NotificationType.NewTutorialAvailable)
			{
				DialogManager dm = this.Entity.GetManager<DialogManager>(false);
				if (dm != null)
				{
					// The tutorial line is recorded even when hints are hidden and no notification
					// is made.
					dm.AddTutorialLine(message);
				}

				if (!Config.ShowHints)
				{
					return -1;
				}
			}

			// If we need a unique (singleton) notification
			if (IsTypeSingleton(type) && this.notifications.Any(n => n.Value.type == type))
			{
				// Check if we are under cooldown.
				float lastTime;
				// The cooldown applies only while a notification of this singleton type still
				// exists. Within 30 seconds of the last one a new one is refused; after that the
				// old one is replaced.
				if (this.lastThrown.TryGetValue(type, out lastTime) && AI.Time - lastTime < this.cooldown)
				{
					return -1;
				}

				this.DeleteSingletonNotification(type);
			}

			// Ids start at 0 and the counter is persisted, so ids stay unique across loads.
			var notification = new Notification()
			{
				id = this.id++,
				type = type,
				target = target,
				targetPos = targetPos,
				message = message,
				permanent = IsTypePermanent(type),
				creationTime = AI.Time,
				amount = amount
			};

			this.notifications.Add(notification.id, notification);

			RNotificationManagerClient.NotificationAdded(this, notification);

			if (this.lastThrown.ContainsKey(type))
			{
				this.lastThrown[type] = AI.Time;
			}
			else
			{
				this.lastThrown.Add(type, AI.Time);
			}

			// Permanent types never expire. Others are deleted after lifeTime, 10 by default.
			if (!notification.permanent)
			{
				AI.Updater.AddTimedEvent(this.NotificationLifeTimeOver, this.lifeTime).Cookie = notification.id;
			}

			return notification.id;
		}

		private void NotificationLifeTimeOver(float timeLeft, Updater.TimedEvent timedEvent)
		{
			this.DeleteNotification((int)timedEvent.Cookie);
		}

		[RPCTarget]
		private void DeleteNotification(int id)
		{
			// Unknown ids are ignored, so a lifetime timer for an already deleted notification
			// does nothing.
			if (this.notifications.ContainsKey(id))
			{
				this.notifications.Remove(id);
				RNotificationManagerClient.NotificationDeleted(this, id);
			}
		}

		public void DeleteSingletonNotification(NotificationType type)
		{
			var notification = this.notifications.FirstOrDefault(n => n.Value.type == type);
			// With no match FirstOrDefault yields a default pair whose Value is null.
			if (notification.Value != null)
			{
				this.DeleteNotification(notification.Key);
			}
		}

		/// <summary>
		/// NewTutorialAvailable is permanent but not a singleton, so such notifications accumulate
		/// until deleted.
		/// </summary>
		private static bool IsTypePermanent(NotificationType type)
		{
			switch (type)
			{
				case NotificationType.DungeonHeartAttacked:
				case NotificationType.NewDungeonlevel2Available:
				case NotificationType.NewDungeonlevel3Available:
				case NotificationType.NewTutorialAvailable:
					return true;
				default:
					return false;
			}
		}

		private static bool IsTypeSingleton(NotificationType type)
		{
			switch (type)
			{
				case NotificationType.DungeonHeartAttacked:
				case NotificationType.NewDungeonlevel2Available:
				case NotificationType.NewDungeonlevel3Available:
					return true;
				default:
					return false;
			}
		}
	}
}
