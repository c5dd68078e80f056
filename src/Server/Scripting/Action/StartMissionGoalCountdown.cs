/*
 * Script action that starts a countdown of a given duration on a mission goal, through the mission
 * goal manager of the goal's player.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Mission Goal")]
    public class StartMissionGoalCountdown : ScriptActionImmediate
    {
        [NoAllowNull]
        [Persist]
        MissionGoalVariable missionGoal;
        
        [NoAllowNull]
        [Persist]
        FloatVariable duration;

        public override void Perform(ScriptActivity parent)
        {
            var goal = missionGoal.GetValue(parent);
            // A missing goal ends the action quietly.
            if (goal == null) {
                return;
            }
                      
            var player = goal.player;
            // Goals belonging to Neutral are handled by the SinglePlayer manager, while any other
            // player uses its own manager.
            if (player == OwnerEn.Neutral) {
                player = OwnerEn.SinglePlayer;
            }
            var missionGoalManager = ManagerComponent<MissionGoalManager>.GetInstance(player);
            if (missionGoalManager != null) {
                missionGoalManager.StartCountdown(goal, duration.GetValue(parent));
            }
        }
    }
}
