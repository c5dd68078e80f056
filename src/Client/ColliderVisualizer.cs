/*
 * Each frame passes the attached capsule or sphere collider to DPM, with its center rotated and
 * offset into world space using this transform. Any other collider type, or no collider, draws
 * nothing.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class ColliderVisualizer : MonoBehaviour
    {
        public Color color = Color.blue;
        void Update()
        {
            // Looked up every frame; a null result fails both type checks.
            var collider = GetComponent<Collider>();

            if (collider is CapsuleCollider)
            {
                var capsule = (CapsuleCollider)collider;
                DPM.AddCapsule(transform.position + transform.rotation * capsule.center, transform.rotation, capsule.radius, capsule.height, color, 0f);
            }
            else if (collider is SphereCollider)
            {
                var sphere = (SphereCollider) collider;
                DPM.AddSphere(transform.position + transform.rotation * sphere.center, sphere.radius, color, 0f);
            }
        }
    }
}
