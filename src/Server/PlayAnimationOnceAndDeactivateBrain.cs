using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    ///     Brain designed as a start activity that plays an animation once and then deactivates itself. Useful for Spawn
    ///     animations for example
    /// </summary>
    class PlayAnimationOnceAndDeactivateBrain : Activity, IActivityPerform, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable
    {
        [SpecialAnimationName, Persist]
        string animation;

        [Persist, Hidden]
        bool played;

        /// <summary>
        ///     Should the user's combat be ignored while the animation is playing ?
        /// </summary>
        [Persist]
        bool combatIgnoredWhilePlaying = true;


        [Persist, Hidden] bool wasIgnored;

        public bool CanBeUsedAsStartActivity
        {
        	get
        	{
        		return !played;
        	}
        }

        public int ActivityPriority
        {
            get { return 120; }
        }

        /// <summary>
        /// Combat ignoring is counted, so wasIgnored records whether this activity added an
        /// increment that OnPop must remove.
        /// </summary>
        public override void OnPush()
        {
            base.OnPush();
            if (combatIgnoredWhilePlaying)
            {
                Entity.Combat.Ignored.Increment();
                wasIgnored = true;
            }

            Entity.ServerAnimation.SetSpecialAnimation(animation, once: true);
        }

        public BrainInstruction Perform()
        {
            // The second Perform call comes after the wait for the animation length has finished,
            // so the activity stops.
            if (played)
                return Stop();

            played = true;
            // Waits exactly one play of the special animation, because it was set with noLoop.
            return Wait(Entity.ServerAnimation.GetAnimationInfo("special", animation).Length);
        }

        public override void OnPop()
        {
            base.OnPop();

            Entity.ServerAnimation.SpecialAnimation = null;
            // Clears the start activity only if it still points at this brain, so it is not chosen
            // again after the one play.
            if (Entity.Brain.StartActivity == GetType())
            {
                Entity.Brain.StartActivity = null;
                Entity.Brain.StartActivityParam = null;
            }

            // Decrements only when OnPush incremented, keeping the Ignored counter balanced.
            if (wasIgnored)
                Entity.Combat.Ignored.Decrement();
        }
    }
}
