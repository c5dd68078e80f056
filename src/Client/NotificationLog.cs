/*
 * Keeps an on-screen stack of NotificationItem objects in step with the local player's
 * notification manager. Once DependencyCheck passes, OnDepEnabled builds items for existing
 * notifications and subscribes to the manager's added and deleted events; OnDepDisabled
 * unsubscribes and destroys every item. Items stack upward from 0. targetHeight is the sum of each
 * item's height plus spacing, and currentStartHeight is the top of the highest item. A deletion
 * shifts every later item down by the removed slot. Only with a joystick does selectedIndex point
 * at a highlighted item that can be stepped through and opened; otherwise it stays -1.
 */
using UnityEngine;
using System.Collections.Generic;
using Seltalia.Shared;
using System;
using System.Linq;
using TeamUtility.IO;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class NotificationLog : EvilBehaviour, IDepInitialized
	{
		public NotificationItem notificationPrototype;
		public float spaceBetweenNotifications = 10.0f;
		public float fadeInTime = 0.25f;
		public float fadeOutTime = 0.25f;
		public float fallDownSpeed = 200.0f;
		/// <summary>
		/// List order is stacking order: index 0 rests lowest and Last() is the top item.
		/// </summary>
		public List<NotificationItem> notifications = new List<NotificationItem>();
		/// <summary>
		/// Entries are matched by position to the order of
		/// Enum&lt;NotificationType&gt;.GetValues(); see GetNotificationSprite.
		/// </summary>
		[SerializeField, EnumCollection(typeof(NotificationType))]
		private EvilUIConstants.SpriteCollection sprites;

		/// <summary>
		/// Uses the top item's current, possibly still falling, y rather than its target. Example:
		/// a top item at y 60 with height 50 and spacing 10 gives 120.
		/// </summary>
		public float currentStartHeight
		{
			get
			{
				if (notifications.Count <= 0)
				{
					return 0.0f;
				}
				else
				{
					return notifications.Last().transform.localPosition.y + notifications.Last().Height + spaceBetweenNotifications;
				}
			}
		}

		/// <summary>
		/// The resting y for the next new item. It grows in CreateNotification, shrinks in
		/// DeleteNotification and resets to 0 on disable.
		/// </summary>
		public float targetHeight
		{
			get;
			private set;
		}

		/// <summary>
		/// -1 means no item is highlighted.
		/// </summary>
		private int selectedIndex = -1;
		private bool joystick;

		#region IDepInitialized

		/// <summary>
		/// Runs once the condition registered in OnEvilEnable holds. Items for notifications that
		/// already exist are created without sound or the cinematic check that NewNotification
		/// applies.
		/// </summary>
		void IDepInitialized.OnDepEnabled()
		{
			var manager = NotificationManagerClient.GetInstance(OwnerClient.Myself);
			if (manager != null)
			{
				foreach (var notification in manager.GetAllNotifications())
				{
					notifications.Add(CreateNotification(notification));
				}
				manager.OnNotificationAdded += NewNotification;
				manager.OnNotificationDeleted += DeleteNotification;
			}

			InputAdapter ia = InputAdapter.Instance;
			if (ia != null)
			{
				ia.InputDeviceChanged += InputDeviceChanged;
			}
		}

		/// <summary>
		/// Undoes OnDepEnabled. Items are destroyed at once without a fade, and targetHeight is
		/// reset so the next enable starts stacking from 0.
		/// </summary>
		void IDepInitialized.OnDepDisabled()
		{
			InputAdapter ia = InputAdapter.Instance;
			if (ia != null)
			{
				ia.InputDeviceChanged -= InputDeviceChanged;
			}

			var manager = NotificationManagerClient.GetInstance(OwnerClient.Myself);
			if (manager != null)
			{
				manager.OnNotificationAdded -= NewNotification;
				manager.OnNotificationDeleted -= DeleteNotification;
			}

			for (int i = 0; i < notifications.Count; i++)
			{
				if (notifications[i] != null)
				{
					Destroy(notifications[i].gameObject);
				}
			}
			notifications.Clear();
			targetHeight = 0;
		}

		#endregion

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.PostSceneInit);
			if (notificationPrototype != null)
			{
				// The prototype stays inactive as a template; CreateNotification activates each
				// clone.
				notificationPrototype.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Both the local owner and its notification manager must exist before the log builds
		/// items.
		/// </summary>
		private bool DependencyCheck()
		{
			return OwnerClient.Myself != OwnerEn.Invalid &&
				NotificationManagerClient.HasInstance(OwnerClient.Myself);
		}

		protected override void OnEvilDisable()
		{
			// Unregistering is skipped when no Globals instance exists.
			if (Globals.HasInstance())
			{
				Globals.DepInitializer.OnDepInitUnityDisable(this);
			}
			base.OnEvilDisable();
		}

		/// <summary>
		/// A device change resets the selection to the first item with a joystick, or clears it
		/// otherwise.
		/// </summary>
		private void InputDeviceChanged(InputDevice device)
		{
			joystick = device == InputDevice.Joystick;
			Select(0);
		}

		/// <summary>
		/// Runs the newest item's left-click action without deleting the item, unlike a mouse click
		/// on a non-permanent item.
		/// </summary>
		public void OpenLastNotification()
		{
			if (notifications.Count > 0)
			{
				if (notifications.Last().OnLeftClick != null)
				{
					notifications.Last().OnLeftClick();
				}
			}
		}

		/// <summary>
		/// The result is clamped to the last index. Example: selection 2 with 3 items stays at 2.
		/// An empty list gives -1, which Select clears.
		/// </summary>
		public void SelectNext()
		{
			Select(Mathf.Min(selectedIndex + 1, notifications.Count - 1));
		}

		/// <summary>
		/// From -1 this gives 0, so the first item is selected.
		/// </summary>
		public void SelectPrevious()
		{
			Select(Mathf.Max(selectedIndex - 1, 0));
		}

		/// <summary>
		/// The old highlight is cleared first. A new index is stored only when the list is
		/// non-empty and a joystick is active, and the bounds check keeps out-of-range values from
		/// highlighting anything.
		/// </summary>
		private void Select(int index)
		{
			if (0 <= selectedIndex && selectedIndex < notifications.Count && notifications[selectedIndex] != null)
			{
				notifications[selectedIndex].SetHighlightActive(false);
			}
			selectedIndex = (notifications.Count == 0 || !joystick) ? -1 : index;
			if (0 <= selectedIndex && selectedIndex < notifications.Count && notifications[selectedIndex] != null)
			{
				notifications[selectedIndex].SetHighlightActive(true);
			}
		}

		public void OpenSelectedNotification()
		{
			if (selectedIndex < 0 || selectedIndex >= notifications.Count || notifications[selectedIndex] == null)
			{
				return;
			}
			if (notifications[selectedIndex].OnLeftClick != null)
			{
				notifications[selectedIndex].OnLeftClick();
			}
		}

		/// <summary>
		/// Notifications raised during cinematic mode are not shown. Selection jumps to the first
		/// item only when nothing is selected, and only with a joystick.
		/// </summary>
		private void NewNotification(Notification notification)
		{
			if (!CinematicManagerClient.IsCinematicModeEnabled())
			{
				NotificationItem item = CreateNotification(notification);
				notifications.Add(item);
				PlaySound(notification);
				if (selectedIndex == -1)
				{
					Select(0);
				}
			}
		}

		/// <summary>
		/// Order matters here. Callbacks and Id are set before Init, and Init runs before
		/// targetHeight grows, so the item's TargetHeight equals the stack height below it.
		/// </summary>
		private NotificationItem CreateNotification(Notification notification)
		{
			// The clone starts inactive because the prototype is inactive, hence the
			// SetActive(true) below.
			NotificationItem item = UnityEngine.Object.Instantiate(notificationPrototype.gameObject).GetComponent<NotificationItem>();
			// Passing false keeps the prefab's local layout under this log.
			item.transform.SetParent(transform, false);
			item.gameObject.SetActive(true);
			item.Icon.sprite = GetNotificationSprite(notification.type);
			item.OnLeftClick = GetNotificationAction(notification);
			item.OnRightClick = GetNotificationRightClick(notification);
			item.Id = notification.id;
			item.Permanent = notification.permanent;
			AddMouseOver(item, notification);
			item.Init(this);
			targetHeight += item.Height + spaceBetweenNotifications;
			return item;
		}

		/// <summary>
		/// Example: with heights 50 and spacing 10, three items rest at 0, 60 and 120. Deleting
		/// index 0 gives tmpHeight 60, targetHeight drops from 180 to 120, and the remaining items
		/// move to 0 and 60. An unknown id changes nothing.
		/// </summary>
		private void DeleteNotification(int id)
		{
			int index = notifications.FindIndex(n => n.Id == id);
			if (index >= 0)
			{
				// The slot size is captured before Delete starts fading the item out.
				float tmpHeight = notifications[index].Height + spaceBetweenNotifications;
				notifications[index].Delete(fadeOutTime);
				notifications.RemoveAt(index);
				targetHeight -= tmpHeight;
				for (int i = index; i < notifications.Count; i++)
				{
					notifications[i].MoveDown(tmpHeight);
				}
				// Clamps the selection to the new last index, or clears it when the list is empty.
				Select(Mathf.Min(selectedIndex, notifications.Count - 1));
			}
		}

		/// <summary>
		/// The sprite is found by the type's position among the enum values. A type that is not
		/// found gives a null sprite.
		/// </summary>
		private Sprite GetNotificationSprite(NotificationType type)
		{
			var values = Enum<NotificationType>.GetValues();
			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] == type)
				{
					return sprites.Values[i];
				}
			}

			return null;
		}

		/// <summary>
		/// The lambdas capture the notification and read its target at click time. Types without a
		/// case get no action, so a click only deletes a non-permanent item.
		/// </summary>
		private Action GetNotificationAction(Notification notification)
		{
			switch (notification.type)
			{
			case NotificationType.HeroesEnteredDungeon:
			case NotificationType.Strike:
			case NotificationType.CreatureLost:
			case NotificationType.DungeonHeartAttacked:
			case NotificationType.CreatureThirsty:
			case NotificationType.TrapExhausted:
			case NotificationType.ReasearchFinished:
			case NotificationType.CameraEvent:
			case NotificationType.SectorLost:
			case NotificationType.SectorAttacked:
				// A target that is null when clicked leaves the camera where it is.
				return () =>
				{
					if (notification.target != null)
					{
						GodsCamera.instance.MoveCameraTo(notification.target.transform.position);
					}
				};
			case NotificationType.NewAreaDiscovered:
			case NotificationType.RichGoldExhausted:
				return () =>
				{ 
					GodsCamera.instance.MoveCameraTo(notification.targetPos.ToVector3Zero());
				};
			case NotificationType.NewDungeonlevel2Available:
			case NotificationType.NewDungeonlevel3Available:
				// Moves the camera to the local throne room and, when a DungeonInputMode exists,
				// makes the throne room its selected room.
				return () =>
				{
					var throneRoom = ThroneRoomClient.GetInstance(OwnerClient.Myself);
					if (throneRoom != null)
					{
						GodsCamera.instance.MoveCameraTo(throneRoom.transform.position);
						var mode = EvilInputManager.instance.Get<DungeonInputMode>();
						if (mode != null)
						{
							mode.SelectedRoom = throneRoom;
						}
					}
				};
			case NotificationType.NewTutorialAvailable:
				// After showing the tutorial, the action itself asks the manager to delete the
				// notification.
				return () =>
				{
					TutorialScreen.ShowScreen(notification.message);
					NotificationManagerClient.DeleteNotification(notification.id);
				};
			default:
				return null;
			}
		}

		/// <summary>
		/// Right-click has an action only for tutorials, and that action dismisses them.
		/// </summary>
		private Action GetNotificationRightClick(Notification notification)
		{
			switch (notification.type)
			{
			case NotificationType.NewTutorialAvailable:
				return () =>
				{
					NotificationManagerClient.DeleteNotification(notification.id);
				};
			default:
				return null;
			}
		}

		private void AddMouseOver(NotificationItem item, Notification notification)
		{
			var type = notification.type;
			// An existing provider is reused. Types with no case below leave its title and
			// description unchanged.
			var mo = item.GetOrAddComponent<StringMouseOverProvider>();
			switch (type)
			{
			case NotificationType.CameraEvent:
				mo.title = LocaManager.Get(Loca.ui_event_camera_event_title);
				mo.description = LocaManager.Get(Loca.ui_event_camera_event_desc);
				break;
			case NotificationType.CreatureLost:
				mo.title = LocaManager.Get(Loca.ui_event_creature_lost_title, notification);
				mo.description = LocaManager.Get(Loca.ui_event_creature_lost_desc, notification);
				break;
			case NotificationType.CreatureThirsty:
				mo.title = LocaManager.Get(Loca.ui_event_creature_thirsty_title, notification);
				mo.description = LocaManager.Get(Loca.ui_event_creature_thirsty_desc, notification);
				break;
			case NotificationType.DungeonHeartAttacked:
				mo.title = LocaManager.Get(Loca.ui_event_dungeon_heart_attacked_title);
				mo.description = LocaManager.Get(Loca.ui_event_dungeon_heart_attacked_desc);
				break;
			case NotificationType.EnemyDungeonlevel:
				mo.title = LocaManager.Get(Loca.ui_event_enemy_dungeonlevel_title);
				mo.description = LocaManager.Get(Loca.ui_event_enemy_dungeonlevel_desc);
				break;
			case NotificationType.HeroesEnteredDungeon:
				mo.title = LocaManager.Get(Loca.ui_event_heroes_entered_dungeon_title);
				mo.description = LocaManager.Get(Loca.ui_event_heroes_entered_dungeon_desc);
				break;
			case NotificationType.NewAreaDiscovered:
				mo.title = LocaManager.Get(Loca.ui_event_new_area_discovered_title);
				mo.description = LocaManager.Get(Loca.ui_event_new_area_discovered_desc);
				break;
			case NotificationType.NewDungeonlevel2Available:
			case NotificationType.NewDungeonlevel3Available:
				mo.title = LocaManager.Get(Loca.ui_event_new_dungeonlevel_available_title);
				mo.description = LocaManager.Get(Loca.ui_event_new_dungeonlevel_available_desc);
				break;
			case NotificationType.NewTutorialAvailable:
				mo.title = LocaManager.Get(Loca.ui_event_new_tutorial_available_title, notification);
				mo.description = LocaManager.Get(Loca.ui_event_new_tutorial_available_desc);
				break;
			case NotificationType.Payday:
				mo.title = LocaManager.Get(Loca.ui_event_payday_title);
				mo.description = LocaManager.Get(Loca.ui_event_payday_desc, notification);
				break;
			case NotificationType.QuestFinished:
				mo.title = LocaManager.Get(Loca.ui_event_quest_finished_title);
				mo.description = LocaManager.Get(Loca.ui_event_quest_finished_desc);
				break;
			case NotificationType.ReasearchFinished:
				mo.title = LocaManager.Get(Loca.ui_event_reasearch_finished_title, notification);
				mo.description = LocaManager.Get(Loca.ui_event_reasearch_finished_desc);
				break;
			case NotificationType.SectorAttacked:
				mo.title = LocaManager.Get(Loca.ui_event_sector_attacked_title);
				mo.description = LocaManager.Get(Loca.ui_event_sector_attacked_desc);
				break;
			case NotificationType.SectorLost:
				mo.title = LocaManager.Get(Loca.ui_event_sector_lost_title);
				mo.description = LocaManager.Get(Loca.ui_event_sector_lost_desc);
				break;
			case NotificationType.Strike:
				mo.title = LocaManager.Get(Loca.ui_event_strike_title, notification);
				mo.description = LocaManager.Get(Loca.ui_event_strike_desc, notification);
				break;
			case NotificationType.TrapExhausted:
				mo.title = LocaManager.Get(Loca.ui_event_trap_exhausted_title);
				mo.description = LocaManager.Get(Loca.ui_event_trap_exhausted_desc);
				break;
			case NotificationType.RichGoldExhausted:
				mo.title = LocaManager.Get(Loca.ui_event_richgold_exhausted_title);
				mo.description = LocaManager.Get(Loca.ui_event_richgold_exhausted_desc);
				break;
			}
		}

		/// <summary>
		/// Only NewNotification calls this, so items rebuilt in OnDepEnabled stay silent. Types
		/// without a case play nothing.
		/// </summary>
		private void PlaySound(Notification notification)
		{
			switch (notification.type)
			{
			case NotificationType.DungeonHeartAttacked:
				SoundManager.PlaySound(notification.target, "ui_dungeonheart_attacked");
				PlayRandomDialog(
					Loca.dlg_general_attackthroneroom1,
					Loca.dlg_general_attackthroneroom2,
					Loca.dlg_general_attackthroneroom3
				);
				break;
			case NotificationType.EnemyDungeonlevel:
				SoundManager.PlaySound(notification.target, "ui_event_enemy_dungeonlevel");
				break;
			case NotificationType.ReasearchFinished:
				SoundManager.PlaySound(notification.target, "ui_upgrade_complete");
				break;
			case NotificationType.Payday:
				SoundManager.PlaySound(notification.target, "ui_payday");
				PlayRandomDialog(
					Loca.dlg_general_payday1,
					Loca.dlg_general_payday2
				);
				break;
			case NotificationType.HeroesEnteredDungeon:
				SoundManager.PlaySound(notification.target, "ui_heroes_arrive");
				PlayRandomDialog(
					Loca.dlg_general_heroesentereddungeon1,
					Loca.dlg_general_heroesentereddungeon2
				);
				break;
			case NotificationType.CreatureLost:
				SoundManager.PlaySound(notification.target, "unit_died");
				break;
			case NotificationType.CreatureThirsty:
				SoundManager.PlaySound(notification.target, "unit_thirsty");
				break;
			case NotificationType.SectorAttacked:
				SoundManager.PlaySound(notification.target, "ui_event_sector_attacked");
				break;
			case NotificationType.SectorLost:
				SoundManager.PlaySound(notification.target, "ui_event_sector_lost");
				break;
			case NotificationType.Strike:
				SoundManager.PlaySound(notification.target, "unit_strike");
				break;
			case NotificationType.TrapExhausted:
				SoundManager.PlaySound(notification.target, "trap_broken");
				break;
			case NotificationType.NewTutorialAvailable:
				SoundManager.PlaySound(notification.target, "ui_tutorial_available");
				break;
			}
		}

		private void PlayRandomDialog(params Loca.Entry[] locas)
		{
			// An empty list plays nothing; otherwise RandomItem picks one line to play.
			if (locas.Length > 0)
			{
				Dialogs.Play(locas.RandomItem(), false);
			}
		}
	}
}
