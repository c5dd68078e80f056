/*
 * Sends the owner a "creature lost" notification when this unit dies, unless SuppressMessage is
 * set.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    internal class InformWhenDied : IComponent, IComponentCreationCallback, IValidatableObject
    {
        #region Fields

        /// <summary>
        /// Not persisted, so it is false again after a load.
        /// </summary>
        [NonSerialized] public bool SuppressMessage;

        #endregion

        #region IComponent Implementations

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            // Only new entities that have combat subscribe to death.
            if (isNewCreated && Entity.Combat != null)
            {
                Entity.Combat.Died.Register0(OnDied);
            }
        }

        #endregion

        /// <summary>
        /// Checked when the unit dies, so it can be set any time beforehand to silence that death.
        /// </summary>
        private void OnDied()
        {
            if(SuppressMessage)return;

            NotificationManager notificationManager = Entity.GetManager<NotificationManager>(false);
            if (notificationManager != null)
            {
                notificationManager.Notify(NotificationType.CreatureLost, Entity, null, 0);
            }
        }
    }
}
