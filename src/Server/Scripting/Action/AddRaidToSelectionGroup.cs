/*
 * Script action that resolves a raid variable in the running activity and adds that raid to a
 * persisted selection group. The add is skipped when either the group or the resolved raid reports
 * invalid.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class AddRaidToSelectionGroup : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        [Persist, NoAllowNull]
        RaidVariable raid;
        public override void Perform(ScriptActivity parent)
        {
            parent.Assert(selectionGroup != null, "SelectionGroup is null");
            parent.Assert(raid != null, "Raid is null");
            // Returns before GetValue so a null raid variable is never dereferenced.
            if (raid == null)
                return;

            var raidVal = raid.GetValue(parent);
            if (!selectionGroup.IsValid() || !raidVal.IsValid())
                return;

            selectionGroup.AddRaid(raidVal);

        }
    }
}
