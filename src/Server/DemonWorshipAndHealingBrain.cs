/*
 * Lets a demon use a hospital bed both to heal and to "get worshipped", draining its worship value
 * while lying there. Its priority is the larger of the normal healing priority and a worship
 * priority, so a demon can go to bed even when undamaged. While active it blocks worship
 * generation through a counter, and when it ends it asks the think brain to re-test anger.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class DemonWorshipAndHealingBrain : HealingBrain
    {
        public DemonCommonBrainData Data
        {
            // Assumes the base data object is DemonCommonBrainData; the cast throws on any other
            // type.
            get { return (DemonCommonBrainData) base.Data; }
        }

        #region Priority

        public override float EffectivePriority
        {
            get { return Math.Max(base.EffectivePriority, PriorityFromWorship); }
        }

        public float PriorityFromWorship
        {
            get
            {
                // Zero worship means nothing to drain, so this gives no reason to go to bed.
                if (Data.Worship == 0) return 0;
                // Before starting, worship must be full or the hand must be offering the hospital;
                // once running, any leftover worship keeps the priority up.
                if (!Running && Data.WorshipPercent < 100 && !HasEvilInterest) return 0;
                if (!HasFreeBed()) return 0;
                // An active evil-interest target adds 100 on top of the configured worship
                // priority.
                return Constants.Instance.PriorityWorship + (EntityOfEvilInterest == null ? 0 : 100);
            }
        }
        #endregion

        #region Healing
        public override BrainInstruction HandleHealingInBed()
        {
            // Healing is applied first, then worship is lowered by a fixed step per healing tick.
            // With WorshipReduceSeconds 20 and a speed factor of 1, each tick removes 0.05.
            BrainInstruction instruction = base.HandleHealingInBed();
            float worshipDecrease = 1f/Constants.Instance.WorshipReduceSeconds;
            worshipDecrease *= Entity.GetManager<PlayerStats>().WorshipSpeedFactor;
            Data.Worship -= worshipDecrease;
            return instruction;
        }
        #endregion

        #region Events

        public override void OnPush()
        {
            base.OnPush();
            // Paired with the Decrement in OnPop; the counter pauses worship generation elsewhere
            // while this brain runs.
            Data.NoWorshipGeneration.Increment();
        }

        public override void OnPop()
        {
            Data.NoWorshipGeneration.Decrement();
            var thinkBrainBase = Entity.Cmp<ThinkBrainBase>();
            if (thinkBrainBase != null)
            {
                // Anger is re-evaluated right away, so debt or worship left after the hospital
                // stay is counted without waiting for the next periodic test.
                thinkBrainBase.DoTestAnger(true);
            }
            
            base.OnPop();
        }

        #endregion

        #region Timer
        protected override bool ShouldHeal()
        {
            // Keeps the base class's 0.6-second ShouldHeal check from stopping the brain while
            // worship remains, even at full health.
            return base.ShouldHeal() || Data.Worship > 0;
        }
        #endregion

        #region IBrainDescription Implementations

        public override ActivityInfo ActivityInfo
        {
            get
            {
                // Shows "worshipped" instead of "hospital" when worship percent is above health
                // percent.
                bool wantsToWorship = Data.WorshipPercent > Combat.HealthPercent;
                return new ActivityInfo
                {
                    ActivityDescription = !wantsToWorship ? Loca.activity_hospital : Loca.activity_get_worshipped,
                    ActivityType = !wantsToWorship ? ActivityTypeEn.Healing : ActivityTypeEn.GetWorshipped
                };
            }
        }

        #endregion
    }
}
