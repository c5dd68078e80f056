/*
 * Fires a script trigger each time the chosen player's mission goal manager reports a goal whose
 * countdown is over, and passes that goal on. The player field selects the manager instance. Init
 * and DeInit both fetch that instance by the field, so the field must not change between them.
 */
using System.ComponentModel;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Mission Goal")]
    public class MissionGoalCountdownOver : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant]
        private OwnerEn player = OwnerEn.SinglePlayer;

        // === Methods ===

        // --- Constructor ---

        public MissionGoalCountdownOver()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            // The manager instance is looked up by player, which defaults to SinglePlayer.
            base.Init(parent);
            ManagerComponent<MissionGoalManager>.GetInstance(player).CountdownOver.Register(OnCountdownOver);
        }

        public override void DeInit()
        {
            // Unsubscribing first keeps the handler from running once base teardown has started.
            ManagerComponent<MissionGoalManager>.GetInstance(player).CountdownOver.Unregister(OnCountdownOver);

            base.DeInit();
        }

        private void OnCountdownOver(MissionGoal goal)
        {
            // The goal whose countdown ended becomes the triggering mission goal.
            var triggeringMissionGoal = new TriggeringMissionGoal(goal);
            DoTrigger(triggeringMissionGoal);
        }
    }
}
