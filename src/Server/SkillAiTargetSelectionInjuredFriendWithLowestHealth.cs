/*
 * Picks the friend with the lowest score, optionally including the master, where score is health
 * percent lowered by 100 for an injured unit of the preferred type. Candidates must be alive, not
 * ignored and healable, and must not carry the excluded buff.
 */
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionInjuredFriendWithLowestHealth : SkillAiTargetSelectionBase
    {
        [UnitType]
        [Persist]
        private string preferUnitType;

        [Persist]
        private bool allowSelf;

        [Persist]
        [EvilRequireComponent(typeof(Buff))]
        private EntityTemplate withoutBuff;

        protected override Entity FindBestTarget(Combat combatTarget)
        {
            var allfriends = AllFriends;

            if (allowSelf)
                allfriends = allfriends.Concat(Skill.Master);
        
            Entity best = allfriends.Where(ValidTarget).MinItem(GetScore);

            // The lowest score can still belong to a full-health unit, so anything at 100 percent
            // or more yields no target.
            if (best != null && best.Combat.HealthPercent < 100)
                return best;
            return null;
        }

        private bool ValidTarget(Entity e)
        {
            Combat c = e.Combat;

            if (c == null)
                return false;
            if (!c.Alive)
                return false;
            if (c.Ignored)
                return false;
            if (c.PreventHealing)
                return false;

            if (withoutBuff != null)
            {
                BuffManager buffManager = e.Cmp<BuffManager>();
                if (buffManager != null)
                {
                    foreach (Buff b in buffManager.CurrentAppliedBuffs)
                    {
                        // Any currently applied buff whose template equals the excluded one rules
                        // the unit out.
                        if (b.Entity.TemplateNonScene == withoutBuff)
                            return false;
                    }
                }
            }

            return true;
        }

        private float GetScore(Entity e)
        {
            float score = e.Combat.HealthPercent;
            if (!string.IsNullOrEmpty(preferUnitType) && UnitType.HasType(e, preferUnitType) && e.Combat.HealthPercent < 100)
                score -= 100f;

            return score;
        }
    }
}
