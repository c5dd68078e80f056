using System;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Client side of a ring menu entry (the server's RingMenuItem with its LocaName): what it shows,
	/// whether it is hidden, disabled, golden or active for a provider, and what a click does. The
	/// default click asks the server's RingMenuItem.OnClick.
	/// </summary>
	public abstract class RingMenuItemClient : EvilBehaviour, IMouseOverProvider, ILocaProviderGeneric
	{
		[SynchFrom(12526)] protected int tier;
		[SynchFrom(13834)] public ActionButtonCategory Category;
		[SynchFrom(0x79c4)] public ActionButtonOverlay Overlay;
		[SynchFrom(63051)] public MenuItemAvailable menuItemAvailable = MenuItemAvailable.RingMenu | MenuItemAvailable.ActionPanel;
		[SynchFrom(4149, false)] protected Template[] dependencies = new Template[0];

		[SynchFrom(3547, false)] public string icon;
		[SynchFrom(32054, false)] public Loca.EntryP<Loca.ResearchLevel> Title;
		[SynchFrom(49242, false)] public Loca.Entry Description;

		/// <summary>The id HotkeyManager maps to the key of this entry.</summary>
		public string hotkeyId;

		/// <summary>Raised when anything the entry shows may have changed.</summary>
		public event Action StateChanged;

		protected RingMenuManagerClient ringMenuManager;
		/// <summary>The provider the entry registered with last; UnregisterStateChanged lets it go.</summary>
		protected RingMenuProviderClient currentProvider;
		Template template;

		/// <summary>The template of the server entity behind this entry.</summary>
		public Template Template
		{
			get
			{
				if (template == null)
					template = EntityReference.GetTemplate(this);
				return template;
			}
			set { template = value; }
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			ringMenuManager = RingMenuManagerClient.GetInstance(OwnerClient.Get(this), false);
		}

		public void RaiseStateChanged()
		{
			if (StateChanged != null)
				StateChanged();
		}

		public virtual Sprite Icon(RingMenuProviderClient provider = null)
		{
			return string.IsNullOrEmpty(icon) ? null : EvilUI.LoadSprite(icon);
		}

		protected bool IsTierFullfilled()
		{
			var stats = ManagerBehaviour<PlayerStatsClient>.Instance;
			return stats == null || stats.Tier >= tier;
		}

		public virtual bool IsHidden(RingMenuProviderClient provider)
		{
			return !IsTierFullfilled();
		}

		public virtual bool IsGolden(RingMenuProviderClient provider)
		{
			return false;
		}

		public virtual bool IsDisabled(RingMenuProviderClient provider)
		{
			return !EnoughResources() || !AreDependenciesFulfilled();
		}

		public virtual bool IsActive(RingMenuProviderClient provider)
		{
			return false;
		}

		public RingMenuItemState GetState(RingMenuProviderClient provider)
		{
			if (IsHidden(provider))
				return RingMenuItemState.Hidden;
			if (IsGolden(provider))
				return RingMenuItemState.Golden;
			if (IsDisabled(provider))
				return RingMenuItemState.Disabled;
			return RingMenuItemState.Normal;
		}

		public virtual void OnClick(RingMenuProviderClient provider)
		{
			HandleCommonClickStuff(provider);
			RRingMenuItem.OnClick(this, provider);
		}

		/// <summary>What every click on an entry does: the click sound.</summary>
		protected void HandleCommonClickStuff(RingMenuProviderClient provider)
		{
			SoundManager.PlaySound(null, "ui_click");
		}

		public virtual void OnRightClick(RingMenuProviderClient provider)
		{
		}

		public virtual void RegisterStateChanged(RingMenuProviderClient provider)
		{
			currentProvider = provider;
		}

		public virtual void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			currentProvider = null;
		}

		/// <summary>1 when the entry can be used again.</summary>
		public virtual float GetCooldownProgress(RingMenuProviderClient provider)
		{
			return 1f;
		}

		/// <summary>1 when the entry's work is done.</summary>
		public virtual float GetProgress()
		{
			return 1f;
		}

		public virtual float GetDependencyProgress()
		{
			return AreDependenciesFulfilled() ? 1f : 0f;
		}

		/// <summary>The number shown on the button; empty for none.</summary>
		public virtual string GetCount()
		{
			return string.Empty;
		}

		/// <summary>False if the entry costs nothing.</summary>
		public virtual bool GetBuildCost(out float gold, out float mana, out float workshopPoints)
		{
			gold = mana = workshopPoints = 0f;
			return false;
		}

		protected virtual bool EnoughResources()
		{
			return true;
		}

		/// <summary>All researches this entry depends on are done.</summary>
		protected virtual bool AreDependenciesFulfilled()
		{
			foreach (var dependency in dependencies)
			{
				var research = ringMenuManager == null ? null : ringMenuManager.GetResearch(dependency);
				if (research != null && !research.IsResearched)
					return false;
			}
			return true;
		}

		/// <summary>A research this entry depends on is running.</summary>
		public virtual bool AreDependenciesInResearch()
		{
			foreach (var dependency in dependencies)
			{
				var research = ringMenuManager == null ? null : ringMenuManager.GetResearch(dependency);
				if (research != null && research.InResearch)
					return true;
			}
			return false;
		}

		public virtual string GetLoca(string param)
		{
			return null;
		}

		public void FillMouseOver(MouseOver mouseOver)
		{
			UpdateMouseOver(mouseOver);
		}

		public void UpdateMouseOver(MouseOver mouseOver)
		{
			mouseOver.Title = LocaManager.Get(Title, this);
			mouseOver.Description = LocaManager.Get(Description);
			mouseOver.Effects = string.Empty;
			mouseOver.Error = string.Empty;
			UpdateMouseOverEffects(mouseOver);
			UpdateMouseOverError(mouseOver);
		}

		public virtual void UpdateMouseOverEffects(MouseOver mouseOver)
		{
		}

		/// <summary>Names what keeps the entry from being used.</summary>
		public virtual void UpdateMouseOverError(MouseOver mouseOver)
		{
			if (!AreDependenciesFulfilled())
				mouseOver.AppendError(LocaManager.Get(Loca.builderror_dependency_not_met));
		}
	}
}
