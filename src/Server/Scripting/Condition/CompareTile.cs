/*
 * Resolves two tile variables and tests them for equality, or for inequality when equal is false.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class CompareTile : ScriptCondition
    {
        [NoAllowNull]
        [Persist]
        private TileVariable a;

        [NoAllowNull]
        [Persist]
        private TileVariable b;

        [Persist]
        private bool equal = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            SeltaliaAsync.Evil.Tile tileA = this.a.GetValue(variableContainer);
            SeltaliaAsync.Evil.Tile tileB = this.b.GetValue(variableContainer);
            // This parses as (!equal) ^ (tileA == tileB): with equal true it returns the match,
            // and with equal false it returns its negation.
            return !this.equal ^ tileA == tileB;
        }
    }
}
