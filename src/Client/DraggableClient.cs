/*
 * Moves a character while another object drags it or while the server reports a knockback. Without
 * CharacterPhysics the object is simply parented to the dragger or placed at server positions.
 * With CharacterPhysics it becomes a ragdoll held by a kinematic anchor object through a
 * ConfigurableJoint. A synced dragger value drives Attach and Detach, and a knockback runs through
 * StartKnockback, UpdateKnockback and EndKnockback in that order. FixedUpdate moves the anchor
 * toward the server position, pushes the ragdoll bodies when the anchor is gone, or lets the
 * anchor ease after the dragger.
 */
using System.Collections;
using System.Collections.Generic;
using Biped;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	[RPCTarget]
	[EvilRequireComponent (typeof (RDraggable))]
	public class DraggableClient : EvilBehaviour
	{
		private enum DragModeEn
		{
			Transform, Physics
		}

		/// <summary>
		/// Lifts the anchor 0.3 units above where the dragger position plus offset alone would put
		/// it.
		/// </summary>
		private static Vector3 fixedDragOffset = new Vector3 (0f, 0.3f, 0f);
		
		/// <summary>
		/// The mode depends only on whether EvilAwake found a CharacterPhysics component.
		/// </summary>
		private DragModeEn DragMode
		{
			get
			{
				if (biped == null)
				{
					return DragModeEn.Transform;
				}
				return DragModeEn.Physics;
			}
		}

		// allow fine tuning in the prefab
		public float upImpulse = 2f;
		/// <summary>
		/// This upward acceleration is added to every ragdoll body in FixedUpdate's force branch.
		/// </summary>
		public float additionalGravity = 3f;
		/// <summary>
		/// Scales the position error into an acceleration. For example, being 0.5 units off gives
		/// 45.
		/// </summary>
		public float deltaToAcceleration = 90f;

		public bool IsKnockback
		{
			get { return isKnockback; }
		}

		private Biped.CharacterPhysics biped;
		
		private bool isRagdoll;
		private bool isKnockback;
		private bool firstKnockbackUpdate;
		private GameObject dragger;
		private GameObject dragAnchor;
		private Vector3 draggerOffset;
		
		private Pos knockbackServerPosition;
		private Pos knockbackServerPositionDelta;
		private Pos knockbackVelocity;
		/// <summary>
		/// Holds frame time not yet spent moving the anchor toward the server position. FixedUpdate
		/// consumes it in fixed-step slices.
		/// </summary>
		private float knockbackFrameTimeAccumulation;

		/// <summary>
		/// The ragdoll root body, set by InitKnockback. It is still pushed by forces after the
		/// anchor has been removed.
		/// </summary>
		private Rigidbody attachRb;

		protected override void EvilAwake ()
		{
			base.EvilAwake ();
			biped = transform.GetComponent<CharacterPhysics> ();
			InitLayerCollisions ();
		}

		protected override void EvilDestroy ()
		{
			if (biped != null)
			{
				biped.SetHierarchy (CharacterPhysics.HierarchyType.Unity, null);
				Destroy (dragAnchor);
			}
			
			base.EvilDestroy ();
		}

		private void CancelEvilHandPickupStuff ()
		{
			var c = GetComponent<EvilHandPickupClient> ();
			if (c != null)
			{
				c.CancelRagdollCoroutines ();
			}
		}

		#region knockback handling
		
		public void StartKnockback ()
		{
			// A running knockback is cancelled first, so its coroutines and anchor are cleared
			// before the new state is set.
			if (isKnockback)
			{
				CancelKnockback ();
			}
			isKnockback = true;
			firstKnockbackUpdate = true;

			knockbackServerPosition = transform.position.ToPos ();
			knockbackServerPositionDelta = Pos.Zero;
			knockbackFrameTimeAccumulation = 0f;

			if (DragMode == DragModeEn.Physics)
			{
				InitKnockback ();
			}
		}
		
		public void EndKnockback ()
		{
			if (!isKnockback)
			{
				return;
			}
			// In Physics mode isKnockback stays true until the ragdoll has got up. Meanwhile
			// FixedUpdate's force branch keeps acting on the bodies.
			if (DragMode == DragModeEn.Physics)
			{
				StopAllCoroutines ();
				StartCoroutine (EndKnockbackWait ());
			}
			else
			{
				isKnockback = false;
			}
		}
		
		public void CancelKnockback ()
		{
			if (!isKnockback)
			{
				return;
			}
			isKnockback = false;
			if (DragMode == DragModeEn.Physics)
			{
				StopAllCoroutines ();
				DetachPhysics ();
				isRagdoll = false;
				biped.DisableRagdollForce ();
			}
		}
		
		private IEnumerator EndKnockbackWait ()
		{
			DetachPhysics ();
			
			yield return StartCoroutine (DeactivateRagdollWait ());

			isKnockback = false;
		}

		public void UpdateKnockback (PosHead serverPosition, Pos velocity)
		{
			knockbackServerPosition = serverPosition.Position;
			knockbackVelocity = velocity;
			
			switch (DragMode)
			{
			case DragModeEn.Transform:
				transform.SetPosHead (serverPosition);
				break;
			case DragModeEn.Physics:
				if (dragAnchor != null)
				{
					// The delta is measured from the anchor, not the ragdoll, and it replaces any
					// unspent delta. The frame time is added so FixedUpdate can spread the move
					// over it.
					knockbackServerPositionDelta = knockbackServerPosition - dragAnchor.transform.position.ToPos ();
					knockbackFrameTimeAccumulation += Time.deltaTime;

					if (firstKnockbackUpdate) // give it a new kick, only after the first update we know what the speed is...
					{
						firstKnockbackUpdate = false;
						// because the knockback position is usually far from the last ragdoll position
						var factor = MathEx.Clamp01 ((knockbackVelocity.Length - 10f) / 100f);
					
						// Multiplying by mass gives every body the same velocity change. For
						// example, speed 60 gives factor (60-10)/100 = 0.5, which is an upward
						// change of 1 with the default upImpulse of 2.
						var rbs = ListPool<Rigidbody>.Get ();
						try
						{
							attachRb.GetComponentsInChildren (rbs);
							for (int i = 0; i < rbs.Count; i++)
							{
								var rb = rbs[i];
								rb.AddForce (Vector3.up * upImpulse * factor * rb.mass, ForceMode.Impulse);
							}
						}
						finally
						{
							ListPool<Rigidbody>.Free (ref rbs);
						}
					}
				}
				break;
			}
		}

		public Pos GetCurrentKnockbackPosition ()
		{
			return knockbackServerPosition;
		}

		private void InitKnockback ()
		{
			ActivateRagdoll ();
			var root = biped.GetRoot (CharacterPhysics.HierarchyType.Unity).transform;

			PrepareDragProperties (root);

			attachRb = root.GetComponent<Rigidbody> ();
			// Removes any anchor left from a drag before the knockback anchor is made. Unlike the
			// drag joint, this joint leaves Y free, so the ragdoll can move vertically.
			DetachPhysics ();
			dragAnchor = new GameObject ("TowingDevice");

			dragAnchor.transform.position = attachRb.transform.position;
			
			var rigidbody = dragAnchor.AddComponent<Rigidbody> ();
			var joint = dragAnchor.AddComponent<ConfigurableJoint> ();
			
			rigidbody.isKinematic = true;
			joint.zMotion = joint.xMotion = ConfigurableJointMotion.Locked;
			joint.yMotion = ConfigurableJointMotion.Free;
			joint.angularZMotion = joint.angularYMotion = joint.angularXMotion = ConfigurableJointMotion.Free;
			
			joint.connectedBody = attachRb;
		}

		#endregion

		/// <summary>
		/// Runs on each awake and sets, for all 32 layers, whether Dragged collides with them.
		/// WalkHeight, Dragged and the layers whose bit is set in the mask end up colliding with
		/// Dragged. Every other layer is set to be ignored.
		/// </summary>
		private static void InitLayerCollisions ()
		{
			for (int i = 0; i < 32; i++)
			{
				var layer = (ConstantsClient.Layers) i;
				bool ignoreCollision;
				switch (layer)
				{
				case ConstantsClient.Layers.WalkHeight:
				case ConstantsClient.Layers.Dragged:
					ignoreCollision = true;
					break;
				default:
					ignoreCollision = ((1 << (int) layer) & 33685504) != 0;
					break;
				}

				Physics.IgnoreLayerCollision ((int) ConstantsClient.Layers.Dragged, (int) layer, !ignoreCollision);
			}
		}

		[SynchFrom (60927)]
		private void OnDraggerChanged (GameObject newValue)
		{
			// Receiving the same value again does nothing. The old dragger is detached before the
			// new one attaches. The component stays enabled only while a dragger is set.
			if (dragger == newValue)
			{
				return;
			}
			if (dragger != null)
			{
				Detach ();
			}
			dragger = newValue;
			if (dragger != null)
			{
				Attach ();
			}
			enabled = dragger != null;
		}

		public void Hack_NotDead ()
		{
			// Does nothing during a knockback or when no ragdoll is active.
			if (isKnockback || !isRagdoll)
			{
				return;
			}
			DeactivateRagdoll ();
		}

		private void ActivateRagdoll ()
		{
			// This guard keeps the Unity hierarchy from being created twice.
			if (isRagdoll)
			{
				return;
			}
			isRagdoll = true;
			CancelEvilHandPickupStuff ();
			biped.CreateHierarchy (CharacterPhysics.HierarchyType.Unity);
			biped.SetSkinningSource (CharacterPhysics.HierarchyType.Unity);
			biped.EnableRagdoll (CharacterPhysics.HierarchyType.Unity);
			biped.SetRagdollPhysicalProperties (0.5f);
			var root = biped.GetRoot (CharacterPhysics.HierarchyType.Unity).gameObject;
			root.name = "Dragdoll " + name;
			root.PutIntoContainer (GameObjectContainers.RuntimeObjects);
			root.SetLayerRecursive (ConstantsClient.Layers.Dragged);
		}
		
		private void DeactivateRagdoll ()
		{
			CancelEvilHandPickupStuff ();
			StopAllCoroutines ();
			StartCoroutine (DeactivateRagdollWait ());
		}

		private IEnumerator DeactivateRagdollWait ()
		{
			if (!isRagdoll)
			{
				yield break;
			}
			// Cleared before yielding, so a second call returns at once.
			isRagdoll = false;

			// hack!
			var anotherHack = biped.GetComponent<EvilHandPickupClient> ();
			// The get-up and the position reset are skipped while the pickup component reports the
			// character as picked up.
			if (anotherHack == null || !anotherHack.IsPickedUp)
			{
				yield return StartCoroutine (biped.GetUpWait ());
				
				// death got the character up again, reset ragdoll root position
				var serverGround = knockbackServerPosition.ToVector3Ground ();
				// Snaps the character only when it is more than 2 units from the server ground
				// point, which is a squared distance of 4.
				if (biped.transform.position.DistanceSq (serverGround) > 4f)
				{
					biped.transform.position = knockbackServerPosition.ToVector3Ground ();
				}
			}
		}

		private void Attach ()
		{
			switch (DragMode)
			{
			case DragModeEn.Transform:
				AttachTransform ();
				break;
			case DragModeEn.Physics:
				AttachPhysics ();
				break;
			}
		}
		
		private void Detach ()
		{
			switch (DragMode)
			{
			case DragModeEn.Transform:
				DetachTransform ();
				break;
			case DragModeEn.Physics:
				DetachPhysics ();
				break;
			}
		}

		private void AttachTransform ()
		{
			transform.position = dragger.transform.position;
			transform.rotation = dragger.transform.rotation;
			transform.parent = dragger.transform;
		}
		
		private void DetachTransform ()
		{
			transform.parent = null;
			transform.position = dragger.transform.position;
			transform.rotation = dragger.transform.rotation;
		}

		private void AttachPhysics ()
		{
			ActivateRagdoll ();
			var root = biped.GetRoot (CharacterPhysics.HierarchyType.Unity).transform;
			var nearest = GetNearestRigidbody (dragger.transform, root);
			
			PrepareDragProperties (root);
			
			dragAnchor = new GameObject ("TowingDevice");
			// Keeps the nearest body where it currently sits relative to the dragger. FixedUpdate
			// then shrinks this offset.
			draggerOffset = nearest.transform.position - dragger.transform.position;
			dragAnchor.transform.position = dragger.transform.position + draggerOffset + fixedDragOffset;
			
			var rigidbody = dragAnchor.AddComponent<Rigidbody> ();
			var joint = dragAnchor.AddComponent<ConfigurableJoint> ();
			
			rigidbody.isKinematic = true;
			// With all linear motion locked and rotation free, the grabbed body follows the anchor
			// exactly but can still swing.
			joint.zMotion = joint.yMotion = joint.xMotion = ConfigurableJointMotion.Locked;
			joint.angularZMotion = joint.angularYMotion = joint.angularXMotion = ConfigurableJointMotion.Free;

			joint.connectedBody = nearest;
		}
		
		private void DetachPhysics ()
		{
			Destroy (dragAnchor);
			dragAnchor = null;
		}

		private void PrepareDragProperties (Transform root)
		{
			var rbs = ListPool<Rigidbody>.Get ();
			try
			{
				root.GetComponentsInChildren (rbs);
				for (int i = 0; i < rbs.Count; i++)
				{
					var rb = rbs[i];
					// Doubles each body's solver iterations, so 6 becomes 12. Each call doubles
					// the value again.
					rb.solverIterationCount = Mathf.CeilToInt (2f * rb.solverIterationCount); // more solver iterations, more stability
				}
			}
			finally
			{
				ListPool<Rigidbody>.Free (ref rbs);
			}
		}

		private Rigidbody GetNearestRigidbody (Transform dragger, Transform root)
		{
			// Picks the body with the smallest squared distance to the dragger. Returns null if
			// root has no rigidbodies.
			Rigidbody current = null;
			float currentDistance = float.MaxValue;
			var rbs = ListPool<Rigidbody>.Get ();
			try
			{
				root.GetComponentsInChildren (rbs);
				for (int i = 0; i < rbs.Count; i++)
				{
					var rb = rbs[i];
					var distanceSq = rb.transform.position.ToPos ().DistanceSq (dragger.transform.position.ToPos ());
					if (current == null || distanceSq < currentDistance)
					{
						current = rb;
						currentDistance = distanceSq;
					}
				}
			}
			finally
			{
				ListPool<Rigidbody>.Free (ref rbs);
			}

			return current;
		}

		private void FixedUpdate ()
		{
			if (isKnockback)
			{
				if (dragAnchor != null)
				{
					if (knockbackFrameTimeAccumulation > 0f)
					{
						// Moves the anchor by the share of the remaining delta that one fixed step
						// covers. For example, with 0.05 s accumulated and a 0.02 s step, 40%
						// moves now and 60% is left for 0.03 s. The final slice uses factor 1 and
						// moves the whole remainder.
						var timeSlice = Mathf.Min (Time.fixedDeltaTime, knockbackFrameTimeAccumulation);
						var factor = (timeSlice) / knockbackFrameTimeAccumulation;
						
						var partialPosChange = factor * knockbackServerPositionDelta;
						knockbackServerPositionDelta -= partialPosChange;
						knockbackFrameTimeAccumulation -= timeSlice;
						
						dragAnchor.transform.position += partialPosChange.ToVector3Zero ();
					}
				}
				else if (attachRb != null)
				{
					// This branch runs while EndKnockbackWait has removed the anchor. The error is
					// split into a part along the knockback direction and a part across it. The
					// along part pushes only when the server is ahead, meaning a positive dot
					// product. The across part and the extra upward acceleration always apply.
					var currentPosition = attachRb.transform.position.ToPos ();
					var delta = knockbackServerPosition - currentPosition;
					var velocityD = knockbackVelocity.NormalizedOrZero;
					var velocityPart = Pos.Dot (velocityD, delta);
					var normalPart = delta - velocityD * velocityPart;
					var velocity = velocityD * velocityPart * deltaToAcceleration;

					var vel = velocity.ToVector3Zero ();
					var nor = (normalPart * deltaToAcceleration).ToVector3Zero ();
					var grav = Vector3.up * additionalGravity;
					
					var rbs = ListPool<Rigidbody>.Get ();
					try
					{
						attachRb.GetComponentsInChildren (rbs);
						for (int i = 0; i < rbs.Count; i++)
						{
							var rb = rbs[i];
							if (velocityPart > 0f)
							{
								rb.AddForce (vel, ForceMode.Acceleration);
							}
							rb.AddForce (nor, ForceMode.Acceleration);
							rb.AddForce (grav, ForceMode.Acceleration);
						}
					}
					finally
					{
						ListPool<Rigidbody>.Free (ref rbs);
					}
				}
			}
			else if (DragMode == DragModeEn.Physics && dragAnchor != null && dragger != null)
			{
				// Shrinks the offset by fixedDeltaTime/3 each step, about 0.67% at 0.02 s, so the
				// body slowly drifts back under the dragger.
				draggerOffset *= 1f - Time.fixedDeltaTime / 3f; // let it bounce around a little bit :)
				dragAnchor.transform.position = dragger.transform.position + draggerOffset + fixedDragOffset;
			}
		}
	}
}
