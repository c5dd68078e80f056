/*
 * Sets a script container's Enabled flag to the persisted value; the default of true enables it,
 * and false disables it.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Scripts")]
    public class EnableScript : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        ScriptContainer script;

        [Persist]
        bool enabled = true;

        public override void Perform(ScriptActivity parent)
        {
            script.Enabled = enabled;
        }
    }
}
