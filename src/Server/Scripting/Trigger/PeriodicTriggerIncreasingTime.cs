/*
 * Fires its script on a repeating updater event that starts at the duration and is lengthened by
 * increaseBy after each firing. DeInit removes the event.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Common")]
    public class PeriodicTriggerIncreasingTime : ScriptTrigger
    {
        [Persist, Constant, NoAllowNull]
        FloatVariable duration;

        [Persist, Constant, NoAllowNull]
        FloatVariable increaseBy;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            AI.Updater.AddPeriodicEvent(OnPeriodicEvent, duration.GetValue(parent.VariableContainer));
        }

        public override void DeInit()
        {
            AI.Updater.RemoveEvent(OnPeriodicEvent);
            base.DeInit();
        }

        private void OnPeriodicEvent(float timeLeft, Updater.TimedEvent timedEvent)
        {
            DoTrigger();
            // Adds increaseBy, read afresh each time, to the event's interval. With duration 10
            // and increaseBy 5 the interval goes 10, 15, 20.
            timedEvent.Interval += increaseBy.GetValue(Parent.VariableContainer);
        }
    }
}
