/*
 * Sets the focus point cost in each spawned unit's HiringInfo to zero; units without HiringInfo
 * are left as they are.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Description("Makes the spawned units cost no focus points.")]
	[EvilRequireComponent(typeof(UnitSpawner))]
	public class UnitSpawnerNoFocusPoints : IComponent, IUnitSpawnerModifier
	{
		public Entity Entity { get; private set; }

		public void OnSpawn(List<Entity> units, Entity raid)
		{
			foreach (Entity unit in units)
			{
				HiringInfo costs = unit.Cmp<HiringInfo>();
				if (costs != null)
					costs.FocusPoints = 0;
			}
		}
	}
}
