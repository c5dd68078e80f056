/*
 * Notifies a dungeon owner a few seconds after a foreign unit enters their home region on a
 * discovered tile. Each region change cancels any pending notice and checks the conditions again;
 * if they hold, it schedules InformOwner 3 seconds later. InformOwner checks the region again
 * before notifying.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    internal class InformEnterDungeon : IComponent, IComponentCreationCallback, IValidatableObject
    {
        #region IComponent Implementations

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.OnRegionChanged.Register0(OnRegionChange);
            }
        }

        #endregion

        private void OnRegionChange()
        {
            InformNowIfAppropriate();
        }

        public void InformNowIfAppropriate()
        {
            // Cancels any pending notice first, so moving between regions restarts the 3-second
            // delay.
            AI.Updater.RemoveEvent(InformOwner);

            var region = Entity.Region;
            if (region == null) return;
            if (region.Entity.Owner == Entity.Owner) return;
            // An alliance value of 0 means no alliance, so only matching non-zero alliances skip
            // the notice.
            if (PlayerStats.GetAlliance(region.Entity.Owner) != 0 &&
                PlayerStats.GetAlliance(region.Entity.Owner) == PlayerStats.GetAlliance(Entity.Owner)) return;
            if (region.Entity.GetManager<NotificationManager>(false) == null) return;
            if (region != Region.GetHomeRegion(region.Entity.Owner)) return;
            // Units on undiscovered tiles trigger no notice.
            if (!region.CloakedTileField.GetDiscovered(Entity.Location.Tile)) return;

            var group = Entity.Cmp<RaidMember>();

            // Non-leader members are skipped when their leader has this component, so a group
            // usually gives a single notice.
            if(group != null && !group.IsLeader && group.Leader != null && group.Leader.Entity.Cmp<InformEnterDungeon>() != null)
            {
                return;
            }

            AI.Updater.AddTimedEvent(InformOwner, 3);
        }

        private void InformOwner(float timeLeft, Updater.TimedEvent timedEvent)
        {
            Region region = Entity.Region;
            if (region == null) return;
            // The unit may have moved during the delay, so the home-region check runs again.
            if (region != Region.GetHomeRegion(region.Entity.Owner)) return;
            NotificationManager notificationManager = region.Entity.GetManager<NotificationManager>(false);
            if (notificationManager == null) return;
            notificationManager.Notify(NotificationType.HeroesEnteredDungeon, Entity, null, 0);
        }
    }
}
