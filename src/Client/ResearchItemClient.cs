/*
 * Ring menu research item whose researched and in-research flags come from synchronized
 * properties, each raising a state change only when its value actually changes. A blacklisted
 * template reads as not researched and hidden, and so does an item whose tier is not yet
 * fulfilled. Clicks go through only when the item is visible, not yet researched and not disabled,
 * and tooltips replace effects or errors once the research is done or running.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class ResearchItemClient : RingMenuItemClient, ILocaProvider<Research> 
	{
		protected bool isResearched;
		protected bool inResearch;

		[SynchFrom( (ushort)37604 )]/* IsResearched */
		public bool IsResearched
		{
			get
			{
				// With no ring menu manager the blacklist check is skipped.
				return (isResearched && ((ringMenuManager == null) || (ringMenuManager.IsBlacklisted(Template) == false)));
			}
			protected set
			{
				if (isResearched != value)
				{
					isResearched = value;
					RaiseStateChanged();
				}
			}
		}

		[SynchFrom( (ushort)10368 )]/* InResearch */
		public bool InResearch
		{
			get
			{
				return inResearch;
			}
			protected set
			{
				if (inResearch != value)
				{
					inResearch = value;
					RaiseStateChanged();
				}
			}
		}

		public override bool IsHidden(RingMenuProviderClient provider)
		{
			return ((ringMenuManager != null) && (ringMenuManager.IsBlacklisted(Template))) || (IsTierFullfilled() == false);
		}

		public override bool IsGolden(RingMenuProviderClient provider)
		{
			return IsResearched;
		}

		public override bool IsDisabled(RingMenuProviderClient provider)
		{
			return InResearch || (AreDependenciesFulfilled() == false) || base.IsDisabled(provider);
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			if ((IsHidden(provider) == false) && (IsGolden(provider) == false) && (IsDisabled(provider) == false))
			{
				base.OnClick(provider);
			}
		}

		/// <summary>
		/// Research items never report dependencies in research, and their dependency progress is
		/// always 1.
		/// </summary>
		public override bool AreDependenciesInResearch()
		{
			return false;
		}

		public override float GetDependencyProgress()
		{
			return 1;
		}

		protected override bool AreDependenciesFulfilled()
		{
			// The player's tier must reach the item's tier, and every dependency the manager can
			// find must be researched; dependencies it cannot find are ignored.
			if ((ringMenuManager == null) || (ringMenuManager.GetComponent<PlayerStatsClient>().Tier < tier))
			{
				return false;
			}

			for (int i = 0; i < dependencies.Length; i++)
			{
				ResearchItemClient research = ringMenuManager.GetResearch(dependencies[i]);

				if ((research != null) && (research.IsResearched == false))
				{
					return false;
				}
			}

			return true;
		}

		public override string GetLoca(string param)
		{
			switch (param)
			{
				case "ResearchName":
				{
					return LocaManager.Get<ResearchLevel>(Title, this);
				}
			}

			return base.GetLoca(param);
		}

		public override void UpdateMouseOverEffects(MouseOver mouseOver)
		{
			if ((mouseOver == null) || (mouseOver.HasEffects == false))
			{
				return;
			}

			if (IsResearched)
			{
				mouseOver.Effects = string.Empty;
				mouseOver.AppendEffects(LocaManager.Get( Loca.research_already_done ));
			}
			else
			{
				base.UpdateMouseOverEffects(mouseOver);
			}
		}

		public override void UpdateMouseOverError(MouseOver mouseOver)
		{
			if ((mouseOver == null) || (mouseOver.HasError == false))
			{
				return;
			}

			// Errors are cleared entirely once the research is done or running.
			if (IsResearched || InResearch)
			{
				mouseOver.Error = string.Empty;
			}
			else
			{
				base.UpdateMouseOverError(mouseOver);
			}
		}
	}
}
