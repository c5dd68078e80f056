/*
 * Reads two integer variables and compares them with the operator stored in op, returning that
 * comparison as the condition result. A value of op outside the six handled operators raises an
 * assert and counts as not met.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class CompareInt : ScriptCondition
    {
        [Persist]
        [NoAllowNull]
        private IntVariable a;

        [Persist]
        private CompareOperator op;

        [Persist]
        [NoAllowNull]
        private IntVariable b;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            int valA = this.a.GetValue(variableContainer);
            int valB = this.b.GetValue(variableContainer);
            // Operand order matters for the ordering operators. Example: with a = 3, b = 5 and op
            // less, the check is 3 < 5, so the result is true.
            switch (this.op)
            {
                case CompareOperator.equal:
                    return valA == valB;
                case CompareOperator.notEqual:
                    return valA != valB;
                case CompareOperator.less:
                    return valA < valB;
                case CompareOperator.lessEqual:
                    return valA <= valB;
                case CompareOperator.greater:
                    return valA > valB;
                case CompareOperator.greaterEqual:
                    return valA >= valB;
                // Reached only when op holds a value that is not one of the six named operators;
                // the condition then evaluates to false instead of throwing.
                default:
                    this.Assert(false, "unknown operator: {0}", this.op);
                    return false;
            }
        }
    }
}
