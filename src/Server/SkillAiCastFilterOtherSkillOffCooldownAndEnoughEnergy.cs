/*
 * Allows a cast only when another skill of the master could fire now: off cooldown and affordable
 * from the master's energy.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterOtherSkillOffCooldownAndEnoughEnergy : SkillAiCastFilterOtherSkillBase
    {
        public override bool ShouldCast(Skill.SkillData data)
        {
            Skill otherSkill = OtherSkill;
            if (otherSkill == null)
                return false;

            SkillCooldown skillCooldown = otherSkill.Entity.Cmp<SkillCooldown>();
            // A skill without a SkillCooldown counts as off cooldown.
            if (skillCooldown != null && skillCooldown.CooldownRemaining > 0)
                return false;

            SkillCostEnergy skillCostEnergy = otherSkill.Entity.Cmp<SkillCostEnergy>();
            // Only a positive cost is checked: cost 30 with 25 energy remaining blocks the cast,
            // and so does a missing Energy component.
            if (skillCostEnergy != null && skillCostEnergy.EnergyCost > 0)
            {
                Energy energy = Skill.Master.Cmp<Energy>();
                if (energy == null || energy.Remaining < skillCostEnergy.EnergyCost)
                    return false;
            }

            return true;
        }
    }
}
