/*
 * Selection that returns the configured spawns list as is, whatever the game state.
 */
using System.Collections.Generic;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class UnitSpawnerSingleList : UnitSpawnerSelection
	{
		[Persist, Description ( "Objects spawned by this unit spawner" )]
		private List<EntityTemplate> spawns;

		protected override List<EntityTemplate> GetSpawnTemplates ()
		{
			return spawns;
		}
	}
}
