/*
 * Writes fixed debug text to the log, either immediately or followed by a wait.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Debug")]
    public class DebugText : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        string text;

        public override void Perform(ScriptActivity parent)
        {
            LoggingBase<IComponent>.Debug(text);
        }
    }

    [Category("Debug")]
    public class DebugTextAndWait : ScriptActionSingleInstruction
    {
        [Persist, NoAllowNull]
        string text;

        [Persist, NoAllowNull]
        FloatVariable duration;

        /// <summary>
        /// Logs first, then returns the activity's wait instruction for the duration read from the
        /// variable, so the script pauses after the text appears.
        /// </summary>
        public override BrainInstruction Perform(ScriptActivity parent)
        {
            LoggingBase<IComponent>.Debug(text);
            return parent.Wait(duration.GetValue(parent));
        }
    }
}
