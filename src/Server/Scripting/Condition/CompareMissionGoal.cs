/*
 * Resolves two mission goal variables and tests them for equality, or for inequality when equal is
 * false.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Variable")]
    public class CompareMissionGoal : ScriptCondition
    {
        [NoAllowNull]
        [Persist]
        private MissionGoalVariable a;

        [Persist]
        [NoAllowNull]
        private MissionGoalVariable b;

        [Persist]
        private bool equal = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            MissionGoal goalA = this.a.GetValue(variableContainer);
            MissionGoal goalB = this.b.GetValue(variableContainer);
            // This parses as (!equal) ^ (goalA == goalB): with equal true it returns the match,
            // and with equal false it returns its negation.
            return !this.equal ^ goalA == goalB;
        }
    }
}
