/*
 * Picks the dead, revivable, non-ignored friend with the highest MaxHealth.
 */
using System.Linq;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionDeadFriendWithMostMaxHealth : SkillAiTargetSelectionBase
    {
        protected override Entity FindBestTarget(Combat combatTarget)
        {
            // Negating turns the minimum into the largest: 200 becomes -200 and beats the -150 of
            // a 150 friend.
            return AllFriends.Where(e => !e.Combat.Alive && !e.Combat.Ignored && !e.Combat.PreventRevive).MinItem(e => -e.Combat.MaxHealth);
        }
    }
}
