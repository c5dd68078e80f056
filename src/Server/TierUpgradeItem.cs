/*
 * Ring-menu item that upgrades the owner's throne room to a target tier named by a string key.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class TierUpgradeItem : RingMenuItem
    {
        [Persist]
        [Constant]
        [Synch]
        private int upgradeToTier;

        [Persist]
        [HiddenCompletely]
        [Constant]
        [Synch]
        private string upgradeTierString = "Tier";

        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            ThroneRoom tr = ThroneRoom.GetInstance(Entity.Owner);
            if (tr != null)
            {
                // The key is the prefix followed by the tier, so Tier and 3 give Tier3. A valid
                // context from CanUpgrade is returned as the popup and stops the upgrade.
                LocaContext context = tr.CanUpgrade(upgradeTierString + upgradeToTier);
                if (context.Valid)
                {
                    return context;
                }
                tr.Upgrade(upgradeTierString + upgradeToTier);
            }
            return LocaContext.Null;
        }
    }
}
