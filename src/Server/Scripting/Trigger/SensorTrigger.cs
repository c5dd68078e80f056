/*
 * Fires its script with the stimulus entity when something enters and/or leaves any of the
 * configured sensor components. Entering and leaving call the same handler, so the script cannot
 * tell them apart. Invalid sensors are reported through Context.Fail and skipped in both Init and
 * DeInit.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Common")]
    public class SensorTrigger : ScriptTrigger
    {
        /// <summary>
        /// Entering fires by default, while leaving must be turned on explicitly.
        /// </summary>
        [Persist, Constant]
        bool TriggerOnEnter = true;

        [Persist, Constant]
        bool TriggerOnLeave;

        [Persist, Constant, NoAllowNull]
        PhxSensorComponent[] sensors;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            foreach (PhxSensorComponent sensor in sensors)
            {
                // Both a missing component and one without a Sensor are reported, and the loop
                // continues with the next entry.
                if (sensor == null || sensor.Sensor == null)
                {
                    Context.Fail(parent.LoggingContext, "Invalid sensor '{0}'", sensor);
                    continue;
                }

                if (TriggerOnEnter)
                    sensor.Sensor.SensorEntered.Register(OnSensorTriggered);
                if (TriggerOnLeave)
                    sensor.Sensor.SensorLeft.Register(OnSensorTriggered);
            }
        }

        public override void DeInit()
        {
            foreach (PhxSensorComponent sensor in sensors)
            {
                if (sensor == null || sensor.Sensor == null)
                {
                    Context.Fail(Parent.LoggingContext, "Invalid sensor '{0}'", sensor);
                    continue;
                }

                // These flags decide which events are unregistered, so they must match the values
                // used in Init.
                if (TriggerOnEnter)
                    sensor.Sensor.SensorEntered.Unregister(OnSensorTriggered);
                if (TriggerOnLeave)
                    sensor.Sensor.SensorLeft.Unregister(OnSensorTriggered);
            }
            base.DeInit();
        }

        private void OnSensorTriggered(PhxStimulus stimulus)
        {
            TriggeringEntity triggeringEntity = new TriggeringEntity(stimulus.Entity);
            DoTrigger(triggeringEntity);
        }

    }
}
