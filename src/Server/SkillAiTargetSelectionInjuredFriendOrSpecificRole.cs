/*
 * Picks the living, healable friend with the lowest health percent when it is under the threshold.
 * Otherwise it picks the least healthy raid member offering a role.
 */
using System.Linq;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionInjuredFriendOrSpecificRole : SkillAiTargetSelectionBase
    {
        [Persist]
        private float healthPercent = 75.0f;

        [Persist]
        private string roleIfNobodyHurt = "DamageDealer";

        protected override Entity FindBestTarget(Combat combatTarget)
        {
            var lowestHealth =
                AllFriends.Where(e => e.Combat.Alive && !e.Combat.Ignored && !e.Combat.PreventHealing).MinItem(e => e.Combat.HealthPercent);
            
            if (lowestHealth != null && lowestHealth.Combat.HealthPercent < healthPercent)
                return lowestHealth;

            RaidMember raidMember = Skill.Master.Cmp<RaidMember>();
            if (raidMember != null && !string.IsNullOrEmpty(roleIfNobodyHurt))
                return raidMember.WhiteboardRaid.AllOffers(roleIfNobodyHurt).MinItem(e => e.Combat.HealthPercent);

            return null;
        }
    }
}
