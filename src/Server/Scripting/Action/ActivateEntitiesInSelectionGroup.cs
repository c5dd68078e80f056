/*
 * Activates the entities of a selection group, taking the group from the variable first and
 * falling back to the constant field when the variable yields null.
 */
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    public class ActivateEntitiesInSelectionGroup : ScriptActionImmediate
    {
        [Persist, Constant]
        SelectionGroupVariable selectionGroupVariable;

        [Persist, Constant]
        [HiddenIf("SelectionGroup")]
        SelectionGroup selectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            SelectionGroup foundSelectionGroup = selectionGroupVariable.GetValue(parent);
            if (foundSelectionGroup == null) foundSelectionGroup = selectionGroup;
            foundSelectionGroup.ActivateEntities();
        }
    }
}
