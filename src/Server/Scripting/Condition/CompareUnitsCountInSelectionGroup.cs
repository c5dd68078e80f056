/*
 * Counts the members of a selection group and compares that count with an integer variable using
 * the operator stored in op. By default dead members are left out of the count. A value of op
 * outside the six handled operators raises an assert and counts as not met.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Unit")]
    public class CompareUnitsCountInSelectionGroup : ScriptCondition
    {
        [Persist]
        [NoAllowNull]
        private SelectionGroup selectionGroup;

        [Persist]
        private CompareOperator op;

        [Persist]
        [NoAllowNull]
        private IntVariable value;

        /// <summary>
        /// Defaults to true, so only living members count; set it to false to count every member
        /// regardless of state.
        /// </summary>
        [Persist]
        private bool onlyAliveOnes = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            int cnt = 0;
            foreach (var unit in this.selectionGroup.Members)
            {
                // A member is skipped only when its Combat component reports it dead; the value of
                // the variable plays no part in this loop.
                if (this.onlyAliveOnes && unit.Entity.Cmp<Combat>().IsDead())
                {
                    continue;
                }

                ++cnt; 
            }

            // The variable is read after counting. Example: a group of 5 with 2 dead members,
            // onlyAliveOnes true, op greaterEqual and a value of 3 gives cnt = 3, so 3 >= 3
            // returns true.
            var val = this.value.GetValue(variableContainer);
            switch (this.op)
            {
                case CompareOperator.equal:
                    return cnt == val; 
                case CompareOperator.notEqual:
                    return cnt != val; 
                case CompareOperator.less:
                    return cnt < val; 
                case CompareOperator.lessEqual:
                    return cnt <= val; 
                case CompareOperator.greater:
                    return cnt > val; 
                case CompareOperator.greaterEqual:
                    return cnt >= val; 
                // Reached only when op holds a value outside the six named operators; the
                // condition then evaluates to false.
                default:
                    this.Assert(false, "unknown operator: {0}", this.op);
                    return false; 
            }
        }
    }
}
