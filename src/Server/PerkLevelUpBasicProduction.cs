/*
 * Production variant of PerkLevelUp that exposes the inherited level, xp and buff list as synced
 * properties under its own fixed sync ids.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class PerkLevelUpBasicProduction : PerkLevelUp
	{
		public PerkLevelUpBasicProduction()
		{
			// Index 1 selects the second category in PerkManager's categories array.
			categoryIndex = 1;
		}

		[Synch] private int LevelSync { get { return level; } }
		[Synch] private float XpSync { get { return xp; } }
		[Synch] private float XpForNextLevelSync { get { return xpForNextLevel; } }
		[Synch] private float XpForCurrentLevelSync { get { return xpForCurrentLevel; } }
		[Synch] private List<EntityTemplate> BasicBuffsSync { get { return basicBuffs; } }

		/// <summary>
		/// Fixed sync ids for the five values; every one differs from the combat variant's ids.
		/// </summary>
		protected override ushort levelSynchId { get { return 20775; } }
		protected override ushort xpSynchId { get { return 49611; } }
		protected override ushort xpForNextLevelSynchId { get { return 53107; } }
		protected override ushort xpForCurrentLevelSynchId { get { return 29823; } }
		protected override ushort basicBuffsSynchId { get { return 61637; } }

		protected override FloatingNumber floatingNumber { get { return FloatingNumber.ProductionLevel; } }
	}
}
