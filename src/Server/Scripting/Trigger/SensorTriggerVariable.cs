/*
 * Works like a sensor trigger, but the sensor is taken from an entity variable that GetSensor
 * resolves at both Init and DeInit. A sensor that cannot be resolved is reported through
 * Context.Fail; Init then returns without registering, and DeInit skips unregistering. Enter and
 * leave share one handler that passes the stimulus entity as the triggering entity.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Common")]
    public class SensorTriggerVariable : ScriptTrigger
    {
        [Persist, Constant]
        bool TriggerOnEnter = true;

        [Persist, Constant]
        bool TriggerOnLeave;

        /// <summary>
        /// The entity must carry a PhxSensorComponent with a Sensor. Because the variable is read
        /// again at DeInit, it should still name the same entity then.
        /// </summary>
        [Persist, Constant, NoAllowNull]
        EntityVariable sensor;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            PhxSensorComponent sensorComponent = GetSensor();
            if (sensorComponent == null || sensorComponent.Sensor == null)
            {
                Context.Fail(parent.LoggingContext, "Invalid sensor '{0}'", sensorComponent);
                return;
            }

            if (TriggerOnEnter)
                sensorComponent.Sensor.SensorEntered.Register(OnSensorTriggered);
            if (TriggerOnLeave)
                sensorComponent.Sensor.SensorLeft.Register(OnSensorTriggered);
        }

        public override void DeInit()
        {
            PhxSensorComponent sensorComponent = GetSensor();
            if (sensorComponent == null || sensorComponent.Sensor == null)
            {
                Context.Fail(Parent.LoggingContext, "Invalid sensor '{0}'", sensorComponent);
            }
            else
            {
                if (TriggerOnEnter)
                    sensorComponent.Sensor.SensorEntered.Unregister(OnSensorTriggered);
                if (TriggerOnLeave)
                    sensorComponent.Sensor.SensorLeft.Unregister(OnSensorTriggered);
            }
            base.DeInit();
        }

        /// <summary>
        /// Returns null when the variable resolves to no entity, and otherwise whatever Cmp yields
        /// for the sensor component. Callers null-check the result either way.
        /// </summary>
        private PhxSensorComponent GetSensor()
        {
            Entity sensorEntity = sensor.GetValue(Parent.VariableContainer);
            return sensorEntity == null ? null : sensorEntity.Cmp<PhxSensorComponent>();
        }

        private void OnSensorTriggered(PhxStimulus stimulus)
        {
            TriggeringEntity triggeringEntity = new TriggeringEntity(stimulus.Entity);
            DoTrigger(triggeringEntity);
        }
    }
}
