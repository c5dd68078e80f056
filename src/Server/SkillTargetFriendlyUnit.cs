/*
 * Friendly-only targeting. After the base unit checks pass, which already reject a missing target
 * or a dead one that is not allowed, the target must be a friend of the master according to
 * Combat.AreFriends.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// skill canperform checks - signals that the skill only targets friendly units.
    /// </summary>
    public class SkillTargetFriendlyUnit : SkillTargetAnyUnitAndLookAt, IComponentSynch
    {
        public override LocaContext CouldPerform(Skill.SkillData data)
        {
            var unitBaseResult = base.CouldPerform(data);
            if (unitBaseResult.Valid)
                return unitBaseResult;
            if (data.Target == null)
                return Loca.casterror_invalid_target;
            if (!Combat.AreFriends(Skill.Master, data.Target))
                return Loca.casterror_invalid_target;
            return Loca.Null;
        }
    }
}
