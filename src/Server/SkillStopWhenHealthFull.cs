/*
 * During the effect, stops the skill once the target is missing, has no Combat, or reports health
 * of 100 percent or more.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillStopWhenHealthFull : SkillComponent
    {
        public override void OnStartEffect()
        {
            Skill.Thought.When(TargetFullOnHealth).Stop();
        }
        private bool TargetFullOnHealth()
        {
            return Skill.Data.Target == null || Skill.Data.Target.Combat == null || Skill.Data.Target.Combat.HealthPercent >= 100;
        }
    }
}
