/*
 * A ring-menu entry for upgrading the throne room to a target tier. The upgrade key sent to the
 * throne room is upgradeTierString with the tier number appended as text. The entry hides once the
 * player's tier reaches the target. The CanUpgrade result decides both affordability and the
 * tooltip error. The entry redraws whenever evilness changes.
 */
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class TierUpgradeItemClient : RingMenuItemClient
	{
		[SynchFrom(55278)]	private string upgradeTierString;
		[SynchFrom(45016)]	private int upgradeToTier;

		public override bool IsHidden(RingMenuProviderClient provider)
		{
			// Example: at tier 2, an entry targeting tier 2 is hidden and one targeting tier 3 is
			// shown, unless the base hides it.
			return ManagerBehaviour<PlayerStatsClient>.Instance.Tier >= upgradeToTier || base.IsHidden(provider);
		}

		public override bool IsGolden(RingMenuProviderClient provider)
		{
			// Never shown as golden, whatever the base would decide.
			return false;
		}

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			PlayerStatsClient stats = ManagerBehaviour<PlayerStatsClient>.Instance;
			if (stats != null)
				stats.OnEvilnessChanged += RaiseStateChanged;
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			// Uses GetInstance with a false flag rather than Instance, and skips unsubscribing if
			// no manager is returned.
			PlayerStatsClient stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself, false);
			if (stats != null)
				stats.OnEvilnessChanged -= RaiseStateChanged;
			base.UnregisterStateChanged(provider);
		}

        protected override bool EnoughResources()
        {
            // CanUpgrade returns a valid translation when there is a reason to refuse, so the
            // entry is affordable when none is returned.
            return !ThroneRoomClient.GetInstance(OwnerClient.Myself).CanUpgrade(upgradeTierString + upgradeToTier).Valid;
        }

		public override void UpdateMouseOverEffects(MouseOver mouseOver)
		{
			if (mouseOver == null || !mouseOver.HasEffects)
				return;

			// Effects are replaced by the throne room's cost text for this key; with no throne
			// room they stay empty.
			mouseOver.Effects = string.Empty;
			ThroneRoomClient throneRoom = ThroneRoomClient.GetInstance(OwnerClient.Myself);
			if (throneRoom != null)
				mouseOver.AppendEffects(throneRoom.GetUpgradeCost(upgradeTierString + upgradeToTier));
		}

		public override void UpdateMouseOverError(MouseOver mouseOver)
		{
			// The error is rebuilt from scratch and holds at most the single CanUpgrade message.
			mouseOver.Error = string.Empty;
			ThroneRoomClient throneRoom = ThroneRoomClient.GetInstance(OwnerClient.Myself);

			if (throneRoom != null)
			{
				LocaManager.Translation res = throneRoom.CanUpgrade(upgradeTierString + upgradeToTier);
				if (res.Valid)
					mouseOver.AppendError(LocaManager.Get(res));
			}
		}
	}
}
