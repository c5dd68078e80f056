/*
 * Base for actions that return instructions over several calls and keep their state in a data slot
 * passed by reference.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    public abstract class ScriptActionMultiInstructions : ScriptAction
    {
        public abstract BrainInstruction Perform(ScriptActivity parent, ref object data);
    }
}
