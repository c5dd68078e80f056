/*
 * Fills a creature's idle time, running at the fixed idle priority. It alternates at random
 * between short waits and short wanders, and it first steps off a teleport or moves at least 10
 * units away. While pushed it can reduce boredom once a second and lets the idle animation play.
 * The activity label switches to a relax label while boredom is cooling down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    [Hidden]
    public class GoofAround : MonsterActivity, IActivityPerformAll, IBrainDescription
    {
        #region Fields

        /// <summary>
        /// Buffable flag, checked both when the brain is pushed and on every boredom tick. A buff
        /// that turns it off stops the decrease even if the thought is already running.
        /// </summary>
        [Buffable]
        [Hidden]
        [Persist]
        private bool decreaseBoredomWhileIdle = true;

        #endregion

        /// <summary>
        /// Priority never changes with state, so this activity wins only when every other activity
        /// rates lower.
        /// </summary>
        public override float EffectivePriority
        {
            get { return BasePriority; }
        }

        public override float BasePriority
        {
            get { return Constants.Instance.PriorityIdle; }
        }

        public override void OnPush()
        {
            base.OnPush();

            if (decreaseBoredomWhileIdle)
            {
                Thought
                    .Every(1)
                    .Do(DecreaseBoredomness)
                    .Quiet();
            }

            // Lets the animation layer play idle animations while the creature goofs around.
            Entity.ServerAnimation.AllowIdleAnimation = true;
        }

        #region IActivityPerformAll Implementations

        public IEnumerable<BrainInstruction> PerformAll()
        {
            // The weights for the two choices come from Constants; each call to Next picks one
            // delegate in proportion to its weight.
            var p = new ProbabilityRandomizer<Func<BrainInstruction>>();
            p.Add(Constants.Instance.GoofAroundDoNothing, DoNothing);
            p.Add(Constants.Instance.GoofAroundWander, Wander);

            Teleport tp = Entity.Location.IsStandingOnTeleport();

            // A unit standing on a teleport first moves to a random point in that teleport's exit
            // area, moved into world space by the teleport's location.
            if(tp != null)
            {
                yield return MoveIfPossible(tp.Entity.Location.location * tp.ExitArea.GetRandomPoint());
            }
            else
            {
                // Otherwise the first move picks a spot at least 10 units away.
                yield return Wander(10);
            }

            // Never ends on its own; the brain leaves this activity only when it is stopped from
            // outside.
            while (true)
            {
                yield return p.Next()();
            }
        }
        #endregion

        private Tile GetRandomTile(IEnumerable<Tile> tiles)
        {
            Tile[] ts = tiles.ToArray();
            if(ts.Length == 0) return Tile.Invalid;
            return ts.RandomItem();
        }

        #region Misc

        public override void OnPop()
        {
            base.OnPop();
            Entity.ServerAnimation.AllowIdleAnimation = true;
        }

        #endregion

        #region Behaviours

        /// <summary>
        /// Runs once a second, so the per-minute constant is divided by 60.
        /// </summary>
        private BrainInstruction DecreaseBoredomness()
        {
            if (decreaseBoredomWhileIdle)
            {
                Data.DecreaseBoredom(Constants.Instance.DecreaseBoredomIdlePerMinute / 60f);
            }

            return null;
        }

        private BrainInstruction Wander()
        {
            return Wander(0);
        }

        private BrainInstruction Wander(float minRadius)
        {
            Log("Wander around");
            // Candidate spots lie in a full circle between minRadius and 20 units.
            var arc = ArcSlice.FromCircle(minRadius, 20);

            // The move is stopped on a 5-second tick, so a single wander cannot go on
            // indefinitely.
            Mover.Thought.Every(5).Stop();

            // The free spot is chosen using this entity's cost field around its current location.
            return MoveIfPossible(ServerUtils.GetFreeSpot(arc, ServerUtils.GetCostField(Entity), Entity.Location.location));
        }

        public BrainInstruction DoNothing()
        {
            // Idles for a random 1 to 5 seconds.
            return Wait(RandomUtil.NextFloat(1,5));
        }

        #endregion

        #region IBrainDescription Implementations

        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo
                {
                    ActivityDescription = Loca.activity_idle,
                    ActivityType = Data == null || !Data.CoolingDownFromBoredom ? ActivityTypeEn.GoofAround : ActivityTypeEn.Relax_Idle
                };
            }
        }

        #endregion
    }
}
