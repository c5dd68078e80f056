/*
 * Base for AI target pickers: FindBestData wraps the entity from FindBestTarget into SkillData, or
 * returns null when none is found. Subclasses override FindBestTarget for entity targets, or
 * FindBestData directly for positions, and can draw on AllFriends of the skill's master.
 */
using System;
using System.Collections.Generic;
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Once]
    public abstract class SkillAiTargetSelectionBase : ISkillAiTargetSelection, IComponent, IValidatableObject
    {
        [NonSerialized]
        internal Skill Skill;

        public Entity Entity { get; private set; }

        public virtual Skill.SkillData FindBestData(Combat combatTarget)
        {
            Entity best = FindBestTarget(combatTarget);
            if (best != null)
                return Skill.SkillData.FromTarget(best);
            return null;
        }

        protected virtual Entity FindBestTarget(Combat combatTarget)
        {
            return null;
        }

        protected IEnumerable<Entity> AllFriends
        {
            get { return BrainUtils.GetAllFriends(Skill.Master); }
        }
    }
}
