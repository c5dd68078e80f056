/*
 * Copies the local position and rotation of one of three marker transforms onto target, picking
 * the marker by the owning player's tier. EvilStart subscribes OnTierChanged to that player's
 * PlayerStatsClient and runs it once, and EvilDestroy unsubscribes. When target is unset, it is
 * filled from the AssetLink's spawned instance the first time one exists.
 */
using UnityEngine;
using Seltalia.Client;

namespace Seltalia.Client
{
	class SetPositionBasedOnTier : EvilBehaviour
	{
		public Transform tier1;
		public Transform tier2;
		public Transform tier3;

		public Transform target;

		protected override void EvilStart()
		{
			base.EvilStart();

			var stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Get(this));
			if(stats == null)
			{
				LoggingBase<UnityEngine.Object>.Warn(this, "Could not find PlayerStatsClient for {0}. No Dungeonlord position updated.", OwnerClient.Get(this));
			}
			else
			{
				stats.OnTierChanged += OnTierChanged;

				OnTierChanged();
			}
		}

		protected override void EvilDestroy()
		{
			base.EvilDestroy();

			var stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Get(this), false);
			if(stats != null)
			{
				stats.OnTierChanged -= OnTierChanged;
			}
		}

		private void OnTierChanged()
		{
			if(target == null)
			{
				var link = GetComponent<AssetLink>();
				var instance = link != null ? link.GetAssetInstance() : null;

				if(link == null)
				{
					LoggingBase<UnityEngine.Object>.Warn(this, "No asset link instance found for dungeon lord.");
					return;
				}

				if(instance == null)
				{
					// try again when we have an instance, happens on the server.
					return;
				}

				// The target is cached here, so later tier changes skip the AssetLink lookup.
				target = instance.transform;
			}

			var stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Get(this));
			if(stats == null)
			{
				LoggingBase<UnityEngine.Object>.Warn(this, "Could not find PlayerStatsClient for {0} anymore.", OwnerClient.Get(this));
				return;
			}
			var statsTier = stats.Tier;

			// Any tier other than 2 or 3 uses tier1; for example, tier 0, 1 or 4 all pick tier1.
			var tier = tier1;
			if(statsTier == 2)
				tier = tier2;
			else if(statsTier == 3)
				tier = tier3;

			if(tier == null)
				return;

			target.localPosition = tier.localPosition;
			target.localRotation = tier.localRotation;
		}
	}
}
