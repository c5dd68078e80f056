/*
 * Allows a cast only while the master's Fight reports Running.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterOnlyDuringFight : SkillAiCastFilterBase
    {
        public override bool ShouldCast(Skill.SkillData data)
        {
            return Skill.Master.Fight.Running;
        }
    }
}
