/*
 * Keeps one owner's set of tiles marked to be filled back in, and works out which of them can be
 * filled as jobs right now. SetMarkFilled adds or removes marks and then calls
 * ScanForPossibleJobs. That scan drops marks that can never be filled, rebuilds possibleJobs and
 * moves tiles that fail the fill checks into markedButIllegal. GetPossibleJobs scans again only
 * when possibleJobsDirty is set, by SetDirty or by OnTileDiggedChanged. OnEndCreate must run
 * first, because every check reads tileField.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class FillManager : ManagerComponent<FillManager>, IComponentCreationCallback      
    {
        /// <summary>
        /// The home region's tile field, looked up in OnEndCreate. While it is null,
        /// ScanForPossibleJobs leaves possibleJobs empty.
        /// </summary>
        [System.NonSerialized]
        TileFieldAccess tileField;

        [Hidden]
        [Synch]
        [Persist]
        HashSet<Tile> marked = new HashSet<Tile>(TileComparer.Default);
        /// <summary>
        /// Marked tiles that a scan rejected, either for an adjacent Surrounding gimmick or for
        /// cutting the path between two dug neighbours. Each scan takes current jobs off this list.
        /// </summary>
        [Hidden]
        [Persist]
        [Synch]
        List<Tile> markedButIllegal = new List<Tile>();

        [Persist]
        [Hidden]
        List<Tile> possibleJobs = new List<Tile>();
        [Persist]
        [Hidden]
        bool possibleJobsDirty = true;


        public FillManager()
        {
        }
        /// <summary>
        /// Passes no value, so SetMarkFilled takes the direction from the first tile and the call
        /// toggles.
        /// </summary>
        [RPCTarget]
        void ToggleMarkFilled(List<Tile> tiles)
        {
            SetMarkFilled(tiles, null);
        }

        /// <summary>
        /// Returns at once on an empty list. When marking, it drops tiles that can never be filled
        /// and tiles that have any of their eight neighbours in a room with a ThroneRoom. Both
        /// filters remove entries from the caller's list. Unmarking also clears the tiles from
        /// markedButIllegal.
        /// </summary>
        public void SetMarkFilled(List<Tile> tiles, bool? value)
        {
            if (tiles.Count == 0)
            {
                return;
            }

            bool dirty = false;

            // Example: with value null and tiles[0] already marked, setFilled is false, so every
            // tile in the list is unmarked, including tiles that were not marked.
            bool setFilled = value ?? !marked.Contains(tiles[0]);
            if (setFilled)
            {
                tiles.RemoveAll(CanNeverBeFilled);
                tiles.RemoveAll(t =>
                {
                    foreach (var n in t.EightNeighbours(tileField.internalData))
                    {
                        var room = Room.Get(n);
                        if (room != null)
                        {
                            if (room.Entity.Has<ThroneRoom>())
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                });
                foreach (var tile in tiles)
                {
                    dirty |= marked.Add(tile);
                }
            }
            else
            {
                foreach (var tile in tiles)
                {
                    dirty |= marked.Remove(tile) | markedButIllegal.RemoveStruct(tile);
                }
            }

            // Only a real change triggers a rescan and sends out the marked set (as a new list)
            // and the illegal list.
            if (dirty)
            {
                ScanForPossibleJobs();
                Dirty_FillManager.Marked(this, new List<Tile>(marked));
                Dirty_FillManager.MarkedButIllegal(this, markedButIllegal);
            }
        }

        /// <summary>
        /// True for tiles that are not dug, are not valid in the field, are inside a room, or
        /// overlap a blocking gimmick's bounds. Bounds that only touch at the border do not count.
        /// </summary>
        bool CanNeverBeFilled(Tile t)
        {
            if (!tileField.IsDigged(t))
            {
                return true;
            }

            if (!t.IsValid(tileField.internalData))
            {
                return true;
            }

            if (Room.Get(t) != null)
            {
                return true;
            }

            var tileBounds = t.GetBounds();
            foreach (var gimmickBounds in Gimmick.FindAllBlockingGimmickBounds(Owner))
            {
                if (EvilBounds.IntersectNoBorder(tileBounds, gimmickBounds))
                {
                    return true;
                }

            }
            return false;

        }

        public void OnEndCreate(bool isNewCreated)
        {
            var region = Region.GetHomeRegion(Owner);
            tileField = region == null ? null : region.TileField;
            LoggingBase<IComponent>.Assert(this, tileField != null, "The home region {1} of the FillManager's owner {0} does not have a tile field.", Owner, region);

            if (isNewCreated && region != null && region.TileManager != null)
            {
                TileManager.TileDiggedStatusChanged.Register(OnTileDiggedChanged);
            }
        }

        /// <summary>
        /// Any change in dug status can change whether neighbours can reach each other, so the job
        /// list is flagged stale. A tile that becomes undug also loses its marks at once.
        /// </summary>
        void OnTileDiggedChanged(Tile tile, bool digged)
        {
            SetDirty();
            if (!digged)
            {
                if (marked.Remove(tile))
                {
                    Dirty_FillManager.Marked(this, marked.ToList());
                }
                if (markedButIllegal.RemoveStruct(tile))
                {
                    Dirty_FillManager.MarkedButIllegal(this, markedButIllegal);
                }
            }
        }

        public void SetDirty()
        {
            possibleJobsDirty = true;
        }

        public IEnumerable<Tile> GetPossibleJobs()
        {
            if (possibleJobsDirty)
            {
                ScanForPossibleJobs();
            }
            return possibleJobs;
        }

        /// <summary>
        /// The dirty flag is cleared first, so an early return still counts as a finished scan.
        /// </summary>
        void ScanForPossibleJobs()
        {
            possibleJobsDirty = false;
            possibleJobs.Clear();
            

            if (tileField == null)
            {
                return;
            }

            // Drops marks that have become impossible since they were set, and sends out the
            // smaller set only if something was removed.
            if (marked.RemoveWhere(CanNeverBeFilled) > 0)
            {
                Dirty_FillManager.Marked(this, marked.ToList());
            }

            if (marked.Count == 0)
            {
                return;
            }


            // Tiles with fewer undug neighbours come first, so open tiles are checked, and can
            // hold back neighbours, before tiles in corners.
            var tiles = marked.Where(t => tileField.IsDigged(t)).OrderBy(t => GetWallCount(t)).ToArray();

            var markedAsNonJobs = new HashSet<Tile>(TileComparer.Default);
            bool dirty = false;
            foreach (var tile in tiles)
            {
                bool canNotFill = false;
                // markedAsNonJobs lives for this scan only. It lets a tile earlier in the order
                // keep one marked neighbour from becoming a job in the same pass.
                if (CouldFill(tile, markedAsNonJobs, ref canNotFill))
                {
                    possibleJobs.Add(tile);
                }
                else
                {
                    // A tile rejected only because it was held back has canNotFill false, so it is
                    // not recorded as illegal.
                    if (!markedButIllegal.ContainsStruct(tile))
                    {
                        if (canNotFill)
                        {
                            dirty = true;
                            markedButIllegal.Add(tile);
                        }
                    }
                }

            }

            // Runs backwards so RemoveAt does not shift entries not yet visited. Any tile that is
            // now a job is taken off the illegal list.
            for (int i = markedButIllegal.Count - 1; i >= 0; --i)
            {
                if (possibleJobs.ContainsStruct(markedButIllegal[i]))
                {
                    dirty = true;
                    markedButIllegal.RemoveAt(i);
                }
            }
            if (dirty)
            {
                Dirty_FillManager.MarkedButIllegal(this, markedButIllegal);
            }
        }

        /// <summary>
        /// Returns false for a tile already held back in this scan. Otherwise it sets canNotFill
        /// and rejects the tile in two cases: a Surrounding-slot gimmick lies within one tile on
        /// both X and Z (for example at offset (1, -1)), or filling it would cut off two dug
        /// four-neighbours from each other. On success it may hold back one marked neighbour.
        /// </summary>
        private bool CouldFill(Tile tile, HashSet<Tile> markedAsNonJobs, ref bool canNotFill)
        {
            if (markedAsNonJobs.Contains(tile))
            {
                return false;
            }

            foreach (Gimmick gimmick in World.CmpList<Gimmick>(Owner))
            {
                if (gimmick.Slot == GimmickBuildSlot.Surrounding)
                {
                    var diff = gimmick.Entity.Location.Tile - tile;
                    if (System.Math.Abs(diff.X) <= 1 && System.Math.Abs(diff.Z) <= 1)
                    {
                        canNotFill = true;
                        return false;
                    }
                }
            }

            var neighbours = tile.FourNeighbours(tileField.internalData);
            // Checks each unordered pair of neighbours once. Four neighbours give six pairs, and
            // each pair needs a path that avoids this tile.
            for (int i = 0; i < neighbours.Length-1; ++i )
            {
                for (int j = i + 1; j < neighbours.Length; ++j)
                {
                    if (tileField.IsDigged(neighbours[i]) &&
                        tileField.IsDigged(neighbours[j]) &&
                        !CanReach(neighbours[i],neighbours[j],tile))
                    {
                        canNotFill = true;
                        return false;
                    }
                }
            }

            bool hasNonJobNeighbour = false;
            {
                foreach (var n in neighbours)
                {
                    if (markedAsNonJobs.Contains(n))
                    {
                        hasNonJobNeighbour = true;
                        break;
                    }
                }
            }

            // Only when no neighbour is already held back, the marked neighbour with the fewest
            // undug neighbours is held back, so it will not become a job in this same scan.
            if (!hasNonJobNeighbour)
            {
                var lowestWallCount = int.MaxValue;
                var lowestWallCountTile = Tile.Invalid;
                for (int i = 0; i < neighbours.Length; ++i )
                {
                    if (!marked.Contains(neighbours[i]))
                    {
                        continue;
                    }

                    var count = GetWallCount(neighbours[i]);
                    if (count < lowestWallCount)
                    {
                        lowestWallCount = count;
                        lowestWallCountTile = neighbours[i];
                    }
                }
                if (lowestWallCountTile != Tile.Invalid)
                {
                    markedAsNonJobs.Add(lowestWallCountTile);
                }
            }
            return true;
        }


        // A * Pathfinding with a bunch of assumptions
        bool CanReach(Tile from, Tile goal, Tile assumeWall)
        {
            // Searches over dug tiles only and skips assumeWall. It reports success when goal is
            // dequeued or met as a neighbour, whether or not goal itself is dug. Each step costs
            // 3, and the priority adds the distance between tile centers to goal.
            var open = new PriorityQueueEx<float, Tile>();
            var costSoFar = new Dictionary<Tile, float>(TileComparer.Default);
            var closed = new HashSet<Tile>(TileComparer.Default);
            
            open.Enqueue(Cost(0, from, goal), from);

            while (open.Count > 0)
            {
                var node = open.Dequeue();
                if (node.Value == goal)
                {
                    return true;
                }

                foreach (Tile neighbor in node.Value.FourNeighbours(tileField.internalData))
                {
                    var n = neighbor;
                    if (n == goal)
                    {
                        return true;
                    }

                    if (tileField.IsDigged(n))
                    {
                        if (assumeWall == n || closed.Contains(n))
                        {
                            // block assumed wall
                            continue;
                        }
                        float gscore;
                        costSoFar.TryGetValue(n, out gscore);
                        var tentative_gScore = gscore + 3;

                        // A Find result whose Value equals default(Tile) is taken to mean that n
                        // is not in the open queue.
                        var found = open.Find(v => v == n);



                        float otherGScore;
                        // Queues n when it is not queued yet, or replaces its entry when the new
                        // path is cheaper than the stored cost.
                        if (found.Value == default(Tile) || costSoFar.TryGetValue(n, out otherGScore) && tentative_gScore < otherGScore)
                        {
                            costSoFar[n] = tentative_gScore;
                            if (found.Value != default(Tile))
                            {
                                open.Remove(found);
                            }
                            open.Add(Cost(tentative_gScore, n, goal), n);
                        }

                    }

                }
                closed.Add(node.Value);
            }
            return false;
        }

        float Cost(float current, Tile from, Tile goal)
        {
            return current + from.Center.Distance(goal.Center);
        }

        /// <summary>
        /// Counts the four-neighbours that are not dug; a tile with three undug neighbours returns
        /// 3. The count orders tiles in the scan and picks which neighbour to hold back.
        /// </summary>
        int GetWallCount(Tile tile)
        {
            int count = 0;
            foreach (var neighbour in tile.FourNeighbours(tileField.internalData))
            {
                if (!tileField.IsDigged(neighbour))
                {
                    ++count;
                }
            }
            return count;
        }
    }
}
