/*
 * Condition testing whether an entity's PhxStimulus is contained in a sensor component's sensor,
 * or not contained when inside is false. An entity without a stimulus yields false in both modes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Common")]
    public class IsInsideSensor : ScriptCondition
    {
        [PersistAttribute, NoAllowNull]
        EntityVariable entity;

        [PersistAttribute, NoAllowNull]
        PhxSensorComponent sensor;

        [PersistAttribute]
        bool inside = true;

        public IsInsideSensor () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            PhxStimulus stimulus = this.entity.GetCmp<PhxStimulus>(variableContainer);
            return stimulus != null && (!this.inside ^ this.sensor.Sensor.Contains(stimulus));
        }
    }
}
