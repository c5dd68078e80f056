/*
 * Runs the anger and worship bookkeeping for a demon on top of the generic think brain. Once a
 * second the base class calls DoTestAnger, which raises anger from high worship and from unpaid
 * debt, or clears it when neither applies. While this brain is pushed, a one-second thought adds
 * WorshipPerSecond to the shared DemonCommonBrainData. The healing brain later drains that same
 * worship value.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof (DemonCommonBrainData))]
    public class DemonThink : ThinkBrainBase, IActivityPerform
    {
        #region IComponent Implementations

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);

            // Cached here because DoTestAnger and HandleWorship read it every second; the
            // required-component attribute makes it present.
            data = Entity.Cmp<DemonCommonBrainData>();
            // Makes sure the strike brain exists, so the base class field angryBrain is never null
            // for demons.
            angryBrain = Entity.CmpOrAdd<MonsterOnStrike>();
        }

        #endregion

        #region Non Persistent Fields

        [NonSerialized] private DemonCommonBrainData data;

        #endregion

        /// <summary>
        /// Called each second by the base class, so the per-minute rates below are divided by 60 to
        /// give per-call amounts.
        /// </summary>
        public override void DoTestAnger(bool onlyDecrease)
        {
            var training = Entity.Cmp<MonsterTraining>();
            // A demon in training keeps its current anger level untouched.
            if(training != null && training.Running)
            {
                //no anger decrease training/learning demon
                return;
            }

            // At 100 percent or more worship, anger grows in step with how far worship exceeds
            // full.
            if(data.WorshipPercent >= 100)
            {
                // No work and no payday, but worship give as much anger than a demon working without payday...
                data.IncreaseAnger(data.WorshipPercent / 100 * data.AngerWorshipPerMinute / 60);
            }

            // how much payday slightly higher than data.Dept/100...
            MonsterPayday payDay = Entity.Cmp<MonsterPayday>();
            // Debt adds anger in proportion to debt over salary, with 100 used when the salary is
            // zero. For example, Dept 200, salary 100 and 60 per minute gives 200/100*60/60 = 2
            // per call.
            if(payDay != null && data.Dept > 0)
            {
                data.IncreaseAnger(data.Dept / (payDay.EffectiveSalary == 0 ? 100 : payDay.EffectiveSalary) * payDay.AngerDeptsPerMinute / 60);
            }

            // No work, no worship, no anger...
            if(data.Dept == 0 && data.WorshipPercent < 100)
            {
                // Anger only stays above zero while there is debt or full worship.
                data.Anger = 0;
            }
        }

        public override void OnPush()
        {
            base.OnPush();

            Thought
                .Every(1)
                .Do(HandleWorship)
                .Quiet();
        }

        private BrainInstruction HandleWorship()
        {
            // Worship accumulates without a cap here;
            // DemonWorshipAndHealingBrain.HandleHealingInBed is what lowers it.
            data.Worship += data.WorshipPerSecond;
            return null;
        }
    }
}
