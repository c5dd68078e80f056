/*
 * Relays trigger enter and exit events to the door controller found among its parents. It passes
 * the parent transform of the touching collider as the unit.
 */
using UnityEngine;
using Seltalia.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{
    class DoorTriggerSender : MonoBehaviour
    {
        DoorSage_GameController sage;

        void Start()
        {
            // Looked up once, so a door controller added to a parent later is not seen.
            sage = GetComponentInParent<DoorSage_GameController>();
        }

        void OnTriggerEnter(Collider other)
        {
            if (sage == null)
            {
                // Without a door controller the event is reported through Fail and dropped.
                this.Fail("DoorTriggerSender without a DoorSage_GameController in the parent, that's not how god intended it. My parent: '{0}'. His parent: '{1}'", gameObject.transform.parent, gameObject.transform.parent == null ? null : gameObject.transform.parent.parent);
                return;
            }
            sage.OpenDoor(other.transform.parent);
        }

        void OnTriggerExit(Collider other)
        {
            if (sage == null)
            {
                this.Fail("DoorTriggerSender without a DoorSage_GameController in the parent, that's not how god intended it. My parent: '{0}'. His parent: '{1}'", gameObject.transform.parent, gameObject.transform.parent == null ? null : gameObject.transform.parent.parent);
                return;
            }
            sage.CloseDoor(other.transform.parent);
        }
    }
}
