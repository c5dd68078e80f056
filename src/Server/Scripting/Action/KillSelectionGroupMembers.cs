/*
 * Script action that kills every valid member of a selection group that has a Combat component,
 * after asserting that the group itself is valid.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class KillSelectionGroupMembers : ScriptActionImmediate
    {
        [NoAllowNull, EvilRequireComponent(typeof(Combat)), Persist]
        SelectionGroup units;

        public override void Perform(ScriptActivity parent)
        {
            parent.Assert(units.IsValid(), "KillSelectionGroupMembers.units may not be invalid");
            if (!units.IsValid()) 
            {
                return;
            }
            foreach (Unit u in units.Members)
            {
                 // Invalid units and units without Combat are skipped instead of ending the loop,
                 // so the remaining members are still killed.
                 if (!u.IsValid()) 
                 {
                     continue;
                 }
                 Combat combat = u.Entity.Combat;
                 if (combat == null) 
                 {
                     continue;
                 }
                 combat.Kill();
            }
        }
    }
}
