/*
 * Blocks until a script container finishes, or continues at once if that script has finished at
 * least once before.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Scripts")]
    public class WaitForScriptToFinish : ScriptActionSingleInstruction
    {
        [Persist, NoAllowNull]
        ScriptContainer script;

        public override BrainInstruction Perform(ScriptActivity parent)
        {
            if (script.HasEverFinished) return null;
            return parent.WaitEvent(script.ScriptActivityFinishedEvent);
        }
    }
}
