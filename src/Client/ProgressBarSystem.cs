/*
 * Shows screen-space progress bars for scene objects that report progress. Each
 * ProgressBarProvider joins the static All list and raises OnProviderEnabled once it has both
 * started and been enabled. ProgressBarPanel takes the providers already listed when it is
 * enabled, then listens for new ones, clones its prototype bar for each provider and destroys that
 * bar when the provider raises OnProviderDisabled. Each ProgressBar polls its provider every
 * update, works out whether the bar should show and moves it above the provider's head in GUI
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;

namespace Seltalia.Client
{
	#region ProgressBar
	public class ProgressBar : EvilBehaviour, IEvilUpdate
	{
		[SerializeField] GameObject bar;
		[SerializeField] Image progress;
		ProgressBarProvider provider;

		/// <summary>
		/// Offset in GUI units added to the projected head point; only its x and y reach the
		/// anchored position.
		/// </summary>
		[SerializeField] Vector3 delta = 4.0f * Vector3.up;

		/// <summary>
		/// True when the provider's EntityReference owner is the local client; OwnerChanged keeps
		/// it current.
		/// </summary>
		bool isMine;

		/// <summary>
		/// Shared by all bars: a provider whose ShowOnlyWhenForced is true shows its bar only while
		/// this flag is set.
		/// </summary>
		public static bool forceShow = false;

		static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset()
		{
			bone = Shared.CommonBones.AboveHead,
			positionOffset = new Vector3(0, 0.2f, 0)
		};

		void IEvilUpdate.EvilUpdate()
		{
			if (provider == null)
				return;

			bool visible = GodsCamera.instance.Camera.IsPointVisible(provider.gameObject.transform.position);
			// An off-screen provider hides its bar here, before any of the component lookups
			// below.
			if (!visible)
			{
				bar.SetActive(false);
				return;
			}

			EvilHandPickupClient pickup = provider.GetComponent<EvilHandPickupClient>();
			// Every condition must hold: the local client owns it or the provider allows other
			// owners, forceShow is set or not required, it is not picked up, and progress is
			// strictly between 0 and 1. A progress of exactly 0 or exactly 1 therefore hides the
			// bar.
			bool show = (isMine || !provider.ShowOnlyMine) && (forceShow || !provider.ShowOnlyWhenForced) && (pickup == null || !pickup.IsPickedUp) && 0 < provider.Progress && provider.Progress < 1;

			// Hide when hidden by Fog Of War or Cloak
			FogOfWarHide fog = provider.GetComponentInParent<FogOfWarHide>();
			if (fog != null && !fog.IsVisible)
				show = false;

			DungeonCloakHide cloak = provider.GetComponentInParent<DungeonCloakHide>();
			if (cloak != null && !cloak.IsVisible)
				show = false;

			// The fill is updated even while hidden, so the bar is current when it reappears.
			progress.fillAmount = provider.Progress;
			bar.SetActive(show);

			if (show)
			{
				// Set the position
				Vector2 position = EvilUI.WorldToGUIPoint(positionAboveHead.GetPosition(provider.gameObject), out visible) + delta;
				// The above-head bone point is projected to GUI space, shifted by delta and
				// written to this bar's RectTransform.
				transform.GetComponent<RectTransform>().anchoredPosition = position;
			}
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			Init(provider);
		}

		/// <summary>
		/// Stores the provider and picks the fill sprite from its bar type. If the provider has an
		/// EntityReference, it sets ownership and subscribes to owner changes. A null provider only
		/// clears the stored reference.
		/// </summary>
		public void Init(ProgressBarProvider provider)
		{
			this.provider = provider;

			if (provider != null)
			{
				progress.sprite = GetBarSprite(provider.BarType);
				var er = provider.GetComponent<EntityReference>();
				if (er != null)
				{
					isMine = (er.Owner == OwnerClient.Myself);
					er.OwnerChanged += OwnerChanged;
				}
			}
		}

		/// <summary>
		/// Unsubscribes from the provider's owner changes before the base teardown runs.
		/// </summary>
		protected override void OnEvilDisable()
		{
			if (provider != null)
			{
				var er = provider.GetComponent<EntityReference>();
				if (er != null)
				{
					er.OwnerChanged -= OwnerChanged;
				}
			}

			base.OnEvilDisable();
		}

		void OwnerChanged(EntityReference er, OwnerEn oldOwner, OwnerEn newOwner)
		{
			if (er != null)
				isMine = (newOwner == OwnerClient.Myself);
		}

		/// <summary>
		/// Maps each bar type to a sprite loaded by name; any other type returns null.
		/// </summary>
		static Sprite GetBarSprite(ProgressBarType barType)
		{
			switch (barType)
			{
				case ProgressBarType.Research:
					return EvilUI.LoadSprite("ui_bar_blue");
				case ProgressBarType.MonsterUpgrade:
					return EvilUI.LoadSprite("ui_bar_gold");
				case ProgressBarType.FlagPoleCapture:
					return EvilUI.LoadSprite("ui_bar_brightblue");
				case ProgressBarType.Resurrection:
					return EvilUI.LoadSprite("ui_bar_purple");
				default:
					return null;
			}
		}
	}
	#endregion

	#region ProgressBarPanel
	public class ProgressBarPanel : EvilBehaviour
	{
		[SerializeField] ProgressBar progressBarPrototype;

		/// <summary>
		/// Holds one bar per provider; the keys are the providers whose OnProviderDisabled this
		/// panel is subscribed to.
		/// </summary>
		Dictionary<ProgressBarProvider, ProgressBar> progressBars = new Dictionary<ProgressBarProvider, ProgressBar>();

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			// The prototype stays hidden, so only its clones appear on screen.
			progressBarPrototype.gameObject.SetActive(false);

			progressBars.Clear();
			// Providers enabled before this panel are picked up here, because the static event
			// reports only later ones.
			for (int i = 0; i < ProgressBarProvider.All.Count; i++)
			{
				ProviderEnabled(ProgressBarProvider.All[i]);
			}

			ProgressBarProvider.OnProviderEnabled += ProviderEnabled;
		}

		protected override void OnEvilDisable()
		{
			ProgressBarProvider.OnProviderEnabled -= ProviderEnabled;
			// The keys are copied first because ProviderDisabled removes entries from the
			// dictionary.
			var providers = progressBars.Keys.ToArray();
			for (int i = 0; i < providers.Length; i++)
			{
				ProviderDisabled(providers[i]);
			}
			progressBars.Clear();

			base.OnEvilDisable();
		}

		void ProviderEnabled(ProgressBarProvider provider)
		{
			// Drops any existing bar for this provider, so a repeated enable replaces it instead
			// of making Add throw on a duplicate key.
			ProviderDisabled(provider, false);

			ProgressBar obj = Instantiate(progressBarPrototype);
			obj.name = provider.name + "_ProgressBar";
			// Passing false keeps the clone's local layout instead of its world position.
			obj.transform.SetParent(transform, false);
			obj.Init(provider);
			obj.gameObject.SetActive(true);

			progressBars.Add(provider, obj);
			provider.OnProviderDisabled += ProviderDisabled;
		}

		void ProviderDisabled(ProgressBarProvider provider)
		{
			ProviderDisabled(provider, true);
		}

		/// <summary>
		/// unregister is false only when called from ProviderEnabled, which subscribes again right
		/// after.
		/// </summary>
		void ProviderDisabled(ProgressBarProvider provider, bool unregister)
		{
			if (unregister && provider != null)
			{
				provider.OnProviderDisabled -= ProviderDisabled;
			}

			ProgressBar bar;
			if (progressBars.TryGetValue(provider, out bar))
			{
				if (bar != null)
					Destroy(bar.gameObject);
				progressBars.Remove(provider);
			}
		}
	}
	#endregion

	#region ProgressBarProvider
	/// <summary>
	/// Subclasses supply Progress and BarType; by default a bar shows only for the owner and only
	/// while forceShow is set.
	/// </summary>
	public abstract class ProgressBarProvider : EvilBehaviour
	{
		/// <summary>
		/// Set in EvilStart, so an enable before start does not register. The first registration
		/// happens in EvilStart, and later re-enables register through OnEvilEnable.
		/// </summary>
		bool initialized;

		public static List<ProgressBarProvider> All = new List<ProgressBarProvider>();

		public static event Action<ProgressBarProvider> OnProviderEnabled;
		public event Action<ProgressBarProvider> OnProviderDisabled;

		public abstract float Progress { get; }
		public abstract ProgressBarType BarType { get; }

		public virtual bool ShowOnlyMine { get { return true; } }
		public virtual bool ShowOnlyWhenForced { get { return true; } }

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			Init();
		}

		protected override void EvilStart()
		{
			base.EvilStart();

			initialized = true;

			Init();
		}

		void Init()
		{
			if (!initialized)
				return;

			All.Add(this);

			if (OnProviderEnabled != null)
				OnProviderEnabled(this);
		}

		protected override void OnEvilDisable()
		{
			// Leaves All before notifying, so listeners no longer find this provider in the list.
			All.Remove(this);

			if (OnProviderDisabled != null)
				OnProviderDisabled(this);

			base.OnEvilDisable();
		}
	}
	#endregion
}
