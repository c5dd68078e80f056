/*
 * Script action that sets the focus point cost to zero on the HiringInfo of each selection group
 * member. Null members and members without HiringInfo are skipped.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Description("All units in the selection group will cost no focus points anymore."), Category("Selection Group")]
    public class NoFocusPointsGroup : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        SelectionGroup targetUnits;

        public override void Perform(ScriptActivity parent)
        {
            foreach (var unit in targetUnits.Members) {
                var hiringInfo = unit == null ? null : unit.Entity.Cmp<HiringInfo>();
                if(hiringInfo != null) {
                    hiringInfo.FocusPoints = 0;
                    
                }
            }
        }
    }
}
