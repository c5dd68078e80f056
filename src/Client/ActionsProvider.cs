using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>
	/// Base of the panels that show the entries of a RingMenuProviderClient as ActionItems. It
	/// follows the provider's changes, opens submenus with a back entry, and refreshes the items'
	/// states once a frame after SetItemsDirty.
	/// </summary>
	public abstract class ActionsProvider : EvilBehaviour, IDepInitialized, IEvilUpdate
	{
		static readonly List<ActionsProvider> active = new List<ActionsProvider>();

		protected List<ActionItem> actionItems = new List<ActionItem>();
		protected SubMenuItemClient currentSubMenu;
		RingMenuProviderClient currentProvider;
		bool itemsDirty;

		/// <summary>The provider whose entries are shown; the panel follows its RingMenuChanged.</summary>
		protected RingMenuProviderClient CurrentProvider
		{
			get { return currentProvider; }
			set
			{
				if (currentProvider == value)
					return;
				if (currentProvider != null)
					UnregisterFromProvider(currentProvider);
				currentProvider = value;
				if (currentProvider != null)
					RegisterToProvider(currentProvider);
			}
		}

		public List<ActionItem> ActionItems { get { return actionItems; } }

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Globals.DepInitializer.InitOnDependency(this, () => RTSControl.Instance != null, DepInitializer.DepEvent.PostSceneInit);
		}

		protected override void OnEvilDisable()
		{
			Globals.OnDepInitUnityDisable(this);
			base.OnEvilDisable();
		}

		public virtual void OnDepEnabled()
		{
			active.Add(this);
		}

		public virtual void OnDepDisabled()
		{
			active.Remove(this);
			CurrentProvider = null;
		}

		protected virtual void RegisterToProvider(RingMenuProviderClient provider)
		{
			provider.RingMenuChanged += Recreate;
		}

		protected virtual void UnregisterFromProvider(RingMenuProviderClient provider)
		{
			provider.RingMenuChanged -= Recreate;
		}

		/// <summary>Builds the items again from the current provider, keeping an open submenu.</summary>
		protected virtual void Recreate()
		{
			if (CurrentProvider != null)
				RecreateFromProvider(CurrentProvider);
			else
				ClearActionItems();
			ItemsChanged();
		}

		/// <summary>Replaces the items by the action panel entries of the provider, or of the open submenu.</summary>
		protected void RecreateFromProvider(RingMenuProviderClient provider)
		{
			var subMenu = currentSubMenu;
			ClearActionItems();
			currentSubMenu = subMenu;
			CurrentProvider = provider;
			if (provider == null)
				return;
			if (subMenu != null)
				actionItems.AddRange(subMenu.CreateSubMenuActionItems(provider, MenuItemAvailable.ActionPanel));
			else
				actionItems.AddRange(provider.CreateActionItems(provider, MenuItemAvailable.ActionPanel));
			for (int i = 0; i < actionItems.Count; i++)
			{
				var itemSubMenu = actionItems[i].ringItem as SubMenuItemClient;
				if (itemSubMenu != null)
					itemSubMenu.SubMenuOpened += CreateSubMenu;
			}
		}

		/// <summary>Destroys the items and lets go of the provider.</summary>
		protected void ClearActionItems()
		{
			for (int i = 0; i < actionItems.Count; i++)
			{
				var item = actionItems[i];
				var itemSubMenu = item.ringItem as SubMenuItemClient;
				if (itemSubMenu != null)
					itemSubMenu.SubMenuOpened -= CreateSubMenu;
				if (item.OnDestroy != null)
					item.OnDestroy();
			}
			actionItems.Clear();
			currentSubMenu = null;
			CurrentProvider = null;
		}

		/// <summary>Shows the entries of the submenu, with a back entry at the end.</summary>
		protected virtual void CreateSubMenu(SubMenuItemClient subMenu, RingMenuProviderClient provider)
		{
			var parent = CurrentProvider;
			currentSubMenu = subMenu;
			RecreateFromProvider(parent);
			actionItems.Add(CreateBackActionItem(parent));
			SetItemsDirty();
			ItemsChanged();
		}

		/// <summary>An entry that leaves the open submenu for the provider's top level.</summary>
		protected ActionItem CreateBackActionItem(RingMenuProviderClient provider)
		{
			var item = new ActionItem();
			item.provider = provider;
			item.Slot = actionItems.Count;
			item.States = ActionItemState.Enabled;
			item.OnLeftClick = () => GoBack(provider);
			return item;
		}

		bool GoBack(RingMenuProviderClient provider)
		{
			if (currentSubMenu == null)
				return false;
			currentSubMenu = null;
			RecreateFromProvider(provider);
			SetItemsDirty();
			ItemsChanged();
			return true;
		}

		/// <summary>Leaves the submenu of the panel that has one open; Nothing if none has.</summary>
		public static InputResult BackAction()
		{
			for (int i = active.Count - 1; i >= 0; i--)
				if (active[i].GoBack(active[i].CurrentProvider))
					return InputResult.Completed;
			return InputResult.Nothing;
		}

		/// <summary>The set of items is new: each is created once.</summary>
		protected void ItemsChanged()
		{
			for (int i = 0; i < actionItems.Count; i++)
				actionItems[i].Create();
			itemsDirty = false;
		}

		/// <summary>The items' states are refreshed in the next update.</summary>
		protected void SetItemsDirty()
		{
			itemsDirty = true;
		}

		public virtual void EvilUpdate()
		{
			if (!itemsDirty)
				return;
			itemsDirty = false;
			for (int i = 0; i < actionItems.Count; i++)
				actionItems[i].Update();
		}
	}
}
