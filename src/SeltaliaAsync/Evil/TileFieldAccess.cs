using System;
using System.Collections.Generic;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// Read/write view on a tile grid. Views that hide parts of the grid (the cloaked field)
	/// override the read methods; writes always go to the shared data.
	/// </summary>
	public class TileFieldAccess
	{
		protected AsyncTileFieldData _data;

		public TileFieldAccess(AsyncTileFieldData data)
		{
			_data = data;
		}

		public AsyncTileFieldData internalData
		{
			get { return _data; }
		}

		public int MinX { get { return _data.MinX; } }
		public int MinY { get { return _data.MinY; } }
		public int Width { get { return _data.Width; } }
		public int Height { get { return _data.Height; } }

		public IEnumerable<Tile> all
		{
			get { return _data.all; }
		}

		public bool IsInTileField(Tile tile)
		{
			return _data.IsInTileField(tile);
		}

		public virtual bool IsDigged(Tile tile)
		{
			return _data.IsInTileField(tile) && _data.IsDigged(tile);
		}

		public virtual WallType GetWallType(Tile tile)
		{
			return _data.GetWallType(tile);
		}

		public bool IsGranite(Tile tile)
		{
			return _data.IsInTileField(tile) && GetWallType(tile) == WallType.Granit;
		}

		public bool IsGoldWallType(Tile tile)
		{
			switch (GetWallType(tile))
			{
				case WallType.Gold:
				case WallType.GoldWall:
				case WallType.RichGold:
				case WallType.RichGoldA:
				case WallType.RichGoldB:
				case WallType.EvilGranite:
					return true;
			}
			return false;
		}

		public bool GetDiscovered(Tile tile)
		{
			return _data.GetDiscovered(tile);
		}

		public int GetTileSetIndex(Tile tile)
		{
			return _data.GetTileSetIndex(tile);
		}

		public WallTier GetLowestTier(Tile floorTile, Tile wallTile)
		{
			return _data.GetLowestTier(floorTile, wallTile);
		}

		public bool IsWallUpgraded(Tile floorTile, Tile wallTile, WallTier tier)
		{
			return _data.IsWallUpgraded(floorTile, wallTile, tier);
		}

		public void SetDigged(Tile tile, bool digged)
		{
			_data.SetDigged(tile, digged);
		}

		public void SetWallType(Tile tile, WallType type)
		{
			_data.SetWallType(tile, type);
		}

		public void SetDiscovered(Tile tile, bool discovered)
		{
			_data.SetDiscovered(tile, discovered);
		}

		public void SetTileSetIndex(Tile tile, int index)
		{
			_data.SetTileSetIndex(tile, index);
		}

		public void UpgradeWall(Tile floorTile, Tile wallTile, WallTier tier)
		{
			_data.UpgradeWall(floorTile, wallTile, tier);
		}

		public void SetAdjacentRoom(Tile floorTile, Tile wallTile, RoomType room)
		{
			_data.SetAdjacentRoom(floorTile, wallTile, room);
		}

		public void SetHole(SubTile subTile, bool hole)
		{
			_data.SetHole(subTile, hole);
		}

		/// <summary>
		/// The visual state of a quarter tile as this view sees it.
		/// </summary>
		public SubTileState GetSubTileState(SubTile subTile)
		{
			var tile = subTile.tile;
			var state = new SubTileState();
			if (!IsInTileField(tile))
			{
				state.type = SubTileTypes.Void;
				return state;
			}
			var wallType = GetWallType(tile);
			state.wallType = wallType.ToFlags();
			state.wallTier = _data.GetTier(subTile);
			state.room = _data.GetRoom(tile);
			state.special = _data.GetHole(subTile) ? SpecialFlags.Hole : SpecialFlags.None;
			if (IsDigged(tile)) state.type = SubTileTypes.Floor;
			else if (wallType == WallType.Granit) state.type = SubTileTypes.Granite;
			else if (IsGoldWallType(tile)) state.type = SubTileTypes.Gold;
			else state.type = SubTileTypes.Wall;
			return state;
		}
	}

	/// <summary>
	/// The field as a player sees it through the fog: a tile shows its wall type when it or one of
	/// its eight neighbours is discovered, and reads as dug only when discovered itself. Hidden
	/// tiles read as plain solid rock.
	/// </summary>
	public class CloakedTileField : TileFieldAccess
	{
		public CloakedTileField(AsyncTileFieldData data)
			: base(data)
		{
		}

		protected virtual bool IsVisible(Tile tile)
		{
			var around = tile.EightNeighboursAndSelf(_data);
			for (int i = 0; i < around.Length; i++)
			{
				if (_data.GetDiscovered(around[i])) return true;
			}
			return false;
		}

		public override bool IsDigged(Tile tile)
		{
			return base.IsDigged(tile) && _data.GetDiscovered(tile);
		}

		public override WallType GetWallType(Tile tile)
		{
			return IsVisible(tile) ? _data.GetWallType(tile) : WallType.Solid;
		}
	}

	/// <summary>
	/// The view the tile meshes are baked from: the cloaked field, or the whole field when
	/// showAll is set (in the editor).
	/// </summary>
	public class MeshDataAccess : CloakedTileField
	{
		readonly bool showAll;

		public MeshDataAccess(AsyncTileFieldData data, bool showAll)
			: base(data)
		{
			this.showAll = showAll;
		}

		protected override bool IsVisible(Tile tile)
		{
			return showAll || base.IsVisible(tile);
		}

		public override bool IsDigged(Tile tile)
		{
			return showAll ? _data.IsInTileField(tile) && _data.IsDigged(tile) : base.IsDigged(tile);
		}
	}

	/// <summary>
	/// The view the collision meshes are baked from: what the player sees.
	/// </summary>
	public class CollisionDataAccess : CloakedTileField
	{
		public CollisionDataAccess(AsyncTileFieldData data)
			: base(data)
		{
		}
	}
}
