/*
 * Script action that reads the Unit component from an entity variable and removes that unit from a
 * persisted selection group.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class RemoveUnitFromSelectionGroup : ScriptActionImmediate
    {
        [Persist, EvilRequireComponent(typeof(Unit)), NoAllowNull]
        EntityVariable unit;

        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            var unitValue = unit.GetCmp<Unit>(parent);
            // A variable without a Unit only produces a warning, and the group is left untouched.
            if (unitValue == null)
            {
                parent.Warn("Trying to remove a non-unit feom a selection group");
                return;
            }

            selectionGroup.RemoveMemberUnit(unitValue);

        }
    }
}
