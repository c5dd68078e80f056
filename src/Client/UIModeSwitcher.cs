/*
 * Shows or hides the notifications and unit-list objects, each paired with a "disabled"
 * counterpart that is shown in its place. EvilStart subscribes to notification additions and
 * deletions and to unit-count changes on whichever manager instances exist, then sets the states
 * once. EvilDestroy unsubscribes from the same instances. A missing manager or object just skips
 * its part.
 */
using UnityEngine;

namespace Seltalia.Client {
    public class UIModeSwitcher : EvilBehaviour
    {
        public GameObject unitLists;
        public GameObject notifications;
        public GameObject unitListsDisabled;

        public GameObject notificationsDisabled;
        /// <summary>
        /// Kept so EvilDestroy unsubscribes from the same instance EvilStart subscribed to.
        /// </summary>
        private NotificationManagerClient notificationManager;
        private PlayerStatsClient stats;
        
        protected override void EvilStart()
        {
            base.EvilStart();
            notificationManager = ManagerBehaviour<NotificationManagerClient>.Instance;
            if (notificationManager != null)
            {
                notificationManager.OnNotificationAdded += UpdateStates;
                notificationManager.OnNotificationDeleted += UpdateStates;
            }

            stats = ManagerBehaviour<PlayerStatsClient>.Instance;
            if (stats != null)
            {
                stats.OnUnitCountChanged += UpdateStates;
            }
            UpdateStates();
        }
        
        protected override void EvilDestroy()
        {
            base.EvilDestroy();
            if (notificationManager != null)
            {
                notificationManager.OnNotificationAdded -= UpdateStates;
                notificationManager.OnNotificationDeleted -= UpdateStates;
            }
            if (stats != null)
            {
                stats.OnUnitCountChanged -= UpdateStates;
            }
        }

        /// <summary>
        /// The overloads taking a Notification and an int discard their argument, so all three
        /// events can share one refresh.
        /// </summary>
        private void UpdateStates(Notification n)
        {
            UpdateStates();
        }

        private void UpdateStates(int n)
        {
            UpdateStates();
        }

        private void UpdateStates()
        {
            if (notifications != null && notificationManager != null)
            {
                // With notifications present the normal object is shown and the disabled one
                // hidden, and the reverse when there are none.
                bool hasNotifications = notificationManager.HasNotifications;
                if (notifications != null)
                {
                    notifications.SetActive(hasNotifications);
                }
                if (notificationsDisabled != null)
                {
                    notificationsDisabled.SetActive(!hasNotifications);
                }
            }

            // Skipped when stats or its monster types are missing, which leaves both unit-list
            // objects as they were.
            if (unitLists != null && stats != null && stats.monsterTypes != null)
            {
                bool hasOtherMonster = false;
                for (int i = 0; i < stats.monsterTypes.Length; i++)
                {
                    // The first monster type with an enabled count above zero for the local owner
                    // is enough, so the loop breaks there. With an empty type list the disabled
                    // object is shown.
                    if (UnitTypeClient.CountEnabled(stats.monsterTypes[i], OwnerClient.Myself) > 0)
                    {
                        hasOtherMonster = true;
                        break;
                    }
                }

                if (unitLists != null)
                {
                    unitLists.SetActive(hasOtherMonster);
                }
                if (unitListsDisabled != null)
                {
                    unitListsDisabled.SetActive(!hasOtherMonster);
                }
            }
        }

        public void SetUnitListMode()
        {
            if (!unitLists.activeInHierarchy)
                return;
        }

        public void SetNotificationMode()
        {
            if (!notifications.activeInHierarchy)
                return;
        }

        public void SetTooltipHelpMode()
        {
        }

        public void SetNormalMode()
        {
        }
    }
}
