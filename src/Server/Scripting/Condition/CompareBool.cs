/*
 * Reads two boolean variables from the given variable container and reports whether they match, or
 * whether they differ when equal is false.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class CompareBool : ScriptCondition
    {
        [Persist]
        [NoAllowNull]
        private BoolVariable a;

        [Persist]
        [NoAllowNull]
        private BoolVariable b;

        /// <summary>
        /// Defaults to true, so a new condition tests for equality; setting it to false turns the
        /// test into inequality.
        /// </summary>
        [Persist]
        private bool equal = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            bool valA = this.a.GetValue(variableContainer);
            bool valB = this.b.GetValue(variableContainer);
            if (this.equal)
            {
                return valA == valB;
            }

            return valA != valB;
        }
    }
}
