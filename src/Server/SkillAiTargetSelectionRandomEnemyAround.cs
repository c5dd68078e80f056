/*
 * Targets a random enemy within range that the skill would affect, drawn from all qualifying
 * combat components.
 */
using System;
using System.Linq;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionRandomEnemyAround : SkillAiTargetSelectionBase
    {
        [Persist]
        private float range;

        protected override Entity FindBestTarget(Combat combatTarget)
        {
            Combat[] canidates = BrainUtils.FindAround<Combat>(Skill.Master, range).Where(IsValidTarget).ToArray();
            // Returning early keeps RandomItem from being called on an empty array.
            if (canidates.Length == 0)
                return null;
            return canidates.RandomItem().Entity;
        }

        /// <summary>
        /// Same rules as the nearest-enemy selector: the candidate must be valid, an enemy of the
        /// master, and affected by the skill.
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
