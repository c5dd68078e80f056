/*
 * Script action that passes achieved and required counts for a collect mission goal to the goal
 * player's mission goal manager. It uses the SinglePlayer manager when the goal belongs to
 * Neutral.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Mission Goal")]
    public class UpdateCollectVariables : ScriptActionImmediate
    {
        [NoAllowNull, Persist]
        MissionGoalVariable missionGoal;
        
        [Persist, AllowNull]
        IntVariable achieved;
        
        [AllowNull, Persist]
        IntVariable required;

        public override void Perform (ScriptActivity parent)
        {
            var goal = missionGoal.GetValue(parent);
			if (goal == null) {
				return;
			}

			var player = goal.player;
			if (player == OwnerEn.Neutral) {
				player = OwnerEn.SinglePlayer;
			}
			var missionGoalManager = ManagerComponent<MissionGoalManager>.GetInstance(player);
            if (missionGoalManager != null) {
				// An unset variable is passed as -1; for example, with only required set to 5 the
				// call receives the goal, -1 and 5.
				var achievedAmount = achieved != null ? achieved.GetValue(parent) : -1;
				var requiredAmount = required != null ? required.GetValue(parent) : -1;
                missionGoalManager.UpdateCollectGoal(goal, achievedAmount, requiredAmount);
            }
        }
    }
}
