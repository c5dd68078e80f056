/*
 * Each frame, turns the object to face along the main camera's forward direction, first zeroing
 * its x or y component when that axis is chosen.
 */
using UnityEngine;

namespace Seltalia.Client {
    public class RotateTowardsCamera : MonoBehaviour {
        public Axis rotationAxis;

        public enum Axis {
            X, Y, XY
        }

        private void Update () {
            Vector3 forward = GodsCamera.mainCamera.transform.forward;
            if (rotationAxis == Axis.X) {
                forward.x = 0;
            }
            else if (rotationAxis == Axis.Y) {
                forward.y = 0;
            }
            transform.forward = forward;
        }
    }
}
