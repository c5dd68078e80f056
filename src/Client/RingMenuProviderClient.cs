/*
 * Base for objects that show a ring menu: it keeps an array of slot templates and turns them into
 * RingMenuItemClient instances, then into UI ActionItems. GetRingMenu lazily resolves each
 * template through the owner's RingMenuManagerClient and caches the result until SetNewRingMenu
 * clears it or the lengths diverge. CreateActionItems builds one ActionItem per resolved slot
 * whose availability flags match the panel. Each item's create, update and destroy callbacks
 * subscribe to the ring item's state changes and recompute its display state.
 */
namespace Seltalia.Client
{
	using System;
	using System.Collections.Generic;
	using Seltalia.Shared;
	using SeltaliaCommon;
	using UnityEngine;

	public class RingMenuProviderClient : EvilBehaviour
	{
		public bool HasSquaredIcons;

		[SynchFrom(797, false)]
		protected Template[] menu = new Template[0];

		/// <summary>
		/// Parallel to menu, index for index; null means not resolved yet, and single entries stay
		/// null when a slot's template is null or has no item.
		/// </summary>
		protected RingMenuItemClient[] cachedInstances;

		public event Action RingMenuChanged;

		protected void SetNewRingMenu(Template[] menu)
		{
			this.menu = menu;
			// Clearing the cache before raising the event makes listeners that call GetRingMenu
			// resolve the new templates.
			this.cachedInstances = null;
			this.RaiseRingMenuChanged();
		}

		protected void RaiseRingMenuChanged()
		{
			if (this.RingMenuChanged != null)
			{
				this.RingMenuChanged();
			}
		}

		public virtual RingMenuItemClient[] GetRingMenu()
		{
			// The length check also rebuilds when menu was reassigned directly, without
			// SetNewRingMenu, and its length changed.
			if (this.cachedInstances == null || this.cachedInstances.Length != this.menu.Length)
			{
				this.cachedInstances = new RingMenuItemClient[this.menu.Length];

				EntityReference reference = base.GetComponent<EntityReference>();
				if (reference == null)
				{
					this.Error("RingMenuItemClient could not be found since this gameobject has no EntityReference");
					// This all-null array stays cached, so later calls return it without retrying
					// unless the menu changes.
					return this.cachedInstances;
				}

				RingMenuManagerClient ringMenuManager = RingMenuManagerClient.GetInstance(reference.Owner);
				if (ringMenuManager == null)
				{
					// Not cached, so a later call resolves again once the manager is available.
					RingMenuItemClient[] unresolved = this.cachedInstances;
					this.cachedInstances = null;
					return unresolved;
				}

				if (ringMenuManager != null && this.menu != null)
				{
					for (int index = 0; index < this.menu.Length; index++)
					{
						Template slot = this.menu[index];
						if (slot == null)
						{
							continue;
						}

						RingMenuItemClient item = ringMenuManager.GetItem(slot);
						if (item == null)
						{
							continue;
						}

						this.cachedInstances[index] = item;
					}
				}
			}

			return this.cachedInstances;
		}

		public List<ActionItem> CreateActionItems(RingMenuProviderClient caller = null, MenuItemAvailable panel = MenuItemAvailable.All)
		{
			List<ActionItem> result = new List<ActionItem>();
			RingMenuItemClient[] ringMenu = this.GetRingMenu();
			// Indices keep the original slot numbers, so skipped slots leave gaps: with slots 0 to
			// 3 and slot 1 unresolved, the items carry Slot 0, 2 and 3.
			for (int index = 0; index < ringMenu.Length; index++)
			{
				// Bitwise test: an item is kept only if it shares at least one MenuItemAvailable
				// flag with panel.
				if (ringMenu[index] == null || (ringMenu[index].menuItemAvailable & panel) == 0)
				{
					continue;
				}

				// With a caller given, this object's menu is built, but icons, clicks and state
				// checks act on the caller.
				result.Add(this.CreateRingMenuActionItem(caller != null ? caller : this, ringMenu[index], index));
			}

			return result;
		}

		protected virtual ActionItem CreateRingMenuActionItem(RingMenuProviderClient provider, RingMenuItemClient ringItem, int slot)
		{
			ActionItem item = new ActionItem();
			item.ringItem = ringItem;
			item.provider = provider;

			item.Icon = ringItem.Icon(provider);
			item.IsSquaredIcon = provider.HasSquaredIcons;

			item.Category = ringItem.Category;
			item.Overlay = ringItem.Overlay;
			item.Slot = slot;
			item.Hotkey = HotkeyManager.instance.GetHotkeyMapping(ringItem.hotkeyId);
			item.Count = ringItem.GetCount();

			// Passive skills get no click handlers, so their buttons do nothing when clicked.
			if (item.Category != ActionButtonCategory.PassiveSkill)
			{
				item.OnLeftClick = () => ringItem.OnClick(provider);
				item.OnRightClick = () => ringItem.OnRightClick(provider);
			}

			// Subscribing happens in OnCreate and is undone in OnDestroy, so the ring item's
			// StateChanged holds item.Update only while the UI item exists.
			item.OnCreate = () => this.RegisterRingItem(item, ringItem, provider);
			item.OnUpdate = () => this.UpdateActionItem(item, ringItem, provider);
			item.OnDestroy = () => this.UnregisterRingItem(item, ringItem, provider);
			EvilUI.RegisterTooltip(item, ringItem);

			item.Create();
			return item;
		}

		protected virtual void RegisterRingItem(ActionItem item, RingMenuItemClient ringItem, RingMenuProviderClient provider)
		{
			ringItem.RegisterStateChanged(provider);
			ringItem.StateChanged += item.Update;
		}

		protected virtual void UnregisterRingItem(ActionItem item, RingMenuItemClient ringItem, RingMenuProviderClient provider)
		{
			if (ringItem != null)
			{
				ringItem.UnregisterStateChanged(provider);
				ringItem.StateChanged -= item.Update;
			}
		}

		protected virtual void UpdateActionItem(ActionItem item, RingMenuItemClient ringItem, RingMenuProviderClient provider)
		{
			ActionItemState state = ActionItemState.Nothing;

			// Golden returns at once with Finished alone, skipping the active, progress and
			// cooldown flags; a state not listed keeps Nothing as its base.
			switch (ringItem.GetState(provider))
			{
				case RingMenuItemState.Golden:
					{
						item.States = ActionItemState.Finished;
						return;
					}

				case RingMenuItemState.Hidden:
					{
						state = ActionItemState.Hidden;
						break;
					}

				case RingMenuItemState.Normal:
					{
						state = ActionItemState.Enabled;
						break;
					}
			}

			if (ringItem.IsActive(provider))
			{
				state |= ActionItemState.Active;
			}

			if (ringItem.AreDependenciesInResearch())
			{
				item.GetCooldownProgress = (provider_ => ringItem.GetCooldownProgress(provider_));
				state |= ActionItemState.Cooldown;
			}

			// Only research items report progress; a value such as 0.4, being below 1.0, adds the
			// Progress flag.
			if (ringItem is ResearchItemClient)
			{
				item.GetProgress = () => ringItem.GetProgress();

				if (item.GetProgress() < 1.0F)
				{
					state |= ActionItemState.Progress;
				}
			}

			item.GetCooldownProgress = (provider_ => ringItem.GetCooldownProgress(provider_));

			// Cooldown progress runs from 0 to 1, and anything under 1 marks the item as still
			// cooling down.
			if (item.GetCooldownProgress(item.provider) < 1.0F)
			{
				state |= ActionItemState.Cooldown;
			}

			item.States = state;
			item.Count = (ringItem.GetCount());
		}
	}
}
