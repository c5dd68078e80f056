/*
 * Abstract base for script conditions; a subclass returns true or false for a given variable
 * container.
 */
using Seltalia.Shared;
using Seltalia.Server.Scripting;

namespace Seltalia.Server.Scripting.Condition
{
    public abstract class ScriptCondition : IValidatableObject
    {
        protected ScriptCondition () {
        }

        public abstract bool CheckCondition(ScriptVariableContainer variableContainer);
    }
}
