/*
 * Lets someone in the editor slap a character's ragdoll in the Scene view and tune its physics.
 * While enabled, a mouse-down in the Scene view casts a ray and passes it to ExecuteSlap, which
 * pushes the head collider's rigidbody sideways with an impulse. The hits alternate sides and grow
 * stronger while they follow each other quickly. The inspector buttons set up the ragdoll in
 * several ways: they rewrite every child ConfigurableJoint and toggle gravity and collisions on
 * all child rigidbodies. They also wire an animated bone hierarchy to a cloned physics copy. All
 * of this relies on TargetBone, which is set on enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Biped;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class PhysicTest : EvilBehaviour
    {
        public Transform root;
        public Transform[] bones;

        /// <summary>
        /// Name of the root bone of the first SkinnedMeshRenderer under this object, inactive ones
        /// included; the name is resolved again under the asset instance on every use.
        /// </summary>
        private string TargetBone;

	    /// <summary>
	    /// Number of hits landed in the current streak; it is reset once more than 0.5 s passes
	    /// between hits.
	    /// </summary>
	    private int repeat;
	    /// <summary>
	    /// Realtime-since-startup moment until which the next hit still counts toward the streak.
	    /// </summary>
	    private float cooldown;
        /// <summary>
        /// Flipped before each hit, so consecutive hits push from alternating sides of the camera.
        /// </summary>
        private bool left = true;
        public float hitStrength = 400;
	    public float hitIncrease = 400;
	    public float hitMax = 1200;

        public JointProps jointProps = new JointProps
        {
            spring = 3f,
            maxForce = 5f,
            solverIteration = 15
        };

        public JointProps jointPropsArms = new JointProps
        {
            spring = 10f,
            maxForce = 3f,
            solverIteration = 10
        };

        /// <summary>
        /// Drive and rigidbody settings applied by SetAllProperties, with one instance for the body
        /// and one for the shoulders and arms.
        /// </summary>
        [Serializable]
        public class JointProps
        {
            public float damper;
            public JointDriveMode mode = JointDriveMode.Position;
            public float spring = 3;
            public float maxForce = 5;
            public float drag = 2;
            public float angularDrag = 1.65f;
            public int solverIteration = 15;
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            var smr = GetComponentsInChildren<SkinnedMeshRenderer>(true).FirstOrDefault();
            TargetBone = smr.rootBone.name;
            
            // Registers OnSceneGUI with the Scene view so clicks there trigger slaps; the matching
            // removal on disable keeps stale handlers from piling up.
            SceneView.onSceneGUIDelegate = (SceneView.OnSceneFunc)Delegate.Combine(SceneView.onSceneGUIDelegate, new SceneView.OnSceneFunc(this.OnSceneGUI));
        }

        protected override void OnEvilDisable()
        {
            // Delegate.Remove matches by target and method, so a new delegate here removes the one
            // added on enable.
            SceneView.onSceneGUIDelegate = (SceneView.OnSceneFunc)Delegate.Remove(SceneView.onSceneGUIDelegate, new SceneView.OnSceneFunc(OnSceneGUI));
            
            base.OnEvilDisable();
        }

        private void OnSceneGUI(SceneView sv)
        {
            if (Event.current.type != EventType.MouseDown) return;

            var ray = HandleUtility.GUIPointToWorldRay(Event.current.mousePosition);
            ExecuteSlap(sv.camera, ray);
        }

        public bool ExecuteSlap(Camera camera, Ray ray)
        {
            var instance = GetComponent<AssetLink>().GetAssetInstance().transform;
            var bone = instance.GetChild(TargetBone);

            var colliders = bone.GetComponentsInChildren<Collider>();
            // Only the first collider whose name contains "head", ignoring case, is hit; without
            // one, no force is applied and false is returned.
            var head = colliders.Where(c => c.name.ContainsIgnoreCase("head")).FirstOrDefault();

            if (head == null)
            {
                return false;
            }

            // The force lands on the head's bounds point closest to the camera, so the impulse
            // acts on the visible side.
            ApplyHit(camera, head.GetComponent<Rigidbody>(), head.ClosestPointOnBounds(camera.transform.position));

            return true;
        }

        private void ApplyHit(Camera camera, Rigidbody rb, Vector3 position)
        {
            left = !left;
		    
		    if (cooldown < Time.realtimeSinceStartup)
		        repeat = 0;

            // With left true the push goes along the camera's right axis; otherwise it goes the
            // opposite way.
            Vector3 right = left ? camera.transform.right : -camera.transform.right;
		    
            // Mostly sideways with a small forward part and some downward part; before
            // normalising, the vector's length is about 0.74.
            var direction = (0.7f * right) + (0.08f * camera.transform.forward) + (Vector3.down * 0.22f);
            direction.Normalize();

		    // With the defaults, a quick streak gives 400, 800, 1200 and then 1600, and each value
		    // is passed with hitMax (1200) to MathEx.Min.
		    var strength = MathEx.Min(hitStrength + repeat*hitIncrease, hitMax);

            rb.AddForceAtPosition(direction * strength, position, ForceMode.Impulse);

            cooldown = Time.realtimeSinceStartup + 0.5f;
		    repeat++;
        }

        /// <summary>
        /// Switches the controller between walking at speed 4.5 and idle with speed 0.
        /// </summary>
        [InspectorButton]
        private void ToggleWalk()
        {
            var cont = GetComponent<MonsterSage_BaseController>();
            if (cont.main_state == AnimationMainState.walk)
            {
                cont.main_state = AnimationMainState.idle;
                cont.walk_speed = 0;
            }
            else
            {
                cont.main_state = AnimationMainState.walk;
                cont.walk_speed = 4.5f;
            }
        }

        [InspectorButton]
        void TestAnimatedPhysics()
        {
            // The animated bone and its "Test" copy are looked up by name under the asset
            // instance. The copy is cloned under the same parent on the first run only.
            var animatedBone = GetComponent<AssetLink>().GetAssetInstance().transform.GetChild(TargetBone);
            var physicsBone = GetComponent<AssetLink>().GetAssetInstance().transform.GetChild(TargetBone + "Test");
            if (physicsBone == null)
            {
                physicsBone = Instantiate(animatedBone.gameObject).transform;
                physicsBone.parent = animatedBone.parent;
                physicsBone.name = TargetBone + "Test";
            }

            animatedBone.gameObject.SetRenderersVisible(false);
            
            var physicsMimic = animatedBone.FindChildRecursive("Chest");
            var part = physicsMimic.GetComponent<BodyPart>();
            if (!part.IsRagdoll)
                part.EnableRagdoll();

            // Toggling once and again if the result is true always leaves gravity off, whatever
            // the starting state; the same pattern follows for collisions.
            ToggleGravity();
            if (gravityState)
                ToggleGravity();

            ToggleCollisions();
            if (collisionState)
                ToggleCollisions();

            SetAllProperties();
            
            var link = physicsBone.FindChildRecursive("Chest");
            var duplicateMimic = physicsMimic.parent.GetChild("Chest (Ragdoll Duplicate)");
            
            // The original Chest gets a null target, the ragdoll duplicate Chest targets the
            // original Chest, the copy's root targets the animated root, and the copy's Chest
            // targets the duplicate.
            physicsMimic.GetComponent<MimicBodyPart>().ApplyTargetRecursive(null);
            duplicateMimic.GetComponent<MimicBodyPart>().ApplyTargetRecursive(physicsMimic.GetComponent<BodyPart>());
            
            physicsBone.GetComponent<MimicBodyPart>().ApplyTargetRecursive(animatedBone.GetComponent<BodyPart>());
            link.GetComponent<MimicBodyPart>().ApplyTargetRecursive(duplicateMimic.GetComponent<BodyPart>());
        }
        
        [InspectorButton]
        private void SetAllProperties()
        {
            var joints = this.GetComponentsInChildren<ConfigurableJoint>();
            foreach (var joint in joints)
            {
                // A joint counts as arm when it is a shoulder or sits anywhere below one, so arm
                // joints get jointPropsArms.
                var isShoulder = joint.transform.name == "LeftShoulder" || joint.transform.name == "RightShoulder"
                    || joint.transform.FindParentRecursive("LeftShoulder") != null
                    || joint.transform.FindParentRecursive("RightShoulder") != null;

                var props = !isShoulder ? jointProps : jointPropsArms;

                var rb = joint.GetComponent<Rigidbody>();
            
                joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Limited;
                
                joint.angularXLimitSpring = new SoftJointLimitSpring
                {
                    spring = 100f,
                };
                joint.angularYZLimitSpring = new SoftJointLimitSpring
                {
                    spring = 100f,
                };

                joint.lowAngularXLimit = new SoftJointLimit
                {
                    limit = -110f,
                    bounciness = 0.1f
                };
                joint.highAngularXLimit = new SoftJointLimit
                {
                    limit = 110f,
                    bounciness = 0.1f
                };

                joint.angularYLimit = new SoftJointLimit
                {
                    limit = 110f,
                    bounciness = 0.1f
                };

                joint.angularZLimit = new SoftJointLimit
                {
                    limit = 90f,
                    bounciness = 0.1f
                };
                
                // Drive values are scaled by the body's mass, so mass 2 with spring 3 and maxForce
                // 5 gives positionSpring 6 and maximumForce 10.
                joint.slerpDrive = new JointDrive
                {
                    mode = props.mode,
                    positionSpring = props.spring*rb.mass,
                    positionDamper = props.damper*rb.mass,
                    maximumForce = props.maxForce*rb.mass
                };

                rb.drag = props.drag;
                rb.angularDrag = props.angularDrag;
                rb.solverIterationCount = props.solverIteration;
            }
        }

        /// <summary>
        /// Holds the last gravity value written to the child rigidbodies; it starts true and does
        /// not read their real state.
        /// </summary>
        public bool gravityState = true;

        [InspectorButton]
        private void ToggleGravity()
        {
            gravityState = !gravityState;
            var rigidbodies = this.GetComponentsInChildren<Rigidbody>();
            foreach (var rb in rigidbodies)
            {
                rb.useGravity = gravityState;
            }
        }

        /// <summary>
        /// Holds the last detectCollisions value written; like gravityState, it is only flipped by
        /// its toggle.
        /// </summary>
        public bool collisionState = true;

        [InspectorButton]
        private void ToggleCollisions()
        {
            collisionState = !collisionState;
            var rigidbodies = this.GetComponentsInChildren<Rigidbody>();
            foreach (var rb in rigidbodies)
            {
                rb.detectCollisions = collisionState;
            }
        }
    }
}
