using System;
using System.Collections;
using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace SeltaliaCommon.Tiling.EdgeDetection
{
	/// <summary>
	/// A straight piece of the border of a tile set, between two tile corners. Corner (x, z) is the
	/// south-west corner of tile (x, z). The edge runs from start to end in positive X or Z; the
	/// inner tiles lie on the InnerDirection side of it.
	/// </summary>
	public struct TileEdge : IEquatable<TileEdge>
	{
		/// <summary>
		/// The side of the inner tiles the edge lies on, counted in quarter turns about the up axis
		/// from the south side.
		/// </summary>
		public enum Side
		{
			BOTTOM = 0,
			LEFT = 1,
			TOP = 2,
			RIGHT = 3,
		}

		public Vector2i start;
		public Vector2i end;
		public Vector2i direction;
		public Side side;

		public TileEdge(Vector2i start, Vector2i end, Side side)
		{
			this.start = start;
			this.end = end;
			this.side = side;
			direction = new Vector2i(Math.Sign(end.X - start.X), Math.Sign(end.Z - start.Z));
		}

		public Vector2i min
		{
			get { return new Vector2i(Math.Min(start.X, end.X), Math.Min(start.Z, end.Z)); }
		}

		public Vector2i max
		{
			get { return new Vector2i(Math.Max(start.X, end.X), Math.Max(start.Z, end.Z)); }
		}

		public int Length
		{
			get { return Math.Abs(end.X - start.X) + Math.Abs(end.Z - start.Z); }
		}

		/// <summary>
		/// Unit step from the edge towards its inner tiles.
		/// </summary>
		public Vector2i InnerDirection
		{
			get
			{
				switch (side)
				{
					case Side.BOTTOM: return new Vector2i(0, 1);
					case Side.TOP: return new Vector2i(0, -1);
					case Side.LEFT: return new Vector2i(1, 0);
					default: return new Vector2i(-1, 0);
				}
			}
		}

		public Pos InnerToBorderDirection
		{
			get
			{
				var d = InnerDirection;
				return new Pos(-d.X, -d.Z);
			}
		}

		/// <summary>
		/// From the centre of an inner tile to the edge, in world units.
		/// </summary>
		public Pos GetInnerTileToBorderOffset()
		{
			var d = InnerToBorderDirection;
			return new Pos(d.X * Tile.SIZE * 0.5f, d.Z * Tile.SIZE * 0.5f);
		}

		/// <summary>
		/// The inner tile beside the index-th unit piece of the edge, counted from start.
		/// </summary>
		public Tile GetInnerTile(int index)
		{
			int x = start.X + direction.X * index;
			int z = start.Z + direction.Z * index;
			if (direction.X < 0) x--;
			if (direction.Z < 0) z--;
			var inner = InnerDirection;
			if (inner.X < 0) x--;
			if (inner.Z < 0) z--;
			return new Tile(x, z);
		}

		/// <summary>
		/// The part of the edge from unit piece from up to (not including) to.
		/// </summary>
		public TileEdge GetSegment(int from, int to)
		{
			var s = new Vector2i(start.X + direction.X * from, start.Z + direction.Z * from);
			var e = new Vector2i(start.X + direction.X * to, start.Z + direction.Z * to);
			return new TileEdge(s, e, side);
		}

		/// <summary>
		/// Extends the edge by next, which has to continue it.
		/// </summary>
		public void Connect(TileEdge next)
		{
			end = next.end;
		}

		public static bool operator ==(TileEdge a, TileEdge b)
		{
			return a.start == b.start && a.end == b.end && a.side == b.side;
		}

		public static bool operator !=(TileEdge a, TileEdge b)
		{
			return !(a == b);
		}

		public bool Equals(TileEdge other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is TileEdge && this == (TileEdge)obj;
		}

		public override int GetHashCode()
		{
			return start.GetHashCode() * 31 + end.GetHashCode() * 7 + (int)side;
		}
	}

	/// <summary>
	/// Finds the border of a set of tiles as maximal straight edges.
	/// </summary>
	public class TileEdgeCreator : IEnumerable<TileEdge>
	{
		readonly List<TileEdge> edges = new List<TileEdge>();

		public void Clear()
		{
			edges.Clear();
		}

		public void AddEdge(TileEdge edge)
		{
			edges.Add(edge);
		}

		public void CreateEdges(List<Tile> tiles)
		{
			var set = new HashSet<Tile>(tiles, TileComparer.Default);
			// unit pieces per side and line, keyed by the coordinate across the edge
			var pieces = new Dictionary<long, List<int>>();
			foreach (var t in set)
			{
				if (!set.Contains(t.South)) AddPiece(pieces, TileEdge.Side.BOTTOM, t.Z, t.X);
				if (!set.Contains(t.North)) AddPiece(pieces, TileEdge.Side.TOP, t.Z + 1, t.X);
				if (!set.Contains(t.West)) AddPiece(pieces, TileEdge.Side.LEFT, t.X, t.Z);
				if (!set.Contains(t.East)) AddPiece(pieces, TileEdge.Side.RIGHT, t.X + 1, t.Z);
			}

			foreach (var entry in pieces)
			{
				var side = (TileEdge.Side)(entry.Key & 3);
				int line = (int)(entry.Key >> 2);
				bool horizontal = side == TileEdge.Side.BOTTOM || side == TileEdge.Side.TOP;
				var along = entry.Value;
				along.Sort();
				int runStart = along[0];
				for (int i = 1; i <= along.Count; i++)
				{
					if (i < along.Count && along[i] == along[i - 1] + 1) continue;
					int runEnd = along[i - 1] + 1;
					edges.Add(horizontal
						? new TileEdge(new Vector2i(runStart, line), new Vector2i(runEnd, line), side)
						: new TileEdge(new Vector2i(line, runStart), new Vector2i(line, runEnd), side));
					if (i < along.Count) runStart = along[i];
				}
			}
		}

		static void AddPiece(Dictionary<long, List<int>> pieces, TileEdge.Side side, int line, int along)
		{
			long key = ((long)line << 2) | (long)side;
			List<int> list;
			if (!pieces.TryGetValue(key, out list))
			{
				list = new List<int>();
				pieces.Add(key, list);
			}
			list.Add(along);
		}

		public IEnumerator<TileEdge> GetEnumerator()
		{
			return edges.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
