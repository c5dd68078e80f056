/*
 * Describes a rectangle of tiles by its corner and extent, and provides enumeration of covered
 * tiles (optionally with a surrounding one-tile ring), containment tests, a text form and value
 * equality.
 */
using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace Seltalia.Server {

	public struct TileBounds : IEquatable<TileBounds> {

		public Tile Start;
		public Tile Size;

		public Tile End { get { return Start + Size; } }

		public static readonly TileBounds Zero = new TileBounds();
		public static readonly TileBounds Single = new TileBounds(new Tile(0, 0), new Tile(1, 1));

		public IEnumerable<Tile> AllWithNeighbours {
			get {
				// Runs from -1 to Size inclusive on both axes to add a one-tile border; start
				// (0,0) and size (1,1) yields (0,0), (1,0), (0,1), (1,1).
				for (int z = -1; z < Size.Z + 1; z++) {
					for (int x = -1; x < Size.X + 1; x++) {
						var t = new Tile(Start.X + x, Start.Z + z);
						// Drops border tiles with negative coordinates.
						if (t.X < 0 || t.Z < 0) {
							continue;
						}
						yield return t;
					}
				}
			}
		}

		public IEnumerable<Tile> All {
			get {
				// Rows by Z in the outer loop, X within each row.
				for (int z = 0; z < Size.Z; z++) {
					for (int x = 0; x < Size.X; x++) {
						yield return new Tile(Start.X + x, Start.Z + z);
					}
				}
			}
		}

		public TileBounds(Tile start, Tile size) {
			Start = start;
			Size = size;
		}

		/// <summary>
		/// Half-open bounds, so a zero size contains nothing.
		/// </summary>
		public bool Contains(Tile tile) {
			return tile.X >= Start.X && tile.Z >= Start.Z &&
				   tile.X < Start.X + Size.X && tile.Z < Start.Z + Size.Z;
		}

		public override string ToString() {
			return Start + " " + Size;
		}

		public static TileBounds Parse(string s) {
			var a = s.Split(' ');
			// Expects start X, start Z, size X, size Z; any other token count gives Zero, while a
			// non-integer token makes int.Parse throw.
			if (a.Length != 4) {
				return TileBounds.Zero;
			}
			return new TileBounds(
				new Tile(int.Parse(a[0]), int.Parse(a[1])),
				new Tile(int.Parse(a[2]), int.Parse(a[3]))
			);
		}

		#region IEquatable
		public bool Equals(TileBounds other) {
			return Start == other.Start && Size == other.Size;
		}

		public override int GetHashCode() {
			return Start.GetHashCode() ^ Size.GetHashCode();
		}

		public override bool Equals(object obj) {
			return obj is TileBounds && Equals((TileBounds)obj);
		}

		public static bool operator ==(TileBounds lhs, TileBounds rhs) {
			return lhs.Equals(rhs);
		}

		public static bool operator !=(TileBounds lhs, TileBounds rhs) {
			return !lhs.Equals(rhs);
		}
		#endregion

	}
}
