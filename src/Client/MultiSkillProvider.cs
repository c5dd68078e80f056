using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A ring menu provider that merges the ring menus of several providers slot by slot.
	/// </summary>
	/// <remarks>
	/// Items of one slot that are the same ring menu item are combined into a single <see cref="MultiSkillItem"/>;
	/// a slot holding different items is dropped, except the attack slot, which then uses the generic attack.
	/// Slots from <see cref="FIRST_SKILL_SLOT"/> on only take items of sub-selected units.
	/// </remarks>
	public class MultiSkillProvider : RingMenuProviderClient
	{
		/// <summary>
		/// The slot indices are positions in each provider's ring menu array.
		/// </summary>
		private const int ATTACK_SLOT = 1;
		private const int FIRST_SKILL_SLOT = 4;

		private List<RingMenuProviderClient> providers = new List<RingMenuProviderClient>();


		/// <summary>
		/// Handlers are moved from the old providers to the new ones, and the old merged items are
		/// destroyed before being rebuilt, so no stale temp objects remain.
		/// </summary>
		public void SetProviders(List<RingMenuProviderClient> providerList)
		{
			for (int i = 0; i < providers.Count; i++)
			{
				providers[i].RingMenuChanged -= RaiseRingMenuChanged;
			}

			providers.Clear();
			providers.AddRange(providerList);

			for (int i = 0; i < providers.Count; i++)
			{
				providers[i].RingMenuChanged += RaiseRingMenuChanged;
			}

			if (cachedInstances != null)
			{
				for (int i = 0; i < cachedInstances.Length; i++)
				{
					if (cachedInstances[i] != null)
					{
						GameObject.Destroy(cachedInstances[i].gameObject);
					}
				}
			}

			CreateMultiSkillItems();
		}

		private class MultiSlotInfo
		{
			public RingMenuItemClient ringItem;
			public List<RingMenuItemClient> ringItems = new List<RingMenuItemClient>();
			public List<RingMenuProviderClient> providers = new List<RingMenuProviderClient>();
		}

		private void CreateMultiSkillItems()
		{
			List<MultiSlotInfo> slots = ListPool<MultiSlotInfo>.Get();

			try
			{
				bool attackItemsChanged = false;
				for (int pi = 0; pi < providers.Count; pi++)
				{
					RingMenuItemClient[] ringMenu = providers[pi].GetRingMenu();

					// Ring menus can differ in length; the slot list grows to the longest menu.
					while (slots.Count < ringMenu.Length)
					{
						slots.Add(new MultiSlotInfo());
					}

					for (int si = 0; si < ringMenu.Length; si++)
					{
						// Skill slots only gather items from sub-selected units; lower slots
						// gather from all units.
						if (si >= FIRST_SKILL_SLOT)
						{
							if (!RTSControl.Instance.IsSubSelected(providers[pi].GetComponent<UnitClient>()))
							{
								continue;
							}
						}

						MultiSlotInfo slot = slots[si];
						// A null slot was dropped because of a conflict and stays dropped for all
						// later providers.
						if (slot == null)
						{
							continue;
						}

						RingMenuItemClient ringItem = ringMenu[si];

						if (ringItem == null)
						{
							continue;
						}

						if (slot.ringItem == null)
						{
							slots[si].ringItem = ringItem;
						}
						else if (ringItem != slots[si].ringItem)
						{
							// Differing items in the attack slot are still collected and later
							// switch on the generic attack; any other slot with differing items is
							// dropped.
							if (si == ATTACK_SLOT)
							{
								attackItemsChanged = true;
							}
							else
							{
								slots[si] = null;
								continue;
							}
						}

						slots[si].ringItems.Add(ringItem);
						slots[si].providers.Add(providers[pi]);
					}
				}

				// The array has one entry per slot, with null where nothing is merged.
				cachedInstances = new RingMenuItemClient[slots.Count];

				for (int i = 0; i < slots.Count; i++)
				{
					if (slots[i] == null || slots[i].ringItem == null || slots[i].providers.Count == 0)
					{
						continue;
					}

					cachedInstances[i] = MultiSkillItem.CreateMultiSkillItem(slots[i].ringItems, slots[i].providers);

					if (i == ATTACK_SLOT)
					{
						if (attackItemsChanged)
						{
							(( MultiSkillItem )cachedInstances[i]).useGenericAttack = true;
						}
					}
				}
			}
			finally
			{
				ListPool<MultiSlotInfo>.Free(ref slots);
			}
		}

		/// <summary>
		/// Never returns null: before the first SetProviders call it returns an empty array.
		/// </summary>
		public override RingMenuItemClient[] GetRingMenu()
		{
			if (cachedInstances == null)
			{
				return new RingMenuItemClient[0];
			}

			return cachedInstances;
		}

		protected override void EvilDestroy()
		{
			if (cachedInstances != null)
			{
				// the ring menu item objects are temp, so they are destroyed here
				for (int i = 0; i < cachedInstances.Length; i++)
				{
					if (cachedInstances[i] != null)
					{
						GameObject.Destroy(cachedInstances[i].gameObject);
					}
				}
			}

			base.EvilDestroy();
		}
	}
}
