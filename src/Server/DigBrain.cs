/*
 * Shared digging flow for single-tile jobs. The worker moves to a digging position facing the
 * tile, pins itself in place and damages the tile once per second until it is dug or a stop
 * condition fires. DigBrainBase holds the flow and the cleanup, while subclasses supply the rate,
 * the position and the per-tick damage. DigBrain is the stone variant and picks between a stone
 * rate and a cheap-gold rate. When a dig ends with the tile dug, the stone and gold dig job
 * categories are refreshed.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public abstract class DigBrainBase<T> : JobActivity<T>, IActivityPerformAll where T : JobSingleTile
    {
        public abstract float effectiveStonePerSecond
        {
            get;
        }

        protected abstract Pos diggingPosition
        {
            get;
        }

        [Hidden]
        [Persist]
        protected bool activelyDigging;

        protected abstract BrainInstruction DamageTile();

        public virtual IEnumerable<BrainInstruction> PerformAll()
        {
            // A zero rate ends the activity at once, before moving, so no digging starts.
            if (effectiveStonePerSecond == 0f)
                yield break;

            // Registered before moving, so the walk is also cut short if the tile gets dug or
            // leaves the diggable set.
            Thought.When(TileSuddenlyNotDiggable).Stop();

            yield return MoveTurn(new PosHead(diggingPosition, (Data.Place.Center - diggingPosition).ToHeading()), BrainAbortAction.Abort);

            StartDigging();

            yield return BrainDead();
        }

        protected virtual void StartDigging()
        {
            Data.Stage = Job.Progress.Working;
            activelyDigging = true;
            // Incremented here and decremented in OnPop only when activelyDigging is true, which
            // keeps the counter balanced if the activity pops before digging started.
            Mover.StayAtPosition.Increment();
			Thought.Every(1.0f).Do(DamageTile);
        }

        public override void OnPop()
        {
            if (activelyDigging)
            {
                Mover.StayAtPosition.Decrement();
            }

            activelyDigging = false;

            // The dug check runs before base.OnPop, and the job manager is told afterwards, only
            // when the tile really ended up dug.
            bool tileIsDigged = false;

            if (Data != null)
            {
                if (Data.Place.IsDigged())
                {
                    Data.Stage = Job.Progress.Finished;
                    tileIsDigged = true;
                }
            }

            base.OnPop();

            if (tileIsDigged)
            {
                var jm = Entity.GetManager<JobManager>();
                jm.UpdateJobsWithCategory(Job.CategoryEn.StoneDig);
                jm.UpdateJobsWithCategory(Job.CategoryEn.GoldDig);
            }
        }

        private bool TileSuddenlyNotDiggable()
        {
            if (Data == null)
                return true;

            // A finished job is not treated as a sudden loss, so this stop condition does not fire
            // on a completed dig.
            if (Data.Stage == Job.Progress.Finished)
                return false;

            if (Data.Place.IsDigged())
                return true;

            if (!Entity.GetManager<DigManager>().GetDiggableTiles().Contains(Data.Place))
                return true;

            return false;
        }
    }

    public class DigBrain : DigBrainBase<DigJob>, IBrainDescription
    {
        [Buffable, Description("The worker can dig so many stone every second. Modified with WorkerUpgrade"), Multiplicative]
        [Persist]
        public float diggingStonePerSecond = 1.25f;

        [Description("The worker can dig so many stone every second. Modified with WorkerUpgrade")]
        [Persist]
        [Buffable, Multiplicative]
        public float diggingCheapGoldPerSecond = 2f;

        [Synch]
        private bool isDigging
        {
            get { return activelyDigging; }
        }

        public override float effectiveStonePerSecond
        {
            get
            {
                // Example: a cheap-gold tile with speedup 1 in a fast game gives 2 × 1 × 2 = 4 per
                // second, and a stone tile in a normal game gives 1.25.
                return (Data.IsCheapGold ? diggingCheapGoldPerSecond : diggingStonePerSecond) * Worker.WorkSpeedupFactor * (ServerUtils.CurrentGameSettings.FastGame ? 2 : 1);
            }
        }

        protected override Pos diggingPosition
        {
            get
            {
                return Data.DiggingPosition;
            }
        }

        protected override BrainInstruction DamageTile()
        {
            var tm = Region.GetRegion(Data.Place).TileManager;
            // Called once per second by the timer set in StartDigging with the per-second rate, so
            // each call applies one second of damage.
            tm.DamageTile(Entity, Data.Place, effectiveStonePerSecond);

            if (tm.TileField.IsDigged(Data.Place))
                return Stop();
            else
                return null;
        }

        protected override void StartDigging()
        {
            base.StartDigging();
            Dirty_DigBrain.IsDigging(this, true);
        }

        public override void OnPop()
        {
            base.OnPop();
            Dirty_DigBrain.IsDigging(this, false);
        }

        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo()
                {
                    ActivityDescription = Loca.activity_dig,
                    ActivityType = ActivityTypeEn.Dig
                };
            }
        }
    }
}
