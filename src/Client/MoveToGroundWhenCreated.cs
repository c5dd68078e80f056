/*
 * Moves the object to the ground position for its starting position, once, on Start.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    class MoveToGroundWhenCreated : MonoBehaviour
    {
        void Start()
        {
            this.transform.position = Picking.GetGroundPosition(this.transform.position);
        }
    }
}
