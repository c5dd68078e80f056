/*
 * Keeps Farseer box colliders in step with the wall cells of the enemy cost field of the entity's
 * Region. On creation it scans the whole field bounds. For new entities it then re-scans each
 * changed area through the cost field's dirty callback. Each tile is walked as 16 cells. A wall
 * cell gets a collider only when at least one of its eight neighbours is open or lies outside the
 * field, so solid wall interiors stay free of colliders.
 */
using System.Linq;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class FarseerCostFieldObstacle : FarseerTileBasedObstacle
	{
		[System.NonSerialized]
		private ICostField costField;

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);

			Region region = Entity.Cmp<Region>();
			// With no Region the cost field stays null, and the obstacle then creates no colliders
			// and registers no callback.
			costField = region == null ? null : Entity.Cmp<Region>().CostFieldEnemy;

			if (costField != null)
			{
				costField.CheckInit();
				TileBounds bounds = costField.Bounds;
				OnCostfieldChanged(bounds, costField);
			}

			if (isNewCreated && costField != null)
			{
				costField.RegisterDirty(OnCostfieldChanged, null);
			}
		}

		/// <summary>
		/// Neighbouring tiles are included because whether a wall cell needs a collider depends on
		/// cells in adjacent tiles.
		/// </summary>
		private void OnCostfieldChanged(TileBounds bounds, ICostField costField)
		{
			foreach (var b in bounds.AllWithNeighbours)
			{
				UpdateTile(b);
			}
		}

		private void UpdateTile(Tile tile)
		{
			TileBounds bounds = costField.Bounds;
			Tile size = bounds.Size;
			Tile start = bounds.Start;

			// AllWithNeighbours can yield tiles past the field edge, and those are skipped.
			if (!costField.Bounds.Contains(tile))
				return;

			for (int i = 0; i < 16; ++i)
			{
				var c = new NavCell(start, tile, i);
				Vector2i v = new Vector2i(start.X * 4 + c.X, start.Z * 4 + c.Z);

				if (costField.IsWall(c) && !AllNeighboursWall(c, size.X, size.Z))
				{
					AddCollider(v);
				}
				else
				{
					RemoveCollider(v);
				}
			}
		}

		private bool AllNeighboursWall(NavCell c, int rows, int columns)
		{
			NavCell n;
			if (!c.TryGetNeighbour(-1, 0, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(1, 0, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(0, -1, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(0, 1, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(1, 1, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(-1, 1, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(1, -1, rows, columns, out n) || !costField.IsWall(n))
				return false;
			if (!c.TryGetNeighbour(-1, -1, rows, columns, out n) || !costField.IsWall(n))
				return false;
			return true;
		}	
	}
}
