/*
 * Describes a gimmick's footprint in tiles, x by y, with 2 by 2 as the default, read from a
 * template's defaults or from a live instance. Without the component, a footprint counts as one
 * tile. GetBounds turns a footprint and a location into world bounds, swapping the sides when the
 * heading is near a quarter turn. PossibleTilesInArea and CanBuild look for a tile from which the
 * rounded-up footprint fits unturned inside an area. FindFittingPosition works on navigation cells
 * instead. It takes the room's tiles split into cells, removes the cells covered by every
 * footprint component of the owner, and tries spots as FinalRestingPlace does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RPCTarget]
    public class GimmickDimensionRequirement : IComponent
    {
        [Persist]
        [Snap(By = 1f)]
        [Constant]
        private float x = 2f;
        [Persist]
        [Snap(By = 1f)]
        [Constant]
        private float y = 2f;

        public Entity Entity { get; private set; }

        public static Pos GetDimRequirement(EntityTemplate o)
        {
            IComponentTemplate component = o == null ? null : o.Cmp<GimmickDimensionRequirement>();
            // The template's defaults are read, so instance changes do not affect this overload.
            // Callers read the second value back as Z.
            float x = component == null ? 1f : component.GetDefaultValue<float>("X");
            float y = component == null ? 1f : component.GetDefaultValue<float>("Y");
            return new Pos(x, y);
        }

        public static Pos GetDimRequirement(Entity o)
        {
            GimmickDimensionRequirement cmp = o == null ? null : o.Cmp<GimmickDimensionRequirement>();
            float x = cmp == null ? 1f : cmp.x;
            float y = cmp == null ? 1f : cmp.y;
            return new Pos(x, y);
        }

        public static EvilBounds GetBounds(EntityTemplate template, PosHead location)
        {
            return GetBounds(template, location, defaultToOneTile: false);
        }

        public static EvilBounds GetBounds(Entity entity)
        {
            return GetBounds(entity.Template, entity.Location.location, defaultToOneTile: false);
        }

        public static EvilBounds GetBounds(EntityTemplate template, PosHead location, bool defaultToOneTile)
        {
            IComponentTemplate component = template == null ? null : template.Cmp<GimmickDimensionRequirement>();
            if (component == null)
            {
                // Without the component, the bounds have no size, or one tile's size when
                // defaultToOneTile is set.
                return new EvilBounds(location.Position, defaultToOneTile ? new Pos(1f, 1f) * Tile.SIZE : Pos.Zero);
            }
            float x = component.GetDefaultValue<float>("X");
            float y = component.GetDefaultValue<float>("Y");
            return GetBounds(x, y, location);
        }

        public EvilBounds GetBounds()
        {
            PosHead location = this.Entity.Location.location;
            // Only quarter-turn headings are expected, since the swap in the static overload
            // cannot describe a diagonal footprint.
            LoggingBase<IComponent>.Assert(this, location.Heading.Angle % 90f == 0f, "Only 90° angles are supported when asking for EvilBounds of {0}. Location: {1}", new object[] { this, location });
            return GetBounds(this.x, this.y, this.Entity.Location.location);
        }

        public static EvilBounds GetBounds(float xTile, float yTile, PosHead location)
        {
            // For non-negative angles, headings strictly within 45 degrees of 90 or 270 swap the
            // sides. For example, 90 and 270 swap, while 0, 180 and 135 do not.
            bool is90 = Math.Abs(location.Heading.Angle % 180f - 90f) < 45f;
            if (is90)
            {
                // NOTE: If this is rotationed in quarters with 90°, we need to swap the parameters.
                float tmp = xTile;
                xTile = yTile;
                yTile = tmp;
            }
            return new EvilBounds(location.Position, new Pos(xTile, yTile) * Tile.SIZE);
        }

        public static IEnumerable<Tile> PossibleTilesInArea(EntityTemplate o, TileArea area)
        {
            Pos p = GetDimRequirement(o);
            using (IEnumerator<Tile> enumerator = area.Tiles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Tile t = enumerator.Current;
                    if (FitsIntoArea(p, area, t))
                    {
                        yield return t;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Sizes are rounded up to whole tiles, and the footprint grows from t toward +X and +Z. A
        /// 1.5 by 2 footprint needs a 2 by 2 block of area tiles, and only the unturned orientation
        /// is checked.
        /// </summary>
        private static bool FitsIntoArea(Pos p, TileArea area, Tile t)
        {
            int x = p.X.CeilToInt();
            int z = p.Z.CeilToInt();
            for (int dirX = 0; dirX < x; dirX++)
            {
                for (int dirZ = 0; dirZ < z; dirZ++)
                {
                    if (!area.Contains(dirX + t.X, dirZ + t.Z))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static LocaContext CanBuild(Entity entity, EntityTemplate template)
        {
            IComponentTemplate com = template.Cmp<GimmickDimensionRequirement>();
            if (com == null)
            {
                return LocaContext.Null;
            }
            float x = com.GetDefaultValue<float>("X");
            float y = com.GetDefaultValue<float>("Y");
            // A footprint smaller than a tile on both sides needs no check. One like 0.5 by 3 is
            // still checked.
            if (x < 1f && y < 1f)
            {
                return LocaContext.Null;
            }
            TileArea area = entity.Area;
            if (area == null)
            {
                LoggingBase<IComponent>.Fail("Trying to buff a room without a tile area?");
                return (LocaContext)Seltalia.Shared.Loca.internal_error;
            }
            // The first fitting tile ends the search. An area with no tiles gives the
            // room-too-small error.
            using (IEnumerator<Tile> enumerator = area.Tiles.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Tile t = enumerator.Current;
                    if (FitsIntoArea(new Pos(x, y), area, t))
                    {
                        return LocaContext.Null;
                    }
                }
            }
            return (LocaContext)Seltalia.Shared.Loca.builderror_room_too_small;
        }

        public static PosHead FindFittingPosition(EntityTemplate template, Entity room, Pos fromPoint)
        {
            var freeTiles = GetFreeCells(room);

            // Unlike FinalRestingPlace, the size here is in world units, because the free set
            // holds navigation cells.
            Pos size = GetDimRequirement(template) * Tile.SIZE;
            bool rotate = (size.X - size.Z).Abs() > 0.00001f;
            List<Pair<Vector2i, bool>> tries = new List<Pair<Vector2i, bool>>(freeTiles.Count * (rotate ? 2 : 1));
            foreach (var t in freeTiles)
            {
                if (!rotate)
                {
                    tries.Add(Pair.Create<Vector2i, bool>(t, false));
                }
                else
                {
                    bool flip = RandomUtil.NextBool();

                    tries.Add(Pair.Create<Vector2i, bool>(t, flip));
                    tries.Add(Pair.Create<Vector2i, bool>(t, !flip));
                }
            }

            if (fromPoint == Pos.Zero)
            {
                tries.RandomizeList();
            }
            else
            {
                // The point and half the footprint are turned into whole cell indices by
                // truncation, so distances are compared in cells.
                Vector2i fpi = new Vector2i((int)(fromPoint.X / NavCell.Width), (int)(fromPoint.Z / NavCell.Width));
                Vector2i halfSize = new Vector2i((int)((size.X / 2) / NavCell.Width), (int)((size.Z / 2) / NavCell.Width));
                tries.Sort((a, b) => CompareDistanceToPoint(a, b, fpi, halfSize));
            }

            foreach (var pair in tries)
            {
                var tt = pair.First;
                bool turn = pair.Second;

                // Each try takes the world corner of its free cell as the footprint's minimum.
                Pos p = new Pos(tt.X * NavCell.Width, tt.Z * NavCell.Width);

                // NOTE: Check if all touched tiles are free.
                EvilBounds place = new EvilBounds() { Min = p, Max = p + (turn ? new Pos(size.Z, size.X) : size) };
                var all = place.GetAllTouchedCells(NavCell.Width);
                var tx = all.All(c => freeTiles.Contains(c));
                if (tx)
                {
                    // A turned place is rotated by -90 degrees, as in FinalRestingPlace, so its
                    // swapped footprint matches the checked cells.
                    return new PosHead(place.Center, turn ? new Heading(-90f) : Heading.Identity);
                }
            }
            // PosHead.Zero tells the caller that no spot fits.
            return PosHead.Zero;
        }

        private static int CompareDistanceToPoint(Pair<Vector2i, bool> a, Pair<Vector2i, bool> b, Vector2i from, Vector2i halfSize)
        {
            Vector2i ap = a.First;
            if (a.Second)
            {
                ap += new Vector2i(halfSize.Z, halfSize.X);
            }
            else
            {
                ap += halfSize;
            }

            Vector2i bp = b.First;
            if (b.Second)
            {
                bp += new Vector2i(halfSize.Z, halfSize.X);
            }
            else
            {
                bp += halfSize;
            }
            // Squared distances in whole cells are compared. Ties keep no particular order.
            Vector2i ad = from - ap;
            int aDist = ad.sqrMagnitude;
            int bDist = (from - bp).sqrMagnitude;
            return aDist.CompareTo(bDist);
        }

        private static HashSet<Vector2i> GetFreeCells(Entity room)
        {
            var tileArea = room.Area;

            if (tileArea == null || tileArea.Count == 0)
            {
                return new HashSet<Vector2i>(Vector2iComparer.Default);
            }

            // The room's tiles are expanded into cells first, so a room with no area gives an
            // empty set and no spot.
            var freeCells = new HashSet<Vector2i>(tileArea.Tiles.SelectMany(AllCellsInTile), Vector2iComparer.Default);

            // Footprints of all the owner's gimmicks are subtracted, including ones outside this
            // room. Their cells are simply not in the set, so removing them changes nothing.
            foreach (GimmickDimensionRequirement b in World.CmpList<GimmickDimensionRequirement>(room.Owner))
            {
                EvilBounds evilBounds = b.GetBounds();
                foreach (Vector2i i in evilBounds.GetAllTouchedCells(NavCell.Width))
                {
                    freeCells.Remove(i);
                }
            }

            return freeCells;
        }

        private static IEnumerable<Vector2i> AllCellsInTile(Tile tile)
        {
            // With NavCell.PER_TILE as n, tile (2, 3) yields cells with x from 2n to 3n-1 and z
            // from 3n to 4n-1.
            for (int z = 0; z < NavCell.PER_TILE; z++)
            {
                for (int x = 0; x < NavCell.PER_TILE; x++)
                {
                    yield return new Vector2i(tile.X * NavCell.PER_TILE + x, tile.Z * NavCell.PER_TILE + z);
                }
            }
        }
    }
}
