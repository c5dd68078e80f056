/*
 * Allows dead targets and also requires one: a missing target, a target without Combat, or a
 * living target is rejected.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillTargetsDeadUnits : SkillTargetsDeadOrAliveUnits, ISkillCouldPerform
    {
        public LocaContext CouldPerform(Skill.SkillData data)
        {
            if (data.Target == null || data.Target.Combat == null)
                return Loca.casterror_invalid_target;
            if (data.Target.Combat.Alive)
                return Loca.casterror_invalid_target;
            return Loca.Null;
        }
    }
}
