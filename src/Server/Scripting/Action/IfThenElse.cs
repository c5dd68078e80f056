/*
 * Runs one of two action lists, chosen by whether every condition holds, and can spread that work
 * over several Perform calls. The choice and the progress through the chosen list live in a Data
 * object that the caller keeps between calls.
 */
using System.ComponentModel;
using Seltalia.Server.Scripting.Condition;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class IfThenElse : ScriptActionMultiInstructions
    {
        /// <summary>
        /// Per-run state: the branch chosen on the first call, the index of the current action, and
        /// that action's own data slot.
        /// </summary>
        private class Data
        {
            public bool ConditionTrue;
            public int Index;
            public object CurrenctActionData;
        }

        [Persist, NoAllowNull]
        ScriptCondition[] conditions;

        [Persist, AllowNull]
        ScriptAction[] thenActions;

        [Persist, AllowNull]
        ScriptAction[] elseActions;

        public override BrainInstruction Perform(ScriptActivity parent, ref object dataObj)
        {
            Data data = (Data) dataObj;
            // Conditions are evaluated only on the first call, so the branch stays fixed even if a
            // condition changes while a child action waits. With an empty conditions array, the
            // then branch runs.
            if (data == null)
            {
                // first frame
                data = new Data {ConditionTrue = true};
                dataObj = data;

                for (int i = 0; i < conditions.Length; ++i)
                {
                    bool state = conditions[i].CheckCondition(parent.VariableContainer);
                    ScriptDebugger.ConditionCheckCondition(conditions[i], state, parent.VariableContainer.Parent);
                    // The conditions are joined by AND and evaluated in order; the first false one
                    // selects the else branch, and any later conditions are not checked.
                    if (!state)
                    {
                        data.ConditionTrue = false;
                        break;
                    }
                }
            }

            ScriptAction[] actionsToPerform = data.ConditionTrue ? thenActions : elseActions;
            // A null branch counts as finished at once.
            if (actionsToPerform == null) return null;

            // execute multiple actions in a Perform call
            while (data.Index < actionsToPerform.Length)
            {
                bool finished;
                // When the current child finishes, the index moves on and its data is reset so the
                // next action starts fresh. When a child returns an instruction, that instruction
                // is handed back and the same index resumes on the next call. Immediate actions
                // can therefore run back-to-back within one call, and null is returned only after
                // the index passes the last action.
                BrainInstruction instruction = parent.NextBrainInstruction(actionsToPerform[data.Index], out finished, ref data.CurrenctActionData);
                if (finished)
                {
                    ++data.Index;
                    data.CurrenctActionData = null;
                }

                if (instruction != null) return instruction;
            } 
            return null;
        }
    }
}
