using System;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// A quarter of a tile. Sub tiles form a grid of half-tile steps: tile (x, z) holds the sub
	/// tiles (2x, 2z) to (2x + 1, 2z + 1). Quarter 0 is the south-west one, 1 south-east,
	/// 2 north-west, 3 north-east.
	/// </summary>
	public struct SubTile : IEquatable<SubTile>
	{
		public int X;
		public int Z;

		public SubTile(Tile tile, int quarter)
		{
			X = tile.X * 2 + (quarter & 1);
			Z = tile.Z * 2 + ((quarter >> 1) & 1);
		}

		/// <summary>
		/// The sub tile at the given half-tile offset from the first quarter of tile.
		/// </summary>
		public SubTile(Tile tile, int dx, int dz)
		{
			X = tile.X * 2 + dx;
			Z = tile.Z * 2 + dz;
		}

		public Tile tile
		{
			get { return new Tile(X >> 1, Z >> 1); }
		}

		public int Quarter
		{
			get { return (X & 1) | ((Z & 1) << 1); }
		}

		/// <summary>
		/// -1 for a quarter on the west half of its tile, +1 on the east half.
		/// </summary>
		public int Dx
		{
			get { return (X & 1) == 0 ? -1 : 1; }
		}

		/// <summary>
		/// -1 for a quarter on the south half of its tile, +1 on the north half.
		/// </summary>
		public int Dz
		{
			get { return (Z & 1) == 0 ? -1 : 1; }
		}

		/// <summary>
		/// Centre of the quarter in world units.
		/// </summary>
		public Pos Center
		{
			get { return new Pos((X + 0.5f) * Tile.SIZE * 0.5f, (Z + 0.5f) * Tile.SIZE * 0.5f); }
		}

		public SubTile GetDelta(int dx, int dz)
		{
			var s = this;
			s.X += dx;
			s.Z += dz;
			return s;
		}

		public static bool operator ==(SubTile a, SubTile b)
		{
			return a.X == b.X && a.Z == b.Z;
		}

		public static bool operator !=(SubTile a, SubTile b)
		{
			return !(a == b);
		}

		public bool Equals(SubTile other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is SubTile && this == (SubTile)obj;
		}

		public override int GetHashCode()
		{
			return (X & 0xffff) | (Z << 16);
		}

		public override string ToString()
		{
			return tile + "/" + Quarter;
		}
	}
}
