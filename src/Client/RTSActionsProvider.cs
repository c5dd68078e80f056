/*
 * Rebuilds the ring menu's actions whenever the RTS selection changes. A single owned unit with a
 * UnitActionProviderClient feeds the menu directly. A selection of several units gathers the owned
 * units' providers into a MultiSkillProvider on this object and builds the menu from that. Each
 * rebuild clears the old items and resets the submenu, then marks the items dirty and raises
 * ItemsChanged so the menu redraws.
 */
using System.Collections.Generic;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{
    /// <summary>
    /// Fills the ring menu with actions on the current selection.
    /// </summary>
    public class RTSActionsProvider : ActionsProvider
    {
        class MultiSlotInfo
        {
            public RingMenuItemClient ringItem;
            public List<RingMenuItemClient> ringItems = new List<RingMenuItemClient>();
            public List<RingMenuProviderClient> provider = new List<RingMenuProviderClient>();
        }

        List<UnitActionProviderClient> providerCache = new List<UnitActionProviderClient>();
        List<MultiSlotInfo> slotCache = new List<MultiSlotInfo>();

        public override void OnDepEnabled()
        {
            base.OnDepEnabled();

            // Subscribes and then runs once, so the menu reflects a selection that existed before
            // enabling.
            RTSControl.Instance.OnSelectionChanged += SelectionChanged;
            SelectionChanged();
        }

        public override void OnDepDisabled()
        {
            base.OnDepDisabled();

            // The null check lets disabling go on when no RTSControl instance exists.
            if (RTSControl.Instance != null)
                RTSControl.Instance.OnSelectionChanged -= SelectionChanged;
            ClearActionItems();
        }

        private void SelectionChanged()
        {
            ClearActionItems();

            if (RTSControl.Instance != null)
            {
                // With exactly one unit, the menu is filled only if the local client owns it and
                // it has a provider. An empty selection leaves the menu empty.
                if (RTSControl.Instance.Selection.Count == 1)
                {
                    UnitActionProviderClient provider = RTSControl.Instance.Selection[0].GetComponent<UnitActionProviderClient>();
                    if (RTSControl.Instance.Selection[0].Owner == OwnerClient.Myself && provider != null)
                        SingleUnit(provider);
                }
                else if (RTSControl.Instance.Selection.Count > 1)
                    MultipleUnits();
            }

            SetItemsDirty();
            ItemsChanged();
        }

        private void SingleUnit(UnitActionProviderClient provider)
        {
            // No actions are built while the server is shutting down.
            if (provider == null || UtilsClient.IsServerShuttingDown)
                return;

            // Clearing the submenu makes the rebuild start from the top level.
            currentSubMenu = null;
            RecreateFromProvider(provider);
        }

        private void MultipleUnits()
        {
            ClearActionItems();

            // The pooled list goes back to the pool in finally, including on the early return.
            List<RingMenuProviderClient> validProviders = ListPool<RingMenuProviderClient>.Get();
            try
            {
                // First collect all valid providers
                for (int i = 0; i < RTSControl.Instance.Selection.Count; i++)
                {
                    Selectable selectable = RTSControl.Instance.Selection[i];
                    // Units the local client does not own are skipped; for example, three selected
                    // units with one foreign unit give two providers.
                    if (selectable.Owner != OwnerClient.Myself)
                        continue;

                    UnitActionProviderClient provider = selectable.GetComponent<UnitActionProviderClient>();
                    if (provider == null)
                        continue;

                    validProviders.Add(provider);
                }

                // Nothing to do if no valid providers found
                if (validProviders.Count == 0)
                    return;

                // Setup the MultiSkillProvider
                MultiSkillProvider multiSkill = this.GetOrAddComponent<MultiSkillProvider>();
                multiSkill.SetProviders(validProviders);

                // Recreate this controller with the MultiSkillProvider
                currentSubMenu = null;
                RecreateFromProvider(multiSkill);
            }
            finally
            {
                ListPool<RingMenuProviderClient>.Free(ref validProviders);
            }
        }

        protected override void Recreate()
        {
            // With more than one unit selected, the merged provider is rebuilt and the menu
            // refreshed here; otherwise the base rebuild runs.
            if (RTSControl.Instance && RTSControl.Instance.Selection.Count > 1)
            {
                MultipleUnits();

                SetItemsDirty();
                ItemsChanged();
            }
            else
                base.Recreate();
        }
    }
}
