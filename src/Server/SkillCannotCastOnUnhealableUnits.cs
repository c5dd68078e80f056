/*
 * Cast check that fails with an invalid-target error when the target is missing, has no Combat
 * component, or has healing prevented, and otherwise returns Loca.Null, meaning the cast may go
 * ahead.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillCannotCastOnUnhealableUnits : SkillComponent, ISkillCouldPerform
    {
        public LocaContext CouldPerform(Skill.SkillData data)
        {
            if (data.Target == null || data.Target.Combat == null)
                return Loca.casterror_invalid_target;
            if (data.Target.Combat.PreventHealing == false)
                return Loca.Null;
            return Loca.casterror_invalid_target;
        }
    }
}
