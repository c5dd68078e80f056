/*
 * Base for actions that return one brain instruction from a single Perform call.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    public abstract class ScriptActionSingleInstruction : ScriptAction
    {
        public abstract BrainInstruction Perform(ScriptActivity parent);
    }
}
