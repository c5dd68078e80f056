/*
 * Base for actions that do their work within the call and return no instruction.
 */
namespace Seltalia.Server.Scripting.Action
{
    public abstract class ScriptActionImmediate : ScriptAction
    {
        public abstract void Perform(ScriptActivity parent);
    }
}
