/*
 * Keeps one screen-space bubble over a unit that shows an icon for the unit's current activity.
 * The panel creates the bubble and calls Init with a provider. Enabling the bubble subscribes it
 * to the provider's RendererWatcher and activity events, and to the owner and region events of its
 * EntityReference when one exists; disabling unsubscribes them. The bubble appears only when the
 * unit belongs to the local player, stands on terrain the player owns, is on screen and is not
 * picked up, and the activity has a sprite. EvilUpdateCulled keeps the bubble over the head and
 * counts lifeTime down until the bubble hides.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


namespace Seltalia.Client {


	public class ThoughtBubble : EvilBehaviour {
		/// <summary>
		/// When set, an open bubble is not closed when its time runs out, and a closed bubble is
		/// reopened with ShowBubble(0) on the next culled update.
		/// </summary>
		public static bool forceShow = false;

		public static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset() {
			bone = CommonBones.AboveHead,
			positionOffset = new Vector3(0.0f, 0.2f, 0.0f)
		};

		/// <summary>
		/// Hash of the Animator bool parameter that opens and closes the bubble; ThoughtBubbleOnce
		/// drives the same parameter.
		/// </summary>
		public static int parameterEnabled = Animator.StringToHash("enabled");


		[SerializeField]
		private GameObject bubble;
		[SerializeField]
		private Image activityIcon;
		[SerializeField]
		private float defaultDuration = 5f;
		[SerializeField]
		private Vector3 delta = 50f * Vector3.up;

		/// <summary>
		/// Holds the provider whose events are actually subscribed. It is kept apart from provider
		/// so that Init can switch providers and DeinitProvider still unsubscribes from the old
		/// one.
		/// </summary>
		private ThoughtBubbleProvider initalizedProvider;
		private ThoughtBubbleProvider provider;
		private EvilHandPickupClient pickup;

		private RectTransform rectTransform;
		private bool isOutside;
		private bool isMine;

		/// <summary>
		/// While this is true ShowBubble returns early, so no bubble shows for another owner's unit
		/// or for a unit on terrain the player does not own.
		/// </summary>
		private bool blocked { get { return isOutside || !isMine; } }

		private bool isEnabled;
		/// <summary>
		/// Seconds left to show. HideBubble keeps this value, so BecameVisible can reopen the
		/// bubble for the remaining time after the unit was off screen.
		/// </summary>
		private float lifeTime;
		private bool isCulled;

		/// <summary>
		/// Shared by every bubble and replaced as a whole by LoadSprites.
		/// </summary>
		private static Dictionary<ActivityTypeEn, Sprite> sprites = new Dictionary<ActivityTypeEn, Sprite>();


		protected override void OnEvilEnable() { 
			base.OnEvilEnable();
			InitProvider();
		}


		protected override void OnEvilDisable() {
			DeinitProvider();
			base.OnEvilDisable();
		}


		public void Init(ThoughtBubbleProvider provider) {
			this.provider = provider;

			if (WasEnabled) {
				InitProvider();
			}
		}


		/// <summary>
		/// The provider is copied before DeinitProvider runs, and any previous subscriptions are
		/// removed first, so a repeated enable or Init does not add the handlers twice. Ownership
		/// and region are read once here; after that the entity events keep them current.
		/// </summary>
		private void InitProvider() {
			var provider = this.provider;
			DeinitProvider();

			if (provider == null || bubble == null) {
				return;
			}

			initalizedProvider = provider;

			// The watcher is created on the provider if it is missing, so the visibility and
			// update callbacks have a source.
			RendererWatcher rendererController = UtilsClient.GetOrAddComponent<RendererWatcher>(provider);
			rendererController.onBecameVisible += BecameVisible;
			rendererController.onBecameInvisible += BecameInvisible;
			rendererController.onEvilUpdateCulled += EvilUpdateCulled;

			pickup = provider.GetComponent<EvilHandPickupClient>();
			pickup = pickup != null ? pickup : null;

			rectTransform = GetComponent<RectTransform>();

			provider.OnActivityChanged += ActivityChanged;

			EntityReference entity = provider.GetComponent<EntityReference>();
			if (entity != null) {
				isMine = entity.Owner == OwnerClient.Myself;
				isOutside = OwnerClient.Get(EvilTerrain.GetTerrainContaining(entity.transform.position.ToPos())) != OwnerClient.Myself;

				entity.OwnerChanged += OwnerChanged;
				entity.RegionChanged += RegionChanged;
			}
		}


		private void DeinitProvider() {
			if (initalizedProvider == null) {
				return;
			}

			var provider = initalizedProvider;
			initalizedProvider = null;

			RendererWatcher rendererController = provider.GetComponent<RendererWatcher>();
			if (rendererController != null) {
				rendererController.onBecameVisible -= BecameVisible;
				rendererController.onBecameInvisible -= BecameInvisible;
				rendererController.onEvilUpdateCulled -= EvilUpdateCulled;
			}
			
			EntityReference entity = provider.GetComponent<EntityReference>();
			if (entity != null) {
				entity.OwnerChanged -= OwnerChanged;
				entity.RegionChanged -= RegionChanged;
			}

			provider.OnActivityChanged -= ActivityChanged;

			pickup = null;
		}


		private void ActivityChanged(ThoughtBubbleProvider unit, ActivityTypeEn oldActivity, ActivityTypeEn newActivity) {
			// Only update duration when the new activity matches old activity and there is an thought already.
			// This check is needed so that shift in activity from for example dungeon idle to dungeon idle won't show thought twice.
			if (oldActivity == newActivity && isEnabled) {
				SetDuration(defaultDuration);
			}
			else {
				ShowBubble(defaultDuration);
			}
		}

		/// <summary>
		/// A unit that becomes the player's checks its terrain again, treating a missing terrain as
		/// inside, and then shows its bubble. A unit that stops being the player's hides its bubble
		/// at once.
		/// </summary>
		private void OwnerChanged(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner) {
			isMine = newOwner == OwnerClient.Myself;
			if (isMine) {
				EvilTerrain terrain = EvilTerrain.GetTerrainContaining(transform.position.ToPos());
				isOutside = terrain != null && OwnerClient.Get(terrain) != OwnerClient.Myself;
				ShowBubble(defaultDuration);
			}
			else {
				DestroyBubble();
			}
		}

		/// <summary>
		/// A blocked bubble is cleared here, and the ShowBubble that follows returns early for it.
		/// An unblocked bubble is simply redrawn for the new region.
		/// </summary>
		private void RegionChanged(EntityReference sender, EvilTerrain region) {
			isOutside = OwnerClient.Get(region) != OwnerClient.Myself;

			if (blocked) {
				DestroyBubble();
			}
			
			ShowBubble(defaultDuration);
		}
		
		
		private void SetDuration(float duration) {
			lifeTime = duration;
		}
		
		
		/// <summary>
		/// Show thought bubble for <param name="duration"/> seconds. If there is an thought bubble already the duration will be reset to the given duration.
		/// </summary>
		public void ShowBubble(float duration = 0f) {
			SetDuration(duration);

			// While culled, only the duration is stored, and BecameVisible shows the bubble later
			// using it.
			if (isCulled) {
				return;
			}
			
			if (bubble == null) {
				return;
			}
			
			// An open bubble is reset first, so it is redrawn with the current icon and position.
			if (isEnabled) {
				DestroyBubble();
			}

			if (blocked || provider == null) {
				return;
			}
			
			if (pickup != null && pickup.IsPickedUp) {
				return;
			}

			Sprite sprite = GetActivityIcon(provider.CurrentActivity);
			if (sprite == null) {
				return;
			}

			activityIcon.sprite = sprite;

			Vector3 basePos = positionAboveHead.GetPosition(provider.gameObject);
			bool hasBaseFacing;
			Vector3 screenPos = EvilUI.WorldToGUIPoint(basePos, out hasBaseFacing);
			rectTransform.anchoredPosition = screenPos + delta;

			bubble.SetActive(true);
			isEnabled = true;
			Animator animator = bubble.GetComponent<Animator>();
			if (animator != null) {
				animator.SetBool(parameterEnabled, true);
			}
		}


		/// <summary>
		/// Destroys thought bubble if there is any.
		/// </summary>
		private void DestroyBubble() {
			lifeTime = 0;
			HideBubble();
		}
		
		
		/// <summary>
		/// Only closes the animation and clears isEnabled. The bubble object stays active and
		/// lifeTime is kept, whereas DestroyBubble sets lifeTime to zero first.
		/// </summary>
		private void HideBubble() {
			if (bubble != null) {
				Animator animator = bubble.GetComponent<Animator>();
				if (animator != null) {
					animator.SetBool(parameterEnabled, false);
				}
				isEnabled = false;
			}
		}


		private void BecameVisible(RendererWatcher rendererController) {
			isCulled = false;
			if(lifeTime > 0) {
				ShowBubble(lifeTime);
			}
		}


		private void BecameInvisible(RendererWatcher rendererController) {
			isCulled = true;
			HideBubble();
		}


		private void EvilUpdateCulled(RendererWatcher rendererController) {
			Profiler.BeginSample("ThoughtBubble");
			try {
				Vector3 basePos = positionAboveHead.GetPosition(provider.gameObject, CommonBones.None);
				bool hasBaseFacing;
				Vector3 screenPos = EvilUI.WorldToGUIPoint(basePos, out hasBaseFacing);
				rectTransform.anchoredPosition = screenPos + delta;

				if (isEnabled) {
					// Because && binds tighter than ||, the bubble closes when its time is up and
					// forceShow is off, or whenever the unit is picked up, whatever forceShow is.
					if (forceShow == false && lifeTime < 0 || pickup != null && pickup.IsPickedUp) {
						DestroyBubble();
					}

					lifeTime -= Time.deltaTime;
				}
				else if (forceShow == true) {
					ShowBubble(0);
				}
			}
			finally {
				Profiler.EndSample();
			}
		}
		
		
		public static Sprite GetActivityIcon(ActivityTypeEn activity) {
			Sprite ret = null;
			sprites.TryGetValue(activity, out ret);
			return ret;
		}
		
		
		public static void LoadSprites(Sprite[] thoughtSprites) {
			sprites = new Dictionary<ActivityTypeEn, Sprite>();
			for (int i = 0; i < thoughtSprites.Length; i++) {
				if (thoughtSprites[i] != null) {
					// Array slot i becomes the icon for the activity whose numeric value is i. A
					// null slot leaves that activity without an icon, so ShowBubble shows nothing
					// for it.
					sprites[(ActivityTypeEn)(byte)i] = thoughtSprites[i];
				}
			}
		}
	}
}
