/*
 * Gates a cast on the target's health percentage being below or above a threshold. An optional
 * fixed-amount check can let the cast through before the percentage is tested.
 */
using System.ComponentModel;

namespace Seltalia.Server
{
    public class SkillAiCastFilterHealthPercent : SkillAiCastFilterBase
    {
        public enum BelowAbove
        {
            Below,
            Above
        }

        public enum MissingLeft
        {
            IsMissing,
            HasLeft
        }

        [Persist]
        private BelowAbove whenTargetIs;

        [Persist]
        private MissingLeft orTarget;

        [Persist]
        [Description("If >0, this filter does not apply if the target has so many health missing/left (below/above)")]
        private float fixedAmount;

        [Persist]
        private float healthPercent = 50.0f;

        public override bool ShouldCast(Skill.SkillData data)
        {
            Combat target = data.Target == null ? null : data.Target.Combat;

            if (!target.IsValid())
                return false;

            // With fixedAmount 200 and IsMissing, a target missing 250 health passes whatever its
            // percentage; otherwise the percent test decides.
            if (fixedAmount > 0)
            {
                if (orTarget == MissingLeft.IsMissing && target.DamageTaken > fixedAmount)
                    return true;
                if (orTarget == MissingLeft.HasLeft && target.Health > fixedAmount)
                    return true;
            }

            var hp = target.HealthPercent;

            // Comparisons are strict: at the default 50, a target at exactly 50 percent fails both
            // Below and Above.
            return whenTargetIs == BelowAbove.Below ? hp < healthPercent : hp > healthPercent;
        }
    }
}
