/*
 * Blocks spawning while the spawner's tile is undiscovered in the region's cloaked tile field; a
 * region with no such field never blocks.
 */
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[Description("Restrict this spawner from spawning while it appears undigged for the player ")]
	[EvilRequireComponent(typeof(UnitSpawner))]
	public class UnitSpawnerRestrictWhileInDungeonCloak : UnitSpawnerRestriction
	{
		public override bool IsCurrentlyRestricted()
		{
			TileFieldAccess cloak = Entity.Region.CloakedTileField;
			if (cloak == null)
				return false;
			return !cloak.GetDiscovered(Entity.Location.Tile);
		}
	}
}
