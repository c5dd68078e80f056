/*
 * Fires a script trigger each time the chosen player's mission goal manager reports a goal as
 * achieved, and hands that goal to the script. The player field selects which manager instance is
 * used. Init and DeInit each look that instance up anew, so the field must hold the same value for
 * both calls.
 */
using System.ComponentModel;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Mission Goal")]
    public class MissionGoalAchieved : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn player = OwnerEn.SinglePlayer;

        // === Methods ===

        // --- Constructor ---

        public MissionGoalAchieved()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            // Base initialisation runs before the manager subscription.
            base.Init(parent);

            // With the default player value this subscribes to the SinglePlayer manager instance.
            ManagerComponent<MissionGoalManager>.GetInstance(player).GoalAchieved.Register(OnGoalAchieved);
        }

        public override void DeInit()
        {
            // The same player lookup as in Init is needed to remove the handler from the right
            // instance.
            ManagerComponent<MissionGoalManager>.GetInstance(player).GoalAchieved.Unregister(OnGoalAchieved);

            base.DeInit();
        }

        private void OnGoalAchieved(MissionGoal goal)
        {
            // The achieved goal is wrapped as the triggering mission goal for the script.
            var triggeringMissionGoal = new TriggeringMissionGoal(goal);
            DoTrigger(triggeringMissionGoal);
        }
    }
}
