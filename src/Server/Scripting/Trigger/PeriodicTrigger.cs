/*
 * Fires its script, with no triggering values, on a repeating updater event. Its interval is read
 * from the duration variable once at Init, so later changes to that variable do not alter it.
 * DeInit removes the event.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Common")]
    public class PeriodicTrigger : ScriptTrigger
    {
        [Persist, Constant, NoAllowNull]
        FloatVariable duration;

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
        }
    }
}
