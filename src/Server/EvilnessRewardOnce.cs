/*
 * Pays an evilness amount once, to the first non-AI owner that takes the sector containing this
 * entity. On first creation it looks up the sector at the entity's Location and subscribes to that
 * sector's OwnerChanged event. The handler gives the points, shows a client popup and then zeroes
 * the persisted amount, so any later ownership change pays nothing.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof (REvilnessRewardOnceClient))]
    public class EvilnessRewardOnce : IComponent, IComponentCreationCallbackLate
    {
        [Persist]
        private float evilnessPoints = 100;

        public Entity Entity { get; private set; }

        public void OnEndCreateLate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Sector sector = RegionSectors.GetSector(Entity.Cmp<Location>().Position);
                if (sector == null)
                {
                    LoggingBase<IComponent>.Error(this, "Reward is useless, because there are no sectors!");
                    // Without a sector there is no event to listen to, so the reward stays inert.
                    return;
                }
                sector.OwnerChanged += OwnerChanged;
            }
        }

        private void OwnerChanged(Sector sector, OwnerEn newOwner)
        {
            // AI owners never trigger the payout and do not use it up; a zero amount means it was
            // already paid.
            if (newOwner.IsAI() || evilnessPoints == 0)
                return;

            EvilnessManager.GiveEvilness(newOwner, evilnessPoints);
            REvilnessRewardOnceClient.PopupText(this, evilnessPoints);
            evilnessPoints = 0;
        }
    }
}
