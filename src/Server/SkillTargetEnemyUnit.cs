/*
 * Enemy-only targeting. After the base unit checks pass, the target must be an enemy of the
 * master, and a target with Combat must be neither ignored nor invisible.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// skill canperform checks - signals that the skill only targets enemy units.
    /// </summary>
    public class SkillTargetEnemyUnit : SkillTargetAnyUnitAndLookAt, IComponentSynch
    {
        public override LocaContext CouldPerform(Skill.SkillData data)
        {
            var unitBaseResult = base.CouldPerform(data);
            if (unitBaseResult.Valid)
                return unitBaseResult;
            if (data.Target == null || !Combat.AreEnemies(Skill.Master, data.Target))
                return Loca.casterror_invalid_target;
            // A target without Combat passes once it is known to be an enemy.
            var combat = data.Target.Combat;
            if (combat != null)
            {
                if (combat.Ignored || combat.IsInvisible)
                    return Loca.casterror_invalid_target;
            }
            return Loca.Null;
        }
    }
}
