/*
 * Resolves two entity variables from the given container and tests them for equality, or for
 * inequality when equal is false.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class CompareEntity : ScriptCondition
    {
        [NoAllowNull]
        [Persist]
        private EntityVariable a;

        [Persist]
        [NoAllowNull]
        private EntityVariable b;

        [Persist]
        private bool equal = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            Entity entityA = this.a.GetValue(variableContainer);
            Entity entityB = this.b.GetValue(variableContainer);

            // == binds tighter than ^, so this is (!equal) ^ (entityA == entityB): with equal true
            // it returns the match, and with equal false it returns its negation.
            return !this.equal ^ entityA == entityB;
        }
    }
}
