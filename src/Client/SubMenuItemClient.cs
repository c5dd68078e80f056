/*
 * A ring-menu entry that stands for a nested menu supplied by a RingMenuProviderClient on the same
 * object. Clicking it raises SubMenuOpened instead of acting itself. It is hidden unless at least
 * one non-null child is visible, and it forwards each child's state changes, subscribed in
 * EvilStart and removed in EvilDestroy. A missing provider yields empty results and is reported as
 * a failure unless assert is false.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class SubMenuItemClient : RingMenuItemClient
	{
		public event Action<SubMenuItemClient, RingMenuProviderClient> SubMenuOpened;

		public override bool IsDisabled(RingMenuProviderClient provider)
		{
			//we dont disable ourselfs
			return false;
		}

        public override bool IsHidden(RingMenuProviderClient provider)
        {
            RingMenuItemClient[] items = GetSubMenu();
            // An empty or all-null submenu leaves this entry hidden.
            for (int i = 0; i < items.Length; i++)
                if (items[i] != null && !items[i].IsHidden(provider))
                    return false;
            return true;
        }

		protected override void EvilStart()
		{
			base.EvilStart();
			RingMenuItemClient[] items = GetSubMenu();
			for (int i = 0; i < items.Length; i++)
				if (items[i] != null)
					items[i].StateChanged += RaiseStateChanged;
		}

		protected override void EvilDestroy()
		{
			// Passing false means a missing provider at destroy time is not reported as a failure.
			RingMenuItemClient[] items = GetSubMenu(false);
			for (int i = 0; i < items.Length; i++)
				if (items[i] != null)
					items[i].StateChanged -= RaiseStateChanged;
			base.EvilDestroy();
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			// The base click handling is not called; opening the submenu is left to whoever
			// handles the event.
			if (SubMenuOpened != null)
				SubMenuOpened(this, provider);
		}

		public RingMenuItemClient[] GetSubMenu(bool assert = true)
		{
			// Without a provider, the entry logs a failure (when assert is true) and returns an
			// empty array, so callers can still loop safely.
			RingMenuProviderClient provider = GetComponent<RingMenuProviderClient>();
			if (provider != null)
				return provider.GetRingMenu();
			
			if (assert)
                LoggingBase<UnityEngine.Object>.Fail(this, "SubMenuItemClient needs a RingMenuProviderClient");
			return new RingMenuItemClient[0];
		}

        public List<ActionItem> CreateSubMenuActionItems(RingMenuProviderClient parent, MenuItemAvailable panel = MenuItemAvailable.All, bool assert = true)
		{
			// Follows the same lookup and fallback as GetSubMenu, returning an empty list when no
			// provider is found.
			RingMenuProviderClient provider = GetComponent<RingMenuProviderClient>();
			if (provider != null)
				return provider.CreateActionItems(parent, panel);

			if (assert)
                LoggingBase<UnityEngine.Object>.Fail(this, "SubMenuItemClient needs a RingMenuProviderClient");
			return new List<ActionItem>();
		}
	}
}
