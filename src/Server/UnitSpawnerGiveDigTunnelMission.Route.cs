using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	public partial class UnitSpawnerGiveDigTunnelMission : IValidatableObject
	{
		/// <summary>
		/// Without a route given, adds a TileArea to the spawner holding a four-connected straight
		/// tunnel from the spawner to the target (CustomTargetPosition, or the enemy heart's attack
		/// spot). Nothing is added when there is no target.
		/// </summary>
		private void TryFindRoute()
		{
			Pos target = CustomTargetPosition;
			if (target == Pos.Zero)
			{
				DungeonHeart heart = DungeonHeart.GetInstance(Entity.Cmp<UnitSpawner>().EnemyPlayer);
				if (heart == null)
					return;
				target = heart.AttackSpot;
			}

			Tile from = Entity.Location.Position.ToTile();
			Tile to = target.ToTile();
			TileArea area = Entity.Add<TileArea>();
			int dx = System.Math.Abs(to.X - from.X), dz = System.Math.Abs(to.Z - from.Z);
			int sx = from.X < to.X ? 1 : -1, sz = from.Z < to.Z ? 1 : -1;
			int error = dx - dz;
			Tile tile = from;
			area.AddTile(tile);
			// Bresenham's walk, moving along one axis per step so neighbouring tunnel tiles share a side.
			while (tile.X != to.X || tile.Z != to.Z)
			{
				if (tile.Z == to.Z || (tile.X != to.X && 2 * error > -dz))
				{
					error -= dz;
					tile = new Tile(tile.X + sx, tile.Z);
				}
				else
				{
					error += dx;
					tile = new Tile(tile.X, tile.Z + sz);
				}
				area.AddTile(tile);
			}
		}
	}
}
