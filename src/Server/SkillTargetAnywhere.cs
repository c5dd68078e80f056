using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Signals that the skill never requires a target unit.
    /// </summary>
    public class SkillTargetAnywhere : SkillTargeting, ISkillCouldPerform, IComponentSynch
    {
        public LocaContext CouldPerform(Skill.SkillData data)
        {
            // Pos.Zero is treated as "no position given".
            if (data.Position == Pos.Zero)
                return Loca.casterror_invalid_target;
            return Loca.Null;
        }
    }
}
