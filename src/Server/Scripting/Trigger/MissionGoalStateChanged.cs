/*
 * Fires a script trigger whenever any mission goal changes state, and passes that goal to the
 * script. The subscription is to an event on the MissionGoalManager type rather than on a
 * per-player instance, and there is no filter here.
 */
using System.ComponentModel;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Mission Goal")]
    public class MissionGoalStateChanged : ScriptTrigger
    {
        // === Methods ===

        // --- Constructor ---

        public MissionGoalStateChanged()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // No player filter applies, so every goal reported by this event fires the trigger.
            MissionGoalManager.MissionGoalStateChanged.Register(OnMissionGoalStateChanged);
        }

        public override void DeInit()
        {
            // Removes the handler added in Init before base teardown.
            MissionGoalManager.MissionGoalStateChanged.Unregister(OnMissionGoalStateChanged);
            base.DeInit();
        }

        private void OnMissionGoalStateChanged(MissionGoal goal)
        {
            // The changed goal is handed on as the triggering mission goal.
            var triggeringMissionGoal = new TriggeringMissionGoal(goal);
            DoTrigger(triggeringMissionGoal);
        }
    }
}
