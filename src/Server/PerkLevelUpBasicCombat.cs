/*
 * Combat variant of PerkLevelUp that exposes the inherited level, xp and buff list as synced
 * properties under its own fixed sync ids.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class PerkLevelUpBasicCombat : PerkLevelUp
	{
		public PerkLevelUpBasicCombat()
		{
			// Index 0 selects the first category in PerkManager's categories array.
			categoryIndex = 0;
		}

		[Synch] private int LevelSync { get { return level; } }
		[Synch] private float XpSync { get { return xp; } }
		[Synch] private float XpForNextLevelSync { get { return xpForNextLevel; } }
		[Synch] private float XpForCurrentLevelSync { get { return xpForCurrentLevel; } }
		[Synch] private List<EntityTemplate> BasicBuffsSync { get { return basicBuffs; } }

		/// <summary>
		/// Fixed sync ids for the five values; every one differs from the production variant's ids.
		/// </summary>
		protected override ushort levelSynchId { get { return 38946; } }
		protected override ushort xpSynchId { get { return 21680; } }
		protected override ushort xpForNextLevelSynchId { get { return 13016; } }
		protected override ushort xpForCurrentLevelSynchId { get { return 6906; } }
		protected override ushort basicBuffsSynchId { get { return 52906; } }

		protected override FloatingNumber floatingNumber { get { return FloatingNumber.CombatLevel; } }
	}
}
