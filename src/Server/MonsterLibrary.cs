/*
 * Production activity tied to Library rooms, which also narrows the work area for small crystal
 * extractors.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class MonsterLibrary : MonsterProduction, IBrainDescription
	{
		public override Type RoomTypeForEvilInterest
		{
			get
			{
				return typeof(Library);
			}
		}

		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo
				{
					ActivityDescription = Loca.activity_library,
					ActivityType = ActivityTypeEn.Library
				};
			}
		}

		protected override EvilBounds GetWorkstationBounds(Workstation workstation)
		{
			// Small extractors get a 9 by 9 area centred on their tile instead of the base bounds.
			if (workstation is CrystalMiningWorkstation && ((CrystalMiningWorkstation)workstation).IsSmallExtractor)
			{
				return new EvilBounds(workstation.Entity.Location.Tile.Center, new Pos(9f, 9f));
			}

			return base.GetWorkstationBounds(workstation);
		}
	}
}
