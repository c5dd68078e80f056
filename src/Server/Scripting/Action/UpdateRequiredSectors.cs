using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Mission Goal")]
    public class UpdateRequiredSectors : ScriptActionImmediate
    {
        [NoAllowNull, Persist]
        MissionGoalVariable missionGoal;
        
        [Persist, AllowNull]
        IntVariable required;

        public override void Perform (ScriptActivity parent)
        {
            var goal = missionGoal.GetValue(parent);
			if (goal == null) {
				return;
			}

			// Neutral goals fall back to the single-player manager.
			var player = goal.player;
			if (player == OwnerEn.Neutral) {
				player = OwnerEn.SinglePlayer;
			}
			var missionGoalManager = ManagerComponent<MissionGoalManager>.GetInstance(player);
            if (missionGoalManager != null) {
				var requiredAmount = required != null ? required.GetValue(parent) : -1;
                // The achieved count is always passed as -1, so the manager recounts the owned
                // sectors; a null required variable also passes -1 and keeps the required number.
                missionGoalManager.UpdateSectorGoal(goal, -1, requiredAmount);
            }
        }
    }
}
