/*
 * Draws one on-screen health and energy bar that follows a HealthBarProvider in the world. Init
 * stores the provider, and InitProvider (run on enable, or right away if already enabled)
 * subscribes to the provider's RendererWatcher and EntityReference; DeinitProvider undoes exactly
 * those subscriptions for the provider recorded in initializedProvider. Each culled update from
 * the watcher decides whether to show the bars, sets their fill from the provider's synced values
 * and moves the bar to a screen point above the provider's head. The bar sprite is the friend or
 * enemy version, depending on whether the local owner and the entity's owner are enemies.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class HealthBar : EvilBehaviour
	{
		[SerializeField]
		private Sprite friendHealthBar;
		[SerializeField]
		private Sprite enemyHealthBar;
		[SerializeField]
		private GameObject bar;
		[SerializeField]
		private GameObject energyBar;
		[SerializeField]
		private Image health;
		[SerializeField]
		private Image energy;
		private HealthBarProvider initializedProvider;
		private HealthBarProvider provider;
		private EvilHandPickupClient pickup;
		private RectTransform rectTransform;
		[SerializeField]
		private Vector3 delta = 15 * Vector3.up;

		/// <summary>
		/// Static, so setting it shows every bar whose health is above zero, unless a pickup or a
		/// hidden renderer hides it.
		/// </summary>
		public static bool forceShow = false;

		/// <summary>
		/// Shared by all bars: the AboveHead bone position raised 0.2 units.
		/// </summary>
		private static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset {
			bone = CommonBones.AboveHead,
			positionOffset = new Vector3(0, 0.2f, 0)
		};

		protected override void OnEvilEnable ()
		{
			base.OnEvilEnable ();
			InitProvider ();
		}

		protected override void OnEvilDisable ()
		{
			DeinitProvider ();
			base.OnEvilDisable ();
		}

		public void Init (HealthBarProvider provider)
		{
			this.provider = provider;
			// If the bar is not enabled yet, OnEvilEnable calls InitProvider later instead.
			if (WasEnabled) {
				InitProvider ();
			}
		}

		private void InitProvider ()
		{
			HealthBarProvider provider = this.provider;
			// Dropping the previous subscriptions first keeps handlers from being attached twice
			// when Init is called again or the provider changes.
			DeinitProvider ();
			if (provider == null) {
				return;
			}

			initializedProvider = provider;

			// BigBar doubles the scale.
			transform.localScale = !provider.BigBar ? Vector3.one : 2 * Vector3.one;
			RendererWatcher rendererWatcher = provider.GetOrAddComponent<RendererWatcher> ();
			rendererWatcher.onBecameVisible += BecameVisible;
			rendererWatcher.onBecameInvisible += BecameInvisible;
			rendererWatcher.onEvilUpdateCulled += EvilUpdateCulled;

			pickup = provider.GetComponent<EvilHandPickupClient> ();
			// Stores a real null when the lookup compares equal to null under Unity's overloaded
			// equality, so later plain null checks agree.
			pickup = pickup != null ? pickup : null;

			rectTransform = GetComponent<RectTransform> ();

			EntityReference entityReference = provider.GetComponent<EntityReference> ();

			if (entityReference != null) {
				health.sprite = !OwnerClient.AreEnemies (OwnerClient.Myself, entityReference.Owner) ? friendHealthBar : enemyHealthBar;
				entityReference.OwnerChanged += OwnerChanged;
			}
		}

		private void DeinitProvider ()
		{
			if (initializedProvider == null) {
				return;
			}

			HealthBarProvider provider = initializedProvider;
			initializedProvider = null;

			RendererWatcher rendererWatcher = provider.GetComponent<RendererWatcher> ();
			if (rendererWatcher != null) {
				rendererWatcher.onBecameVisible -= BecameVisible;
				rendererWatcher.onBecameInvisible -= BecameInvisible;
				rendererWatcher.onEvilUpdateCulled -= EvilUpdateCulled;
			}

			EntityReference entityReference = provider.GetComponent<EntityReference> ();
			if (entityReference != null) {
				entityReference.OwnerChanged -= OwnerChanged;
			}

			pickup = null;
		}

		private void OwnerChanged (EntityReference er, Seltalia.Shared.OwnerEn oldOwner, Seltalia.Shared.OwnerEn newOwner)
		{
			if (er != null && health != null) {
				health.sprite = !OwnerClient.AreEnemies (OwnerClient.Myself, newOwner) ? friendHealthBar : enemyHealthBar;
			}
		}

		private void BecameVisible (RendererWatcher rendererController)
		{
		}

		private void BecameInvisible (RendererWatcher rendererController)
		{
			// Hides both bars while the provider is off screen; they stay hidden until a later
			// culled update sets them active again.
			bar.SetActive (false);
			energyBar.SetActive (false);
		}

		private void EvilUpdateCulled (RendererWatcher rendererController)
		{
			Profiler.BeginSample ("HealthBar");
			try {
				bool show = forceShow;

				if (!show) {
					// Shown when damaged or, for providers with energy, when energy is below its
					// maximum; e.g. Health 80 of 100 shows the bar, while full health with
					// MaxEnergy 0 does not.
					if (provider.Health < provider.MaxHealth || provider.MaxEnergy > 0 && provider.Energy < provider.MaxEnergy) {
						show = true;
					}
				}
				// A provider with no health left never shows a bar, even with forceShow.
				if (provider.Health <= 0) {
					show = false;
				}

				if (show) {
					if (pickup != null && pickup.IsPickedUp) {
						show = false;
					} else {
						// Also hidden while the hand has picked the provider up, or while the
						// parent RendererController reports its renderers off.
						RendererController rendererController2 = provider.CmpParent<RendererController> ();
						if (rendererController2 != null && !rendererController2.RendererStatus) {
							show = false;
						}
					}
				}

				bool healthBar = show && UpdateHealthBar ();
				// The energy bar needs its own true result, which UpdateEnergyBar returns only
				// when MaxEnergy is above zero.
				bool energyBar = show && UpdateEnergyBar ();

				bar.SetActive (healthBar);
				this.energyBar.SetActive (energyBar);

				if (healthBar || energyBar) {
					var worldPosition = positionAboveHead.GetPosition (provider.gameObject);
					bool isBehind;
					var screenPosition = EvilUI.WorldToGUIPoint (worldPosition, out isBehind);

					// delta adds a fixed offset in GUI units, 15 up by default, to the projected
					// point.
					rectTransform.anchoredPosition = screenPosition + delta;
				}
			} finally {
				Profiler.EndSample ();
			}
		}

		private bool UpdateHealthBar ()
		{
			// e.g. Health 30 and MaxHealth 120 give a fill of 0.25.
			health.fillAmount = provider.Health / provider.MaxHealth;
			return true;
		}

		private bool UpdateEnergyBar ()
		{
			if (provider.MaxEnergy <= 0) {
				return false;
			}

			energy.fillAmount = provider.Energy / provider.MaxEnergy;
			return true;
		}
	}
}
