/*
 * Mirrors a door's synced state onto its DoorSage_GameController and plays lock, unlock and smash
 * sounds on transitions. The controller is looked up at wake-up, again once the asset link spawns
 * its instance, and lazily in OnAfterPropertySynch. At wake-up and on asset link creation it is
 * given the owner from OwnerClient. After every property sync, the lock mode and deactivated flag
 * are pushed to it while the door is alive. The deactivated count also toggles the Selectable's
 * collider.
 */
using SeltaliaAsync.Evil;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [RPCTarget]
    public class DoorClient : EvilBehaviour, IAssetLinkCallbacks, ISynchDataUpdate
    {
        private DoorSage_GameController controller;

        [SynchFromAttribute(0xC651)]
        private DoorStateEn state;

        [SynchFromAttribute(0xE153)]
        private bool alive;

        [SynchFromAttribute(0x7BAA)]
        private bool isHologram = false;

        [SynchFromAttribute(0xBC11)]
        private int deactivated = 0;
        /// <summary>
        /// The synced value is a count; any positive value means deactivated.
        /// </summary>
        private bool isDeactivated { get { return deactivated > 0; } }

        void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
        {
            // The spawned asset may hold a controller that did not exist at wake-up, so it
            // replaces the earlier lookup.
            controller = instance.GetComponentInChildren<DoorSage_GameController>();
            if (controller != null)
            {
                controller.openForOwner = OwnerClient.Get(this);
            }
        }

        [SynchFrom(0xC651)]
        void StateChanged(DoorStateEn oldValue, DoorStateEn newValue)
        {
            // Only real transitions play sounds: Locked plays the lock sound, Open plays the
            // unlock sound, and other states play nothing.
            if (oldValue != newValue)
            {
                if (newValue == DoorStateEn.Locked)
                {
                    SoundManager.PlaySound(gameObject, "door_lock");
                }
                else if (newValue == DoorStateEn.Open)
                {
                    SoundManager.PlaySound(gameObject, "door_unlock");
                }
            }
        }

        [SynchFrom(0xE153)]
        void AliveChanged(bool oldValue, bool newValue)
        {
            // Only a change from true to false counts as the door being smashed.
            if (oldValue && !newValue)
            {
                SoundManager.PlaySound(gameObject, "door_smashed");
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            controller = GetComponentInChildren<DoorSage_GameController>();
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            if (controller != null)
            {
                controller.openForOwner = OwnerClient.Get(this);
            }
            // Apply the initial synced values once here. The collider is only touched at start
            // when the door is already deactivated.
            OnAfterPropertySynch();
            if (isDeactivated)
            {
                OnIsDeactivatedChanged();
            }
        }

        public void OnAfterPropertySynch()
        {
            if (controller == null)
            {
                controller = GetComponentInChildren<DoorSage_GameController>();
            }
            if (alive && controller != null)
            {
                // Holograms and any state other than Locked open for everyone, while a real Locked
                // door blocks only units in their home region. Dead doors keep whatever the
                // controller last had.
                controller.Locked = state != DoorStateEn.Locked || isHologram ? LockedEn.Unlocked : LockedEn.LockedForUnitsInHomeRegion;
                controller.Deactivated = isDeactivated;
            }
        }

        [SynchFrom(0xBC11)]
        void OnIsDeactivatedChanged()
        {
            var selectable = GetComponent<Selectable>();
            if (selectable != null)
                selectable.EnableCollider(!isDeactivated);
        }
    }
}
