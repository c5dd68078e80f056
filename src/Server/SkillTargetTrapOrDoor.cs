/*
 * Targeting limited to traps and doors. After the base unit checks, the target must have a Trap or
 * a Door component and be alive according to Combat.IsAlive. A target with a Gimmick must be
 * neither a hologram nor deactivated.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillTargetTrapOrDoor : SkillTargetAnyUnitAndLookAt
    {
        public override LocaContext CouldPerform(Skill.SkillData data)
        {
            var unitBaseResult = base.CouldPerform(data);
            if (unitBaseResult.Valid)
                return unitBaseResult;
            if (data.Target == null || (data.Target.Cmp<Trap>() == null && data.Target.Cmp<Door>() == null))
                return Loca.casterror_invalid_target;
            if (!Combat.IsAlive(data.Target))
                return Loca.casterror_invalid_target;
            if (data.Target != null && data.Target.Has<Gimmick>())
            {
                Gimmick gim = data.Target.Cmp<Gimmick>();
                if (gim.IsHologram || gim.Deactivated)
                    return Loca.casterror_invalid_target;
            }
            return Loca.Null;
        }
    }
}
