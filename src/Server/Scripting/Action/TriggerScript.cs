/*
 * Triggers another script container with no trigger variables. It first asserts that the target
 * script is enabled, naming this activity's parent in the message.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Scripts")]
    public class TriggerScript : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        ScriptContainer script;

        public override void Perform(ScriptActivity parent)
        {
            parent.Assert(script.Enabled, "Tried to trigger disabled script {0} from {1}", script, parent.Parent);
            script.DoTrigger(null);
        }
    }
}
