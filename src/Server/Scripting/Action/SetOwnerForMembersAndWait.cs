/*
 * Multi-step script action that hands a selection group to a new owner, waits two frames, and then
 * can zero the focus point cost of members that now have that owner. Progress is kept in the
 * dataObj reference passed back on each call, which holds a StageEn value.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class SetOwnerForMembersAndWait : ScriptActionMultiInstructions
    {
        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        [Persist]
        OwnerEn owner;

        [Description("Make all units cost no focus points after successfull changing owners."), Persist]
        bool noFocusPoints;

        public enum StageEn : int
        {
            Wait1stFrame,
            Wait2ndFrame,
            Finish,
        }

        public override BrainInstruction Perform(ScriptActivity parent, ref object dataObj)
        {
            // A null dataObj marks the first call, so the owner change happens once and the stage
            // starts at Wait1stFrame.
            if (dataObj == null)
            {
                selectionGroup.ChangeOwner(owner);
                dataObj = StageEn.Wait1stFrame;
            }
            switch ((StageEn)dataObj)
            {
                case StageEn.Wait1stFrame:
                case StageEn.Wait2ndFrame:
                    // Advances the stage and waits: Wait1stFrame becomes Wait2ndFrame on the first
                    // pass and Finish on the second.
                    dataObj = (StageEn)dataObj + 1;
                    return parent.Wait();
                case StageEn.Finish:
                    //set focus point to zero
                    if(noFocusPoints) {
                        foreach(var unit in selectionGroup.Members) 
                        {
                            // The owner check leaves out members whose ownership is not the
                            // requested owner.
                            if(unit.IsValid() && unit.Entity.Owner == owner)
                            {
                                var unitInfo = unit.Entity.Cmp<HiringInfo>();
                                if(unitInfo != null)
                                {
                                    unitInfo.FocusPoints = 0;
                                }
                            }
                        }

                    }
                    dataObj = (StageEn)dataObj + 1;
                    break;
            }
            return null;
        }
    }
}
