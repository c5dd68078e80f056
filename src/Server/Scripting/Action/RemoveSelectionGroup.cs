/*
 * Script action that destroys every non-null member of a selection group and then clears the
 * group.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class RemoveSelectionGroup : ScriptActionImmediate
    {
        [NoAllowNull, Persist]
        SelectionGroup selectionGroup;
        
        public override void Perform(ScriptActivity parent)
        {
            // The loop runs over a copied array, so any change to Members during destruction does
            // not affect it.
            foreach(var member in selectionGroup.Members.ToArray())
            {
                if(member != null)
                    World.Destroy(member);
            }
            selectionGroup.Clear();
        }
    }
}
