/*
 * Blocks casting outright: ShouldCast returns false for any skill data.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterNever : SkillAiCastFilterBase
    {
        public override bool ShouldCast(Skill.SkillData data)
        {
            return false;
        }
    }
}
