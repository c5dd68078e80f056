/*
 * Script action that gives each selection group member a MoveToPositionBrain aimed at a target
 * location, adding the component where it is missing. It then asks the entity's brain to re-check.
 */
using System.ComponentModel;
using System;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    [Description("Set a position as target for an unit. This unit will keep walking to the position (when its not in combat) and stay close to the position.")]
    public class SetSelectionGroupTargetPosition : ScriptActionImmediate
    {
        [NoAllowNull, EvilRequireComponent(typeof(Unit)), Persist]
        SelectionGroup selectionGroup;

        [NoAllowNull, Persist]
        Location targetLocation;

        public override void Perform(ScriptActivity parent)
        {
            foreach(var member in selectionGroup.Members)
            {
                var memberEntity = member.Entity;
                if (memberEntity == null)
                {
                    continue;
                }
                // A null target location falls back to Pos.Zero instead of skipping the member.
                var targetPos = targetLocation != null ? targetLocation.Position : Pos.Zero;
                var brain = memberEntity.CmpOrAdd<MoveToPositionBrain>();
                brain.TargetPosition = targetPos;
                // Entities with no Brain still keep the new target position; only the re-check is
                // skipped.
                if (memberEntity.Brain != null)
                {
                    memberEntity.Brain.CheckBrain();
                }
            }
        }
        
    }
}
