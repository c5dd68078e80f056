/*
 * Drives a door's Sage state machine from the units near it, its lock mode and its deactivated
 * flag. Trigger colliders call OpenDoor and CloseDoor, which maintain the nearby list, and a
 * five-second poll also drops destroyed or distant units. Every change ends in UpdateOpenState,
 * which asks ShouldBeOpen and writes the open variable with a front or back direction, playing
 * sounds on transitions. Damage is turned into the hit and die triggers.
 */
using UnityEngine;
using Seltalia.Shared;
using SageInternal;
using System.Collections.Generic;

namespace Seltalia.Client
{
	[AddComponentMenu("Sage/Game/DoorSage_GameController")]
	public class DoorSage_GameController : DoorSage_BaseController, IOnDamageReactor
	{
		LockedEn locked;
		bool isDeactivated;
		[SerializeField]
		GameObject lockedObject;
		private List<Transform> nearby = new List<Transform>();
		public OwnerEn openForOwner;
		public bool alwaysOpenWhenUnlocked = false;
		private Vector3 lastTrigger;

		[SerializeField]
		[Sound(LoopAllowEn.NotLooped)]
		string openSound;
		[SerializeField]
		[Sound(LoopAllowEn.NotLooped)]
		string closeSound;

		void IOnDamageReactor.OnDamage(OnCombatDamageArgs a)
		{
			// The attacker counts as in front when it lies on the side the door's forward axis
			// points to; with no attacker the front hit is used.
			if ((a.attacker == null || Vector3.Dot(transform.rotation * Vector3.forward, a.attacker.transform.position - transform.position) > 0))
				Trigger_hit_front();
			else
				Trigger_hit_back();
			if (a.target != null)
			{
				var targetWh = a.target.GetComponent<CombatClient>();
				// Die fires only when the damaged target has a CombatClient that reports it is no
				// longer alive.
				if (targetWh != null && !targetWh.Alive)
				{
					Trigger_die();
				}
			}
		}

		public void Start()
		{
			base.Start();
			if (animationTarget == null)
				animationTarget = GetComponentInChildren<Animation>();
			// Polls every five seconds, starting five seconds after Start, to drop units that left
			// without an exit event.
			InvokeRepeating("CheckNearby", 5f, 5f);
		}

		private void CheckNearby()
		{
			var count = nearby.Count;
			// Units that are destroyed or more than 10 units away by Distance2D are dropped;
			// decrementing i makes the loop recheck the slot just filled by the removal.
			for (int i = 0; i < nearby.Count; ++i)
				if (nearby[i] == null || nearby[i].position.Distance2D(transform.position) > 10f)
					nearby.RemoveAtUnsorted(i--);
			// The open state is recomputed only when something was removed.
			if (nearby.Count != count)
				UpdateOpenState();
		}

		void UpdateOpenState()
		{
			if (ShouldBeOpen())
			{
				// A deactivated door that is already open keeps its current direction instead of
				// swinging to the other side.
				if (isDeactivated && open != SageDoorState.Closed)
					return;
				if (open == SageDoorState.Closed && !string.IsNullOrEmpty(openSound)) SoundManager.PlaySound(gameObject, openSound);
				// The last opener's position is taken into door space: positive z, or no opener
				// recorded yet, opens to the front, otherwise to the back.
				if (lastTrigger == Vector3.zero || (transform.worldToLocalMatrix.MultiplyPoint3x4(lastTrigger)).z > 0) open = SageDoorState.Open_Front;
				else open = SageDoorState.Open_Back;
			}
			else
			{
				if (open != SageDoorState.Closed && !string.IsNullOrEmpty(closeSound)) SoundManager.PlaySound(gameObject, closeSound);
				open = SageDoorState.Closed;
			}
		}

		bool ShouldBeOpen()
		{
			// Deactivation overrides every lock mode.
			if (isDeactivated)
				return true;
			switch (locked)
			{
				case LockedEn.LockedForAll:
				case LockedEn.LockedForUnitsInHomeRegion: return false;
				case LockedEn.Unlocked:
					if (alwaysOpenWhenUnlocked)
						return true;
					// An unlocked door opens only with someone nearby, and then either for anyone
					// when openForOwner is NoOne or only for a unit of that owner.
					if (nearby.Count == 0)
						return false;
					if (openForOwner == OwnerEn.NoOne)
						return true;
					for (int i = 0; i < nearby.Count; ++i)
						if (nearby[i] != null && OwnerClient.Get(nearby[i]) == openForOwner)
						return true;
					return false;
				case LockedEn.LockedForPlayer:
					// A door locked for the player still opens when an AI-owned unit is nearby.
					for (int i = 0; i < nearby.Count; ++i)
						if (nearby[i] != null && OwnerClient.Get(nearby[i]).IsAI())
						return true;
					return false;

				default: return false;
			}
		}

		public void OpenDoor(Transform opener)
		{
			var owner = OwnerClient.Get(opener);
			// Units without an owner are ignored, here and in CloseDoor.
			if (owner == OwnerEn.NoOne)
				return;
			lastTrigger = opener.position;
			// Ties the opener's destruction to CloseDoor, so it leaves the list even without a
			// trigger exit.
			opener.GetOrAddComponent<TriggerOnDestroy>().OnBeingDestroyed += CloseDoor; 
			nearby.Add(opener);
			nearby.RemoveAll(Utils.IsNull);
			UpdateOpenState();
		}
		public void CloseDoor(Transform opener)
		{
			var owner = OwnerClient.Get(opener);
			if (owner == OwnerEn.NoOne)
				return;
			var tod = opener.GetComponent<TriggerOnDestroy>();
			if (tod != null)
			{
				// Drops the destruction hook that OpenDoor added.
				tod.OnBeingDestroyed -= CloseDoor;
			}
			nearby.Remove(opener);
			nearby.RemoveAll(Utils.IsNull);
			UpdateOpenState();
		}

		private void OnDestroy()
		{
			// Unhooks CloseDoor from every surviving unit, so their later destruction does not
			// call into this destroyed door.
			for (int i = 0; i < nearby.Count; ++i)
			{
				if (nearby[i] == null)
					continue;
				var tod = nearby[i].GetComponent<TriggerOnDestroy>();
				if (tod != null)
				{
					tod.OnBeingDestroyed -= CloseDoor;
				}
			}
			nearby.Clear();
			base.OnDestroy();
		}

		public LockedEn Locked
		{
			get { return locked; }
			set
			{
				if (lockedObject != null)
				{
					// The lock marker is shown only for LockedForUnitsInHomeRegion, and its named
					// animation clip is played then.
					lockedObject.SetActive(value == LockedEn.LockedForUnitsInHomeRegion);
					if (value == LockedEn.LockedForUnitsInHomeRegion)
					{
						var anim = lockedObject.GetComponentInChildren<Animation>();
						if (anim != null)
					        anim.Play("item_Healpot_Loop");
					}
				}
				locked = value;
				UpdateOpenState();
			}
		}

		public bool Deactivated
		{
			get { return isDeactivated; }
			set
			{
				isDeactivated = value;
				// Both setters recompute the open state at once, so lock and deactivation changes
				// take effect immediately.
				UpdateOpenState();
			}
		}
	}
}
