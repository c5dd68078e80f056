/*
 * When the spawner spawns, adds the configured component type to each unit through CmpOrAdd. If
 * the component implements IEnemyPlayerActivity, it is given the spawner's enemy player. Nothing
 * happens while componentToAdd is null.
 */
using Seltalia.Shared;
using System;
using System.Collections.Generic;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(UnitSpawner))]
	public class UnitSpawnerAddComponent : IComponent, IUnitSpawnerModifier
	{
		public Entity Entity { get; private set; }

		[NoAllowNull]
		[NoAllowAbstract]
		[NeedsInterfaceOrBase(typeof(IComponent))]
		[Persist]
		private Type componentToAdd;

		public void OnSpawn(List<Entity> units, Entity raid)
		{
			if (componentToAdd != null)
				foreach (Entity unit in units)
				{
					IComponent added = unit.CmpOrAdd(componentToAdd);

					if (added is IEnemyPlayerActivity)
						((IEnemyPlayerActivity)added).SetEnemyPlayer(Entity.Cmp<UnitSpawner>().EnemyPlayer);
				}
		}
	}
}
