/*
 * Script action that reads the Unit component from an entity variable and adds that unit as a
 * member of a persisted selection group.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class AddUnitToSelectionGroup : ScriptActionImmediate
    {
        [Persist, NoAllowNull, EvilRequireComponent(typeof(Unit))]
        EntityVariable unit;

        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            var unitValue = unit.GetCmp<Unit>(parent);
            // A null result means the variable holds no entity with a Unit component, so the
            // action warns and leaves the group unchanged.
            if (unitValue == null)
            {
                parent.Warn("Trying to add a non-unit to a selection group");
                return;
            }

            selectionGroup.AddMember(unitValue);

        }
    }
}
