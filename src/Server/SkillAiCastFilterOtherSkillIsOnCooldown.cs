/*
 * Allows a cast only while another skill of the master is cooling down; the cast is blocked when
 * that skill or its SkillCooldown is absent.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterOtherSkillIsOnCooldown : SkillAiCastFilterOtherSkillBase
    {
        public override bool ShouldCast(Skill.SkillData data)
        {
            Skill otherSkill = OtherSkill;
            if (otherSkill == null)
            {
                LoggingBase<IComponent>.Fail(this, "Other skill {0} was not found", otherSkill);
                return false;
            }

            SkillCooldown skillCooldown = otherSkill.Entity.Cmp<SkillCooldown>();
            if (skillCooldown == null)
            {
                LoggingBase<IComponent>.Fail(this, "Other skill {0} does not have a cooldown", otherSkill);
                return false;
            }

            // Exactly zero counts as ready; any other remaining value, e.g. 0.5, lets this cast
            // through.
            if (skillCooldown.CooldownRemaining == 0)
                return false;

            return true;
        }
    }
}
