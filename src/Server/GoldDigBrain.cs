/*
 * Gold-digging variant of the shared dig flow. Each per-second tick damages the tile and adds the
 * returned gold to a carried amount. The activity stops when the tile is dug or the carry capacity
 * is reached. The dig rate comes from the required DigBrain component. When the activity pops with
 * gold in hand, the gold becomes loot at the worker's position, is added to a platform stat, and a
 * BringLootJob is queued.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(DigBrain))]
    public class GoldDigBrain : DigBrainBase<GoldDigJob>, IBrainDescription
    {
        [Persist, Hidden]
        private float currentlyHoldingGold = 0f;

        [Persist]
        private float diggingGoldCapacity = 200f;

        [Synch]
        private bool isDigging
        {
            get { return activelyDigging; }
        }

        float effectiveGoldCapacity
        {
            get
            {
                // Example: 200 × speedup 1 × 2 in a fast game gives a capacity of 400.
                return diggingGoldCapacity * Worker.WorkSpeedupFactor * (ServerUtils.CurrentGameSettings.FastGame ? 2 : 1);
            }
        }

        protected override BrainInstruction DamageTile()
        {
            var tm = Region.GetRegion(Data.Place).TileManager;
            // The wall type is read before damaging, so the rich-gold check refers to the tile as
            // it was before this tick.
            SeltaliaAsync.Evil.WallType wallType = tm.TileField.GetWallType(Data.Place);
            float damagedGold = tm.DamageTile(Entity, Data.Place, effectiveStonePerSecond);
            currentlyHoldingGold += damagedGold;
            bool done = tm.TileField.IsDigged(Data.Place);
			if (done && wallType == SeltaliaAsync.Evil.WallType.RichGold)
			{
				var cnc = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
				cnc.Notify(NotificationType.RichGoldExhausted, Data.Place.Center);
			}
            if (done || currentlyHoldingGold >= effectiveGoldCapacity)
            {
                // A worker with full hands and a tile still standing marks the job Partial rather
                // than Finished; a dug tile finishes it.
                Data.Stage = done ? Job.Progress.Finished : Job.Progress.Partial;
                return Stop();
            }
            return null;
        }

        private void CreateLoot()
        {
            float amo = currentlyHoldingGold;
            RGlobalPlatformManager.AddStat(Entity.Owner, SteamStat.STAT_goldcollector, amo);
            currentlyHoldingGold = 0;
            var loot = Entity.GetManager<TreasureManager>().CreateLoot(amo, Entity.Location.Position);

			ManagerComponent<JobManager>.GetInstance(Owner, true).AddIfUnknown(BringLootJob.Create(loot));
        }

        public override void OnPop()
        {
            // Loot is created before base.OnPop, and the worker's current position is used for the
            // drop.
            if (currentlyHoldingGold > 0.0f)
                CreateLoot();
            base.OnPop();
            Dirty_GoldDigBrain.IsDigging(this, false);
        }

        #region DigBrain

        public override float effectiveStonePerSecond
        {
            get
            {
                return Entity.Cmp<DigBrain>().diggingStonePerSecond * Worker.WorkSpeedupFactor;
            }
        }

        protected override Pos diggingPosition
        {
            get
            {
                return Data.DiggingPosition;
            }
        }

        protected override void StartDigging()
        {
            base.StartDigging();
            Dirty_GoldDigBrain.IsDigging(this, true);
        }
        #endregion

        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo()
                {
                    ActivityDescription = Loca.activity_dig_gold,
                    ActivityType = ActivityTypeEn.GoldDig
                };
            }
        }
    }
}
