using System;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Client side of a unit's needs and experience (the server's CommonBrainData with its faction
	/// variants, the PerkLevelUp components and HiringInfo): the values the details panel shows.
	/// </summary>
	public class CommonBrainDataClient : EvilBehaviour, ISynchDataUpdate
	{
		/// <summary>Raised after a synch from the server changed any of the values.</summary>
		public event Action OnValueChanged;
		/// <summary>Raised after a synch changed the combat or production level.</summary>
		public event Action OnLevelChanged;

		int lastCombatLevel = -1;
		int lastProductionLevel = -1;

		/// <summary>The unit has a combat level (fighting units); workers without one have level 0.</summary>
		public bool HasCombatLevel { get { return CombatLevel > 0; } }
		/// <summary>The unit has a production level (working units).</summary>
		public bool HasProductionLevel { get { return ProductionLevel > 0; } }

		void ISynchDataUpdate.OnAfterPropertySynch()
		{
			bool levelChanged = CombatLevel != lastCombatLevel || ProductionLevel != lastProductionLevel;
			lastCombatLevel = CombatLevel;
			lastProductionLevel = ProductionLevel;
			if (OnValueChanged != null)
				OnValueChanged();
			if (levelChanged && OnLevelChanged != null)
				OnLevelChanged();
		}

		[SynchFrom(21166, false)] public float Anger { get; private set; }
		[SynchFrom(20201, false)] public float Boredom { get; private set; }
		/// <summary>The pay the unit is owed.</summary>
		[SynchFrom(45758, false)] public float Salary { get; private set; }
		[SynchFrom(21394, false)] public float Worship { get; private set; }
		[SynchFrom(62691, false)] float thirst;
		[SynchFrom(26424, false)] int beerBarrels;
		[SynchFrom(58680, false)] float resting;
		[SynchFrom(25659, false)] float restingPoints;

		[SynchFrom(38946, false)] public int CombatLevel { get; private set; }
		[SynchFrom(21680, false)] public float CombatXP { get; private set; }
		[SynchFrom(13016, false)] public float CombatXpForNextLevel { get; private set; }
		[SynchFrom(0x1afa, false)] float combatXpForCurrentLevel;
		[SynchFrom(20775, false)] public int ProductionLevel { get; private set; }
		[SynchFrom(49611, false)] public float ProductionXP { get; private set; }
		[SynchFrom(0xcf73, false)] public float ProductionXpForNextLevel { get; private set; }
		[SynchFrom(29823, false)] float productionXpForCurrentLevel;

		[SynchFrom(18284, false)] public int FocusPoints { get; private set; }
		[SynchFrom(53346, false)] public int MonsterSpawnIndex { get; private set; }

		/// <summary>Barrels still to drink, in percent of those that make the unit relaxed.</summary>
		public float ThirstPercent { get { return beerBarrels > 0f ? 100f * thirst / beerBarrels : 0f; } }

		/// <summary>Rest still needed, in percent of what one rest gives.</summary>
		public float RestingPercent { get { return restingPoints > 0f ? 100f * resting / restingPoints : 0f; } }

		/// <summary>How far the unit is from the last level to the next, 0..1.</summary>
		public float CombatXpProgress { get { return Progress(CombatXP, combatXpForCurrentLevel, CombatXpForNextLevel); } }

		public float ProductionXpProgress { get { return Progress(ProductionXP, productionXpForCurrentLevel, ProductionXpForNextLevel); } }

		static float Progress(float xp, float current, float next)
		{
			return next > current ? Mathf.Clamp01((xp - current) / (next - current)) : 1f;
		}
	}
}
