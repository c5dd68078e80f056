/*
 * Checks whether the entity in a unit variable has a UnitType component that reports the
 * configured type. When equal is false, the test is inverted.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Unit")]
    public class HasUnitType : ScriptCondition
    {
        [Persist]
        private EntityVariable unit;

        [Persist]
        private string type;

        [Persist]
        private bool equal = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            // A missing variable is logged against the owning container and counts as not met.
            if (this.unit == null)
            {
                Logging.Error(variableContainer.Parent, "Unit variable not set");
                return false;
            }

            var unitType = this.unit.GetCmp<UnitType>(variableContainer);
            // ^ binds tighter than &&, so an entity without a UnitType component yields false even
            // when equal is false.
            return unitType != null && !this.equal ^ unitType.HasType(this.type);
        }
    }
}
