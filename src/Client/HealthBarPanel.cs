/*
 * Keeps one HealthBar child per enabled HealthBarProvider, keyed by provider in a dictionary. On
 * enable it builds bars for providers already in HealthBarProvider.All and then listens for new
 * ones. Each provider's own disable event removes its bar, and disabling the panel removes all
 * bars and stops listening.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Client
{
	public class HealthBarPanel : EvilBehaviour
	{
		[SerializeField]
		private HealthBar healthBarPrototype;

		private Dictionary<HealthBarProvider, HealthBar> healthBars = new Dictionary<HealthBarProvider, HealthBar> ();

		protected override void OnEvilEnable ()
		{
			base.OnEvilEnable ();
			// The prototype stays inactive; only its clones are shown.
			healthBarPrototype.gameObject.SetActive (false);
			healthBars.Clear ();

			int i;
			for (i = 0; i < HealthBarProvider.All.Count; i++) {
				ProviderEnabled (HealthBarProvider.All [i]);
			}

			HealthBarProvider.OnProviderEnabled += ProviderEnabled;
		}

		protected override void OnEvilDisable ()
		{
			HealthBarProvider.OnProviderEnabled -= ProviderEnabled;

			// Keys are copied first because ProviderDisabled removes entries, which cannot happen
			// while the dictionary is being enumerated.
			var all = healthBars.Keys.ToArray ();
			int i;
			for (i = 0; i < all.Length; i++) {
				ProviderDisabled (all [i]);
			}

			healthBars.Clear ();
			base.OnEvilDisable ();
		}

		private void ProviderEnabled (HealthBarProvider provider)
		{
			// Removes any bar already made for this provider, so Dictionary.Add below does not
			// throw on a duplicate key.
			ProviderDisabled (provider, false);
			HealthBar healthBar = Instantiate (healthBarPrototype);

			healthBar.name = provider.name + "_HealthBar";
			healthBar.transform.SetParent (transform, false);
			healthBar.Init (provider);
			healthBar.gameObject.SetActive (true);

			healthBars.Add (provider, healthBar);

			provider.OnProviderDisabled += ProviderDisabled;
		}

		private void ProviderDisabled (HealthBarProvider provider)
		{
			ProviderDisabled (provider, true);
		}

		private void ProviderDisabled (HealthBarProvider provider, bool unregister)
		{
			if (unregister && provider != null) {
				provider.OnProviderDisabled -= ProviderDisabled;
			}

			HealthBar healthBar;
			// The bar object may already be destroyed; the entry is removed either way.
			if (healthBars.TryGetValue (provider, out healthBar)) {
				if (healthBar != null) {
					Destroy (healthBar.gameObject);
				}
				healthBars.Remove (provider);
			}
		}
	}
}
