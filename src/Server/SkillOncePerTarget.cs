/*
 * Blocks a cast when another SkillOncePerTarget skill under the same owner is already in its
 * Effect stage on the same target. When OnEffect finds that condition, it stops this skill.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// This skill is only active once per target.
    /// </summary>
    public class SkillOncePerTarget : SkillComponent, ISkillCouldPerform
    {
        public LocaContext CouldPerform(Skill.SkillData data)
        {
            if (data.Target == null)
                return Loca.casterror_invalid_target;
            foreach (SkillOncePerTarget other in World.CmpList<SkillOncePerTarget>(Entity.Owner))
            {
                // Skips this component itself, so a skill is never blocked by its own running
                // effect.
                if (other.Entity == Entity)
                    continue;
                if (other.Skill == null || other.Skill.Data == null)
                    continue;
                if (other.Skill.Data.Target != data.Target)
                    continue;
                // Only a skill in its Effect stage counts; one on the same target that has not
                // reached Effect does not block.
                if (other.Entity.Cmp<Skill>().Stage != SkillStage.Effect)
                    continue;
                return Loca.casterror_invalid_target;
            }
            return Loca.Null;
        }

        public override BrainInstruction OnEffect()
        {
            // A Valid result is an error, so the skill stops; a null result lets it continue.
            LocaContext result = CouldPerform(Skill.Data);
            if(result.Valid)
               return Skill.Stop();
            return default(BrainInstruction);
        }
    }
}
