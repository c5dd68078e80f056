/*
 * Condition that compares a mission goal's state against a constant and inverts the result when
 * equal is false. A null goal logs a failure against the container's parent and yields false.
 */
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;
using SeltaliaAsync;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Mission Goal")]
    public class CompareMissionGoalState : ScriptCondition
    {
        [PersistAttribute, NoAllowNull]
        MissionGoalVariable missionGoal;

        [PersistAttribute, Constant]
        MissionGoal.State state;

        [PersistAttribute, Constant]
        bool equal = true;

        public CompareMissionGoalState () {
            
        }

        public override bool CheckCondition (ScriptVariableContainer variableContainer) {
            Seltalia.Shared.MissionGoal missionGoal = this.missionGoal.GetValue(variableContainer);
            if (missionGoal == null) {
                LoggingBase<IComponent>.Fail(variableContainer.Parent, "No valid mission goal provided, only '{0}'", this.missionGoal);
                return false;
            }

            // With equal=false, (true ^ match) is true only when the goal's state differs from the
            // configured one.
            return !equal ^ this.missionGoal.GetValue(variableContainer).state == this.state;
        }
    }
}
