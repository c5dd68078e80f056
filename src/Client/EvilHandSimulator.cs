/*
 * Moves a carry hand across a horizontal plane toward the pointer and hangs picked-up characters
 * from it. AttachObject builds ragdoll hierarchies that copy the animated pose and joins the
 * chosen attach bone to the hand's Rigidbody. DetachJoint undoes that for both DetachObject and
 * DropObject. DropObject throws the body using the velocity StoreCurrentDrag captured. Each update
 * moves the hand and rebuilds all carried ragdolls through PanicReset when any part moves faster
 * than 50. The attachedObjects list is the state every path reads and changes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Biped;

namespace Seltalia.Client
{
	public class EvilHandSimulator : EvilBehaviour, IEvilUpdate, IEvilUpdateDebug
	{
		/// <summary>
		/// Last point the pointer ray hit on the hand plane, not the hand's own position. Used to
		/// measure how fast the input moves.
		/// </summary>
		private Vector3 previousPosition;
		private Vector2 inputPositionVP;
		/// <summary>
		/// Written by StoreCurrentDrag and read by DropObject. It is zero when the first carried
		/// object has no usable biped.
		/// </summary>
		private Vector3 dragVelocity;
		
		/// <summary>
		/// Rebuilt from the object's components on every call and never cached, so it always
		/// reflects the current hierarchy.
		/// </summary>
		public struct ObjectInfo
		{
			public GameObject go;
			public SageController sage;
			public CharacterPhysics biped;
			public SkinnedMeshRenderer renderer;
			public EvilHandPickupClient evilHandPickupClient;
			
			public static ObjectInfo Create(GameObject go)
			{
				var info = new ObjectInfo();
				
				info.go = go;
				info.sage = go.GetComponentInChildren<SageController>();
				info.renderer = go.GetComponentInChildren<SkinnedMeshRenderer>();
				info.evilHandPickupClient = go.GetComponentInChildren<EvilHandPickupClient>();
				info.biped = go.GetComponentInChildren<CharacterPhysics>();
				
				// The biped is dropped, leaving a plain object, unless it meets its minimum
				// definition and an attach bone resolves in the non-ragdoll hierarchy.
				if (info.biped != null)
				{
					if(!info.biped.SatisfiesMinimumDefinition)
						info.biped = null;
					else if (EvilHandSimulator.GetAttachBone(info, false) == null)
					{
						DebugUtils.Warn(go, "No attach bone found for {0}", TransformUtilsShared.GetPath(null, go.transform));
						info.biped = null;
					}
				}
				
				return info;
			}

			public Transform GetRootBone(bool fromRagDoll)
			{
				return EvilHandSimulator.GetRootBone(this, fromRagDoll);
			}

			public Transform GetAttachBone(bool fromRagDoll)
			{
				return EvilHandSimulator.GetAttachBone(this, fromRagDoll);
			}
		}
		
		/// <summary>
		/// The joint stays null for objects carried without a usable biped.
		/// </summary>
		public struct AttachedRepresentation
		{
			public GameObject go;
			public ConfigurableJoint joint;
		}

		/// <summary>
		/// Shifts the object so the bone lands on the position. Object at (0,0,0) with bone at
		/// (0,1,0) and target (5,2,0) gives delta (0,1,0), so the object goes to (5,1,0).
		/// </summary>
		public static void SetObjectPositionByBone (Transform objectTransform, Transform bone, Vector3 position)
		{
			var delta = bone.position - objectTransform.position;
			objectTransform.position = position - delta;
		}
		
		List <AttachedRepresentation> attachedObjects = new List<AttachedRepresentation>();

		/// <summary>
		/// Order matters. Old mimics are removed first. DeadBodyMimic then copies Animated in
		/// absolute terms, and DeadBody follows DeadBodyMimic around its parent.
		/// </summary>
		public void AttachObject(GameObject goInput)
		{
			var representation = new AttachedRepresentation();

			var info = ObjectInfo.Create(goInput);

			representation.go = goInput;

			// Keeps the carried character animating even when its renderers are off screen.
			// DetachJoint sets this back to BasedOnRenderers.
			if (info.sage)
			{
				info.sage.animationTarget.cullingType = AnimationCullingType.AlwaysAnimate;
			}

			if (info.biped)
			{
				info.biped.DisableRagdollForce ();

				info.biped.RemoveMimic(CharacterPhysics.HierarchyType.Animated);
				info.biped.RemoveMimic(CharacterPhysics.HierarchyType.DeadBody);

				info.biped.CreateHierarchy(CharacterPhysics.HierarchyType.DeadBody);
				info.biped.CreateHierarchy(CharacterPhysics.HierarchyType.DeadBodyMimic);
				info.biped.EnableRagdoll(CharacterPhysics.HierarchyType.DeadBodyMimic);
				// The default ragdoll force of 4 is used when the object has no pickup client.
				float ragdollForce = 4f;
				if(info.evilHandPickupClient != null)
					ragdollForce = info.evilHandPickupClient.RagdollForce;
				info.biped.SetRagdollPhysicalProperties(ragdollForce);
				info.biped.SetMimic(CharacterPhysics.HierarchyType.DeadBodyMimic, CharacterPhysics.HierarchyType.Animated, 1.0f, MimicTransformationMode.AbsoluteTransformation);
				info.biped.SetMimic(CharacterPhysics.HierarchyType.DeadBody, CharacterPhysics.HierarchyType.DeadBodyMimic, 1.0f, MimicTransformationMode.TransformAroundParent);

				var deadBody = info.biped.GetRoot(CharacterPhysics.HierarchyType.DeadBodyMimic).gameObject;
				deadBody.name = "Carry_RAGDOLL";
				// The ragdoll sits beside the hand on the simulated-physics layer while carried.
				// DetachJoint moves it back to the object's own layer.
				deadBody.PutIntoContainer(this.transform.parent);
				deadBody.SetLayerRecursive(ConstantsClient.Layers.SimulatedPhysics);
			}

			// Rotation is reset before the bone offset is measured, so the offset used for
			// placement matches the pose the object keeps.
			info.go.transform.rotation = Quaternion.identity;

			if(info.biped)
			{
				var rootBone = GetRootBone(info, true);
				var attachBone = GetAttachBone(info, true);
				var evilHand = this.transform;

				// The ragdoll root is moved so the attach bone starts exactly at the hand, then
				// locked there by a joint.
				SetObjectPositionByBone(rootBone, attachBone, evilHand.position);

				representation.joint = CreateCarryJoint(attachBone, evilHand);
				// Stays false while carried. DetachJoint sets it back to true.
				info.biped.ApplyRagdollPosition = false;
			}

			attachedObjects.Add(representation);
		}



		/// <summary>
		/// The object must be in attachedObjects: an unknown object gets index -1 in DetachJoint,
		/// and the list access throws.
		/// </summary>
		public void DetachObject(GameObject go)
		{
			var info = ObjectInfo.Create(go);

			var representation = DetachJoint(info);

			if(info.biped)
			{
				info.biped.DisableRagdollForce();
			}
		}

		[ContextMenu("Panic")]
		void PanicReset()
		{
			// Works on a copy because DetachObject removes entries from attachedObjects.
			var objs = new List<AttachedRepresentation>(attachedObjects);
			for (var i = 0; i < objs.Count; ++i)
			{
				var attachedObject = objs[i];
				this.DetachObject(attachedObject.go);
			}
			// Between detach and reattach, skinning returns to Animated and the DeadBodyMimic
			// hierarchy is cleared, so AttachObject rebuilds the ragdoll from the animated pose.
			for (var i = 0; i < objs.Count; ++i)
			{
				var attachedObject = objs[i];

				var info = ObjectInfo.Create(attachedObject.go);

				if(info.biped != null)
				{
					info.biped.DisableRagdollForce();
					info.biped.SetSkinningSource(CharacterPhysics.HierarchyType.Animated);
					info.biped.SetHierarchy(CharacterPhysics.HierarchyType.DeadBodyMimic, null);
				}
			}
			for (var i = 0; i < objs.Count; ++i)
			{
				var attachedObject = objs[i];
				this.AttachObject(attachedObject.go);
			}
		}

		public void StoreCurrentDrag ()
		{
			// Only the first carried object is sampled.
			if (attachedObjects.Count == 0)
				return;
			var obj = attachedObjects[0]; // assume there's only one object(right, single player?)
			var info = ObjectInfo.Create(obj.go);
			if(info.biped == null)
				dragVelocity = Vector3.zero;
			else
			{
				var root = GetRootBone (info, true);
				dragVelocity = info.biped.GetOverallVelocity (root);
			}
		}

		/// <summary>
		/// The drop velocity is the drag direction scaled by magnitude/7.5, clamped to [0,2], plus
		/// a downward dropStrength. Drag (15,0,0) gives (2,0,0) and, with strength 3, a velocity of
		/// (2,-3,0). Under 0.001 the magnitude is treated as 1, which avoids dividing by zero. The
		/// object must have a pickup client.
		/// </summary>
		public void DropObject(GameObject go, bool fireUnit)
		{
			var info = ObjectInfo.Create(go);

			var representation = DetachJoint(info);

			var dragMagnitude = dragVelocity.magnitude;
			dragMagnitude = dragMagnitude < 0.001f ? 1f : dragMagnitude;

			var drag = (dragVelocity / dragMagnitude) * Mathf.Clamp(dragMagnitude / 7.5f, 0f, 2f);

			var velocity = drag + Vector3.down * this.dropStrength;

			info.evilHandPickupClient.OnDrop(info, velocity, fireUnit);
		}

		/// <summary>
		/// Height of the plane the hand moves on. EvilStart snaps the hand to it.
		/// </summary>
		float handHeight = -10;

		/// <summary>
		/// Input speed per axis is clamped to maxInput units per second. Full input moves the hand
		/// at maxOutput per second, and forceExponent shapes the curve in between.
		/// </summary>
		public float maxInput = 15;
		public float maxOutput = 5;
		public float forceExponent = 1;
		public float dropStrength = 3f;

		public Transform GetAttachBone(GameObject go, bool fromRagDoll)
		{
			return GetAttachBone(ObjectInfo.Create(go), fromRagDoll);
		}

		/// <summary>
		/// Places the visual object so its non-ragdoll attach bone lands at the hand position plus
		/// the pickup client's carry offset. The mimic transforms are applied first so the bone
		/// positions are current. Requires a pickup client.
		/// </summary>
		public void SetVisualAttachmentPosition(GameObject visualAttach, Vector3 visualHandPos)
		{
			var position = visualHandPos;
			LoggingBase<UnityEngine.Object>.Assert(this, !position.AnyNaN(), "position has NaN; see issue #2534");

			var info = ObjectInfo.Create(visualAttach);

			position += info.evilHandPickupClient.carryBoneOffsetPosition;

			if (info.biped)
			{
				info.biped.ApplyMimicTransformations(applyToRagDoll: true);
				// These written values are not permanent
			}

			var attachBone = GetAttachBone(info, false);
			var rootBone = GetRootBone(info, false);

			// Without both bones, the object itself is placed at the offset hand position.
			if (attachBone != null && rootBone != null)
			{
				LoggingBase<UnityEngine.Object>.Assert(this, !attachBone.position.AnyNaN(), "attachBone.position has NaN; see issue #2534");
				LoggingBase<UnityEngine.Object>.Assert(this, !rootBone.position.AnyNaN(), "rootBone.position has NaN; see issue #2534");
				LoggingBase<UnityEngine.Object>.Assert(this, !rootBone.localPosition.AnyNaN(), "rootBone.localPosition has NaN; see issue #2534");
					var delta = attachBone.position - rootBone.position + rootBone.localPosition; // rootBone local position won't get reflected on animation stage without below
				position -= delta;
			}

			visualAttach.transform.position = position;
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			this.transform.position = new Vector3(this.transform.position.x, this.handHeight, this.transform.position.z);
			this.previousPosition = this.transform.position;
		}

		public void SetInputPosition(Vector2 positionVP)
		{
			this.inputPositionVP = positionVP;
		}

		/// <summary>
		/// After PanicReset rebuilds every carried object, the loop stops, since the remaining
		/// checks are no longer needed.
		/// </summary>
		void IEvilUpdate.EvilUpdate()
		{
			var camera = GodsCamera.mainCamera;

			var pickRay	= GodsCamera.instance.ViewportPointToRay(this.inputPositionVP);
			this.PositionEvilHand(camera.transform.position, pickRay);

			for (var i = 0; i < attachedObjects.Count; i++)
			{
				var info = ObjectInfo.Create (attachedObjects [i].go);
				if(info.biped != null)
				{
					var maxSpeed = info.biped.GetMaxSpeed(info.biped.GetRoot(CharacterPhysics.HierarchyType.DeadBodyMimic).transform);

					// panic
					if(maxSpeed > 50)
					{
						this.PanicReset();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Per axis, the input speed's sign is removed, the magnitude is clamped to [0,maxInput],
		/// divided by maxInput, raised to forceExponent and re-signed. With maxInput 15, maxOutput
		/// 5, exponent 1 and a 0.3 move in 0.02 s, speed 15 becomes 1 and the hand moves 0.1. A
		/// zero deltaTime returns early to avoid dividing by zero. A ray that misses the plane
		/// gives zero speed.
		/// </summary>
		void PositionEvilHand(Vector3 cameraPosition, Ray pickRay)
		{
			var deltaTime = Time.deltaTime;
			if (deltaTime == 0)
				return;
			var desiredPos	= this.previousPosition;

			var plane	= new Plane(Vector3.up, Vector3.up * this.handHeight);
			float dist;
			if (plane.Raycast(pickRay, out dist))
			{
				var pos	= pickRay.GetPoint(dist);
				desiredPos = pos;
			}

			var deltaPosition = desiredPos - this.previousPosition;
			var speed = deltaPosition / deltaTime;
			var signs = speed.CmpSign ();
			speed = speed.CmpMultiply (signs);
			speed = speed.CmpClamp (0, this.maxInput);
			speed /= this.maxInput;
			speed = speed.CmpPow (this.forceExponent);
			speed = speed.CmpMultiply (signs);

			var force = speed * this.maxOutput * deltaTime;
			// Vertical movement is dropped, so the hand stays on its plane.
			force.y = 0;

			if (force.AnyNaN()) {
				DebugUtils.Fail ("EvilHandSimulator::PositionEvilHand -- simulated movement has NaN components. DeltaTime {0}, DeltaPosition {1}", deltaTime, deltaPosition);
				force = Vector3.zero;
			}

			var newPos = this.transform.position + force;
			this.transform.position = newPos;
			// Storing the target rather than the hand makes the next speed measure pointer motion
			// alone.
			this.previousPosition = desiredPos;
		}

		/// <summary>
		/// Clones the object into the hand's container and strips every component except
		/// transforms, SageController, CharacterPhysics, BodyPart and MimicBodyPart. The clone
		/// keeps only its animation and skeleton.
		/// </summary>
		private GameObject CreateAnimationSimulator(GameObject go)
		{
			var newGo = GameObject.Instantiate (go) as GameObject;
			newGo.name = "Carry_ANIM";
			newGo.PutIntoContainer(this.transform.parent);

			var comps = new List<Component> (newGo.GetComponents (typeof(Component)));
			comps.AddRange(newGo.GetComponentsInChildren<Component>(true));
			foreach(var comp in comps)
			{
				// Null entries, such as missing scripts, are skipped.
				if(comp == null)
					continue;
				if(comp is SageController)
					continue;
				if(comp is Transform)
					continue;
				if(comp is CharacterPhysics)
					continue;
				if(comp is BodyPart)
					continue;
				if(comp is MimicBodyPart)
					continue;
				GameObject.Destroy(comp);
			}

			return newGo;
		}

		/// <summary>
		/// Linear search. Returns -1 when the object is not carried.
		/// </summary>
		int GetIndexOfAttaced(GameObject go)
		{
			for(var i = 0; i < attachedObjects.Count; i++)
			{
				if(attachedObjects[i].go == go)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Restores ragdoll positioning and renderer-based culling, then removes the entry from
		/// attachedObjects. Objects carried without a joint stop there.
		/// </summary>
		AttachedRepresentation DetachJoint(ObjectInfo info)
		{
			if(info.biped != null)
			{
				info.biped.ApplyRagdollPosition = true;
			}
			if(info.sage)
			{
				info.sage.animationTarget.cullingType = AnimationCullingType.BasedOnRenderers;
			}

			var index = GetIndexOfAttaced(info.go);
			var representation = attachedObjects[index];
			attachedObjects.RemoveAtUnsorted(index);

			var attachBone = GetAttachBone(info, true);
			if(representation.joint != null)
			{
				representation.joint.connectedBody = null;
				// DestroyImmediate removes the joint at once, so the body is free before the
				// position transfer below.
				GameObject.DestroyImmediate(representation.joint);

				{ // transfer deltas gathered by ragdoll from dead body mimic
					var deadBodyMimic = GetRootBone(info, true);
					var deadBody = GetRootBone(info, false);
					deadBodyMimic.transform.position = deadBody.transform.position;
				}

				info.biped.GetRoot(CharacterPhysics.HierarchyType.DeadBodyMimic).gameObject.SetLayerRecursive(info.go.layer);
				// Skinning now follows DeadBodyMimic, so the released body shows the ragdoll pose.
				info.biped.SetSkinningSource(CharacterPhysics.HierarchyType.DeadBodyMimic);
			}

			return representation;
		}

		/// <summary>
		/// Searches below the chosen root for the name. The bone is returned only when it carries a
		/// BodyPart; otherwise the result is null.
		/// </summary>
		static Transform GetBone(ObjectInfo info, string name, bool fromRagDoll)
		{
			var root = GetRootBone(info, fromRagDoll);
			if(root == null)
			{
				DebugUtils.Error(info.go, "Could not extract root bone: go '{0}', biped '{1}', fromRagDoll={2}", info.go, info.biped, fromRagDoll);
				return null;
			}
			var bone = root.transform.FindChildRecursive (name);
			if(IsAttachable(bone))
				return bone;
			else
				return null;
		}

		static bool IsAttachable(Transform transform)
		{
			return transform != null && transform.GetComponent<BodyPart>() != null; // GetBone(CatchingBone) could return inner bone, c.f. #2534
		}

		/// <summary>
		/// An explicit carryBone wins when it is attachable. Otherwise the fallback names are tried
		/// in order, Chest through Hub001, and the first attachable one is returned, or null if
		/// none is.
		/// </summary>
		public static Transform GetAttachBone(ObjectInfo info, bool fromRagDoll)
		{
			if(info.biped == null)
				return null;
			var root = GetRootBone(info, fromRagDoll);

			Transform attachBone = null;
			if(info.evilHandPickupClient != null && info.evilHandPickupClient.carryBone != null)
			{
				// Compatible with Magicka 1.0: carryBone is defined in path of Mimic of Animated
				var animtatedRoot = info.biped.GetRoot(CharacterPhysics.HierarchyType.Animated); // must use 'Animated' for path to be identical for both DeadBody and DeadBodyMimic
				var path = animtatedRoot.transform.GetPath(info.evilHandPickupClient.carryBone); // so always obtain path from animated
				// The path is taken from the Animated root and then resolved under the requested
				// root, so the same bone is found in both DeadBody and DeadBodyMimic.
				attachBone = TransformExtensionsShared.GetChild(root, path);
				if(!IsAttachable(attachBone))
				{
					// The warning is shown only once per biped.
					if(!info.biped.hack_ErrorWasShown) {
						Debug.LogWarning(string.Format("Character {0} has explicit carryBone {1} which is not attachable (is not part of ragdoll)", info.biped.name, path), info.biped);
						info.biped.hack_ErrorWasShown = true;
					}
					attachBone = null;
				}
			}
			// try fallback bone names if explicit didn't work or wasn't defined
			if(attachBone != null) return attachBone;
			attachBone = GetBone(info, "Chest", fromRagDoll);
			if (attachBone != null) return attachBone;
			attachBone = GetBone(info, "Neck", fromRagDoll);
			if (attachBone != null) return attachBone;
			attachBone = GetBone(info, "Bip01 Neck", fromRagDoll);
			if (attachBone != null) return attachBone;
			attachBone = GetBone(info, "Neck_left", fromRagDoll);
			if (attachBone != null) return attachBone;
			attachBone = GetBone(info, "Bone_RibCage", fromRagDoll);
			if (attachBone != null) return attachBone;
			attachBone = GetBone(info, "Head", fromRagDoll);
			if (attachBone != null) return attachBone;
			attachBone = GetBone(info, "Hub001", fromRagDoll);

			return attachBone;
		}

		public static Transform GetRootBone(ObjectInfo info, bool fromRagDoll)
		{
			if(info.biped == null)
				return null;
			// fromRagDoll selects DeadBodyMimic; otherwise DeadBody is used.
			var type = fromRagDoll ? CharacterPhysics.HierarchyType.DeadBodyMimic : CharacterPhysics.HierarchyType.DeadBody;
			var root = info.biped.GetRoot(type);
			if(root == null)
			{
				LoggingBase<UnityEngine.Object>.Fail(info.biped, "Failed to get root from '{0}' '{1}'", info.go, type);
				return null;
			}
			return root.transform;
		}

		/// <summary>
		/// Locks every linear and angular axis, anchored at the bone's origin in world space, so
		/// the bone moves with the hand's Rigidbody.
		/// </summary>
		ConfigurableJoint CreateCarryJoint(Transform obj, Transform parent)
		{
			var joint = obj.gameObject.AddComponent<ConfigurableJoint>();

			joint.xMotion = ConfigurableJointMotion.Locked;
			joint.yMotion = ConfigurableJointMotion.Locked;
			joint.zMotion = ConfigurableJointMotion.Locked;

			joint.angularXMotion = ConfigurableJointMotion.Locked;
			joint.angularYMotion = ConfigurableJointMotion.Locked;
			joint.angularZMotion = ConfigurableJointMotion.Locked;

			joint.angularXLimitSpring = new SoftJointLimitSpring() {spring = 500f, damper=0f};
			joint.angularYZLimitSpring = new SoftJointLimitSpring() {spring = 500f, damper=0f};

			joint.lowAngularXLimit = new SoftJointLimit() {limit = -2.5f, bounciness=0.1f};
			joint.highAngularXLimit = new SoftJointLimit() {limit = 2.5f, bounciness=0.1f};
			joint.angularYLimit = new SoftJointLimit() {limit = 1.5f, bounciness=0.1f};
			joint.angularZLimit = new SoftJointLimit() {limit = 5f, bounciness=0.1f};


			joint.anchor = Vector3.zero;
			joint.configuredInWorldSpace = true;
			joint.connectedBody = parent.GetComponent<Rigidbody>();

			return joint;
		}
		
		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
