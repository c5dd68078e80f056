/*
 * Holds the owner's synchronized ring menu, the entity references of every menu item and a
 * blacklist of templates, and answers lookups by template. When the synced menu changes,
 * OnRingMenuChanged passes it to the base class's SetNewRingMenu, which clears cached items and
 * raises RingMenuChanged. Blacklist updates replace the array and raise BlacklistChanged.
 * Providers resolve their slot templates to item components through GetItem.
 */
namespace Seltalia.Client
{
	using System;
	using System.Collections.Generic;
	using Seltalia.Client;
	using Seltalia.Shared;
	using SeltaliaCommon;
	using UnityEngine;

	public class RingMenuManagerClient : RingMenuProviderClient
	{
		[SynchFrom(25585)]
		private new Template[] menu;

		[SynchFrom(38544)]
		private EntityReference[] items = new EntityReference[0];

		private Template[] blacklist = new Template[0];

		public event Action BlacklistChanged;

		public static RingMenuManagerClient Instance
		{
			get
			{
				return GetInstance(OwnerClient.Myself);
			}
		}

		public static RingMenuManagerClient GetInstance(OwnerEn newOwner, bool assertOnMissing = true)
		{
			return ManagerBehaviour<RingMenuManagerClient>.GetInstance(newOwner, assertOnMissing);
		}

		[SynchFrom(25585)]
		private void OnRingMenuChanged()
		{
			this.SetNewRingMenu(this.menu);
		}

		[SynchFrom(61421)]
		private void UpdateBlacklist(List<Template> oldValue, List<Template> newValue)
		{
			// The list is replaced wholesale, not merged, so IsBlacklisted reflects only the
			// newest list.
			this.blacklist = newValue.ToArray();
			if (this.BlacklistChanged != null)
			{
				this.BlacklistChanged();
			}
		}

		/// <summary>
		/// Linear scan that returns the component of the first non-null reference whose template is
		/// exactly this one; it yields null when nothing matches, or when the match has no
		/// RingMenuItemClient.
		/// </summary>
		public RingMenuItemClient GetItem(Template template)
		{
			for (int i = 0; i < this.items.Length; i++)
			{
				if (this.items[i] != null && this.items[i].entityTemplate == template)
				{
					return this.items[i].GetComponent<RingMenuItemClient>();
				}
			}

			return null;
		}

		public ResearchItemClient GetResearch(Template template)
		{
			for (int i = 0; i < this.items.Length; i++)
			{
				if (this.items[i] != null && this.items[i].entityTemplate == template)
				{
					return this.items[i].GetComponent<ResearchItemClient>();
				}
			}

			return null;
		}

		public bool IsBlacklisted(Template template)
		{
			for (int i = 0; i < this.blacklist.Length; i++)
			{
				if (this.blacklist[i] == template)
				{
					return true;
				}
			}

			return false;
		}
	}
}
