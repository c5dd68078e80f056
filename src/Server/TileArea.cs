using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// <summary>
	/// A set of tiles belonging to an entity, e.g. a room's floor or a route. Changes are synched
	/// and raise TileAreaChanged with the tile and whether it was added.
	/// </summary>
	public class TileArea : IComponent, IValidatableObject
	{
		public delegate void TileAreaChangedFn(Tile tile, bool added);

		[Persist, Synch]
		private List<Tile> tiles = new List<Tile>();

		[System.NonSerialized]
		private HashSet<Tile> lookup;
		[System.NonSerialized]
		private List<Tile> lookupSource;

		public Entity Entity { get; private set; }

		public EventRegistrar<TileAreaChangedFn, Tile, bool> TileAreaChanged
		{
			get { return new EventRegistrar<TileAreaChangedFn, Tile, bool>(this, "TileAreaChanged"); }
		}

		public IEnumerable<Tile> Tiles
		{
			get { return tiles; }
		}

		[Synch]
		public int Count
		{
			get { return tiles.Count; }
		}

		/// <summary>
		/// Some tile of the area, default(Tile) when it is empty.
		/// </summary>
		public Tile SampleTile
		{
			get { return tiles.Count > 0 ? tiles[0] : default(Tile); }
		}

		[Synch]
		public Pos SamplePosition
		{
			get { return SampleTile.Center; }
		}

		/// <summary>
		/// The mean of the tile centers.
		/// </summary>
		public Pos Center
		{
			get
			{
				if (tiles.Count == 0)
					return Pos.Zero;
				float x = 0, z = 0;
				foreach (Tile t in tiles)
				{
					Pos c = t.Center;
					x += c.X;
					z += c.Z;
				}
				return new Pos(x / tiles.Count, z / tiles.Count);
			}
		}

		/// <summary>
		/// The area's tile nearest to Center.
		/// </summary>
		public Tile CenterTile
		{
			get
			{
				Pos center = Center;
				return tiles.Count == 0 ? default(Tile) : tiles.OrderBy(t => t.Center.DistanceSq(center)).First();
			}
		}

		public Tile Random
		{
			get { return tiles.RandomItem(); }
		}

		public bool Contains(Tile tile)
		{
			if (lookup == null || lookupSource != tiles || lookup.Count != tiles.Count)
			{
				lookup = new HashSet<Tile>(tiles, TileComparer.Default);
				lookupSource = tiles;
			}
			return lookup.Contains(tile);
		}

		public bool Contains(int x, int z)
		{
			return Contains(new Tile(x, z));
		}

		public void AddTile(Tile tile)
		{
			if (Contains(tile))
				return;
			tiles.Add(tile);
			lookup.Add(tile);
			OnChanged(tile, true);
		}

		public void RemoveTile(Tile tile)
		{
			if (!Contains(tile))
				return;
			tiles.Remove(tile);
			lookup.Remove(tile);
			OnChanged(tile, false);
		}

		/// <summary>
		/// Adds all tiles of the other area.
		/// </summary>
		public void Union(TileArea other)
		{
			foreach (Tile tile in other.tiles.ToArray())
				AddTile(tile);
		}

		/// <summary>
		/// A random point of the area that no stimulus covers, or any random point if none is free.
		/// </summary>
		public Pos GetRandomFreeSpot()
		{
			Pos candidate = Pos.Zero;
			for (int i = 0; i < 10 && tiles.Count > 0; i++)
			{
				candidate = Random.GetRandomPoint();
				if (!World.CmpList<PhxStimulus>().Any(s => s.Entity.IsInitialized(s) && s.Sensor != null && s.Sensor.Contains(candidate, 0)))
					return candidate;
			}
			return candidate;
		}

		void OnChanged(Tile tile, bool added)
		{
			Dirty_TileArea.Tiles(this, tiles);
			Dirty_TileArea.Count(this, tiles.Count);
			Dirty_TileArea.SamplePosition(this, SamplePosition);
			TileAreaChanged.Raise(tile, added);
		}
	}
}
