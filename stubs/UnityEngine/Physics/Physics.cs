// Stand-in for the Unity engine (physics: Physics, rigid bodies, colliders, joints, hits): bodies, colliders
// and joints keep their settings; nothing is simulated and every cast or overlap test hits nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2
	}

	public enum ConfigurableJointMotion
	{
		Locked = 0,
		Limited = 1,
		Free = 2
	}

	public enum JointDriveMode
	{
		None = 0,
		Position = 1,
		Velocity = 2,
		PositionAndVelocity = 3
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }

		public Vector3 normal { get; set; }

		public float distance { get; set; }

		public Collider collider { get; set; }

		/// <summary>
		/// This stub always gives the collider's transform; in Unity, a hit on a collider attached
		/// to a rigidbody gives the rigidbody's transform.
		/// </summary>
		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public class Collision
	{
		public Collider collider { get; internal set; }

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public class Physics
	{
		static readonly HashSet<long> ignoredLayers = new HashSet<long>();

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = -5)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -5)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask = -5)
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = -5)
		{
			return new RaycastHit[0];
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = -5)
		{
			return false;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
		}

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			long key = (long)Mathf.Min(layer1, layer2) << 32 | (uint)Mathf.Max(layer1, layer2);
			if (ignore)
			{
				ignoredLayers.Add(key);
			}
			else
			{
				ignoredLayers.Remove(key);
			}
		}
	}

	public sealed class Rigidbody : Component
	{
		public float mass { get; set; } = 1f;

		public float drag { get; set; }

		public float angularDrag { get; set; } = 0.05f;

		public bool isKinematic { get; set; }

		public bool useGravity { get; set; } = true;

		public bool detectCollisions { get; set; } = true;

		public int solverIterationCount { get; set; } = 6;

		public Vector3 velocity { get; set; }

		public Vector3 angularVelocity { get; set; }

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		// Bodies have no mass distribution here: the centre of mass is the body's position.
		public Vector3 worldCenterOfMass
		{
			get { return transform.position; }
		}

		/// <summary>
		/// The force is ignored and velocity stays as it was, unlike Unity, where the force changes
		/// a non-kinematic body's velocity at the next physics step.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public Bounds bounds
		{
			// This stub gives a zero-size box at the transform's position, whatever the collider's
			// shape or size; Unity gives the world-space box that encloses the collider.
			// ClosestPointOnBounds below rests on this box.
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			return bounds.ClosestPoint(position);
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;
	}

	public sealed class SphereCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;
	}

	public sealed class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }

		public float radius { get; set; } = 0.5f;

		public float height { get; set; } = 2f;

		public int direction { get; set; } = 1;
	}

	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		public bool convex { get; set; }
	}

	public struct SoftJointLimit
	{
		public float limit { get; set; }

		public float bounciness { get; set; }
	}

	public struct SoftJointLimitSpring
	{
		public float spring { get; set; }

		public float damper { get; set; }
	}

	public struct JointDrive
	{
		public JointDriveMode mode { get; set; }

		public float positionSpring { get; set; }

		public float positionDamper { get; set; }

		public float maximumForce { get; set; }
	}

	public class Joint : Component
	{
		public Rigidbody connectedBody { get; set; }

		public Vector3 anchor { get; set; }
	}

	public sealed class SpringJoint : Joint
	{
		public float spring { get; set; } = 10f;

		public float damper { get; set; } = 0.2f;

		public float minDistance { get; set; }

		public float maxDistance { get; set; }
	}

	public sealed class ConfigurableJoint : Joint
	{
		public ConfigurableJointMotion xMotion { get; set; }

		public ConfigurableJointMotion yMotion { get; set; }

		public ConfigurableJointMotion zMotion { get; set; }

		public ConfigurableJointMotion angularXMotion { get; set; }

		public ConfigurableJointMotion angularYMotion { get; set; }

		public ConfigurableJointMotion angularZMotion { get; set; }

		public SoftJointLimitSpring angularXLimitSpring { get; set; }

		public SoftJointLimitSpring angularYZLimitSpring { get; set; }

		public SoftJointLimit lowAngularXLimit { get; set; }

		public SoftJointLimit highAngularXLimit { get; set; }

		public SoftJointLimit angularYLimit { get; set; }

		public SoftJointLimit angularZLimit { get; set; }

		public JointDrive slerpDrive { get; set; }

		public bool configuredInWorldSpace { get; set; }
	}
}
