/*
 * Blocks the script until a given activity raises its ScriptActivityFinished event. The activity
 * is supplied through the constructor.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Scripts")]
    public class WaitForActivityToFinish : ScriptActionSingleInstruction
    {
        [Persist, NoAllowNull]
        ScriptActivity activity;

        public WaitForActivityToFinish(ScriptActivity activity)
        {
            this.activity = activity;
        }

        public override BrainInstruction Perform(ScriptActivity parent)
        {
            // When the activity is null or no longer valid, null is returned, so the script
            // continues without waiting.
            if (activity != null && activity.IsValid())
            {
                return parent.WaitEvent(activity.ScriptActivityFinished);
            }
            else
            {
                return null;
            }
        }
    }
}
