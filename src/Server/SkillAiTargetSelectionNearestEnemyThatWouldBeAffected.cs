/*
 * Targets the nearest enemy within range that the skill would affect; returns no target when none
 * qualifies.
 */
using System.Linq;
using UnityEngine;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionNearestEnemyThatWouldBeAffected : SkillAiTargetSelectionBase
    {
        /// <summary>
        /// Left unset, this float stays 0.
        /// </summary>
        [Persist]
        private float range;

        protected override Entity FindBestTarget(Combat combatTarget)
        {
            Combat nearest = BrainUtils.FindNearest(Skill.Master, BrainUtils.FindAround<Combat>(Skill.Master, range).Where(IsValidTarget), true);
            if (nearest != null)
                return nearest.Entity;
            return null;
        }

        /// <summary>
        /// A candidate must be a valid combat that Combat.AreEnemies pairs against the master and
        /// that Skill.IsAffected accepts.
        /// </summary>
        private bool IsValidTarget(Combat c)
        {
            if (!c.IsValid())
                return false;
            if (!Combat.AreEnemies(Skill.Master, c.Entity))
                return false;
            if (!Skill.IsAffected(c.Entity))
                return false;

            return true;
        }
    }
}
