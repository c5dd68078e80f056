/*
 * A room component that places resting-place gimmicks inside its tile area. ScanFreeTiles takes
 * the room's tiles and removes those touched by workstations that carry a RestingPlace.
 * FindFreePlace tries each free tile as the corner of the footprint, in both orientations when the
 * footprint is not square. It takes the tries in random order, or nearest first to a given point,
 * and keeps the first try whose cells are all free. TryCreateRestingPlace builds there. If no spot
 * is found and displacement is allowed, it rescans while ignoring lower-priority places, destroys
 * the resting places overlapping the new spot, and then builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class FinalRestingPlace : IComponent, IComponentCreationCallback, IRoom, IRoomWithEfficiency
    {
        public Entity Entity { get; private set; }

        private RoomCollection roomCollection;

        public void OnEndCreate(bool isNewCreated)
        {
            // The collection is fetched after creation. TryCreateRestingPlace returns early before
            // EndCreate, so ScanFreeTiles never runs without it.
            this.roomCollection = this.Entity.Cmp<RoomCollection>();
        }

        /// /brief Returns the set of free tiles that are not yet covered by a resting place.
        private HashSet<Tile> ScanFreeTiles(int ignoreBelowPriority = -1)
        {
            // NOTE: Ignore below priority. Used to not displace a resting place of the same type.
            HashSet<Tile> freeTiles = new HashSet<Tile>(this.Entity.Area.Tiles, TileComparer.Default);

            foreach (Workstation workstation in this.roomCollection.Workstations)
            {
                RestingPlace restingPlace = workstation.Entity.Cmp<RestingPlace>();
                if (restingPlace == null)
                {
                    continue;
                }

                // With a threshold set, places of lower priority leave their tiles free and may be
                // built over. Places of the same or higher priority keep their tiles occupied.
                if (ignoreBelowPriority >= 0 && restingPlace.Priority < ignoreBelowPriority)
                {
                    continue;
                }

                // Every tile the workstation's entity touches is removed, not only its corner
                // tile.
                freeTiles.ExceptWith(workstation.Entity.GetAllTouchedTiles());
            }

            return freeTiles;
        }

        public Entity TryCreateRestingPlace(EntityTemplate restingPlaceTemplate, Pos fromPoint, bool displaceOthers)
        {
            // Returns null while the room is not yet created.
            if (this.Entity.Lifetime < Entity.LifetimeEn.EndCreate)
            {
                return null;
            }

            HashSet<Tile> freeTiles = ScanFreeTiles();

            PosHead position = FindFreePlace(restingPlaceTemplate, fromPoint, freeTiles);

            // NOTE: If cannot be placed, remove other resting places. The new one has higher priority.
            if (position == PosHead.Zero)
            {
                if (!displaceOthers)
                {
                    return null;
                }

                IComponentTemplate restingPlaceCmp = restingPlaceTemplate.Cmp<RestingPlace>();
                if (restingPlaceCmp == null)
                {
                    return null;
                }

                // The new place's template default for Priority is the threshold. Only resting
                // places below it lose their tiles, so the spot found can overlap only those.
                freeTiles = ScanFreeTiles(restingPlaceCmp.GetDefaultValue<int>("Priority"));
                position = FindFreePlace(restingPlaceTemplate, fromPoint, freeTiles);
                if (position == PosHead.Zero)
                {
                    return null;
                }

                // The footprint of each resting place is tested against the new footprint. The
                // 0.01 tolerance keeps places that merely touch at a border from being destroyed.
                EvilBounds place = GimmickDimensionRequirement.GetBounds(restingPlaceTemplate, position, defaultToOneTile: true);

                List<Entity> displaceResting = null;
                foreach (Workstation ws in this.roomCollection.Workstations)
                {
                    if (!ws.Entity.Has<RestingPlace>())
                    {
                        continue;
                    }

                    EvilBounds wsBounds = GimmickDimensionRequirement.GetBounds(ws.Entity.Template, ws.Entity.Location.location, defaultToOneTile: true);
                    if (!EvilBounds.IntersectNoBorder(place, wsBounds, 0.01f))
                    {
                        continue;
                    }

                    if (displaceResting == null)
                    {
                        displaceResting = new List<Entity>();
                    }
                    this.Entity.Log("Displacing resting place {0}", ws.Entity);
                    displaceResting.Add(ws.Entity);
                }

                if (displaceResting != null)
                {
                    foreach (Entity e in displaceResting)
                    {
                        World.Destroy(e);
                    }
                }
            }
            // Reached either with a free spot from the first search, or after the overlapping
            // places have been destroyed.
            return Gimmick.DoBuildGimmick(this.Entity.Owner, restingPlaceTemplate, position);
        }

        private PosHead FindFreePlace(EntityTemplate restingPlaceTemplate, Pos fromPoint, HashSet<Tile> freeTiles)
        {
            Pos size = GimmickDimensionRequirement.GetDimRequirement(restingPlaceTemplate);
            // Only a footprint whose X and Z differ is tried turned as well. Square footprints are
            // tried once per tile.
            bool rotate = (size.X - size.Z).Abs() > 0.00001f;
            List<Pair<Tile, bool>> tries = new List<Pair<Tile, bool>>(freeTiles.Count * (rotate ? 2 : 1));
            foreach (var t in freeTiles)
            {
                if (!rotate)
                {
                    tries.Add(Pair.Create<Tile, bool>(t, false));
                }
                else
                {
                    // For each tile, the orientation tried first is chosen at random.
                    bool flip = RandomUtil.NextBool();

                    tries.Add(Pair.Create<Tile, bool>(t, flip));
                    tries.Add(Pair.Create<Tile, bool>(t, !flip));
                }
            }

            if (fromPoint == Pos.Zero)
            {
                tries.RandomizeList();
            }
            else
            {
                Pos halfSize = new Pos(size.X * Tile.SIZE / 2f, size.Z * Tile.SIZE / 2f);
                // The sort compares the approximate footprint centers of the tries, so the nearest
                // candidate comes first.
                tries.Sort((a, b) => CompareDistanceToPoint(a, b, fromPoint, halfSize));
            }

            PosHead position = PosHead.Zero;

            foreach (Pair<Tile, bool> pair in tries)
            {
                Tile t = pair.First;
                bool flip = pair.Second;

                Pos p = new Pos(t.X * Tile.SIZE, t.Z * Tile.SIZE);

                // NOTE: Check if all touched tiles are free.
                EvilBounds place = new EvilBounds() {Min = p, Max = p + (flip ? new Pos(size.Z * Tile.SIZE, size.X * Tile.SIZE) : (size * Tile.SIZE))};

                // Every cell of the footprint must be a free room tile, so a footprint that
                // reaches outside the room or onto an occupied tile is rejected.
                bool free = place.GetAllTouchedCells(Tile.SIZE).All(c => freeTiles.Contains(new Tile(c.X, c.Z)));
                if (free)
                {
                    // The gimmick is placed at the footprint's center. For a 2 x 1 footprint on
                    // tile (3, 5), the unturned try spans tiles 3 to 4 in X and 5 in Z. The turned
                    // try spans 3 in X and 5 to 6 in Z, with heading -90.
                    position = new PosHead(place.Center, flip ? new Heading(-90f) : Heading.Identity);
                    break;
                }
            }
            return position;
        }

        private int CompareDistanceToPoint(Pair<Tile, bool> a, Pair<Tile, bool> b, Pos from, Pos halfSize)
        {
            Tile at = a.First;
            // The footprint center is approximated as the tile center shifted by half the
            // footprint, with the halves swapped for a turned try. Squared lengths are compared,
            // so no root is taken.
            Pos ap = at.Center;
            if (a.Second)
            {
                ap += new Pos(halfSize.Z, halfSize.X);
            }
            else
            {
                ap += halfSize;
            }
            Pos ad = from - ap;

            Tile bt = b.First;
            Pos bp = bt.Center;
            if (b.Second)
            {
                bp += new Pos(halfSize.Z, halfSize.X);
            }
            else
            {
                bp += halfSize;
            }

            Pos bd = from - bp;
            float aDist = ad.LengthSq;
            float bDist = bd.LengthSq;
            return aDist.CompareTo(bDist);
        }
    }
}
