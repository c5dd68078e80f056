using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    /// <summary>
    /// Base of every script action. ScriptActivity runs an action by its kind: immediate, single
    /// instruction or multi instructions.
    /// </summary>
    public abstract class ScriptAction : IValidatableObject
    {
        protected ScriptAction()
        {
        }
    }
}
