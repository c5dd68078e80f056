/*
 * Lets an AI skill cast only when the target's armor is strictly above or below a threshold,
 * chosen with the health-percent filter's BelowAbove enum.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterArmor : SkillAiCastFilterBase
    {
        [Persist]
        private SkillAiCastFilterHealthPercent.BelowAbove targetArmorIs;

        [Persist]
        private float armor;

        public override bool ShouldCast(Skill.SkillData data)
        {
            Combat target = !data.Target.IsValid() ? null : data.Target.Combat;

            if (target == null)
                return false;

            if (targetArmorIs == SkillAiCastFilterHealthPercent.BelowAbove.Above)
                return target.Armor > armor;

            // With armor 50, a target at exactly 50 fails in either mode.
            return target.Armor < armor;
        }
    }
}
