/*
 * Allows a cast only after the master's current combat has lasted longer than secondsInCombat; a
 * zero start time blocks it.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterOnlyAfterSpecificTimeInCombat : SkillAiCastFilterBase
    {
        [Persist] private float secondsInCombat = 3;

        public override bool ShouldCast(Skill.SkillData data)
        {
            var startedAt = Skill.Master.Fight.CombatStartedAt;
            return startedAt > 0 && startedAt + secondsInCombat < AI.Time;
        }
    }
}
