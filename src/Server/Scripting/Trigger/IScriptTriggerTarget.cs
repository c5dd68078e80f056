/*
 * Receiver of script triggers: takes the trigger's variables, owns a variable container, and names
 * a component for logging.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger{
	public interface IScriptTriggerTarget : IValidatableObject
    {
        ScriptVariableContainer VariableContainer { get; }

        void DoTrigger(IScriptVariable[] triggerVariables);

        IComponent LoggingContext { get; }
    }
}
