/*
 * Extension methods that map an axis-aligned box onto the grid positions it covers: either tiles
 * of a tile field, filtered to valid ones, or cells of a uniform grid of a given size. Both walk
 * rows with z in the outer loop and x in the inner loop, and yield lazily, so nothing runs until
 * the result is enumerated.
 */
using Evil;
using System.Collections.Generic;
using SeltaliaAsync.Evil;

namespace Seltalia.Shared
{
    public static class EvilBoundsExtensions
    {
        public static EvilBounds GetBounds(this Tile self)
        {
            // A tile's box is centred on the tile and has extents of 3 on both X and Z.
            return new EvilBounds(self.Center, new Pos(3.0f, 3.0f));
        }

        public static IEnumerable<Tile> GetAllTouchedTiles(this EvilBounds bounds, AsyncTileFieldData tileField)
        {
            // A zero-size box yields only the tile under its centre, without the IsValid check the
            // general path applies.
            if (bounds.Extents == Pos.Zero)
            {
                yield return bounds.Center.ToTile();
            }

            else
            {
                // The 0.01 inset on both corners keeps a box edge that sits right on a border from
                // reaching into the next tile.
                var epsilon = new Pos(0.01f, 0.01f);
                var min = (bounds.Min + epsilon).ToTile(); // first tile that gets touched
                var max = (bounds.Max - epsilon).ToTile();   // last tile that gets touched
                for (int z = min.Z; z <= max.Z; z++)
                {
                    for (int x = min.X; x <= max.X; x++)
                    {
                        var t = new Tile(x, z);
                        // Tiles outside the field are skipped, so a box hanging over the map edge
                        // yields only in-range tiles.
                        if (t.IsValid(tileField))
                        {
                            yield return t;
                        }
                    }
                }
            }
        }

        public static IEnumerable<Vector2i> GetAllTouchedCells(this EvilBounds bounds, float cellSize)
        {
            if (bounds.Extents == Pos.Zero)
            {
                yield return GetCell(bounds.Center, cellSize);
            }
            else
            {
                // Unlike the tile variant there is no inset, so a Max lying exactly on a border
                // includes the next cell: Max.X 8 with cellSize 4 gives column 2.
                var min = GetCell(bounds.Min, cellSize);
                var max = GetCell(bounds.Max, cellSize);
                for (int z = min.Z; z <= max.Z; z++)
                {
                    for (int x = min.X; x <= max.X; x++)
                    {
                        yield return new Vector2i(x, z);
                    }
                }
            }
        }

        private static Vector2i GetCell(Pos pos, float cellSize)
        {
            // The int cast truncates toward zero: with cellSize 4, X 9.5 gives 2 and X -1 gives 0,
            // so cell 0 spans both sides of the origin.
            return new Vector2i((int)(pos.X / cellSize), (int)(pos.Z / cellSize));
        }
    }
}
