/*
 * Targets the entity of the current combat target when it is valid; otherwise picks nothing.
 */
namespace Seltalia.Server
{
    public class SkillAiTargetSelectionCurrentCombatTarget : SkillAiTargetSelectionBase
    {
        protected override Entity FindBestTarget(Combat combatTarget)
        {
            if (!combatTarget.IsValid())
                return null;
            return combatTarget.Entity;
        }
    }
}
