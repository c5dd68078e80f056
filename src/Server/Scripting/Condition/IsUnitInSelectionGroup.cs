/*
 * Checks whether the Unit component of an entity variable belongs to a selection group. With
 * isIncluded false, it checks that the unit is not a member.
 */
namespace Seltalia.Server.Scripting.Condition
{
    using System.ComponentModel;
    using Seltalia.Shared;

    [Category("Unit")]
    public class IsUnitInSelectionGroup : ScriptCondition
    {
        [Persist]
        private EntityVariable unit;

        [Persist]
        private SelectionGroup selectionGroup;

        [Persist]
        private bool isIncluded = true;

        public override bool CheckCondition(ScriptVariableContainer variableContainer)
        {
            // An unset variable is logged against the owning container and counts as not met,
            // before the group is queried.
            if (this.unit == null)
            {
                Logging.Error(variableContainer.Parent, "Unit variable not set");
                return false;
            }

            return !this.isIncluded ^ this.selectionGroup.IsMember(this.unit.GetCmp<Unit>(variableContainer));
        }
    }
}
