/*
 * Turns a unit's activity changes into bubble events and an optional sound. Once started, it adds
 * itself to the static All list and raises OnProviderEnabled so the panel can attach a bubble. On
 * disable it leaves the list and raises OnProviderDisabled. The static ShowBubbleOnce RPC relays a
 * request for a one-shot bubble to the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client {


	[EvilRequireComponent(typeof(UnitClient))]
	public class ThoughtBubbleProvider : EvilBehaviour {
		public static List<ThoughtBubbleProvider> All = new List<ThoughtBubbleProvider>();

		[SerializeField]
		[Sound(LoopAllowEn.NotLooped)]
		private string activityChangedSound;

		/// <summary>
		/// Set in EvilStart; until then Init does nothing, so no provider registers before it has
		/// started.
		/// </summary>
		private bool initialized;

		private static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset() {
			bone = CommonBones.AboveHead,
			positionOffset = new Vector3(0.0f, 0.2f, 0.0f)
		};


		public static event System.Action<GameObject, string> OnShowBubbleOnce;
		public static event System.Action<ThoughtBubbleProvider> OnProviderEnabled;
		public event System.Action<ThoughtBubbleProvider> OnProviderDisabled;
		public event System.Action<ThoughtBubbleProvider, ActivityTypeEn, ActivityTypeEn> OnActivityChanged;


		public ActivityTypeEn CurrentActivity { get { return GetComponent<UnitClient>().ActivityInfo.ActivityType; } }


		protected override void EvilStart() {
			base.EvilStart();
			initialized = true;
			Init();
		}


		protected override void OnEvilEnable() {
			base.OnEvilEnable();
			Init();
		}


		private void Init() {
			if (!initialized) {
				return;
			}

			GetComponent<UnitClient>().ActivityChanged += ActivityChanged;

			All.Add(this);
			if (OnProviderEnabled != null) {
				OnProviderEnabled(this);
			}
		}


		protected override void OnEvilDisable() {
			UnitClient unit = GetComponent<UnitClient>();
			if (unit != null) {
				unit.ActivityChanged -= ActivityChanged;
			}

			All.Remove(this);
			if (OnProviderDisabled != null) {
				OnProviderDisabled(this);
			}

			base.OnEvilDisable();
		}


		private void ActivityChanged(UnitClient unit, ActivityInfo oldActivity, ActivityInfo newActivity) {
			// Switching between GoldDig and BringLoot, in either direction, raises no bubble and
			// plays no sound.
			if (oldActivity.ActivityType == ActivityTypeEn.GoldDig && newActivity.ActivityType == ActivityTypeEn.BringLoot
				|| oldActivity.ActivityType == ActivityTypeEn.BringLoot && newActivity.ActivityType == ActivityTypeEn.GoldDig) {
				return;
			}

			EvilHandPickupClient pickup = unit.GetComponent<EvilHandPickupClient>();
			// A unit that is picked up raises no bubble event and plays no sound.
			if(pickup != null && pickup.IsPickedUp) {
				 return;
			}

			if(OnActivityChanged != null) {
				OnActivityChanged(this, oldActivity.ActivityType, newActivity.ActivityType);
			}

			if (ShouldPlayActivityChangedSound(unit, oldActivity, newActivity)) {
				SoundManager.PlaySound(gameObject, activityChangedSound, false);
			}
		}

		private bool ShouldPlayActivityChangedSound(UnitClient unit, ActivityInfo oldActivity, ActivityInfo newActivity) {
			if (CinematicManagerClient.IsCinematicModeEnabled()) {
				return false;
			}

			if (!unit.IsAlive) {
				return false;
			}

			// A change into or out of Stunned stays silent, although the bubble event has already
			// been raised.
			if (oldActivity.ActivityType == ActivityTypeEn.Stunned || newActivity.ActivityType == ActivityTypeEn.Stunned) {
				return false;
			}

			EvilHandPickupClient pickup = unit.GetComponent<EvilHandPickupClient>();
			if (pickup != null && pickup.IsPickedUp) {
				return false;
			}

			return true;
		}


		/// <summary>
		/// Passes the same activity as old and new, so a bubble that is already open only gets its
		/// duration reset, and a closed one is shown.
		/// </summary>
		public void ShowActivity() {
			if(OnActivityChanged != null) {
				ActivityTypeEn currentActivity = CurrentActivity;
				OnActivityChanged(this, currentActivity, currentActivity);
			}
		}
		
		[RPCTarget]
		static void ShowBubbleOnce(GameObject target, string bubbleIcon) {
			if (OnShowBubbleOnce != null) {
				OnShowBubbleOnce(target, bubbleIcon);
			}
		}
	}
}
