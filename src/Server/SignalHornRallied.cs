/*
 * Briefly overrides normal rallying when a horn signals a place. Signal stores a reachable place
 * and opens a one-second window. During that window, or while already running, the activity may
 * start with priority 15. PerformAll moves toward the place if possible, waits five seconds and
 * ends. OnPop clears the place and window, so the activity cannot start again until the next
 * Signal.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    //--------------------------------------------------------------------------
    public class SignalHornRallied : ActivityFightAware, IActivityPerformAll, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable, IBrainDescription
    {
        [Persist, Hidden]
        private float rallyUntil;

        [Persist, Hidden]
        private Pos rallyPlace;

        //----------------------------------------------------------------------
        // Signals a new place to rally at
        public void Signal(Pos place)
        {
            // Unreachable places are ignored and leave any earlier signal intact. A signal at time
            // 30 allows starting until 31.
            if (Entity.IsReachable(place)) {
                rallyUntil = AI.Time + 1f;
                rallyPlace = place;
            }
        }

        //----------------------------------------------------------------------
        // Is used instead of regular rally for one second
        // Or longer if it was already used as rally
        public bool CanBeUsedAsStartActivity
        {
            // Pos.Zero marks "no signal"; once the activity is running, the window no longer
            // matters.
            get { return rallyPlace != Pos.Zero && (AI.Time < rallyUntil || Running); }
        }

        //----------------------------------------------------------------------
        public int ActivityPriority
        {
            get { return 15; }
        }

        //----------------------------------------------------------------------
        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return MoveIfPossible(rallyPlace, 3f);
            yield return Wait(5f);
        }

        //----------------------------------------------------------------------
        public override void OnPop()
        {
            base.OnPop();
            // Resetting both fields makes CanBeUsedAsStartActivity false until a new Signal.
            rallyPlace = Pos.Zero;
            rallyUntil = 0;
        }

        //----------------------------------------------------------------------
        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo()
                    {
                        ActivityType = ActivityTypeEn.FightAlerted,
                        ActivityDescription = Loca.activity_alarm
                    };
            }
        }
    }
}
