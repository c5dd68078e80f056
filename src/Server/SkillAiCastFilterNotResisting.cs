/*
 * Blocks a cast only when the target's BuffManager reports resistance to the configured buff
 * category; no target or no BuffManager lets the cast through.
 */
namespace Seltalia.Server
{
    public class SkillAiCastFilterNotResisting : SkillAiCastFilterBase
    {
        [Persist]
        private BuffPartCategoriesEn resistance;

        public override bool ShouldCast(Skill.SkillData data)
        {
            if (data.Target == null)
                return true;

            BuffManager buff = data.Target.Cmp<BuffManager>();

            if (buff == null)
                return true;

            return !buff.HasResistance(resistance);
        }
    }
}
