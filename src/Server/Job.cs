/*
 * Defines the base for the work orders that workers take. It holds the stage and responsible
 * worker that JobActivity keeps in step, and it estimates how long a worker needs to reach a job's
 * target tiles. StartCalculatingMovementData queues a CalculateMovementData on the thread pool,
 * which flood-fills step counts outward from the target tiles over a per-region bitmap of walkable
 * tiles. Init and InitRegion build that bitmap beforehand. Until the fill sets Finished,
 * GetArrivalTime falls back to GetArrivalTimeSlow, a path distance to the closest target tile.
 * Subclasses supply the target tiles, the category and the target-based identity that Equals and
 * GetHashCode rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public abstract class Job
    {
        public enum CategoryEn
        {
            DragMonster,
            HealMonster,
            BringLoot,
            StoneDig,
            StoneFill,
            BuildGimmick,
            CleanupCurrency,
            BrewBeer,
            GoldDig,
            Fortify,
        }

        public enum Progress
        {
            Unstarted,
            Preparing,
            Working,
            Partial,
            Finished,
            Aborted,
        }

        /// <summary>
        /// Worker entity that currently holds the job; JobActivity clears it when that worker's
        /// activity ends, and a worker's activity stops once this no longer names that worker.
        /// </summary>
        public Entity ResponsibleWorker;

        /// <summary>
        /// JobActivity sets this to Preparing when the activity is pushed, and to Aborted when the
        /// holding worker stops before Finished or Partial.
        /// </summary>
        public Job.Progress Stage;

        public bool ToBeRemoved;

        public static Job.CategoryEn[] CategoryOneWorker = new Job.CategoryEn[]{
            Job.CategoryEn.DragMonster,
            Job.CategoryEn.BrewBeer,
            Job.CategoryEn.StoneDig,
            Job.CategoryEn.BuildGimmick,
            Job.CategoryEn.BringLoot};

        /// <summary>
        /// Tiles a worker may head for; the movement fill starts from all of them at distance zero,
        /// and the slow estimate uses the closest one.
        /// </summary>
        public abstract IEnumerable<Tile> PossibleTargetTiles { get; }

        #region Caching of movement costs during a Job PossibleTargetTiles

        /// <summary>
        /// Latest fill for this job; each StartCalculatingMovementData call replaces it with a new
        /// instance instead of reusing it.
        /// </summary>
        protected CalculateMovementData asyncMovementCalculator;

        public virtual IEnumerable<Pos> EvilInterestPositions
        {
            get { return this.PossibleTargetTiles.Select(p => p.Center); }
        }

        /// <summary>
        /// Two jobs are equal only when they have the same runtime type and IsSameJob agrees, so
        /// identity is type plus target.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Exact type match rather than assignability, so IsSameJob implementations may cast
            // obj to their own type without a check.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return IsSameJob(obj);
        }

        /// <summary>
        /// Mixes the runtime type into the target hash; this stays consistent with Equals as long
        /// as GetTargetHashCode agrees with IsSameJob.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetType().GetHashCode() ^ GetTargetHashCode();
        }

        public Job.CalculateMovementData _Editor_GetAsyncMovementCalculator()
        {
            return this.asyncMovementCalculator;
        }

        public void StartCalculatingMovementData()
        {
            // Cancel makes the previous fill stop at its next dequeue. That fill is left
            // unfinished and is no longer referenced here, so IsArrivalCalculated now waits on the
            // new fill.
            if (this.asyncMovementCalculator != null)
            {
                this.asyncMovementCalculator.Cancel = true;
            }
            // The constructor copies the target tiles to an array and looks up their region on the
            // calling thread, before the fill runs on the pool.
            this.asyncMovementCalculator = new CalculateMovementData(PossibleTargetTiles);
            SeltaliaAsync.Evil.ThreadPool.Instance.QueueAsyncExecution(this.asyncMovementCalculator.Run);
        }

        /// <summary>
        /// Finished is set only after Data is complete, so every read of Data is gated on this.
        /// </summary>
        public bool IsArrivalCalculated
        {
            get { return this.asyncMovementCalculator != null && this.asyncMovementCalculator.Finished; }
        }

        /// <summary>
        /// Returns false with float.MaxValue when the fill has not finished; on success the value
        /// is a step count, not a time.
        /// </summary>
        public virtual bool TryGetArrivalTimeFast(Tile fromTile, out float arrivalTime)
        {
            if (this.IsArrivalCalculated)
            {
                arrivalTime = this.GetArrivalTimeFast(fromTile);
                return true;
            }
            arrivalTime = float.MaxValue;
            return false;
        }

        /// <summary>
        /// The fast path converts the fill's step count to time; before the fill finishes, it
        /// computes a path distance instead.
        /// </summary>
        public virtual float GetArrivalTime(WorkerBrain worker)
        {
            if (this.IsArrivalCalculated)
            {
                // The fill counts tile steps; as the slow path, the time is the path length over
                // the maximum speed.
                var mover = worker.Entity.Cmp<Mover>();
                float steps = this.GetArrivalTimeFast(worker.Entity);
                // No mover, zero speed or an unreached tile all give float.MaxValue, which also
                // keeps the division below from dividing by zero.
                if (mover == null || mover.MaxSpeed == 0 || steps == float.MaxValue)
                {
                    return float.MaxValue;
                }
                // Example: 6 steps with MaxSpeed 2 give 3 * Tile.SIZE.
                return steps * Tile.SIZE / mover.MaxSpeed;
            }
            else
            {
                return GetArrivalTimeSlow(worker.Entity, PossibleTargetTiles);
            }
        }

        protected float GetArrivalTimeFast(Entity entity)
        {
            return this.GetArrivalTimeFast(entity.Location.Tile);
        }

        /// <summary>
        /// Looks up the tile's step count in the fill. An undug tile missing from Data gets one
        /// more than the first neighbour in FourNeighbours order that has a value, which need not
        /// be the smallest; for example, neighbours listed with 4 then 3 give 5.
        /// </summary>
        protected float GetArrivalTimeFast(Tile tile)
        {
            int dist;
            if (!asyncMovementCalculator.Data.TryGetValue(tile, out dist))
            {
                var tileField = tile.GetTileField();
                // A dug tile absent from Data returns float.MaxValue directly; only undug tiles
                // borrow a neighbour's value.
                if (!tileField.IsDigged(tile))
                {
                    foreach (var t in tile.FourNeighbours(tileField.internalData))
                    {
                        if (asyncMovementCalculator.Data.TryGetValue(t, out dist))
                        {
                            return dist + 1;
                        }
                    }
                }
                return float.MaxValue;
            }
            return dist;
        }

        #endregion

        /// <summary>
        /// Static and independent of any fill, so it works before or without a
        /// CalculateMovementData run.
        /// </summary>
        public static float GetArrivalTimeSlow(Entity worker, IEnumerable<Tile> possibleTargetTiles)
        {
            // Materialised once, so an empty target list returns before the worker's mover is
            // looked up.
            var tiles = possibleTargetTiles.ToArray();
            if (tiles.Length == 0)
            {
                return float.MaxValue;
            }

            var mover = worker.Cmp<Mover>();
            if (mover == null || mover.MaxSpeed == 0)
            {
                return float.MaxValue;
            }

            // size of the area is unimportant, so just jump to the closest one
            Tile workerTile = worker.Location.Tile;
            // Minimum over all targets, with each DistancePath call using the worker's home-region
            // cost field.
            float pathTime = tiles.Min(p => ServerUtils.DistancePath(worker.Region.CostFieldUnitsInHomeRegion, workerTile, p));
            // A negative or float.MaxValue distance counts as unreachable.
            if (pathTime < 0 || pathTime == float.MaxValue)
            {
                return float.MaxValue;
            }
            return pathTime / mover.MaxSpeed;
        }

        public override string ToString()
        {
            return this.Category.ToString().Beautify() + " at " + string.Join(",", this.PossibleTargetTiles.Select(p => p.ToString()).ToArray());
        }

        public abstract CategoryEn Category { get; }

        public abstract Activity GetActivity(WorkerBrain worker);

        public abstract bool IsSameJob(object obj);

        public abstract int GetTargetHashCode();

        /// <summary>
        /// Paired by index with RejectedWorkerTimeouts; JobActivity.OnPop appends to both together,
        /// with the timeout being AI.Time plus 3.
        /// </summary>
        public List<WorkerBrain> RejectedWorker = new List<WorkerBrain>();
        public List<float> RejectedWorkerTimeouts = new List<float>();

        #region internals

        /// <summary>
        /// One breadth-first fill from a job's goal tiles, run once on a pool thread. The static
        /// Init must have built the shared bitmaps for the goal's region before an instance is
        /// constructed.
        /// </summary>
        public class CalculateMovementData
        {
            /// <summary>
            /// Each ushort covers a 4 by 4 block of tiles, with bit cz * 4 + cx set when that tile
            /// is dug and not blocked by a door; blocks are stored row by row.
            /// </summary>
            private static ushort[][] sharedWalkableData;  // For each region individually, wich tiles are walkable

            private static int[] sharedRowSizes;           // For each region individually, the number of tiles in one row

            // Will be set to true when this list was calculated, or execution was interrupted by Cancel
            public volatile bool Finished;

            // For caller to set to true when UpdateTileField is called and all movement data-objects shall stop their work
            public volatile bool Cancel;

            // Targets where to find 
            private Tile[] goals;
            /// <summary>
            /// Origin of the goal's region; fill coordinates are made relative to it before the
            /// bitmap lookup.
            /// </summary>
            private Tile regionStart;

            // maybe caching local variable for speed
            private ushort[][] walkableData;
            /// <summary>
            /// Only the outer arrays are captured, so Init or DeInit replacing the static fields
            /// does not affect a fill that is already running.
            /// </summary>
            private int[] rowSizes;

            // Writes in here
            public Dictionary<Tile, int> Data = new Dictionary<Tile, int>(TileComparer.Default);

            /// <summary>
            /// Stays -1 when there are no goals or the first goal has no region; Run then finishes
            /// with empty Data.
            /// </summary>
            private int regionIndex = -1;

            public CalculateMovementData(IEnumerable<Tile> goals)
            {
                this.goals = goals == null ? null : goals.ToArray();
                if (this.goals != null && this.goals.Length > 0)
                {

                    // Only the first goal's region is used, so every walkability check runs
                    // against that region's bitmap.
                    var region = Region.GetRegion(this.goals[0]);
                    if (region != null)
                    {
                        regionIndex = RegionShared.TileToRegionIndex(region.Position);
                        regionStart = region.Position;

                        // Checks that Init sized the shared arrays to include this region index.
                        LoggingBase<IComponent>.Assert(regionIndex >= 0 && regionIndex < sharedRowSizes.Length, "Region {0} of goal {1} has not been initialized for job calculation", region, this.goals[0]);
                    }
                }

                walkableData = sharedWalkableData;
                rowSizes = sharedRowSizes;
            }

            /// <summary>
            /// Offsets for the four edge neighbours only, so each step crosses one tile edge.
            /// </summary>
            static Tile[] diffs = new[] { new Tile(1, 0), new Tile(0, 1), new Tile(-1, 0), new Tile(0, -1) };

            /// <summary>
            /// Multi-source breadth-first search: all goals start at 0, and because each step costs
            /// 1 and the queue is FIFO, the first value written to a tile is already its smallest.
            /// The argument is ignored.
            /// </summary>
            public void Run(object dummy)
            {
                #region Timing
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                sw.Start();
                #endregion

                if (regionIndex == -1)
                {
                    // no goals, empty data
                    this.Finished = true;
                    return;
                }

                // Goal tiles are seeded with 0 whether or not they are walkable; a duplicate goal
                // just writes 0 again.
                foreach (var goal in goals)
                {
                    Data[goal] = 0;
                }


                var newborns = new Queue<Tile>(goals);

                while (newborns.Count > 0)
                {
                    // Cancel is polled once per dequeued tile, and returning here leaves Finished
                    // false.
                    if (this.Cancel)
                    {
                        // abort
                        return;
                    }
                    var t = newborns.Dequeue();
                    int val = Data[t];  // Eigener Wert
                    for (int n = 0; n < diffs.Length; n++)
                    {
                        var np = t + diffs[n];
                        // Example: with regionStart (8, 0), tile (13, 2) is checked at local (5,
                        // 2).
                        if (IsWalkable(np.X - regionStart.X, np.Z - regionStart.Z))
                        {
                            int nextVal = val + 1;
                            int oldVal;
                            // Skips tiles that already hold an equal or smaller value, which also
                            // stops them from being enqueued again.
                            if (Data.TryGetValue(np, out oldVal) && oldVal <= nextVal)
                            {
                                continue;
                            }
                            Data[np] = nextVal;
                            newborns.Enqueue(np);
                        }
                    }
                }

                this.Finished = true;

                #region Timing
                PerfMon.Report(PerfCat.JobReachabilityTime, (int)sw.ElapsedMilliseconds);
                #endregion
            }

            /// <summary>
            /// Reads one bit from the block bitmap at coordinates local to regionStart. Example for
            /// a 10 by 6 region (3 blocks per row, 2 rows): local (5, 2) is block 0 * 3 + 1 = 1,
            /// bit 2 * 4 + 1 = 9.
            /// </summary>
            private bool IsWalkable(int x, int z)
            {
                int tx = x / 4;
                int tz = z / 4;

                int nx = rowSizes[regionIndex];

                ushort[] wx = walkableData[regionIndex];

                // x < 0 is tested on its own because integer division truncates toward zero, so x
                // = -3 would otherwise give block column 0.
                if (x < 0 || tx >= nx)
                {
                    return false;
                }

                // The number of block rows is the array length divided by the blocks per row.
                if (z < 0 || tz >= wx.Length / nx)
                {
                    return false;
                }

                // Position in region array, to compare to bits
                int comp = tz * nx + tx;
                ushort tmp = wx[comp];

                // Position in comp variable
                int cx = x % 4;
                int cz = z % 4;
                int ind = cz * 4 + cx;

                return !((tmp & (1 << ind)) == 0);
            }

            private static int MyMax(Region[] regions)
            {
                int max = 0;
                for (int i = 0; i < regions.Length; i++)
                {
                    // Outside regions count as index 0, so they never enlarge the arrays.
                    int k = regions[i].IsOutside ? 0 : regions[i].Index;
                    if (k > max)
                    {
                        max = k;
                    }
                }
                return max;
            }

            /// <summary>
            /// Sizes both shared arrays to the highest inside-region index plus one, then fills
            /// each index. An index with no inside region keeps a null bitmap and a row size of 0.
            /// </summary>
            internal static void Init()
            {
                var regions = World.CmpList<Region>().ToArray();

                sharedRowSizes = new int[MyMax(regions) + 1];
                sharedWalkableData = new ushort[sharedRowSizes.Length][];

                for (int ri = 0; ri < sharedRowSizes.Length; ri++)
                {
                    var r = regions.FirstOrDefault(p => p.Index == ri && !p.IsOutside);
                    InitRegion(r);
                }
            }

            internal static void InitRegion(Region region)
            {
                if (region == null)
                {
                    return; // just leave it invalid
                }

                // build a walkable list 
                var tf = region.TileField;
                LoggingBase<IComponent>.Assert(tf != null, "Inside region without a TileField?");
                if (tf == null)
                {
                    return;
                }
                // Sizes round up to whole 4 by 4 blocks; a 10 by 6 region gives 3 blocks per row
                // and 3 * 2 = 6 blocks.
                int rxc = (region.Size.X + 3) / 4;
                int rl = rxc * ((region.Size.Z + 3) / 4);

                sharedRowSizes[region.Index] = rxc;

                var rw = new ushort[rl];

                // this is redundant in relation to tf.internalData, but we need it as such (tf.internalData is too large for this)
                for (int i = 0; i < rl; i++)
                {
                    // Determine 16 bits for tile dug state 

                    int k = 0;
                    ushort tmp = 0;

                    for (int cz = 0; cz < 4; cz++)
                    {
                        for (int cx = 0; cx < 4; cx++)
                        {
                            // Block i sits at column i % rxc and row i / rxc; bit k advances x
                            // fastest, matching cz * 4 + cx in IsWalkable.
                            var p = region.Position
                                + new Tile(i % rxc * 4 + cx, i / rxc * 4 + cz);

                            // Dug tiles blocked by a door count as not walkable.
                            bool found = (tf.IsDigged(p) && !DoorManager.Instance.IsBlockedByDoor(p));
                            if (found)
                            {
                                tmp = (ushort)(tmp | (1 << k));
                            }
                            k++;
                        }
                    }
                    rw[i] = tmp;

                }

                // Writes into the current outer array, so fills that captured this outer array see
                // the new bitmap.
                sharedWalkableData[region.Index] = rw;
            }

            /// <summary>
            /// Fills that are already running keep the arrays they captured in their constructor.
            /// </summary>
            internal static void DeInit()
            {
                sharedRowSizes = null;
                sharedWalkableData = null;
            }

            #endregion
        }
    }
}
