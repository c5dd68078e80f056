/*
 * Publishes a unit's synced health and energy values and announces itself to health bar panels.
 * Registration waits for EvilStart: until then Init returns at once. After that, each enable adds
 * the provider to All and raises the static OnProviderEnabled, and each disable removes it and
 * raises the instance OnProviderDisabled.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Seltalia.Client
{
	public class HealthBarProvider : EvilBehaviour
	{
		public static event Action<HealthBarProvider> OnProviderEnabled;

		public event Action<HealthBarProvider> OnProviderDisabled;

		public static List<HealthBarProvider> All = new List<HealthBarProvider> ();

		/// <summary>
		/// Makes the bar draw at double scale.
		/// </summary>
		public bool BigBar;

		[NonSerialized, SynchFrom (51862, false)]
		public float Health;

		[NonSerialized, SynchFrom (36454, false)]
		public float MaxHealth;

		[NonSerialized, SynchFrom (3600, false)]
		public float Energy;

		[NonSerialized, SynchFrom (41214, false)]
		public float MaxEnergy;

		private bool initialized;

		protected override void OnEvilEnable ()
		{
			base.OnEvilEnable ();
			Init ();
		}

		protected override void EvilStart ()
		{
			base.EvilStart ();
			initialized = true;
			Init ();
		}

		private void Init ()
		{
			if (!initialized) {
				return;
			}

			All.Add (this);

			if (OnProviderEnabled != null) {
				OnProviderEnabled (this);
			}
		}

		protected override void OnEvilDisable ()
		{
			All.Remove (this);

			if (OnProviderDisabled != null) {
				OnProviderDisabled (this);
			}

			base.OnEvilDisable ();
		}
	}
}
