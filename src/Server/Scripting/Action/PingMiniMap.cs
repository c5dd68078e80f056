/*
 * Script action that adds a quest ping for a location entity to the owner's mission goal manager,
 * either permanent or not. It can also raise a camera event notification on that entity.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Mission Goal")]
    public class PingMiniMap : ScriptActionImmediate
    {
        [Persist, NoAllowNull, EvilRequireComponent(typeof(Location))]
        EntityVariable location;

        [Persist, Constant]
        bool permanent;

        [Persist, Constant]
        bool throwCameraEvent;

        [Persist, Constant]
        OwnerEn owner = OwnerEn.SinglePlayer;
        
        public override void Perform (ScriptActivity parent)
        {
            var target = location.GetValue(parent);
            if (target == null) {
                parent.Fail("Trying to add a minimap ping but no location object was provided ('{0}')", location);
                return;
            }
            // An invalid entity is quietly ignored, unlike a missing one, which fails the
            // activity.
            if (!target.IsValid()) {
                return;
            }

            var missionGoalManager = ManagerComponent<MissionGoalManager>.GetInstance(owner);
            // When the owner has no manager, the ping is skipped but the camera event below can
            // still fire.
            if (missionGoalManager != null) {
                missionGoalManager.AddPing(target, PingType.Quest, permanent);
            }

            if (throwCameraEvent) {
                // A specific owner notifies only its own NotificationManager, while Neutral sends
                // the camera event to everyone through the static NotifyAll.
                if (owner != OwnerEn.Neutral) {
                    var notificationManager = ManagerComponent<NotificationManager>.GetInstance(owner);
                    if (notificationManager != null) {
                        notificationManager.Notify(NotificationType.CameraEvent, target, null, 0.0f);
                    }
                } else {
                    NotificationManager.NotifyAll(NotificationType.CameraEvent, target);
                }
            }
        }
    }
}
