/*
 * Base for unit targeting. CouldPerform rejects a missing target, and also a dead target unless
 * the skill has SkillTargetsDeadOrAliveUnits. While preparing, two thoughts watch the target: one
 * stops the skill when the target becomes invalid, and one reacts to its death. Starting the
 * effect, ending, or a new preparing start disposes both thoughts, so once the effect begins, the
 * target's death or invalidity no longer stops the skill.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public abstract class SkillTargetUnitBase : SkillTargeting, ISkillCouldPerform
    {
        /// <summary>
        /// Persisted so that the thought can be disposed later; it is null when no thought is
        /// active.
        /// </summary>
        [Hidden, Persist]
        private Thought targetDiedThought;
        [Hidden, Persist]
        private Thought targetInvalidThought;

        public virtual LocaContext CouldPerform(Skill.SkillData data)
        {
            if (!CheckCastOnDeadUnits(data))
                return Loca.casterror_invalid_target;
            return Loca.Null;
        }

        /// <summary>
        /// Do not allow dead units to be targeted if it's not explicitly wanted.
        /// </summary>
        private bool CheckCastOnDeadUnits(Skill.SkillData param)
        {
            if (param.Target == null)
                return false;
            // A target without Combat counts as alive here.
            if (!Entity.Has<SkillTargetsDeadOrAliveUnits>() && param.Target.Combat != null && !param.Target.Combat.Alive)
                return false;
            return true;
        }

        public override void OnStartPreparing()
        {
            // Disposes the thoughts from an earlier preparation before new ones are created.
            CleanupThoughts();
            if (Skill.Data.Target.IsValid())
            {
                if (Skill.Data.Target.Combat != null && !Entity.Has<SkillTargetsDeadOrAliveUnits>())
                {
                    // Registered only when the target has Combat and dead targets are not allowed.
                    targetDiedThought = Skill.Thought.WhenEvent<Combat.DiedFn, Combat, Combat>(Skill.Data.Target.Combat.Died).Do(StopIfInEffect);
                }
                targetInvalidThought = Skill.Thought.StopWhenInvalid(Skill.Data.Target);
            }
        }

        private BrainInstruction StopIfInEffect()
        {
            // Disposes both thoughts, so the first death ends all watching of the target.
            CleanupThoughts();
            Log("StopIfInEffect - stage: " + Skill.Stage);
            // The skill stops while it has not reached the effect yet; from then on, target death
            // or invalidity no longer stops it.
            if (Skill.Stage < SkillStage.Effect)
            {
                return Skill.Stop();
            }
            return null;
        }

        public override void OnStartEffect()
        {
            CleanupThoughts();
        }

        private void CleanupThoughts()
        {
            if (targetDiedThought != null)
            {
                targetDiedThought.Dispose();
            }
            targetDiedThought = null;

            if (targetInvalidThought != null)
            {
                targetInvalidThought.Dispose();
            }
            targetInvalidThought = null;
        }

        public override void OnEnd()
        {
            CleanupThoughts();
        }
    }
}
