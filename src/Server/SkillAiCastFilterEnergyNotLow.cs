/*
 * Allows a cast only while the master's remaining energy fraction is at least energyPercent
 * percent; without an Energy component the cast is blocked.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterEnergyNotLow : SkillAiCastFilterBase
    {
        [Persist]
        private float energyPercent = 2;

        public override bool ShouldCast(Skill.SkillData data)
        {
            Energy energy = Skill.Master.Energy;
            return energy != null && (energy.Remaining/energy.Max) >= (energyPercent/100f);
        }
    }
}
