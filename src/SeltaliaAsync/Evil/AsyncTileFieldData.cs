using System;
using System.Collections.Generic;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// The tile grid of one dungeon: a rectangle of tiles starting at MinX/MinY, with
	/// BYTES_PER_TILE flag bytes per tile stored row by row (Z major). The flag array is the one
	/// the server synchs and the templates save, so it is kept by reference.
	/// Per tile:
	///   byte 0: wall type (bits 0-3), discovered (bit 4)
	///   byte 1: tile set index (bits 0-3)
	///   byte 2: wall tier of the four quarters, two bits each (0 = Raw .. 3 = Tier3)
	///   byte 3: room bordering the tile
	///   byte 4: holes of the four quarters, one bit each
	/// </summary>
	public class AsyncTileFieldData
	{
		const int BYTES_PER_TILE = 5;

		// Value ids for GetValue/SetValue.
		public const int WALLTYPE = 0;
		const int DISCOVERED = 1;
		const int TILESETINDEX = 2;
		const int WALLTIERS = 3;
		const int ROOM = 4;
		const int HOLES = 5;

		static readonly int[] valueByte = { 0, 0, 1, 2, 3, 4 };
		static readonly int[] valueShift = { 0, 4, 0, 0, 0, 0 };
		static readonly int[] valueMask = { 0xf, 0x1, 0xf, 0xff, 0xff, 0xf };

		public class TileEventArgs : EventArgs
		{
			public Tile tile;

			public TileEventArgs(Tile tile)
			{
				this.tile = tile;
			}
		}

		int minX, minY, width, height;
		byte[] flags;

		public event EventHandler<TileEventArgs> onTileDigged;
		public event EventHandler<TileEventArgs> onTileFilled;
		public event EventHandler<TileEventArgs> onTileDiscoveredChanged;
		public event EventHandler<TileEventArgs> onTileWalltypeChanged;
		public event EventHandler<TileEventArgs> onTileVisualizationChanged;
		public event EventHandler onSizeChanged;

		public AsyncTileSet[] AsyncTileSets;
		public AsyncNonTileSetVisuals AsyncNonTileSetVisuals;

		/// <summary>
		/// Uses the given flags when they fit the size; otherwise a fresh all-solid array is made
		/// and handed back through flags.
		/// </summary>
		public AsyncTileFieldData(int minX, int minY, int width, int height, ref byte[] flags)
		{
			this.minX = minX;
			this.minY = minY;
			this.width = width;
			this.height = height;
			if (flags == null || flags.Length != width * height * BYTES_PER_TILE)
			{
				flags = new byte[width * height * BYTES_PER_TILE];
			}
			this.flags = flags;
		}

		public int MinX { get { return minX; } }
		public int MinY { get { return minY; } }
		public int Width { get { return width; } }
		public int Height { get { return height; } }

		public IEnumerable<Tile> all
		{
			get
			{
				for (int z = 0; z < height; z++)
				{
					for (int x = 0; x < width; x++)
					{
						yield return new Tile(minX + x, minY + z);
					}
				}
			}
		}

		public IEnumerable<SubTile> allSub
		{
			get
			{
				foreach (var tile in all)
				{
					for (int i = 0; i < 4; i++)
					{
						yield return new SubTile(tile, i);
					}
				}
			}
		}

		/// <summary>
		/// Distance in tiles from a point (in world tile coordinates) to the nearest field edge.
		/// </summary>
		public float GetBorderDistance(float x, float z)
		{
			return Math.Min(Math.Min(x - minX, z - minY), Math.Min(minX + width - x, minY + height - z));
		}

		public byte[] GetFlagsReference()
		{
			return flags;
		}

		public bool IsInTileField(Tile tile)
		{
			return tile.X >= minX && tile.Z >= minY && tile.X < minX + width && tile.Z < minY + height;
		}

		int Offset(Tile tile)
		{
			return ((tile.Z - minY) * width + (tile.X - minX)) * BYTES_PER_TILE;
		}

		public int GetValue(Tile tile, int value)
		{
			return (flags[Offset(tile) + valueByte[value]] >> valueShift[value]) & valueMask[value];
		}

		/// <summary>
		/// Returns true when the stored value changed.
		/// </summary>
		bool SetValue(Tile tile, int value, int newValue)
		{
			int i = Offset(tile) + valueByte[value];
			int shifted = valueMask[value] << valueShift[value];
			byte b = (byte)((flags[i] & ~shifted) | ((newValue << valueShift[value]) & shifted));
			if (b == flags[i]) return false;
			flags[i] = b;
			return true;
		}

		public WallType GetWallType(Tile tile)
		{
			return (WallType)GetValue(tile, WALLTYPE);
		}

		public bool IsDigged(Tile tile)
		{
			return GetWallType(tile) == WallType.Walkable;
		}

		/// <summary>
		/// Digging turns the tile walkable; filling turns it back into solid rock. Raises
		/// onTileDigged or onTileFilled when the state changed.
		/// </summary>
		public void SetDigged(Tile tile, bool digged)
		{
			if (IsDigged(tile) == digged) return;
			SetValue(tile, WALLTYPE, (int)(digged ? WallType.Walkable : WallType.Solid));
			Raise(digged ? onTileDigged : onTileFilled, tile);
			Raise(onTileWalltypeChanged, tile);
		}

		public void SetWallType(Tile tile, WallType type)
		{
			bool wasDigged = IsDigged(tile);
			if (!SetValue(tile, WALLTYPE, (int)type)) return;
			if (wasDigged != IsDigged(tile)) Raise(wasDigged ? onTileFilled : onTileDigged, tile);
			Raise(onTileWalltypeChanged, tile);
		}

		public bool GetDiscovered(Tile tile)
		{
			return GetValue(tile, DISCOVERED) != 0;
		}

		public void SetDiscovered(Tile tile, bool discovered)
		{
			if (SetValue(tile, DISCOVERED, discovered ? 1 : 0)) Raise(onTileDiscoveredChanged, tile);
		}

		public int GetTileSetIndex(Tile tile)
		{
			return GetValue(tile, TILESETINDEX);
		}

		public void SetTileSetIndex(Tile tile, int index)
		{
			if (SetValue(tile, TILESETINDEX, index)) Raise(onTileVisualizationChanged, tile);
		}

		/// <summary>
		/// The tier of one quarter of a wall tile.
		/// </summary>
		public WallTier GetTier(SubTile subTile)
		{
			return (WallTier)(1 << ((GetValue(subTile.tile, WALLTIERS) >> (subTile.Quarter * 2)) & 3));
		}

		public void SetTier(SubTile subTile, WallTier tier)
		{
			int tiers = GetValue(subTile.tile, WALLTIERS);
			int shift = subTile.Quarter * 2;
			tiers = (tiers & ~(3 << shift)) | (TierIndex(tier) << shift);
			if (SetValue(subTile.tile, WALLTIERS, tiers)) Raise(onTileVisualizationChanged, subTile.tile);
		}

		static int TierIndex(WallTier tier)
		{
			int index = 0;
			while (index < 3 && ((int)tier >> (index + 1)) != 0) index++;
			return index;
		}

		/// <summary>
		/// The two quarters of wallTile that face floorTile. floorTile must be a side neighbour.
		/// </summary>
		static void FacingQuarters(Tile floorTile, Tile wallTile, out SubTile a, out SubTile b)
		{
			int dx = floorTile.X - wallTile.X;
			int dz = floorTile.Z - wallTile.Z;
			if (dx != 0)
			{
				int qx = dx > 0 ? 1 : 0;
				a = new SubTile(wallTile, qx);
				b = new SubTile(wallTile, qx | 2);
			}
			else
			{
				int qz = dz > 0 ? 2 : 0;
				a = new SubTile(wallTile, qz);
				b = new SubTile(wallTile, qz | 1);
			}
		}

		/// <summary>
		/// Sets the side of wallTile that faces floorTile to the given tier.
		/// </summary>
		public void UpgradeWall(Tile floorTile, Tile wallTile, WallTier tier)
		{
			SubTile a, b;
			FacingQuarters(floorTile, wallTile, out a, out b);
			SetTier(a, tier);
			SetTier(b, tier);
		}

		public WallTier GetLowestTier(Tile floorTile, Tile wallTile)
		{
			SubTile a, b;
			FacingQuarters(floorTile, wallTile, out a, out b);
			var ta = GetTier(a);
			var tb = GetTier(b);
			return ta < tb ? ta : tb;
		}

		/// <summary>
		/// True when the whole side of wallTile facing floorTile is at least the given tier.
		/// </summary>
		public bool IsWallUpgraded(Tile floorTile, Tile wallTile, WallTier tier)
		{
			return GetLowestTier(floorTile, wallTile) >= tier;
		}

		public RoomType GetRoom(Tile tile)
		{
			return (RoomType)GetValue(tile, ROOM);
		}

		/// <summary>
		/// Marks the wall tile beside a room floor with the room it borders.
		/// </summary>
		public void SetAdjacentRoom(Tile floorTile, Tile wallTile, RoomType room)
		{
			if (SetValue(wallTile, ROOM, (int)room)) Raise(onTileVisualizationChanged, wallTile);
		}

		public bool GetHole(SubTile subTile)
		{
			return ((GetValue(subTile.tile, HOLES) >> subTile.Quarter) & 1) != 0;
		}

		public void SetHole(SubTile subTile, bool hole)
		{
			int holes = GetValue(subTile.tile, HOLES);
			holes = hole ? holes | (1 << subTile.Quarter) : holes & ~(1 << subTile.Quarter);
			if (SetValue(subTile.tile, HOLES, holes)) Raise(onTileVisualizationChanged, subTile.tile);
		}

		/// <summary>
		/// Installs new flags of the same size, as loaded from a template.
		/// </summary>
		public void ReplaceData(byte[] newFlags)
		{
			flags = newFlags;
			Raise(onSizeChanged);
		}

		/// <summary>
		/// Moves the field to a new rectangle, keeping the flags of tiles inside both.
		/// </summary>
		public void Resize(int newMinX, int newMinY, int newWidth, int newHeight)
		{
			var newFlags = new byte[newWidth * newHeight * BYTES_PER_TILE];
			for (int z = 0; z < newHeight; z++)
			{
				for (int x = 0; x < newWidth; x++)
				{
					var tile = new Tile(newMinX + x, newMinY + z);
					if (!IsInTileField(tile)) continue;
					Array.Copy(flags, Offset(tile), newFlags, (z * newWidth + x) * BYTES_PER_TILE, BYTES_PER_TILE);
				}
			}
			minX = newMinX;
			minY = newMinY;
			width = newWidth;
			height = newHeight;
			flags = newFlags;
			Raise(onSizeChanged);
		}

		/// <summary>
		/// Fills one int per row around center with dug tiles as bits. With range = (rows - 1) / 2,
		/// bit s of row r is the tile at (center.X + 15 - s, center.Z + range - r).
		/// </summary>
		public void FillDiggedMap(int[] rows, Tile center)
		{
			int range = (rows.Length - 1) / 2;
			for (int r = 0; r < rows.Length; r++)
			{
				int bits = 0;
				for (int s = 0; s < 32; s++)
				{
					var tile = new Tile(center.X + 15 - s, center.Z + range - r);
					if (IsInTileField(tile) && IsDigged(tile)) bits |= 1 << s;
				}
				rows[r] = bits;
			}
		}

		/// <summary>
		/// The changed tiles that lie in the field, each once, for the bakers.
		/// </summary>
		public Tile[] GetTileChanges(List<Tile> changed)
		{
			var set = new HashSet<Tile>(TileComparer.Default);
			foreach (var tile in changed)
			{
				if (IsInTileField(tile)) set.Add(tile);
			}
			var result = new Tile[set.Count];
			set.CopyTo(result);
			return result;
		}

		void Raise(EventHandler<TileEventArgs> handler, Tile tile)
		{
			if (handler != null) handler(this, new TileEventArgs(tile));
		}

		void Raise(EventHandler handler)
		{
			if (handler != null) handler(this, EventArgs.Empty);
		}
	}
}
