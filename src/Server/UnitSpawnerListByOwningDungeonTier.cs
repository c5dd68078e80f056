/*
 * Selection that picks one of three template lists by the Tier of the first ThroneRoom owned by
 * the spawner's owner.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Description ( "Spawns depending on the spawner's owner's dungeon level" )]
	public class UnitSpawnerListByOwningDungeonTier : UnitSpawnerSelection
	{
		[Persist, Description ( "Objects spawned when owner is Tier 1 (Start of game) or for unknown tier (AI player controlled?)" ), ExpectedSceneChanged]
		private List<EntityTemplate> spawnsLevel1;

		[Persist, Description ( "Objects spawned when owner is Tier 2 (after first upgrade)" ), ExpectedSceneChanged]
		private List<EntityTemplate> spawnsLevel2;

		[Persist, Description ( "Objects spawned when owner is Tier 3 (highest tier)" ), ExpectedSceneChanged]
		private List<EntityTemplate> spawnsLevel3;
		protected override List<EntityTemplate> GetSpawnTemplates ()
		{
            // With no throne room, the null-conditional and ?? fall back to tier 1.
            int level = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault()?.Tier ?? 1;
            switch (level)
            {
                // Default covers tier 1, a missing throne room and any tier other than 2 or 3; for
                // example, tier 0 or 4 returns spawnsLevel1.
                default:
                    return spawnsLevel1;
                case 2:
                    return spawnsLevel2;
                case 3:
                    return spawnsLevel3;
            }
		}
	}
}
