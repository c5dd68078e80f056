/*
 * On each spawn, finds the sector at the spawner's position and gives that sector's owner to every
 * spawned unit; a spawner outside any sector fails the assertion.
 */
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(UnitSpawner))]
	public class UnitSpawnerSetOwnerToSectorOwner : IComponent, IUnitSpawnerModifier
	{
		public Entity Entity { get; private set; }

		public void OnSpawn(List<Entity> units, Entity raid)
		{
			Sector sector = RegionSectors.GetSector(Entity.Location.Position);
			LoggingBase<IComponent>.Assert(this, sector != null, "UnitSpawner {0} is not in a sector, but has component UnitSpawnerSetOwnerToSectorOwner", Entity);

			foreach (Entity unit in units)
			{
				unit.Owner = sector.Owner;
			}
		}
	}
}
