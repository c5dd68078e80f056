/*
 * Script action that issues one unit order to every member of a selection group. Move orders
 * flagged for formation go through the raid leader, so each member gets a formation slot and a
 * speed factor. All other orders call Perform on each member directly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Selection Group")]
    public class GiveOrderToSelectionGroup : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        [NoAllowNull, Persist]
        IUnitOrder order;

        public override void Perform(ScriptActivity parent)
        {
            var members = selectionGroup.Members;
            var moveOrder = order as MoveOrder;

            if (moveOrder != null && moveOrder.useFormation)
            {
                // Sorting raid members by entity id hands the leader and formation lookups the
                // same order each time for the same members.
                var raidMembers = members.Select(u => u.Entity.Cmp<RaidMember>()).Where(m => m != null).OrderBy(m => m.Entity.Id).ToArray();
                var leader = RaidMember.GetLeader(raidMembers);

                if (leader == null)
                    leader = raidMembers.FirstOrDefault();
                if (leader == null)
                {
                    parent.Fail("Could not find leader of selection group {0}", selectionGroup);
                    return;
                }

                var minSpeedRel = leader.RaidMinSpeed;

                foreach (var unit in members)
                {
                    // The speed factor is the leader's raid minimum speed divided by this unit's
                    // max speed; for example, a minimum of 3 and a max speed of 6 gives 0.5.
                    moveOrder.PerformFormation(unit.Entity, RaidMember.GetFormationPosition(unit.Entity, leader, raidMembers), leader.Entity, minSpeedRel / unit.Entity.Cmp<Mover>().MaxSpeed); 
                }
            } else
            {
                foreach (var unit in members)
                {
                    order.Perform(unit.Entity, parent);
                }
            }
        }
    }
}
