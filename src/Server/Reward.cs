/*
 * Base for rewards paid periodically to the non-AI owner of the sector the entity stands in.
 * Update starts a countdown once the sector has a valid, non-AI owner and pays through the
 * subclass's GiveReward when the synchronised time is reached. It then shows a popup if Points is
 * non-zero and re-arms; subclasses set popupText after calling base.OnEndCreate.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(Location))]
    public abstract class Reward : IComponent, IComponentCreationCallback, IComponentUpdate
    {
        /// <summary>
        /// -1 means no countdown is running; otherwise this is the AI.Time at which to pay.
        /// </summary>
        [Persist] [Synch] [Hidden] float rewardAtServerTime = default(float);
        protected Sector sector;

        [Persist] private float secondsBetweenRewards = 60;

        protected float RewardAtServerTime
        {
            get { return rewardAtServerTime; }
            set { ServerUtils.Set(this, 0xcf31, ref this.rewardAtServerTime, value); }
        }

        public Entity Entity { get; private set; }
        protected Loca.EntryP<Loca.Number> popupText;

        public virtual void OnEndCreate(bool isNewCreated)
        {
            sector = RegionSectors.GetSector(Entity.Cmp<Location>().Position);
            if (isNewCreated)
            {
                DebugUtils.Assert(sector != null, "Reward is useless, because there are no sectors!");
                RewardAtServerTime = -1;
            }
        }


        public abstract float Points { get; }
        protected abstract void GiveReward(OwnerEn to);

        public virtual void Update()
        {
            if (sector == null || sector.Owner == OwnerEn.Invalid || sector.Owner.IsAI())
            {
                // The reset writes the field directly rather than through RewardAtServerTime, so
                // it bypasses ServerUtils.Set.
                if (rewardAtServerTime >= 0)
                    rewardAtServerTime = -1;
            }
            else
            {
                if (rewardAtServerTime < 0)
                {
                    // Example: the first Update with a human owner at AI.Time 10 schedules the
                    // payout for 70 with the default 60 seconds, so a newly taken sector pays only
                    // after a full interval.
                    RewardAtServerTime = AI.Time + secondsBetweenRewards;
                }
                if (AI.Time >= RewardAtServerTime)
                {
                    GiveReward(sector.Owner);
                    if (Points != 0)
                    {
                        RRewardClient.PopupText(this, popupText, Points);
                    }
                    RewardAtServerTime = AI.Time + secondsBetweenRewards;
                }
            }
        }
    }
}
