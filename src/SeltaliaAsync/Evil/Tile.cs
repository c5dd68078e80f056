/*
 * Tile is a value-type grid cell. It converts to world positions, steps to neighbours, and packs
 * its two coordinates into one int. That int serves as the hash code for both Tile and
 * TileComparer. The field-aware neighbour queries keep only tiles that pass IsValid and collect
 * them in SmallTileList, a fixed nine-slot list. If the field is null, every such query returns an
 * empty list, because IsValid fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// One cell of the dungeon grid. A tile spans 3 world units along X and Z; tile (0, 0) covers
	/// world 0..3, so its centre is at 1.5/1.5.
	/// </summary>
	[Serializable]
	public struct Tile : IEquatable<Tile>
	{
		public const float SIZE = 3f;

		public int X;
		public int Z;

		/// <summary>
		/// short.MinValue keeps Invalid inside the range that compressed and Uncompress round-trip,
		/// so it stays distinct after packing.
		/// </summary>
		public static readonly Tile Invalid = new Tile(short.MinValue, short.MinValue);

		public Tile(int x, int z)
		{
			X = x;
			Z = z;
		}

		public Pos Center
		{
			// Worked example: tile (2, -1) has its centre at (2*3 + 1.5, -1*3 + 1.5) = (7.5,
			// -1.5).
			get { return new Pos(X * SIZE + SIZE * 0.5f, Z * SIZE + SIZE * 0.5f); }
		}

		public Tile North
		{
			get { return new Tile(X, Z + 1); }
		}

		public Tile South
		{
			get { return new Tile(X, Z - 1); }
		}

		public Tile East
		{
			get { return new Tile(X + 1, Z); }
		}

		public Tile West
		{
			get { return new Tile(X - 1, Z); }
		}

		public Tile NorthEast
		{
			get { return new Tile(X + 1, Z + 1); }
		}

		public Tile NorthWest
		{
			get { return new Tile(X - 1, Z + 1); }
		}

		public Tile SouthEast
		{
			get { return new Tile(X + 1, Z - 1); }
		}

		public Tile SouthWest
		{
			get { return new Tile(X - 1, Z - 1); }
		}

		public Tile Delta(int dx, int dz)
		{
			return new Tile(X + dx, Z + dz);
		}

		/// <summary>
		/// Packs both coordinates into one int, 16 bits each: X in the low half, Z in the high half.
		/// </summary>
		public int compressed
		{
			// Z << 16 drops Z's upper bits, so only coordinates that fit in a short pack without
			// loss. For example, (-1, 2) packs to 0xffff | 0x20000 = 0x2ffff.
			get { return (X & 0xffff) | (Z << 16); }
		}

		public static int Compressed(int x, int z)
		{
			return new Tile(x, z).compressed;
		}

		public static Tile Uncompress(int value)
		{
			// Each (short) cast sign-extends its half. For example, 0x2ffff gives X =
			// (short)0xffff = -1 and Z = 2.
			return new Tile((short)(value & 0xffff), (short)(value >> 16));
		}

		public bool IsValid(AsyncTileFieldData field)
		{
			return field != null && field.IsInTileField(this);
		}

		/// <summary>
		/// The side neighbours inside the field, in the order east, west, north, south.
		/// </summary>
		public SmallTileList FourNeighbours(AsyncTileFieldData field)
		{
			var list = new SmallTileList();
			list.AddIfValid(East, field);
			list.AddIfValid(West, field);
			list.AddIfValid(North, field);
			list.AddIfValid(South, field);
			return list;
		}

		public SmallTileList FourNeighboursAndSelf(AsyncTileFieldData field)
		{
			var list = new SmallTileList();
			list.AddIfValid(this, field);
			// The neighbours are already filtered by the field, so they are added unchecked. Self
			// comes first, and the list holds at most five tiles.
			var n = FourNeighbours(field);
			for (int i = 0; i < n.Length; i++)
			{
				list.Add(n[i]);
			}
			return list;
		}

		/// <summary>
		/// The side neighbours first, then the diagonals, each only when inside the field.
		/// </summary>
		public SmallTileList EightNeighbours(AsyncTileFieldData field)
		{
			// Keeps the east, west, north, south order from FourNeighbours and then appends the
			// diagonals, for at most eight tiles.
			var list = FourNeighbours(field);
			list.AddIfValid(NorthEast, field);
			list.AddIfValid(NorthWest, field);
			list.AddIfValid(SouthEast, field);
			list.AddIfValid(SouthWest, field);
			return list;
		}

		public SmallTileList EightNeighboursAndSelf(AsyncTileFieldData field)
		{
			var list = new SmallTileList();
			list.AddIfValid(this, field);
			// Self plus up to eight neighbours is nine, exactly the capacity of SmallTileList.
			var n = EightNeighbours(field);
			for (int i = 0; i < n.Length; i++)
			{
				list.Add(n[i]);
			}
			return list;
		}

		public static Tile operator +(Tile a, Tile b)
		{
			return new Tile(a.X + b.X, a.Z + b.Z);
		}

		public static Tile operator -(Tile a, Tile b)
		{
			return new Tile(a.X - b.X, a.Z - b.Z);
		}

		public static bool operator ==(Tile a, Tile b)
		{
			return a.X == b.X && a.Z == b.Z;
		}

		public static bool operator !=(Tile a, Tile b)
		{
			return a.X != b.X || a.Z != b.Z;
		}

		public bool Equals(Tile other)
		{
			return X == other.X && Z == other.Z;
		}

		public override bool Equals(object obj)
		{
			return obj is Tile && Equals((Tile)obj);
		}

		public override int GetHashCode()
		{
			// Matches TileComparer.GetHashCode, so a Tile hashes the same whether or not the
			// comparer is used.
			return compressed;
		}

		public override string ToString()
		{
			return "(" + X + ", " + Z + ")";
		}

		public string GetName()
		{
			return ToString();
		}
	}

	public class TileComparer : IEqualityComparer<Tile>
	{
		public static readonly TileComparer Default = new TileComparer();

		public bool Equals(Tile a, Tile b)
		{
			return a.X == b.X && a.Z == b.Z;
		}

		public int GetHashCode(Tile t)
		{
			return t.compressed;
		}
	}

	/// <summary>
	/// A list of up to nine tiles kept without allocation, for neighbour queries.
	/// </summary>
	public struct SmallTileList : IEnumerable<Tile>
	{
		/// <summary>
		/// The slots are inline fields, so a copy of the list carries its tiles with it and nothing
		/// is allocated on the heap.
		/// </summary>
		Tile t0, t1, t2, t3, t4, t5, t6, t7, t8;
		int length;

		public int Length
		{
			get { return length; }
		}

		public Tile this[int index]
		{
			get
			{
				// The check is against the filled length, not the capacity. Only index 8 can reach
				// the default case.
				if (index < 0 || index >= length) throw new IndexOutOfRangeException();
				switch (index)
				{
					case 0: return t0;
					case 1: return t1;
					case 2: return t2;
					case 3: return t3;
					case 4: return t4;
					case 5: return t5;
					case 6: return t6;
					case 7: return t7;
					default: return t8;
				}
			}
		}

		public void Add(Tile t)
		{
			switch (length)
			{
				case 0: t0 = t; break;
				case 1: t1 = t; break;
				case 2: t2 = t; break;
				case 3: t3 = t; break;
				case 4: t4 = t; break;
				case 5: t5 = t; break;
				case 6: t6 = t; break;
				case 7: t7 = t; break;
				case 8: t8 = t; break;
				// A tenth Add throws and leaves length unchanged.
				default: throw new InvalidOperationException("SmallTileList is full");
			}
			length++;
		}

		internal void AddIfValid(Tile t, AsyncTileFieldData field)
		{
			if (t.IsValid(field)) Add(t);
		}

		public IEnumerator<Tile> GetEnumerator()
		{
			// Because this is a struct iterator, it works on a copy of the list taken when
			// enumeration begins, so later Adds to the original are not seen.
			for (int i = 0; i < length; i++)
			{
				yield return this[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
