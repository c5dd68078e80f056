/*
 * Script action that calls Clear on a persisted selection group, with no checks and no per-member
 * work of its own.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class RemoveAllUnitsFromSelectionGroup : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            selectionGroup.Clear();
        }
    }
}
