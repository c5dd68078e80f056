/*
 * Hands an entity over to another owner while it stays inside an aura, and gives it back after it
 * leaves. Setting InsideAura cancels any pending switch, then schedules either the takeover after
 * `timeWhenEnter` seconds or the return after `timeWhenLeave` seconds. The takeover saves the
 * current owner in `originalPlayer`. Both switches make the brain re-evaluate through CheckBrain.
 * The brain offers itself as a start activity, at priority 200, only while control is active.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class DemonCrystalControlledBrain : IdleReturnToPositionNoStart, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable
    {
        [Hidden, Persist]
        OwnerEn originalPlayer;

        [Persist, Hidden] bool insideAura = false;
        /// <summary>
        /// True between StartDemonControl and EndDemonControl; it decides which of the two timers
        /// the setter schedules.
        /// </summary>
        [Persist, Hidden] bool currentlyControlled = false;

        [Buffable, Persist]
        float timeWhenEnter = 5;

        [Buffable, Persist]
        float timeWhenLeave = 3;

        [Buffable, Persist]
        OwnerEn player = OwnerEn.AIPlayer5;

        [Buffable]
        public bool InsideAura
        {
            get { return insideAura; }
            set
            {
                insideAura = value;

                // Entities without a brain are refused, because CheckBrain is called on the brain
                // after every owner switch.
                if (CurrentBrain == null)
                {
                    Logging.Fail(this, "DemonCrystalControlledBrain is being applied on this brainless entity. Denied, you probably don't want to convert spawners and stuff ... fix the targeted/affected units! Or, most likely, deprecate the useless Unit component already.");
                    return;
                }

                // Cancelling both events restarts the countdown on every change: entering then
                // leaving within 5 seconds cancels the takeover, and since nothing was controlled
                // yet, no return is scheduled.
                AI.Updater.RemoveEvent(StartDemonControl);
                AI.Updater.RemoveEvent(EndDemonControl);

                // When the original owner already is the controlling player, a switch would change
                // nothing, so no timer is scheduled.
                if (Entity.Owner == originalPlayer && originalPlayer == player)
                    return;

                if (value && !currentlyControlled)
                    AI.Updater.AddTimedEvent(StartDemonControl, timeWhenEnter);
                else if (!value && currentlyControlled) 
                    AI.Updater.AddTimedEvent(EndDemonControl, timeWhenLeave);

            }
        }

        void EndDemonControl(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            currentlyControlled = false;
            Entity.Owner = originalPlayer;
            CurrentBrain.CheckBrain();
        }

        void StartDemonControl(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            currentlyControlled = true;
            // Saves whoever owns the entity at takeover time, so the return restores that owner.
            originalPlayer = Entity.Owner;
            Entity.Owner = player;
            CurrentBrain.CheckBrain();
        }

        public int ActivityPriority
        {
            get { return 200; }
        }

        public bool CanBeUsedAsStartActivity
        {
            get { return currentlyControlled; }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            // Seeds the original owner at creation, so the setter's comparison has a value before
            // any takeover.
            if (isNewCreated)
                originalPlayer = Entity.Owner;
        }
    }
}
