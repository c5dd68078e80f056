using System;
using SeltaliaAsync.Evil;
using UnityEngine;

/// <summary>
/// Conversions between world positions and tiles (3 world units per tile).
/// </summary>
public static partial class PosExtensions
{
	public static Tile ToTile(this Pos self)
	{
		return new Tile((int)Math.Floor(self.X / Tile.SIZE), (int)Math.Floor(self.Z / Tile.SIZE));
	}
}

public static partial class Vector3AsyncExtensions
{
	public static Tile ToTile(this Vector3 self)
	{
		return new Tile((int)Math.Floor(self.x / Tile.SIZE), (int)Math.Floor(self.z / Tile.SIZE));
	}
}

public static class TileVectorExtensions
{
	/// <summary>
	/// The tile centre at height 0.
	/// </summary>
	public static Vector3 GetCenterVec3(this Tile self)
	{
		var c = self.Center;
		return new Vector3(c.X, 0f, c.Z);
	}
}
