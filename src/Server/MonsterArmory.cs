/*
 * Production activity tied to Armory rooms, whose description label depends on the player's
 * current faction.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class MonsterArmory : MonsterProduction, IBrainDescription
	{
		public override Type RoomTypeForEvilInterest
		{
			get
			{
				return typeof(Armory);
			}
		}

		public ActivityInfo ActivityInfo
		{
			get
			{
				Loca.Entry s;
				switch (Entity.GetManager<PlayerStats>().CurrentFaction)
				{
					case PlayerFaction.Horde:
						s = Loca.activity_armory;
						break;
					case PlayerFaction.Demon:
						s = Loca.activity_unknown;
						break;
					case PlayerFaction.Undead:
						s = Loca.activity_laboratory;
						break;
					// An unlisted faction reports a failure and then falls back to the unknown
					// label, the same label the Demon faction uses.
					default:
						Fail("Missing case '{0}", Entity.GetManager<PlayerStats>().CurrentFaction);
						s = Loca.activity_unknown;
						break;
				}
				return new ActivityInfo
				{
					ActivityDescription = s,
					ActivityType = ActivityTypeEn.Armory
				};
			}
		}
	}
}
