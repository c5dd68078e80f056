/*
 * Builds static Farseer bodies for a dug-out tile map. Each dug tile gets one small box per wall
 * cell of the entity's cost field. Each undug tile that touches a dug tile on any of its eight
 * sides gets a single box covering the whole tile. Bodies are kept per tile so a tile can be
 * rebuilt from scratch whenever the cost field reports a change. Disposing the component removes
 * them all unless the world is shutting down.
 */
using System.Collections.Generic;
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
	[EvilRequireComponent(typeof(TileManager))]
	public class FarseerDungeonObstacle : System.IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[System.NonSerialized]
		private FarseerPhysics.Dynamics.World world;

		[System.NonSerialized]
		private TileFieldAccess tf;

		[System.NonSerialized]
		private ICostField costField;

		/// <summary>
		/// Per-tile list of bodies, so UpdateTile can dispose exactly the bodies it made for a tile
		/// before rebuilding it.
		/// </summary>
		[System.NonSerialized]
		Dictionary<Tile, List<Body>> bodies = new Dictionary<Tile, List<Body>>(TileComparer.Default);

		public Entity Entity { get; private set; }


		public void OnEndCreate(bool isNewCreated)
		{
			world	= World.Cmp<FarseerWorld>().World;
			TileManager tm = Entity.Cmp<TileManager>();
			tf = tm.TileField;
			this.costField = Entity.Cmp<ICostField>();

			// Undug tiles only get a whole-tile box when they touch a dug tile. Dug tiles get a
			// collider for each wall cell, and later changes come through the cost field callback.
			foreach (var tile in tf.all)
			{
				UpdateTile(tile);
			}

			if (isNewCreated)
			{
				costField.RegisterDirty(OnCostFieldChanged, null);
			}
		}

		private void RemoveAllCollider(Tile tile)
		{
			List<Body> fixtureList;
			if (bodies.TryGetValue(tile, out fixtureList))
			{
				foreach (Body fixture in fixtureList)
				{
					fixture.Dispose();
				}

				bodies.Remove(tile);
			}
		}

		private void AddWholeTileCollider(Tile tile)
		{
			// Half extents of half a tile, centred on the tile middle, cover the tile exactly; for
			// tile (2, 3) the centre is (2.5, 3.5) times Tile.SIZE.
			PolygonShape box = new PolygonShape(PolygonTools.CreateRectangle(0.5f*Tile.SIZE, 0.5f*Tile.SIZE), 0);
			Body body = BodyFactory.CreateBody(world, new Vector2(tile.X * Tile.SIZE + 0.5f * Tile.SIZE, tile.Z * Tile.SIZE + 0.5f * Tile.SIZE), 0, BodyType.Static);
			body.UserData = new FarseerInfo(Entity, null, body);
						
			Fixture fixture = body.CreateFixture(box, body.UserData);
			fixture.CollisionCategories = Category.Cat1;
			fixture.CollidesWith = Category.Cat1;

			bodies.AddToList(tile, body);
		}

		private void AddSubTileColliders(Tile tile)
		{
			// Walks the 16 cell indices of the tile and creates one static body per wall cell.
			for (int found = 0; found < 16; ++found)
			{
				TileBounds bounds = costField.Bounds;
				var nc = new NavCell(bounds.Start, tile, found);
				if (costField.IsWall(nc))
				{
					PolygonShape box = new PolygonShape(PolygonTools.CreateRectangle(0.5f * NavCell.Width, 0.5f * NavCell.Width), 0);
					Body body = BodyFactory.CreateBody(world, nc.GetCenter(costField.Bounds.Start).ToV2(), 0, BodyType.Static);
					body.UserData = new FarseerInfo(Entity, null, body);

					Fixture fixture = body.CreateFixture(box, body.UserData);
					fixture.CollisionCategories = Category.Cat1;
					fixture.CollidesWith = Category.Cat1;

					bodies.AddToList(tile, body);
				}
			}
		}

		private void UpdateTile(Tile tile)
		{
			// Clearing first makes UpdateTile repeatable without stacking duplicate bodies.
			RemoveAllCollider(tile);
			if (tf.IsDigged(tile))
			{
				AddSubTileColliders(tile);
			}
			else if (tf.IsDigged(tile.West)
			         || tf.IsDigged(tile.East)
			         || tf.IsDigged(tile.North)
			         || tf.IsDigged(tile.South)
			         || tf.IsDigged(tile.NorthWest)
			         || tf.IsDigged(tile.NorthEast)
			         || tf.IsDigged(tile.SouthWest)
			         || tf.IsDigged(tile.SouthEast))
			{
				AddWholeTileCollider(tile);
			}
		}

		private void OnCostFieldChanged(TileBounds bounds, ICostField costField)
		{
			// Neighbours are refreshed too, since an undug tile's whole-tile box depends on
			// whether any adjacent tile is dug.
			foreach (var b in bounds.AllWithNeighbours)
			{
				UpdateTile(b);
			}
		}

		public void Dispose()
		{
			if (!World.IsShuttingDown)
			{
				// The keys are copied because RemoveAllCollider removes entries, which would break
				// enumeration of the live key collection.
				foreach (Tile tile in bodies.Keys.ToArray())
					RemoveAllCollider(tile);
			}
		}
	}
}
