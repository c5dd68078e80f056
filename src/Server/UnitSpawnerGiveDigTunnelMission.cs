/*
 * On spawn, attaches a dig-tunnel mission component to the raid entity and fills it with routes,
 * the target position and the dig interval. It also sets the raid's HeroMission enemy player to
 * the spawner's and gives every unit a HeroRaidActivity. A null raid or an empty or null unit list
 * makes it return before anything changes.
 */
using System.Linq;
using Seltalia.Shared;
using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(UnitSpawner))]
	public partial class UnitSpawnerGiveDigTunnelMission : IComponent, IUnitSpawnerModifier
	{
		[Description("All alternative routes. Any TileArea attached to the HeroMission itself is always considered a possible route.")]
		[Persist]
		private TileArea[] alternativeRoutes;
		[Persist]
		[Description("Used to test for reachability. If left 0,0 use the DungeonHeart of the enemy player as target")]
		public Pos CustomTargetPosition;
		[Persist]
		[Description("Time in seconds between each tile digged.")]
		public float WaitTimeBetweenDig = 20.0f;
		public Entity Entity { get; private set; }

		public void OnSpawn(List<Entity> units, Entity raid)
		{
			if (units == null || units.Count == 0 || raid == null)
				return;

			OwnerEn enemyPlayer = Entity.Cmp<UnitSpawner>().EnemyPlayer;

			HeroMissionDigTunnelToTarget hmdttt = raid.CmpOrAdd<HeroMissionDigTunnelToTarget>();

			// TryFindRoute is attempted only when no routes are configured and the spawner entity
			// has no area of its own.
			if(alternativeRoutes == null || alternativeRoutes.Length == 0)
			{
				if(Entity.Area == null)
					TryFindRoute();
			}

			// The spawner's own area is always appended to the configured routes: two configured
			// routes plus an area give three. If both are null, AllRoutes is left as it was.
			if (alternativeRoutes != null && Entity.Area != null)
				hmdttt.AllRoutes = alternativeRoutes.Concat(new TileArea[] { Entity.Area }).ToArray();
			else if (alternativeRoutes != null)
				hmdttt.AllRoutes = alternativeRoutes;
			else if (Entity.Area != null)
				hmdttt.AllRoutes = new TileArea[] { Entity.Area };

			hmdttt.CustomTargetPosition = CustomTargetPosition;
			hmdttt.WaitTimeBetweenDig = WaitTimeBetweenDig;
			HeroMission hm = raid.Cmp<HeroMission>();
			if (hm != null)
				hm.EnemyPlayer = enemyPlayer;

			foreach (Entity unit in units)
			{
				unit.CmpOrAdd<HeroRaidActivity>();
			}
		}
	}
}
