/*
 * Script action that asks a persisted selection group to destroy all of its members, with no
 * checks on the group or its members first.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class DestroySelectionGroupMembers : ScriptActionImmediate
    {
        [NoAllowNull, Persist]
        SelectionGroup selectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            selectionGroup.DestroyAllMembers();
        }
    }
}
