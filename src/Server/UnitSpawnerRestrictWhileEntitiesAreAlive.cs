/*
 * Blocks spawning while any watched entity is alive according to Combat.IsAlive. The check also
 * prunes null, destroyed and combatless entries from the persisted list. Entries that are invalid
 * but not destroyed stay in the list but are ignored.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class UnitSpawnerRestrictWhileEntitiesAreAlive : UnitSpawnerRestriction
	{
		[Persist]
		[Description("List of all entities that are monitored. As long as at least one of them is alive, the spawner doesn't spawn")]
		[ExpectedSceneChanged]
		private List<Entity> entities = new List<Entity>();

		public override bool IsCurrentlyRestricted()
		{
			// Walks from the end so that removing at index i never touches the lower indices still
			// to be visited.
			for (int i = entities.Count - 1; i >= 0; i--)
			{
				Entity e = entities[i];
				if (e == null || e.Lifetime == Entity.LifetimeEn.Destroyed)
				{
					entities.RemoveAtUnsorted(i);
					continue;
				}

				if (!e.IsValid())
					continue;

				if (e.Combat == null)
				{
					LoggingBase<IComponent>.Fail(this, "Having '{0}', an entity without Combat, in UnitSpawnerRestrictWhileEntitiesAreAlive makes no sense", e);
					entities.RemoveAtUnsorted(i);
					continue;
				}

				if (Combat.IsAlive(e))
					return true;
			}

			return false;
		}
	}
}
