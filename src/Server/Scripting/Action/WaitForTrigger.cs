/*
 * Suspends the activity until one of its triggers fires while all conditions hold. Perform stores
 * the parent, registers itself as target with each trigger, sets up a thought that resumes on the
 * next frame, and returns BrainDead. Each trigger then calls DoTrigger, which briefly installs the
 * trigger's variables, checks the conditions, and resumes only when every one passes.
 */
using System.ComponentModel;
using Seltalia.Server.Scripting.Condition;
using Seltalia.Server.Scripting.Trigger;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class WaitForTrigger : ScriptActionSingleInstruction, IScriptTriggerTarget, IValidatableObject
    {
        [Persist, NoAllowNull]
        ScriptTrigger[] triggers;

        [Persist, NoAllowNull]
        ScriptCondition[] conditions;

        /// <summary>
        /// Set by Perform. VariableContainer, LoggingContext and DoTrigger all read it, so triggers
        /// are initialised only after it is assigned.
        /// </summary>
        ScriptActivity Parent;
        Thought resumeActivity;

        public ScriptVariableContainer VariableContainer
        {
            get { return Parent.VariableContainer; }
        }

        public IComponent LoggingContext
        {
            get { return Parent; }
        }

        public override BrainInstruction Perform(ScriptActivity parent)
        {
            Parent = parent;

            foreach (ScriptTrigger trigger in triggers)
            {
                trigger.Init(this);
            }

            // The activity stays dead until resumeActivity.Trigger() is called from DoTrigger.
            resumeActivity = Parent.Thought.WhenTriggered().Do(BrainInstruction.NextFrame);
            return parent.BrainDead();
        }

        public void DoTrigger(IScriptVariable[] triggerVariables)
        {
            IScriptVariable[] oldVariables = Parent.VariableContainer.GetTriggerVariablesCopy();
            // The trigger's variables are visible to the conditions only during this check; the
            // previous set is put back in both the failing and the passing path.
            Parent.VariableContainer.SetTriggerVariables(triggerVariables);

            // The conditions are joined by AND and the first false one stops the check. With an
            // empty conditions array, every trigger resumes the activity.
            foreach (ScriptCondition condition in conditions)
            {
                bool state = condition.CheckCondition(Parent.VariableContainer);
                ScriptDebugger.ConditionCheckCondition(condition, state, VariableContainer.Parent);
                // On a failed condition the old variables are put back before it returns.
                if (!state)
                {
                    Parent.VariableContainer.SetTriggerVariables(oldVariables);
                    return;
                }
            }

            // restore variables
            Parent.VariableContainer.SetTriggerVariables(oldVariables);

            resumeActivity.Trigger();
        }
    }
}
