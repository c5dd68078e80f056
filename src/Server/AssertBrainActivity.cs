/*
 * When creation finishes, schedules a timed event on the AI updater that fires OnTrigger after
 * AfterSeconds, one second by default; Target and AfterSeconds are persisted.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Updater;

namespace Seltalia.Server
{
    public class AssertBrainActivity : IComponent, IComponentCreationCallback, IValidatableObject
    {
        public Entity Entity { get; private set; }

        [Persist]
        public Activity Target;

        [Persist]
        public float AfterSeconds = 1;

        public void OnEndCreate(bool isNewCreated)
        {
            AI.Updater.AddTimedEvent(OnTrigger, AfterSeconds);
        }

        private void OnTrigger(float timeLeft, TimedEvent timedEvent)
        {

        }
    }
}
