/*
 * Pauses the script by returning the activity's wait instruction for a duration read from a float
 * variable.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class Wait : ScriptActionSingleInstruction
    {
        [Persist, NoAllowNull]
        FloatVariable duration;

        public override BrainInstruction Perform(ScriptActivity parent)
        {
            return parent.Wait(duration.GetValue(parent));
        }
    }
}
