/*
 * Calls Spawn once on each affected entity that has a UnitSpawner; other entities are ignored.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillActivateSpawner : SkillComponent
	{
		public override void OnEntityAffected (Entity e)
		{
			var spawner = e.Cmp<UnitSpawner>();
			if (spawner != null) spawner.Spawn();
		}
	}
}
