using System;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// What fills a tile. Walkable (1) is a dug floor; all other values are solid. Stored in four
	/// bits per tile, so there are at most 16 values.
	/// </summary>
	public enum WallType : byte
	{
		Solid = 0,
		Walkable = 1,
		Wall = 2,
		InSolid = 3,
		Gold = 4,
		GoldWall = 5,
		RichGold = 6,
		RichGoldA = 7,
		RichGoldB = 8,
		Water = 9,
		Lava = 10,
		Granit = 11,
		EvilGranite = 12,
		CrystalA = 13,
	}

	/// <summary>
	/// A set of wall types, one bit per WallType value.
	/// </summary>
	[Flags]
	public enum WallTypeFlags : ushort
	{
		None = 0,
		Solid = 1 << (int)WallType.Solid,
		Walkable = 1 << (int)WallType.Walkable,
		Wall = 1 << (int)WallType.Wall,
		InSolid = 1 << (int)WallType.InSolid,
		Gold = 1 << (int)WallType.Gold,
		GoldWall = 1 << (int)WallType.GoldWall,
		RichGold = 1 << (int)WallType.RichGold,
		RichGoldA = 1 << (int)WallType.RichGoldA,
		RichGoldB = 1 << (int)WallType.RichGoldB,
		Water = 1 << (int)WallType.Water,
		Lava = 1 << (int)WallType.Lava,
		Granit = 1 << (int)WallType.Granit,
		EvilGranite = 1 << (int)WallType.EvilGranite,
		CrystalA = 1 << (int)WallType.CrystalA,
	}

	public static class WallTypeExtensions
	{
		public static WallTypeFlags ToFlags(this WallType type)
		{
			return (WallTypeFlags)(1 << (int)type);
		}
	}

	/// <summary>
	/// Fortification level of a wall side, one bit per level so patterns can match several.
	/// Tier n of the game is the bit 1 &lt;&lt; n: Raw is tier 0.
	/// </summary>
	[Flags]
	public enum WallTier : byte
	{
		None = 0,
		Raw = 1,
		Tier1 = 2,
		Tier2 = 4,
		Tier3 = 8,
	}

	/// <summary>
	/// The room a wall side borders, as drawn by the room visualisation. VOID is no room.
	/// </summary>
	[Flags]
	public enum RoomType : byte
	{
		VOID = 0,
	}

	[Flags]
	public enum SpecialFlags : byte
	{
		None = 0,
		Hole = 1,
	}

	/// <summary>
	/// The visual kind of a quarter tile, derived from the tile and its neighbours.
	/// </summary>
	public enum SubTileTypes : byte
	{
		None = 0,
		Floor,
		Wall,
		WallNorth,
		WallSouth,
		WallEast,
		WallWest,
		WallOut,
		WallCornerNorthWest,
		WallCornerNorthEast,
		Granite,
		GraniteSmooth,
		Gold,
		Nature,
		Void,
	}
}
