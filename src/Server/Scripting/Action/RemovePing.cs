/*
 * Script action that removes Quest-type pings for a location entity from the owner's mission goal
 * manager. It is the counterpart of adding a Quest ping for the same entity and owner.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Mission Goal")]
    public class RemovePing : ScriptActionImmediate
    {
        [Persist, NoAllowNull, EvilRequireComponent(typeof(Location))]
        EntityVariable location;

        [Persist, Constant]
        OwnerEn owner = OwnerEn.SinglePlayer;
        
        public override void Perform (ScriptActivity parent)
        {
            var target = location.GetValue(parent);
            if (target == null) {
                parent.Fail("Trying to remove a minimap ping but no location object was provided: {0}", location);
                return;
            }
            // An invalid target is ignored quietly; only a missing target fails the activity.
            if (!target.IsValid()) {
                return;
            }

            var missionGoalManager = ManagerComponent<MissionGoalManager>.GetInstance(owner);
            if (missionGoalManager != null) {
                missionGoalManager.RemovePingWithType(target, PingType.Quest);
            }
        }
    }
}
