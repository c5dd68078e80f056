/*
 * Server-side tile and entity helpers that resolve a tile's region through Region.GetRegion, then
 * query that region's tile field, cloaked tile field or tile manager. A lookup that finds no
 * region returns null, and the boolean queries then return false. The neighbour and area helpers
 * check validity against a tile field's internalData and are lazy iterators, so their work runs
 * while they are enumerated.
 */
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public static class TileExtensionsServer
    {
        /// <summary>
        /// True for tiles that are invalid, outside the field, already dug or granite; only other
        /// tiles may still be dug.
        /// </summary>
        public static bool CanNeverBeDigging(this Tile tile, TileFieldAccess tileField)
        {
            if (!tile.IsValid())
            {
                return true;
            }
            if (!tileField.IsInTileField(tile))
            {
                return true;
            }
            if (tileField.IsDigged(tile) || tileField.IsGranite(tile))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Straight corridor test: north and south dug with east and west undug, or east and west
        /// dug with north and south undug. Example: north, south and east dug gives false.
        /// </summary>
        public static bool IsCorridor(this Tile tile)
        {
            var tileField = tile.GetTileField();

            // dug tiles around our center
            bool ndig = tileField.IsDigged(tile.North);
            bool edig = tileField.IsDigged(tile.East);
            bool wdig = tileField.IsDigged(tile.West);
            bool sdig = tileField.IsDigged(tile.South);

            if (ndig)
            {
                return !edig && !wdig && sdig;
            }
            else
            {
                return edig && wdig && !sdig;
            }
        }

        /// <summary>
        /// A random position on the tile, a quarter unit away from its edges.
        /// </summary>
        public static Pos GetRandomPoint(this Tile self)
        {
            const float half = Tile.SIZE * 0.5f - 0.25f;
            return self.Center + new Pos(RandomUtil.NextFloat(-half, half), RandomUtil.NextFloat(-half, half));
        }

        /// <summary>
        /// With diggedOnly, it recurses once without that flag and filters, so the area and
        /// reachability rules stay the same. Otherwise it scans a square of tileDist tiles each way
        /// and keeps tiles whose centre lies within distance of the entity tile's centre; distance
        /// 2.5 * Tile.SIZE gives tileDist 3 and a 7 by 7 scan.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Tile> GetAround(this Entity e, float distance, bool diggedOnly, bool reachableOnly)
        {
            if (diggedOnly)
            {
                foreach (var tile in e.GetAround(distance, diggedOnly: false, reachableOnly: reachableOnly))
                {
#pragma warning disable 162
                    if (diggedOnly && !tile.IsDigged())
                    {
                        continue;
                    }
#pragma warning restore 162
                    yield return tile;
                }
                yield break;
            }

            var center = e.Location.Tile;
            var tileDist = (int)System.Math.Ceiling(distance / Tile.SIZE);
            // Comparing squared distances avoids a square root per tile.
            var distSq = distance * distance;
            var pos = center.Center;
            for (int iy = center.Z - tileDist; iy <= center.Z + tileDist; iy++)
            {
                for (int ix = center.X - tileDist; ix <= center.X + tileDist; ix++)
                {
                    var tile = new Tile(ix, iy);
                    if (!tile.IsValid())
                    {
                        continue;
                    }

                    if (tile.Center.DistanceSq(pos) > distSq)
                    {
                        continue;
                    }

                    // Reachability is tested last, after the cheaper checks have passed.
                    if (reachableOnly && !e.IsReachable(tile.Center))
                    {
                        continue;
                    }
                    yield return tile;
                }
            }
        }

        public static Seltalia.Server.TileManager GetTileManager(this Tile self)
        {
            var region = Region.GetRegion(self);
            return region != null ? region.TileManager : null;
        }

        public static TileFieldAccess GetTileField(this Tile self)
        {
            var region = Region.GetRegion(self);
            return region != null ? region.TileField : null;
        }

        public static TileFieldAccess GetCloakedTileField(this Tile self)
        {
            var region = Region.GetRegion(self);
            return region != null ? region.CloakedTileField : null;
        }

        /// <summary>
        /// False when the tile has no region.
        /// </summary>
        public static bool IsDigged(this Tile self)
        {
            var c = GetTileField(self);
            return (c != null) && c.IsDigged(self);
        }

        public static bool IsCloakDigged(this Tile self)
        {
            var c = GetCloakedTileField(self);
            return (c != null) && c.IsDigged(self);
        }

        public static bool IsGranite(this Tile self)
        {
            var c = GetTileField(self);
            return (c != null) && c.IsGranite(self);
        }

        /// <summary>
        /// Tile.Invalid is rejected before any region lookup, and a tile with no region is invalid.
        /// </summary>
        public static bool IsValid(this Tile self)
        {
            if (self == Tile.Invalid)
            {
                return false;
            }

            var c = GetTileField(self);
            return (c != null) && self.IsValid(c.internalData);
        }
        /// <summary>
        /// Yields self first, without a validity check.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Tile> EightNeighboursAndSelf(this Tile self)
        {
            yield return self;
            foreach (var c in self.EightNeighbours())
            {
                yield return c;
            }
        }

        /// <summary>
        /// Yields the four edge neighbours, then NE, NW, SE and SW, all checked against this tile's
        /// field.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Tile> EightNeighbours(this Tile self)
        {
            var tileField = self.GetTileField();
            foreach (var c in self.FourNeighbours(tileField.internalData))
            {
                yield return c;
            }

            var ne = self.East.North;
            if (ne.IsValid(tileField.internalData))
            {
                yield return ne;
            }

            var nw = self.West.North;
            if (nw.IsValid(tileField.internalData))
            {
                yield return nw;
            }

            var se = self.East.South;
            if (se.IsValid(tileField.internalData))
            {
                yield return se;
            }

            var sw = self.West.South;
            if (sw.IsValid(tileField.internalData))
            {
                yield return sw;
            }
        }
        /// <summary>
        /// Unlike FourNeighbours, each neighbour goes through IsValid, which looks up that
        /// neighbour's own region; the order is self (unchecked), east, west, north, south.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Tile> FourNeighboursAndSelf(this Tile self)
        {
            yield return self;
            var t = self.East;
            if (t.IsValid())
            {
                yield return t;
            }
            t = self.West;
            if (t.IsValid())
            {
                yield return t;
            }
            t = self.North;
            if (t.IsValid())
            {
                yield return t;
            }
            t = self.South;
            if (t.IsValid())
            {
                yield return t;
            }
        }
        public static System.Collections.Generic.IEnumerable<Tile> FourNeighbours(this Tile self, SeltaliaAsync.Evil.TileFieldAccess tf)
        {
            return self.FourNeighbours(tf.internalData);
        }

        /// <summary>
        /// Scans a square of 2 * ceil(radius) + 1 tiles per side and keeps tiles whose centre is
        /// within radius of this centre; radius 1.5 gives dr 2 and a 5 by 5 scan.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Tile> CircleAround(this Tile self, SeltaliaAsync.Evil.TileFieldAccess tf, float radius)
        {
            float radiusSq = radius * radius;
            var center = self.Center;

            int dr = MathEx.CeilToInt(radius);

            for (int z = -dr; z <= dr; z++)
            {
                for (int x = -dr; x <= dr; x++)
                {
                    var t = new Tile(x + self.X, z + self.Z);
                    if (!t.IsValid(tf.internalData))
                    {
                        continue;
                    }
                    if (t.Center.InRangeSq(center, radiusSq))
                    {
                        yield return t;
                    }
                }
            }
        }

        public static System.Collections.Generic.IEnumerable<Tile> CircleAround(this Tile self, float radius)
        {
            return self.CircleAround(self.GetTileField(), radius);
        }

        /// <summary>
        /// Order is east, west, north, south, validated against this tile's field.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Tile> FourNeighbours(this Tile self)
        {
            var tileField = self.GetTileField();
            var t = self.East;
            if (t.IsValid(tileField.internalData))
            {
                yield return t;
            }
            t = self.West;
            if (t.IsValid(tileField.internalData))
            {
                yield return t;
            }
            t = self.North;
            if (t.IsValid(tileField.internalData))
            {
                yield return t;
            }
            t = self.South;
            if (t.IsValid(tileField.internalData))
            {
                yield return t;
            }
        }
    }
}
