/*
 * Ring menu research item with levels, whose points, progress, running station, level table and
 * level are synchronized fields. It stays visible once it has a level. It is disabled while a
 * station runs it or while the providing room has no selected workstation, and it is active when
 * that room's selected workstation is the running station. Build cost, level name and tooltip
 * lines depend on the level table and on the item's tier compared with the player's tier.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class ProducedResearchItemClient : ResearchItemClient, ILocaProvider<ResearchLevel>
	{
		public struct LevelBuildCost
		{
			public float Gold;
			public float Mana;
			public float WorkshopPoints;
		}

		public struct LevelInfo
		{
			public int Tier;
			public float Strength;
			public float Points;
			public LevelBuildCost Costs;
		}

		[SynchFrom( (ushort)55647 )]/* Points */
		public float Points;
		[SynchFrom( (ushort)53373 )]/* Current */
		public float Current;
		[SynchFrom( (ushort)8412 )]/* CurrentResearchStation */
		public UnityEngine.GameObject CurrentResearchStation;
		[SynchFrom( (ushort)15164, false )]/* levels */
		private LevelInfo[] levels;
		[SynchFrom( (ushort)51223, false )]/* level */
		public int level;
		[SynchFrom( (ushort)60173, false )]/* maxLevel */
		private int maxLevel;


		/// <summary>
		/// Shares the synch id of level and raises the state change whenever it runs.
		/// </summary>
		[SynchFrom( (ushort)51223, false )]/* level */
		private void OnLevelChanged()
		{
			RaiseStateChanged();
		}

		public override bool IsHidden(RingMenuProviderClient provider)
		{
			// Once any level exists the item stays visible, whatever the base blacklist and tier
			// checks say.
			return (level == 0) && base.IsHidden(provider);
		}

		public override bool IsGolden(RingMenuProviderClient provider)
		{
			// Golden when the base reports it as researched, or when it has a level but its tier
			// is above the player's current tier.
			return base.IsGolden(provider) || ((level > 0) && (tier > (ringMenuManager.GetComponent<PlayerStatsClient>().Tier)));
		}

		public override bool IsDisabled(RingMenuProviderClient provider)
		{
			if (base.IsDisabled(provider) || (CurrentResearchStation != null))
			{
				return true;
			}

			// Given a provider, the item is disabled only when the provider has a room component
			// without a selected workstation; a provider without a room leaves it enabled, and a
			// null provider disables it.
			if (provider != null)
			{
				RoomWithWorkstationsClient room = provider.GetComponent<RoomWithWorkstationsClient>();

				return (room != null) && (room.SelectedWorkstation == null);
			}

			return true;
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			if (CurrentResearchStation != null)
			{
				if (provider != null)
				{
					RoomWithWorkstationsClient room = provider.GetComponent<RoomWithWorkstationsClient>();

					return ((room != null) && (room.SelectedWorkstation != null) && (room.SelectedWorkstation.gameObject == CurrentResearchStation));
				}
			}

			return base.IsActive(provider);
		}

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);

			// The provider itself is cast to a room, unlike the component lookup in IsDisabled.
			RoomWithWorkstationsClient room = (provider != null) ? (provider as RoomWithWorkstationsClient) : null;

			if (room != null)
			{
				room.OnSelectedWorkstationChanged += RaiseStateChanged;
			}
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{

			// The room is taken from currentProvider, not from the provider argument.
			RoomWithWorkstationsClient room = (currentProvider != null) ? (currentProvider as RoomWithWorkstationsClient) : null;

			if (room != null)
			{
				room.OnSelectedWorkstationChanged -= RaiseStateChanged;
			}

			base.UnregisterStateChanged(provider);
		}

		public override float GetProgress()
		{
			// Zero total points counts as complete, which also avoids dividing by zero; otherwise
			// 30 of 120 points in research gives 0.25.
			if (Points == 0)
			{
				return 1;
			}

			return InResearch ? (Current / Points) : 1;
		}

		public override bool GetBuildCost(out float gold, out float mana, out float workshopPoints)
		{
			// The level table is used only when there are at least two levels and level is a valid
			// index; otherwise the base costs apply.
			if ((maxLevel < 2) || (levels == null) || (level < 0) || (level >= levels.Length))
			{
				return base.GetBuildCost(out gold, out mana, out workshopPoints);
			}

			gold = levels[level].Costs.Gold;
			mana = levels[level].Costs.Mana;
			workshopPoints = levels[level].Costs.WorkshopPoints;

			return true;
		}

		public override string GetLoca(string param)
		{
			switch (param)
			{
				case "Level":
				{
					// An unresearched item whose tier the player has reached shows the next level;
					// for example, level 1 shows the "roman_2" entry.
					int currentLevel = level;
	
					if (IsResearched)
					{
					}
					else if (tier <= (ringMenuManager.GetComponent<PlayerStatsClient>().Tier))
					{
						currentLevel++;
					}
	
					return LocaManager.Get(new Entry(){id = "roman_" + currentLevel});
				}
			}

			return base.GetLoca(param);
		}

		public override void UpdateMouseOverEffects(MouseOver mouseOver)
		{
			// Existing effects are cleared so the base can refill them, and the tier-limit line is
			// appended afterwards.
			if ((mouseOver != null) && mouseOver.HasEffects)
			{
				mouseOver.Effects = string.Empty;
			}

			base.UpdateMouseOverEffects(mouseOver);

			if (IsResearched == false && (tier > (ringMenuManager.GetComponent<PlayerStatsClient>().Tier)))
			{
				mouseOver.AppendEffects(LocaManager.Get( Loca.upgrade_tier_maximum_reached ));
			}
		}

		public override void UpdateMouseOverError(MouseOver mouseOver)
		{
			base.UpdateMouseOverError(mouseOver);

			// Extra errors are added only when the base already produced one; the
			// missing-workstation error applies only to an unresearched item in a room with no
			// selected workstation.
			if ((mouseOver == null) || mouseOver.HasError == false)
			{
				return;
			}

			if (IsResearched == false)
			{
				if (currentProvider != null)
				{
					RoomWithWorkstationsClient building = currentProvider.GetComponent<RoomWithWorkstationsClient>();

					if (building != null)
					{
						if (building.SelectedWorkstation == null)
						{
							mouseOver.AppendError(LocaManager.Get( Loca.builderror_needs_research_gimmick ));
						}
					}
				}
			}
		}
	}
}
