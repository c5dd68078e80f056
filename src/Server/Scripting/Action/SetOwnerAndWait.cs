/*
 * Changes an entity's owner, waits twice, and then, if requested, sets the unit's focus points to
 * zero once the new owner is confirmed.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Common")]
    public class SetOwnerAndWait : ScriptActionMultiInstructions
    {
        public enum StageEn
        {
            Wait1stFrame,
            Wait2ndFrame,
            Finish,
        }

        [Persist, NoAllowNull]
        EntityVariable entity;

        [Persist]
        OwnerEn owner;

        [Persist, Description("Make the unit cost no focus points after it successfull changed owner.")]
        bool noFocusPoints;

        public override BrainInstruction Perform(ScriptActivity parent, ref object dataObj)
        {
            // First call only. A null entity ends the action at once with no wait. An entity with
            // a Brain has its owner change deferred to that brain's next frame; any other entity
            // has its owner set directly.
            if (dataObj == null )
            {
                var ent = entity.GetValue(parent);
                if (ent == null) return null;
                var brain = ent.Brain as Brain;
                if (brain != null)
                {
                    brain.SetOwnerNextFrame(owner);
                }
                else
                {
                    ent.Owner = owner;
                }
                
                dataObj = StageEn.Wait1stFrame;
            }

            
            // The stage is kept as a boxed StageEn in dataObj. Trace: call 1 requests the owner
            // change and moves Wait1stFrame to Wait2ndFrame with a wait; call 2 moves it to Finish
            // with a wait; call 3 runs the Finish check and returns null.
            switch ((StageEn)dataObj)
            {
                case StageEn.Wait1stFrame:
                case StageEn.Wait2ndFrame:
                    dataObj = (StageEn)dataObj + 1;
                    return parent.Wait();

                case StageEn.Finish:
                    var thing = entity.GetValue(parent);
                    // Focus points are cleared only when the flag is set and the entity is still
                    // valid with the requested owner, so a change that did not take effect leaves
                    // the HiringInfo untouched.
                    if (thing != null && noFocusPoints && thing.IsValid() && thing.Owner == owner)
                    {
                        var info = thing.Cmp<HiringInfo>();
                        if (info != null)
                        {
                            info.FocusPoints = 0;
                        }
                    }
                    dataObj = (StageEn)dataObj + 1;
                    break;
            }
            return null;
        }
    }
}
