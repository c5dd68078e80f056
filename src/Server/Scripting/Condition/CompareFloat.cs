/*
 * Reads two float variables and compares them with the operator stored in op, returning that
 * comparison as the condition result. A value of op outside the six handled operators raises an
 * assert and counts as not met.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class CompareFloat : ScriptCondition
    {
        [NoAllowNull]
        [Persist]
        private FloatVariable a;

        [Persist]
        private CompareOperator op;

        [NoAllowNull]
        [Persist]
        private FloatVariable b;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            float valA = this.a.GetValue(variableContainer);
            float valB = this.b.GetValue(variableContainer);
            switch (this.op)
            {
                case CompareOperator.equal:
                    // This is an exact comparison, so two floats reached by different arithmetic
                    // can differ in the last bit and then compare unequal.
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
                // Reached only when op holds a value that is not one of the six named operators,
                // such as an integer cast to CompareOperator; the condition then evaluates to
                // false.
                default:
                    this.Assert(false, "unknown operator: {0}", this.op);
                    return false;
            }
        }
    }
}
