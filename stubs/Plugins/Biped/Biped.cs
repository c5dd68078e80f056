// Stand-in for the Biped ragdoll physics library (an outside library). It simulates nothing: it
// keeps the hierarchies, mimic settings and values the game sets, and answers from them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Biped
{
	/// <summary>What the physics asks of the character's animation.</summary>
	public interface IAnimationInterface
	{
		float speed { get; set; }
		bool supine { get; set; }
		bool ragdoll { get; set; }
	}

	public enum AnimationMode
	{
		Animated,
		Ragdoll,
		Frozen,
	}

	public enum MimicTransformationMode
	{
		AbsoluteTransformation,
		TransformAroundParent,
	}

	/// <summary>One bone of a hierarchy with its physics body.</summary>
	public class BodyPart : MonoBehaviour
	{
		public AnimationMode AnimationMode;

		/// <summary>The bone is driven by its physics body rather than by the animation.</summary>
		public bool IsRagdoll { get { return AnimationMode == AnimationMode.Ragdoll; } }

		/// <summary>Hands the bone (and the bones below it) to the physics.</summary>
		public void EnableRagdoll()
		{
			SetModeRecursive(transform, AnimationMode.Ragdoll);
		}

		/// <summary>Gives the bone (and the bones below it) back to the animation.</summary>
		public void DisableRagdoll()
		{
			SetModeRecursive(transform, AnimationMode.Animated);
		}

		static void SetModeRecursive(Transform t, AnimationMode mode)
		{
			var part = t.GetComponent<BodyPart>();
			if (part != null)
				part.AnimationMode = mode;
			for (int i = 0; i < t.childCount; i++)
				SetModeRecursive(t.GetChild(i), mode);
		}
	}

	/// <summary>A bone that follows a bone of another hierarchy.</summary>
	public class MimicBodyPart : MonoBehaviour
	{
		public BodyPart Target { get; private set; }

		/// <summary>Follows the target and its children follow the target's children of the same name.</summary>
		public void ApplyTargetRecursive(BodyPart target)
		{
			Target = target;
			foreach (Transform child in transform)
			{
				var mimic = child.GetComponent<MimicBodyPart>();
				if (mimic == null)
					continue;
				var childTarget = target == null ? null : target.transform.Find(child.name);
				mimic.ApplyTargetRecursive(childTarget == null ? null : childTarget.GetComponent<BodyPart>());
			}
		}
	}

	/// <summary>The ragdoll of a character: its bone hierarchies and how they follow each other.</summary>
	public class CharacterPhysics : MonoBehaviour
	{
		public enum HierarchyType
		{
			Unity,
			Anim,
			Animated,
			Ragdoll,
			DeadBody,
			DeadBodyMimic,
		}

		struct Mimic
		{
			public HierarchyType source;
			public float weight;
			public MimicTransformationMode mode;
		}

		readonly Dictionary<HierarchyType, Transform> hierarchies = new Dictionary<HierarchyType, Transform>();
		readonly Dictionary<HierarchyType, Mimic> mimics = new Dictionary<HierarchyType, Mimic>();
		readonly HashSet<HierarchyType> ragdolls = new HashSet<HierarchyType>();

		public float mass = 70f;
		/// <summary>Layer mask of the surfaces the ragdoll stands on.</summary>
		public int walkableSurfaces;
		public IAnimationInterface animationInterface;
		public bool ApplyRagdollPosition = true;
		/// <summary>Set by the game once it reported a broken ragdoll of this character.</summary>
		public bool hack_ErrorWasShown;
		public List<BodyPart> bodyParts = new List<BodyPart>();
		public HierarchyType SkinningSource { get; private set; }
		public float RagdollForce { get; private set; }
		public bool RagdollFrozen { get; private set; }

		public event Action<Collision> OnBodyPartCollision;

		/// <summary>True when the character has the bones a ragdoll needs.</summary>
		public bool SatisfiesMinimumDefinition { get { return bodyParts.Count > 0; } }

		public Transform CharacterTransform { get { return transform; } }

		public Transform GetRoot(HierarchyType type)
		{
			Transform root;
			return hierarchies.TryGetValue(type, out root) ? root : null;
		}

		public void CreateHierarchy(HierarchyType type)
		{
			if (!hierarchies.ContainsKey(type))
				hierarchies[type] = transform;
		}

		public void SetHierarchy(HierarchyType type, Transform root)
		{
			if (root == null)
				hierarchies.Remove(type);
			else
				hierarchies[type] = root;
		}

		public void SetSkinningSource(HierarchyType type)
		{
			SkinningSource = type;
		}

		public void EnableRagdoll(HierarchyType type)
		{
			ragdolls.Add(type);
			RagdollFrozen = false;
		}

		public void DisableRagdollForce()
		{
			RagdollForce = 0f;
		}

		public void FreezeRagdoll()
		{
			RagdollFrozen = true;
		}

		public void SetRagdollPhysicalProperties(float force)
		{
			RagdollForce = force;
		}

		public void SetMimic(HierarchyType target, HierarchyType source, float weight, MimicTransformationMode mode)
		{
			mimics[target] = new Mimic { source = source, weight = weight, mode = mode };
		}

		public void RemoveMimic(HierarchyType target)
		{
			mimics.Remove(target);
		}

		public void ApplyMimicTransformations(bool applyToRagDoll)
		{
		}

		public float GetMaxSpeed(Transform root)
		{
			return 0f;
		}

		public Vector3 GetOverallVelocity(Transform root)
		{
			return Vector3.zero;
		}

		/// <summary>A slap seen from the camera; the stand-in moves nothing.</summary>
		public void ExecuteSlap(Camera camera)
		{
		}

		/// <summary>Waits until the character stood up; the stand-in stands up at once.</summary>
		public IEnumerator GetUpWait()
		{
			ragdolls.Clear();
			yield break;
		}
	}

	/// <summary>An object that breaks into physics pieces when destroyed.</summary>
	public class DestructionPhysics : MonoBehaviour
	{
		[Serializable]
		public class Description
		{
			/// <summary>The local bounds in which a hit activates the pieces.</summary>
			public Bounds physicBounds;
		}

		public Description description = new Description();
		public Vector3 spawnExplosionPosition;
		public bool PhysicsActive { get; private set; }

		public void ActivatePhysics()
		{
			PhysicsActive = true;
		}

		public void ApplyExplosion(Vector3 position, float force)
		{
		}
	}

	/// <summary>Editor helpers of the library.</summary>
	public static class EditorInterface
	{
		/// <summary>Collects the BodyParts below the character.</summary>
		public static void FindBodyParts(CharacterPhysics character)
		{
			character.bodyParts.Clear();
			character.bodyParts.AddRange(character.GetComponentsInChildren<BodyPart>(true));
		}
	}
}
