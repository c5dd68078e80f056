/*
 * Start activity at priority 50 that is offered only while the entity's owner is an AI player. At
 * creation it caches the Skill component of the child made from the `skill` template. Perform
 * waits on that skill with the persisted skillData, aborting it if the activity is abandoned. If
 * the skill is missing, it logs a warning and returns BrainDead.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Starts a skill when the current owner of the entity is an AI player
    /// </summary>
    public class UseSkillWhenAiControlledBrain : Activity, IActivityPerform, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable
    {
        [Persist, OwnChild, EvilRequireComponent(typeof(Skill))]
        EntityTemplate skill;

        /// <summary>
        /// Has no Persist attribute; it is resolved again in every OnEndCreate.
        /// </summary>
        Skill skillCache;

        [Persist]
        private Skill.SkillData skillData;

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            var skillEntity = Entity.Child(skill);
            // Stays null when no child matches, which sends Perform to the warning path.
            skillCache = skillEntity != null ? skillEntity.Cmp<Skill>() : null;
        }

        public BrainInstruction Perform()
        {
            if (skillCache != null)
            {
                return Wait(skillCache, skillData, Seltalia.Shared.BrainAbortAction.Abort);
            }

            Logging.Warn(this, "Skill {0} not found on {1}", skill, this);
            return BrainDead();
        }

        public bool CanBeUsedAsStartActivity
        {
            get { return Entity.Owner.IsAI(); }
        }

        public int ActivityPriority
        {
            get { return 50; }
        }
    }
}
