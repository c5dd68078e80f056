/*
 * Attaches a spring joint to a mana ball using the serialized distance, spring and damper values,
 * and removes it again on request.
 */
using UnityEngine;

namespace Seltalia.Client
{
    public class ManaBallClient : EvilBehaviour
    {
        private SpringJoint joint;

        [SerializeField]
        private float JointMinDistance = 0.25f;
        [SerializeField]
        private float JointMaxDistance = 0.5f;
        [SerializeField]
        private float JointSpringValue = 10;
        [SerializeField]
        private float JointDampValue = 5;

        public void EnableSpring()
        {
            joint = gameObject.AddComponent<SpringJoint>();
            joint.minDistance = JointMinDistance;
            joint.maxDistance = JointMaxDistance;
            joint.spring = JointSpringValue;
            joint.damper = JointDampValue;
        }

        public void DisableSpring()
        {
            // Asserts when called before EnableSpring, but the null check still skips Destroy when
            // there is no joint.
            Assert(joint != null, "Cannot disable spring, it has not been enabled.");
            if (joint != null)
                Destroy(joint);
        }
    }
}
