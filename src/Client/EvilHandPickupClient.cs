/*
 * Keeps the client-side pickup state of an object that an evil hand can carry, and plays the drop
 * on the object's ragdoll. OnTryPickup marks the object as carried and hides its health bar, and
 * OnPickup stops any drop still in progress. OnDrop moves the hand into wasCarryingHand and starts
 * a coroutine chain. That chain either pulls the ragdoll toward a drop position and hides it
 * (fireUnit), or lets it fall, waits for floor contact and slowdown, and then gets up or freezes.
 * OnDropFinished clears the state, and the client whose own hand dropped the object reports the
 * final position. Floor contact arrives through body-part collision events registered on enable,
 * and the synchronized alive flag sets the forces used and chooses the get-up or freeze path.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Biped;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[RPCTarget]
	public class EvilHandPickupClient : EvilBehaviour
	{
		/// <summary>
		/// Set true in OnTryPickup and cleared by OnCancelPickup or OnEvilDisable. It stays true
		/// through the whole visual drop until OnDropFinished.
		/// </summary>
		private bool isPickedUp = false;

		// Only set for locally owned objects. Holds the time
		// until this machines local hand calls
		// RPC_EvilHandIsNear.
		[HideInInspector]
		public float nextEvilHandIsNearRpcTime = 0;

		/// <summary>
		/// OnDrop moves the hand into wasCarryingHand and clears this field. OnDropFinished later
		/// compares wasCarryingHand with EvilHand.MyHand to decide whether this client reports the
		/// putdown.
		/// </summary>
		private EvilHand carryingHand = null;
		private EvilHand wasCarryingHand = null;

		[NonSerialized, SynchFrom(18597)]
		public EvilHandPickupTypeEn pickupType = EvilHandPickupTypeEn.Default;
		
		/// <summary>
		/// Treated as a counter: any value above zero blocks IsPickupPossible.
		/// </summary>
		[SynchFrom(61560)]
		private int preventPicking = 0;
		
		/// <summary>
		/// Cleared on pickup and cancel, set by OnCollisionEnterBodyPart, and polled by
		/// VisualDrop_WaitForFloorHit.
		/// </summary>
		[NonSerialized]
		public bool hitFloor;

		/// <summary>
		/// Resolved to carryBone by a recursive child search in OnEvilEnable; carryBone stays unset
		/// when the name is empty.
		/// </summary>
		public string carryBoneName;
		[NonSerialized]
		public Transform carryBone;
		public Vector3 carryBoneOffsetPosition = new Vector3(-0.2f, -0.45f, 0.2f);
		
		// A sound to play when the object is picked up by a hand
		[Sound(LoopAllowEn.NotLooped)]
		public string pickupSound = null;
		// A sound to play when the object is dropped by a hand
		[Sound(LoopAllowEn.NotLooped)]
		public string dropSound = null;

		/// Action to be fired when pickups on this object change
		/// This can for example be picked up,
		/// picking prevention etc.
		public event Action OnPickupChanged;

		/// <summary>
		/// Recorded in OnDrop only when the local hand drops the object; GetFinalDropPosition falls
		/// back to it when the actual position looks implausible.
		/// </summary>
		[NonSerialized]
		private PosHead targetDropPosition;

		/// <summary>
		/// Switches the ragdoll forces, whether sounds play and the end of the floor drop;
		/// AliveChanged carries the same SynchFrom attribute and reacts when it changes.
		/// </summary>
		[SynchFrom(57683, false)]
		private bool alive = true;
		public bool reactToEvilHandIsNear = true;

		/// <summary>How long the hand goes down and comes up again to take this object.</summary>
		public struct PickupTimes
		{
			public float downTime;
			public float upTime;
		}

		/// <summary>Time the hand needs to reach down to the object: a ragdoll (living unit) takes longer.</summary>
		public float pickupDownTime = 0.125f;
		public float pickupUpTime = 0.125f;
		/// <summary>Extra time to go down when the hand already carries something.</summary>
		public float pickupDownTimeCarrying = 0.1f;

		/// <summary>
		/// With the defaults, a hand already carrying something gets downTime 0.125 + 0.1 = 0.225,
		/// otherwise 0.125; upTime is 0.125 either way.
		/// </summary>
		public PickupTimes GetPickupTimes(bool handCarriesSomething)
		{
			return new PickupTimes
			{
				downTime = pickupDownTime + (handCarriesSomething ? pickupDownTimeCarrying : 0f),
				upTime = pickupUpTime,
			};
		}

		public bool IsPickedUp
		{
			get { return isPickedUp; }
		}

		/// <summary>
		/// IsVisualizedCarry also requires the hand to be showing this object, IsReallyPickedUp
		/// asks the hand through IsCarried, and IsVisible additionally needs the hand to be
		/// visible.
		/// </summary>
		public bool IsVisualizedCarry { get { return isPickedUp && carryingHand != null && carryingHand.visualizedCarry == gameObject; } }
		public bool IsReallyPickedUp { get { return isPickedUp && carryingHand != null && carryingHand.IsCarried(this); } }
		public bool IsVisible { get { return isPickedUp && carryingHand != null && carryingHand.visualizedCarry == gameObject && carryingHand.IsVisible; } }

		/// <summary>
		/// A living unit gets 0.5 while falling and 4 after hitting the floor; a dead one gets 0.15
		/// in both phases.
		/// </summary>
		public float RagdollForce { get { return alive ? 4f : 0.15f; } }
		public float RagdollDropForce { get { return alive ? 0.5f : RagdollForce; } }

		public bool IsPreventPicking
		{
			get { return preventPicking > 0; }
		}

		/// <summary>
		/// The carry bone is looked up again on every enable, and the collision handler registered
		/// here is removed in OnEvilDisable.
		/// </summary>
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			if (!string.IsNullOrEmpty(carryBoneName))
			{
				carryBone = transform.FindChildRecursive(carryBoneName);
			}
			RegisterCollisionEvents();
		}

		protected override void OnEvilDisable()
		{
			UnregisterCollisionEvents();
			
			// Disabling a carried object takes it out of the hand at once and resets the carry
			// state before the base class is disabled.
			if (carryingHand && isPickedUp)
			{
				carryingHand.RemoveCarriedImmediately(gameObject);

				isPickedUp = false;
				carryingHand = null;

				if (OnPickupChanged != null)
				{
					OnPickupChanged();
				}
			}

			base.OnEvilDisable();
		}

		public bool IsPickupPossible()
		{
			return !isPickedUp && !IsPreventPicking;
		}

		/// <summary>
		/// Only the HealthBarProvider is toggled, and only if one exists: it is disabled while
		/// carried and enabled again by OnCancelPickup.
		/// </summary>
		private void SetObjectStatus(bool status)
		{
			HealthBarProvider hb = GetComponent<HealthBarProvider>();
			if (hb != null)
			{
				hb.enabled = status;
			}
		}

		/// <summary>
		/// Marks the object as carried right away and fires OnPickupChanged; it does not check
		/// IsPickupPossible itself.
		/// </summary>
		public void OnTryPickup(EvilHand hand)
		{
			carryingHand = hand;
			isPickedUp = true;
			hitFloor = false;
			SetObjectStatus(false);

			if (OnPickupChanged != null)
				OnPickupChanged();
		}
		/// <summary>
		/// The sound needs a non-empty name and a living unit. Stopping coroutines ends a drop
		/// chain from an earlier drop, so grabbing a unit mid-fall does not finish that drop later.
		/// </summary>
		public void OnPickup()
		{
			if (pickupSound != null && !pickupSound.Equals(string.Empty) && alive)
			{
				SoundManager.PlaySound(gameObject, pickupSound, false);
			}
			
			StopAllCoroutines();
			
			DraggableClient dgbl = gameObject.GetComponent<DraggableClient>();
			if (dgbl != null)
				dgbl.CancelKnockback();
		}

		public void CancelRagdollCoroutines()
		{
			StopAllCoroutines();
		}
		
		/// <summary>
		/// isPickedUp stays true here; only the carrying hand moves to wasCarryingHand. Coroutines
		/// are stopped first so that only one drop chain runs at a time.
		/// </summary>
		public void OnDrop (EvilHandSimulator.ObjectInfo info, Vector3 dropForce, bool fireUnit)
		{
			LoggingBase<UnityEngine.Object>.Assert(this, carryingHand != null, "OnDrop called for {0} but carryingHand was null", gameObject);
			
			if( carryingHand == EvilHand.MyHand ) {
				targetDropPosition = transform.GetPosHead();
				REvilHandPickup.FirePutdown(this, targetDropPosition);
			}
			
			if (alive && dropSound != null && !dropSound.Equals(string.Empty))
			{
				SoundManager.PlaySound(gameObject, dropSound, false);
			}
			
			wasCarryingHand = carryingHand;
			carryingHand = null;
			StopAllCoroutines();
			StartCoroutine(VisualDrop(info, dropForce, fireUnit));
		}
		
		/// <summary>
		/// The sub-routines are yielded as nested coroutines on this component, so the
		/// StopAllCoroutines calls in OnPickup, OnDrop and CancelRagdollCoroutines end the whole
		/// chain. If the biped is already gone, the drop is still finished after 0.2 seconds.
		/// </summary>
		private IEnumerator VisualDrop (EvilHandSimulator.ObjectInfo info, Vector3 dropForce, bool fireUnit)
		{
			Transform rdRoot = info.GetRootBone(true);
			Transform realRoot = info.GetRootBone(false);
			Transform rdAttachBone = info.GetAttachBone(true);
			
			if (info.biped == null) // Sometimes the ragdoll is destroyed before the drop.
			{
				yield return new WaitForSeconds(0.2f);
				info.evilHandPickupClient.OnDropFinished();
			}
			else if (fireUnit)
			{
				yield return StartCoroutine(VisualDrop_FireUnit(info, dropForce));
			}
			else
			{
				yield return StartCoroutine(VisualDrop_DropOnFloor(info, dropForce));
			}
		}

		/// <summary>
		/// Used when the unit is fired: the ragdoll's collisions with the nearest InsideTerrain are
		/// ignored, body speeds are clamped, an impulse scaled by mass is applied, and every body
		/// is then pulled toward the client drop position.
		/// </summary>
		private IEnumerator VisualDrop_FireUnit (EvilHandSimulator.ObjectInfo info, Vector3 dropForce)
		{
			Transform rdRoot = info.GetRootBone(true);
			Transform realRoot = info.GetRootBone(false);
			Transform rdAttachBone = info.GetAttachBone(true);
			

			Pos targetPos = EvilHand.GetClientDropPosition(rdRoot.position.ToPos(), true);
			
			// And ignore collisions with the terrain it flies over
			InsideTerrain terrain = EvilTerrain.GetClosestTerrain(transform.position) as InsideTerrain;
			TerrainCollider col = terrain != null ? terrain.GetComponent<TerrainCollider>() : null;
			
			if (col != null)
			{
				var cols = ListPool<Collider>.Get();
				try {
					info.biped.GetRoot(CharacterPhysics.HierarchyType.Ragdoll).GetComponentsInChildren<Collider>(cols);
					for (int i=0; i < cols.Count; ++i)
					{
						var c = cols[i];
						Physics.IgnoreCollision(c, col);
					}
				} finally {
					ListPool<Collider>.Free(ref cols);
				}
			}

			{
				var rbs = ListPool<Rigidbody>.Get();
				try {
					rdRoot.GetComponentsInChildren<Rigidbody>(rbs);
					for (int i=0; i < rbs.Count; ++i) {
						var r = rbs[i];
						r.velocity = r.velocity.CmpClamp(0f, 0.25f);
					}
				} finally {
					ListPool<Rigidbody>.Free(ref rbs);
				}
			}
			
			info.biped.SetRagdollPhysicalProperties(RagdollDropForce);
			rdAttachBone.GetComponent<Rigidbody>().AddForce(info.biped.mass * dropForce, ForceMode.Impulse);
			
			{ var t=2.0f; while (t>0f) { var detect_collisions = t > 0.7f;
			
			var rbs = ListPool<Rigidbody>.Get();
			try {
			rdRoot.GetComponentsInChildren<Rigidbody>(rbs);
			for (int i=0; i < rbs.Count; ++i) {
				var r = rbs[i];
				// The target is built at each body's own centre-of-mass height. A body 0.5 units
				// from it gets a velocity change of 20 in that step.
				var delta = targetPos.ToVector3(r.worldCenterOfMass.y) - r.worldCenterOfMass;
				r.AddForce(delta * 40f, ForceMode.VelocityChange);
				r.detectCollisions = detect_collisions;
			}
			} finally {
				ListPool<Rigidbody>.Free(ref rbs);
			}
			
			yield return new WaitForFixedUpdate();

			// A missing biped ends the coroutine without OnDropFinished, while a missing ragdoll
			// root only leaves the loop so the drop is still finished below.
			if (info.biped == null) {
				Debug.LogError("CharacterPhysics deleted during VisualDrop without stoping coroutine?", info.evilHandPickupClient);
				yield break;
			}
			if (rdRoot == null) {
				Debug.LogWarning("CharacterPhysics: physics deactivated during VisualDrop", info.evilHandPickupClient);
				break;
			}
				
			t -= Time.fixedDeltaTime;
			}}
			
			// After reporting the drop as finished, the unit stays hidden for 3 seconds and then
			// returns to animation skinning without its ragdoll hierarchy.
			info.biped.DisableRagdollForce();
			info.evilHandPickupClient.OnDropFinished();
			yield return 0;
			
			// Fire/detonate this unit.
			gameObject.SetRenderersVisible(false);
			yield return new WaitForSeconds(3.0f);
			
			gameObject.SetRenderersVisible(true);
			info.biped.animationInterface.ragdoll = false;
			info.biped.SetSkinningSource(CharacterPhysics.HierarchyType.Anim);
			info.biped.SetHierarchy(CharacterPhysics.HierarchyType.Ragdoll, null);
						
			yield break;
		}
		
		/// <summary>
		/// Waits up to 2 seconds for floor contact, switches to the stronger RagdollForce, and then
		/// waits up to 1 second for the overall velocity to drop below 0.5. A living unit gets up
		/// and finishes; a dead one goes to VisualDrop_Freeze, which finishes the drop itself.
		/// </summary>
		private IEnumerator VisualDrop_DropOnFloor(EvilHandSimulator.ObjectInfo info, Vector3 dropForce)
		{
			Transform rdRoot = info.GetRootBone(true);
			Transform realRoot = info.GetRootBone(false);
			Transform rdAttachBone = info.GetAttachBone(true);
			
			// Lastly, turn up the force again to make the dropped ragdoll stand up
			info.biped.SetRagdollPhysicalProperties(RagdollDropForce);
			rdAttachBone.GetComponent<Rigidbody>().AddForce(info.biped.mass * dropForce, ForceMode.Impulse);
			
			// The force should decrease a bit after it hits the ground, to avoid it going about too crazy.
			yield return StartCoroutine(VisualDrop_WaitForFloorHit(info, 2.0f));
			
			info.biped.SetRagdollPhysicalProperties(RagdollForce);
			yield return StartCoroutine(VisualDrop_WaitForSlowDown(info, 0.5f, 1.0f));
			
			if (alive)
			{
				yield return StartCoroutine(VisualDrop_GetUp(info.biped));
				
				info.evilHandPickupClient.OnDropFinished();
			}
			else
			{
				yield return StartCoroutine(VisualDrop_Freeze(info));
			}
		}
		
		/// <summary>
		/// When CharacterTransform is a separate child, the root takes over its world pose and the
		/// child's local offset is reset, so the model keeps its place. The unit is then snapped to
		/// the ground and its nav agent gets the new predicted position.
		/// </summary>
		private IEnumerator VisualDrop_GetUp(Biped.CharacterPhysics physics)
		{
			// Blend the ragdoll movement back to the animation.
			yield return StartCoroutine( physics.GetUpWait() );
			
			var body = physics.transform;
			var assetBody = physics.CharacterTransform;
			if (body != assetBody) {
				body.position = assetBody.position;
				body.rotation = assetBody.rotation;
				
				assetBody.localPosition = Vector3.zero;
				assetBody.localRotation = Quaternion.identity;
			}
			
			transform.position = Picking.GetGroundPosition(transform.position);

			// Notify NavAgent we are back at our feet
			ClientNavAgent navAgent = physics.gameObject.GetComponent<ClientNavAgent>();
			if (navAgent != null)
			{
				navAgent.SetPredictedServerPosition(transform.position.ToPos());
			}
		}
		
		/// <summary>
		/// OnDropFinished runs before the waits, so the putdown is reported without waiting for the
		/// ragdoll to come to rest. Freezing starts once every body is below speed 0.05, or after
		/// at most 2 seconds.
		/// </summary>
		private IEnumerator VisualDrop_Freeze(EvilHandSimulator.ObjectInfo info)
		{
			ClientNavAgent navAgent = info.go.GetComponent<ClientNavAgent>();
			if (navAgent != null)
			{
				navAgent.SetServerPosition(transform.position.ToPos());
			}
			
			info.evilHandPickupClient.OnDropFinished();

			// If we enter slowmotion, not wait so long
			yield return StartCoroutine(VisualDrop_WaitForSlowDownMax(info, 0.05f, 2.0f));
			
			yield return StartCoroutine(VisualDrop_FreezeRagdollParts(info, 1.0f));
		}
		
		/// <summary>
		/// When a unit comes back to life with a drop still pending (wasCarryingHand set), the drop
		/// is finished here so its state and the report are not left hanging.
		/// </summary>
		[SynchFrom(57683, false)]
		private void AliveChanged(bool oldValue, bool newValue)
		{
			if (oldValue == newValue) {
				return;
			}
			
			if (newValue) {
				OnResurrect();

				if (wasCarryingHand != null) {
					OnDropFinished();
				}
			} else {
				OnDied();
			}
		}
		
		/// <summary>
		/// Stops running drop coroutines and, if a ragdoll root exists, re-enables the ragdoll and
		/// plays the get-up.
		/// </summary>
		private void OnResurrect()
		{
			CharacterPhysics rbiped = gameObject.Cmp<CharacterPhysics>();
			if (rbiped == null) {
				return;
			}
			
			CancelRagdollCoroutines();
			
			if (rbiped.GetRoot(CharacterPhysics.HierarchyType.Ragdoll) != null) {
				rbiped.EnableRagdoll(CharacterPhysics.HierarchyType.Ragdoll);
				StartCoroutine(VisualDrop_GetUp(rbiped));
			}
		}
		
		private void OnDied()
		{
			CharacterPhysics rbiped = gameObject.Cmp<CharacterPhysics>();
			if (rbiped == null) {
				return;
			}
		}
		
		/// <summary>
		/// Each fixed step scales the velocities by a factor that falls from 1 to 0 over maxWait of
		/// fixed time; with maxWait 1, the factor is 0.5 after 0.5 seconds. Bodies slower than
		/// 0.001 become kinematic, and the loop ends when none is moving or time runs out, then
		/// FreezeRagdoll is called.
		/// </summary>
		private IEnumerator VisualDrop_FreezeRagdollParts(EvilHandSimulator.ObjectInfo info, float maxWait)
		{
			Transform rdRoot = info.GetRootBone(true);
			bool somethingUnfrozen = true;
			
			// Freeze all bodyparts
			using (var bodyParts = rdRoot.CmpAll<Biped.BodyPart>()) {
				while (bodyParts.MoveNext()) {
					var bp = bodyParts.current;
					bp.AnimationMode = Biped.AnimationMode.Frozen;
				}
			}
			
			float waitStart = Time.fixedTime;
			float waitMax = maxWait;
			
			while (maxWait > 0 && somethingUnfrozen) 
			{
				maxWait -= Time.deltaTime;
				
				somethingUnfrozen = false;
				using (var rigidbodies = rdRoot.CmpAll<Rigidbody>()) {
					while (rigidbodies.MoveNext()) {
						var r = rigidbodies.current;
						if (r.isKinematic)
							continue;
							
						float speedMod = 1f - ((Time.fixedTime - waitStart) / waitMax);
						
						r.angularVelocity *= speedMod;
						r.velocity *= speedMod;
						
						if (r.velocity.sqrMagnitude < 1e-6f)
						r.isKinematic = true;
						else
						somethingUnfrozen = true;
					}
				}
				
				yield return new WaitForFixedUpdate();
			}
			
			info.biped.FreezeRagdoll();
		}
		
		/// <summary>
		/// Polls every 0.05 seconds until hitFloor is set or the wait budget is used up.
		/// </summary>
		private IEnumerator VisualDrop_WaitForFloorHit(EvilHandSimulator.ObjectInfo info, float maxWait)
		{
			while (!info.evilHandPickupClient.hitFloor && maxWait > 0)
			{
				yield return new WaitForSeconds(0.05f);
				maxWait -= Time.deltaTime;
			}
		}
		
		/// <summary>
		/// Compares squared speeds, so a maxVelocity of 0.5 is tested against 0.25.
		/// </summary>
		private IEnumerator VisualDrop_WaitForSlowDown (EvilHandSimulator.ObjectInfo info, float maxVelocity, float maxWait)
		{
			Transform rdRoot = info.GetRootBone(true);

			float velocitySq = maxVelocity * maxVelocity;
			while (info.biped.GetOverallVelocity(rdRoot).sqrMagnitude > velocitySq && maxWait > 0)
			{
				yield return 0;
				maxWait -= Time.deltaTime;
			}
		}
		
		/// <summary>
		/// Uses the fastest single body rather than the overall velocity, so one limb still moving
		/// keeps the wait going.
		/// </summary>
		private IEnumerator VisualDrop_WaitForSlowDownMax (EvilHandSimulator.ObjectInfo info, float maxSpeed, float maxWait)
		{
			Transform rdRoot = info.GetRootBone(true);

			while (info.biped.GetMaxSpeed(rdRoot) > maxSpeed && maxWait > 0)
			{
				yield return 0;
				maxWait -= Time.deltaTime;
			}
		}

		/// <summary>
		/// Does nothing when the object is not carried; otherwise it snaps the object to the
		/// ground, shows the health bar again and fires OnPickupChanged.
		/// </summary>
		public void OnCancelPickup()
		{
			if (!isPickedUp)
				return;
			
			carryingHand = null;
			isPickedUp = false;
			hitFloor = false;

			transform.position = Picking.GetGroundPosition(transform.position);
			SetObjectStatus(true);

			if (OnPickupChanged != null)
				OnPickupChanged();
		}
		
		/// <summary>
		/// Only the client whose own hand did the drop sends FirePutdownFinished. Clearing
		/// wasCarryingHand keeps a later resurrection from finishing the same drop again.
		/// </summary>
		public void OnDropFinished ()
		{
			OnCancelPickup();
			
			if( wasCarryingHand == EvilHand.MyHand ) {
				PosHead finalDropPosition = GetFinalDropPosition();
				REvilHandPickup.FirePutdownFinished(this, finalDropPosition);
			}
			wasCarryingHand = null;
		}
		
		/// <summary>
		/// Example: at y 10 with ground height 5, the difference of 5 exceeds 3, so the expected
		/// position is used. An on-ground position more than 30 away from the expected one is also
		/// replaced.
		/// </summary>
		private PosHead GetFinalDropPosition ()
		{
			Vector3 pos = transform.position;
			float yDistToFloor = pos.y;
			float yDistToGround = pos.ToPos().ToVector3Ground().y;
			if( MathEx.Abs(yDistToFloor - yDistToGround) > 3f ) {
				Debug.LogWarning ("SafetyNet: Using expected drop position as actual drop position is not on ground.");
				return targetDropPosition;
			}
			
			var posHead = transform.GetPosHead();
			var distToExpectedPosition = (targetDropPosition - posHead).displacement.Length;
			if( distToExpectedPosition > 30f ) {
				Debug.LogWarning ("SafetyNet: Using expected drop position as actual drop is too far away");
				return targetDropPosition;
			}
			return posHead;
		}
		
		/// <summary>
		/// Only the first floor contact counts; a terrain collider, a layer in the bitmask or layer
		/// 9 sets hitFloor.
		/// </summary>
		private void OnCollisionEnterBodyPart(Collision collision)
		{
			if (hitFloor)
			{
				return;
			}
			
			if (collision.collider as TerrainCollider != null)
			{
				hitFloor = true;
				if (OnPickupChanged != null)
				{
					OnPickupChanged();
				}
			}
			
			int collisionLayer = collision.collider.gameObject.layer;
			if (((1 << collisionLayer) & 33685504) > 0 || collisionLayer == 9)
			{
				hitFloor = true;
				if (OnPickupChanged != null)
				{
					OnPickupChanged();
				}
			}
		}


		/// <summary>
		/// The handler is attached only when a CharacterPhysics component is found; objects without
		/// one never set hitFloor through collisions.
		/// </summary>
		private void RegisterCollisionEvents()
		{
			CharacterPhysics phy = gameObject.Cmp<CharacterPhysics>();
			if (phy != null)
			{
				phy.OnBodyPartCollision += OnCollisionEnterBodyPart;
			}
		}
		
		private void UnregisterCollisionEvents()
		{
			CharacterPhysics phy = gameObject.Cmp<CharacterPhysics>();
			if (phy != null)
			{
				phy.OnBodyPartCollision -= OnCollisionEnterBodyPart;
			}
		}
	}
}
