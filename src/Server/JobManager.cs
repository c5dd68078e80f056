/*
 * Keeps, per job category, a list of work jobs for one dungeon owner, refreshes those lists on two
 * timers, and hands the best job to each worker that asks. Each refresh marks a category's jobs as
 * outdated, runs that category's finder method (bound by reflection in the constructor), lets
 * AddIfUnknown keep equivalent jobs or add new ones, and then drops whatever is still marked.
 * Workers obtain jobs through NextJob, which picks by arrival time and counts assigned workers per
 * category in hasWorker; that count is rebuilt from the lists on each refresh. Cost-field changes
 * trigger a rebuild of movement data for all unfinished jobs on the next frame.
 */
#define DEBUG

namespace Seltalia.Server
{
    using Seltalia.Shared;
    using static Seltalia.Shared.Updater;
    using SeltaliaAsync.Evil;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using UnityEngine;

    /// <summary>
    /// Must be constructed before OnEndCreate, which starts the periodic refreshes; every array
    /// below is indexed by the integer value of Job.CategoryEn, which assumes the enum values run
    /// 0..n-1.
    /// </summary>
    public class JobManager : ManagerComponent<JobManager>, IComponentCreationCallback
    {
        /// <summary>
        /// Persisted switch read by Log; when false, the Log calls still compile but write nothing.
        /// </summary>
        [Persist]
        public bool DebugLog = true;
        /// <summary>
        /// One job list per category, rebuilt empty in the constructor and refilled by the finder
        /// methods; the Fortify list is replaced by a sorted copy, so references to it taken before
        /// a refresh can go stale.
        /// </summary>
        [NonSerialized]
        private List<Job>[] jobs;
        /// <summary>
        /// Finder delegate per category, bound to this instance; UpdateJobsWithCategory calls the
        /// entry for its category.
        /// </summary>
        [NonSerialized]
        private Action[] jobFinderActions;
        /// <summary>
        /// Count of jobs per category that have a worker; reset and recounted by
        /// RemoveFinishedJobsWithCategory, raised when a job is handed out and lowered by
        /// WorkerStoppedDoingJob.
        /// </summary>
        [NonSerialized]
        private int[] hasWorker;
        /// <summary>
        /// Set when a FortifyWallJob is added, so the next Fortify refresh re-sorts that list by
        /// distance from the heart.
        /// </summary>
        [NonSerialized]
        private bool fortifyJobNeedsSorting;
        /// <summary>
        /// Coalesces cost-field dirty notifications so that only one rebuild is queued per frame.
        /// </summary>
        private bool movementDataDirty;

        /// <summary>
        /// Sizes all per-category arrays from the enum and binds one finder per category by naming
        /// convention: category X uses the method "FindX".
        /// </summary>
        public JobManager()
        {
            Job.CategoryEn[] valuesArray = Enum<Job.CategoryEn>.GetValues();
            this.jobs = new List<Job>[valuesArray.Length];
            this.hasWorker = new int[valuesArray.Length];
            this.jobFinderActions = new Action[valuesArray.Length];
            Type type = typeof(JobManager);
            for (int i = 0; i < valuesArray.Length; i++)
            {
                this.jobs[i] = new List<Job>();
                Job.CategoryEn category = (Job.CategoryEn) i;
                // CleanupCurrency has no finder of its own and shares FindBringLoot, which also
                // keeps CleanupCurrency jobs that have a worker.
                if (category == Job.CategoryEn.CleanupCurrency)
                {
                    category = Job.CategoryEn.BringLoot;
                }
                // Searches public and private instance methods, so the finders can stay private.
                MethodInfo method = type.GetMethod("Find" + category, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A missing finder only asserts; its array slot stays null, and refreshing that
                // category would then fail when the delegate is invoked.
                this.Assert(method != null, "Could not find Finder-action 'Find" + ((Job.CategoryEn) i) + "' in JobManager");
                if (method != null)
                {
                    this.jobFinderActions[i] = (Action) Delegate.CreateDelegate(typeof(Action), this, method);
                }
            }
        }

        /// <summary>
        /// Returns the live array rather than a copy, so changes through it affect the manager
        /// directly.
        /// </summary>
        public List<Job>[] _editor_jobs
        {
            get
            {
                return this.jobs;
            }
        }

        /// <summary>
        /// Returns the live counter array, not a copy.
        /// </summary>
        public int[] _editor_hasWorker
        {
            get
            {
                return this.hasWorker;
            }
        }

        /// <summary>
        /// Calls are only compiled where the DEBUG symbol is defined, which the #define at the top
        /// of this file ensures here.
        /// </summary>
        [Conditional("DEBUG")]
        public void Log(string fmt, params object[] args)
        {
            if (this.DebugLog)
            {
                base.Entity.Log(fmt, args);
            }
        }

        /// <summary>
        /// Timers and the dirty callback are registered only for a newly created component, while
        /// the movement-data helper is initialised on every creation, including restored ones.
        /// </summary>
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                // Non-Fortify categories refresh every 1.1 seconds; Fortify uses its own slower
                // 7.9-second timer because its finder scans every dug tile of the home region.
                AI.Updater.AddPeriodicEvent(new Updater.TimedCallback(this.UpdateJobsExceptFortify), 1.1f, null, false);
                AI.Updater.AddPeriodicEvent(new Updater.TimedCallback(this.UpdateFortifyJobs), 7.9f, null, false);
                Region.GetHomeRegion(base.Entity.Owner).CostFieldUnitsInHomeRegion.Dirty.Register0(new Action(this.OnCostFieldDirty));
            }
            Job.CalculateMovementData.Init();
        }

        /// <summary>
        /// Undoes the Init done in OnEndCreate.
        /// </summary>
        public void Dispose()
        {
            Job.CalculateMovementData.DeInit();
        }

        /// <summary>
        /// The rebuild is queued only on the false-to-true transition, so several dirty events in
        /// one frame produce one rebuild.
        /// </summary>
        private void OnCostFieldDirty()
        {
            if (!this.movementDataDirty)
            {
                AI.Updater.AddNextFrame(new Action(this.RebuildMovementData));
            }
            this.movementDataDirty = true;
        }

        /// <summary>
        /// Clears the flag first, so a dirty event raised during the rebuild queues a fresh one;
        /// then reinitialises the home region and restarts movement calculation for every
        /// unfinished job in every category.
        /// </summary>
        private void RebuildMovementData()
        {
            this.movementDataDirty = false;
            Job.CalculateMovementData.InitRegion(Region.GetHomeRegion(base.Entity.Owner));
            for (int i = 0; i < this.jobs.Length; i++)
            {
                foreach (Job job in this.jobs[i])
                {
                    if (job.Stage != Job.Progress.Finished)
                    {
                        job.StartCalculatingMovementData();
                    }
                }
            }
        }

        private void UpdateFortifyJobs(float timeLeft, Updater.TimedEvent timedEvent)
        {
            this.UpdateJobsWithCategory(Job.CategoryEn.Fortify);
        }

        /// <summary>
        /// CleanupCurrency only has its finished jobs removed here and is never swept, since its
        /// jobs are kept or added through the BringLoot finder.
        /// </summary>
        private void UpdateJobsExceptFortify(float timeLeft, Updater.TimedEvent timedEvent)
        {
            this.RemoveFinishedJobsWithCategory(Job.CategoryEn.CleanupCurrency);
            foreach (Job.CategoryEn category in Enum<Job.CategoryEn>.GetValues())
            {
                if ((category != Job.CategoryEn.Fortify) && (category != Job.CategoryEn.CleanupCurrency))
                {
                    this.UpdateJobsWithCategory(category);
                }
            }
        }

        /// <summary>
        /// Mark-and-sweep refresh: every job is marked ToBeRemoved, the finder re-discovers the
        /// current jobs, AddIfUnknown clears the mark on each equivalent job it meets, and jobs
        /// still marked are dropped and lose their worker.
        /// </summary>
        public void UpdateJobsWithCategory(Job.CategoryEn category)
        {
            List<Job> list = this.jobs[(int) category];
            // Runs first so the hasWorker count and rejection timeouts are current and finished
            // jobs are not needlessly marked.
            this.RemoveFinishedJobsWithCategory(category);
            foreach (Job job in list)
            {
                job.ToBeRemoved = true;
            }
            this.jobFinderActions[(int) category]();
            int index = list.Count - 1;
            // Walks backwards so RemoveAt does not shift jobs that have not been checked yet.
            while (index >= 0)
            {
                if (list[index].ToBeRemoved)
                {
                    this.Log("Remove outdated job: {0}", new object[] { list[index] });
                    list[index].ResponsibleWorker = null;
                    list.RemoveAt(index);
                }
                index--;
            }
            // Sorting waits until a DungeonHeart exists for this owner; until then the flag stays
            // set and the sort is retried on the next Fortify refresh.
            if ((category == Job.CategoryEn.Fortify) && this.fortifyJobNeedsSorting)
            {
                DungeonHeart instance = DungeonHeart.GetInstance(base.Entity.Owner);
                if (instance != null)
                {
                    // Each Fortify entry is cast to FortifyWallJob for the key, so that list must
                    // contain only that type; the sorted copy replaces the list, giving
                    // GiveFortifyWallJob its nearest-to-heart order.
                    this.jobs[(int) Job.CategoryEn.Fortify] = (from j in this.jobs[(int) Job.CategoryEn.Fortify]
                                    orderby ((FortifyWallJob) j).DistanceFromHeart
                                    select j).ToList<Job>();
                    this.fortifyJobNeedsSorting = false;
                }
            }
        }

        /// <summary>
        /// Resets the worker count for the category and recounts it while removing finished jobs,
        /// which keeps hasWorker correct even when WorkerStoppedDoingJob was not called.
        /// </summary>
        private void RemoveFinishedJobsWithCategory(Job.CategoryEn category)
        {
            List<Job> list = this.jobs[(int) category];
            this.hasWorker[(int) category] = 0;
            // Iterates backwards because finished jobs are removed in place.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                switch (list[i].Stage)
                {
                    default:
                        // RejectedWorker and RejectedWorkerTimeouts are parallel lists and must
                        // always be removed at the same index; a worker whose timeout has passed
                        // may be offered the job again.
                        for (int j = list[i].RejectedWorker.Count - 1; j >= 0; j--)
                        {
                            if (AI.Time > list[i].RejectedWorkerTimeouts[j])
                            {
                                list[i].RejectedWorker.RemoveAt(j);
                                list[i].RejectedWorkerTimeouts.RemoveAt(j);
                            }
                        }
                        if (list[i].ResponsibleWorker.IsValid())
                        {
                            this.hasWorker[(int) category]++;
                        }
                        break;

                    case Job.Progress.Finished:
                        this.Log("Remove finished job: {0}", new object[] { list[i] });
                        list.RemoveAt(i);
                        break;
                }
            }
        }

        /// <summary>
        /// A neighbour qualifies only when it is a Wall, Water or Lava tile, the tile is not in a
        /// room forbidding fortify jobs, the neighbour is not marked for digging (dm may be null)
        /// and the wall lacks the tier flag; for tier 2 the flag tested is 1 &lt;&lt; 2 = 4.
        /// </summary>
        public static bool CanFortify(TileFieldAccess tf, DigManager dm, Tile tile, Tile neighbour, int tier)
        {
            switch (tf.GetWallType(neighbour))
            {
                case WallType.Wall:
                case WallType.Water:
                case WallType.Lava:
                {
                    NoRoomAllowed room = Room.Get<NoRoomAllowed>(tile);
                    if ((room != null) && room.NoFortifyJobsAllowed)
                    {
                        return false;
                    }
                    if ((dm != null) && dm.IsMarkedForDigging(neighbour))
                    {
                        return false;
                    }
                    return !tf.IsWallUpgraded(tile, neighbour, (WallTier) (1 << tier));
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the job was added; when an equivalent job already exists, the
        /// existing one is kept, its removal mark is cleared and the passed job is discarded.
        /// </summary>
        public bool AddIfUnknown(Job job)
        {
            if (job == null)
            {
                return false;
            }
            Job knownEquivalentJob = this.GetKnownEquivalentJob(job);
            if (knownEquivalentJob == null)
            {
                this.jobs[(int) job.Category].Add(job);
                // Starts movement calculation right away, so arrival times can become available
                // before any worker asks.
                job.StartCalculatingMovementData();
                if (job.Category != Job.CategoryEn.Fortify)
                {
                    this.Log("Found new job: {0} ({1})", new object[] { job.Category, job });
                }
                if (job is FortifyWallJob)
                {
                    this.fortifyJobNeedsSorting = true;
                }
                return true;
            }
            knownEquivalentJob.ToBeRemoved = false;
            return false;
        }

        /// <summary>
        /// True when any non-full storage tile of the manager is reachable from the entity; false
        /// for a manager with no storage tiles.
        /// </summary>
        private bool CanReachCurrencyTile(CurrencyManagerBase manager, Entity e)
        {
            foreach (Tile tile in manager.AllStorageTiles)
            {
                if (!manager.IsTileFull(tile) && e.IsReachable(tile.Center))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entities without a region all share the key -1, so they are counted together in the
        /// per-area dictionaries.
        /// </summary>
        private int GetReachabilityId(Entity e)
        {
            Region region = e.Region;
            return ((region == null) ? -1 : FlowFieldManager.Instance.GetReachabilityId(region.CostFieldUnitsInHomeRegion, e.Location.Position));
        }

        /// <summary>
        /// Matches free hospital beds with dying units per reachability area, so a drag job exists
        /// only where a bed can actually be reached.
        /// </summary>
        private void FindDragMonster()
        {
            if (!HealingBrain.NoFreeBed(base.Entity.Owner))
            {
                // Maps each reachability id to its free beds: beds with no healing worker and no
                // patient at health 1 or below.
                Dictionary<int, int> dictionary = new Dictionary<int, int>();
                foreach (HospitalBed bed in World.CmpList<HospitalBed>())
                {
                    if ((bed.HealingWorker == null) && !bed.GetPatients().Any<Entity>(b => b.Combat.Health <= 1f))
                    {
                        int freeBeds;
                        int reachabilityId = this.GetReachabilityId(bed.Entity);
                        dictionary.TryGetValue(reachabilityId, out freeBeds);
                        dictionary[reachabilityId] = freeBeds + 1;
                    }
                }
                // Existing drag jobs with a valid worker use up a bed in their target's area;
                // example: an area with one free bed and two such jobs keeps the first (count 1 to
                // 0) and leaves the second marked (count 0 to -1).
                foreach (DragMonsterJob job in this.jobs[(int) Job.CategoryEn.DragMonster])
                {
                    if (job.ResponsibleWorker.IsValid())
                    {
                        if (!this.PreventCreateDragMonsterJob(job.Target.IsValid() ? job.Target.Entity : null))
                        {
                            int freeBeds;
                            int key = this.GetReachabilityId(job.Target.Entity);
                            dictionary.TryGetValue(key, out freeBeds);
                            if (freeBeds > 0)
                            {
                                job.ToBeRemoved = false;
                            }
                            dictionary[key] = freeBeds - 1;
                        }
                    }
                }
                // New jobs are created only for the owner's own dying units with a HealingBrain,
                // located in a region of the same owner, out of combat, and in an area with a free
                // bed; the bed count is not lowered here.
                foreach (NeedsHealingWhenKilled killed in NeedsHealingWhenKilled.DyingUnits)
                {
                    int freeBeds;
                    dictionary.TryGetValue(this.GetReachabilityId(killed.Entity), out freeBeds);
                    if (freeBeds > 0)
                    {
                        if (!this.PreventCreateDragMonsterJob(killed.Entity) && (base.Entity.Owner == killed.Entity.Region.Entity.Owner))
                        {
                            Brain brain = killed.Entity.Cmp<Brain>();
                            if ((killed.Entity.Owner == base.Entity.Owner) && (brain != null) && brain.Entity.Has<HealingBrain>())
                            {
                                this.AddIfUnknown(DragMonsterJob.Create(killed.Entity));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for an invalid entity, for one without a CloseCombatTracker, or while any
        /// living combatant of another owner is still affected, i.e. it blocks dragging during a
        /// fight.
        /// </summary>
        private bool PreventCreateDragMonsterJob(Entity entity)
        {
            if (!entity.IsValid())
            {
                return true;
            }
            CloseCombatTracker tracker = entity.Cmp<CloseCombatTracker>();
            return ((tracker == null) || tracker.AllAffected.Any<Combat>(co => co.Alive && (entity.Owner != co.Entity.Owner)));
        }

        /// <summary>
        /// Creates at most one heal job per bed: the patient loop stops at the first patient
        /// needing a worker.
        /// </summary>
        private void FindHealMonster()
        {
            foreach (HospitalBed bed in World.CmpList<HospitalBed>(base.Entity.Owner))
            {
                bool needsWorker = false;
                foreach (Entity entity in bed.GetPatients())
                {
                    HealingBrain brain = entity.Cmp<HealingBrain>();
                    if ((brain != null) && brain.NeedsWorkerToHeal)
                    {
                        needsWorker = true;
                        break;
                    }
                }
                if (needsWorker)
                {
                    this.AddIfUnknown(HealMonsterJob.Create(bed));
                }
            }
        }

        /// <summary>
        /// One job per pair of diggable tile and dug four-neighbour: Wall, Water and Lava tiles are
        /// skipped, GoldWall yields a GoldDigJob filed under StoneDig, and every other type yields
        /// a DigJob.
        /// </summary>
        private void FindStoneDig()
        {
            DigManager manager = base.Entity.Cmp<DigManager>();
            if (manager != null)
            {
                foreach (Tile tile in manager.GetDiggableTiles())
                {
                    TileFieldAccess tileField = Region.GetRegion(tile).TileField;
                    switch (tileField.GetWallType(tile))
                    {
                        case WallType.Wall:
                        case WallType.Water:
                        case WallType.Lava:
                        {
                            continue;
                        }
                        case WallType.GoldWall:
                        {
                            foreach (Tile diggedTile in tile.FourNeighbours())
                            {
                                if (tileField.IsDigged(diggedTile))
                                {
                                    this.AddIfUnknown(GoldDigJob.Create(tile, diggedTile, Job.CategoryEn.StoneDig));
                                }
                            }
                            continue;
                        }
                    }
                    foreach (Tile neighbour in tile.FourNeighbours())
                    {
                        if (tileField.IsDigged(neighbour))
                        {
                            this.AddIfUnknown(DigJob.Create(tile, neighbour));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One fill job per tile the FillManager reports; nothing happens without a FillManager.
        /// </summary>
        private void FindStoneFill()
        {
            FillManager manager = base.Entity.Cmp<FillManager>();
            if (manager != null)
            {
                foreach (Tile tile in manager.GetPossibleJobs())
                {
                    this.AddIfUnknown(FillTileJob.Create(tile));
                }
            }
        }

        /// <summary>
        /// Two passes for one currency manager: loot whose manager type matches and that can reach
        /// a free storage tile gets a BringLootJob, and every unusable currency tile still holding
        /// currency gets a job to carry it back into a room.
        /// </summary>
        private void FindBringLootFor(CurrencyManagerBase manager)
        {
            if ((manager != null) && !manager.IsFull)
            {
                foreach (Loot loot in World.CmpList<Loot>(base.Entity.Owner))
                {
                    // Matches on the runtime type of the manager, so loot is routed only to the
                    // manager whose exact type it names.
                    if (loot.ResourceManagerType == manager.GetType())
                    {
                        BringLootJob job = BringLootJob.Create(loot);
                        if (job == null)
                        {
                            continue;
                        }
                        if (!this.CanReachCurrencyTile(manager, loot.Entity))
                        {
                            continue;
                        }
                        this.AddIfUnknown(job);
                    }
                }
                // Built lazily and at most once per call, and only for the WorkshopManager; it
                // holds tiles blocked by built or dead gimmicks, whose currency is not collected.
                HashSet<Tile> unpassableOccupiedTiles = null;
                foreach (Tile tile in manager.AllUnusableCurrencyTiles)
                {
                    float available = manager.GetAvailable(tile);
                    if (available > 0f)
                    {
                        if (manager is WorkshopManager)
                        {
                            if (unpassableOccupiedTiles == null)
                            {
                                unpassableOccupiedTiles = new HashSet<Tile>(TileComparer.Default);
                                foreach (Gimmick gimmick in World.CmpList<Gimmick>(base.Entity.Owner))
                                {
                                    if (!gimmick.IsHologram || !Combat.IsAlive(gimmick.Entity))
                                    {
                                        unpassableOccupiedTiles.Add(gimmick.Entity.Location.Tile);
                                    }
                                }
                            }
                            if (unpassableOccupiedTiles.Contains(tile))
                            {
                                continue;
                            }
                        }
                        this.AddIfUnknown(BringCurrencyBackToRoomJob.Create(tile, manager));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps CleanupCurrency jobs that already have a worker, then runs the loot search for
        /// each of the four currency managers; a missing or full manager is skipped inside
        /// FindBringLootFor.
        /// </summary>
        private void FindBringLoot()
        {
            foreach (Job job in this.jobs[(int) Job.CategoryEn.CleanupCurrency])
            {
                if (job.ResponsibleWorker != null)
                {
                    job.ToBeRemoved = false;
                }
            }
            this.FindBringLootFor(base.Entity.Cmp<TreasureManager>());
            this.FindBringLootFor(base.Entity.Cmp<BeerManager>());
            this.FindBringLootFor(base.Entity.Cmp<WorkshopManager>());
            this.FindBringLootFor(base.Entity.Cmp<SpellManager>());
        }

        /// <summary>
        /// Adds one brew job per workstation of each non-full brewery, then a cleaning job per
        /// resting place; that second list is requested without the owner argument used in the
        /// other queries.
        /// </summary>
        private void FindBrewBeer()
        {
            foreach (Brewery brewery in World.CmpList<Brewery>(base.Entity.Owner))
            {
                if (!brewery.IsFull)
                {
                    foreach (Workstation workstation in brewery.Entity.Cmp<RoomCollection>().Workstations)
                    {
                        this.AddIfUnknown(BrewJob.Create(brewery, workstation));
                    }
                }
            }
            foreach (RestingPlace place in World.CmpList<RestingPlace>())
            {
                this.AddIfUnknown(CleanRestingPlaceJob.Create(place));
            }
        }

        /// <summary>
        /// Holograms and killed gimmicks marked for rebuild get a build job only when they sit in
        /// their owner's home region; anywhere else is reported through Fail instead.
        /// </summary>
        private void FindBuildGimmick()
        {
            foreach (Gimmick gimmick in World.CmpList<Gimmick>(base.Entity.Owner))
            {
                if (!gimmick.IsHologram)
                {
                    continue;
                }
                Region region = gimmick.Entity.Region;
                if ((region != null) && (region == Region.GetHomeRegion(gimmick.Entity.Owner)))
                {
                    this.AddIfUnknown(BuildGimmickJob.Create(gimmick));
                    continue;
                }
                this.Fail("Found Hologram {0} outside its home region {1}", new object[] { gimmick, region });
            }
            // Rebuild entries are filtered to valid entities of this owner; a valid entity without
            // a Gimmick component is skipped silently.
            foreach (Entity entity in RebuildWhenKilled.GimmicksToRebuild)
            {
                if (!entity.IsValid())
                {
                    continue;
                }
                if (entity.Owner != base.Entity.Owner)
                {
                    continue;
                }
                Region entityRegion = entity.Region;
                if ((entityRegion != null) && (entityRegion == Region.GetHomeRegion(entity.Owner)))
                {
                    Gimmick brokenGimmick = entity.Cmp<Gimmick>();
                    if (brokenGimmick != null)
                    {
                        this.AddIfUnknown(BuildGimmickJob.Create(brokenGimmick));
                    }
                    continue;
                }
                this.Fail("Found broken gimmick with RebuildWhenKilled {0} outside its home region {1}", new object[] { entity, entityRegion });
            }
        }

        /// <summary>
        /// Requires both a DigManager and a non-full TreasureManager, and only creates a gold job
        /// for a dug neighbour from which a non-full treasury or a royal treasury is reachable, so
        /// mined gold has somewhere to go.
        /// </summary>
        private void FindGoldDig()
        {
            DigManager manager = base.Entity.Cmp<DigManager>();
            if (manager != null)
            {
                TreasureManager treasureManager = base.Entity.Cmp<TreasureManager>();
                if ((treasureManager != null) && !treasureManager.IsFull)
                {
                    foreach (Tile tile in manager.GetDiggableTiles())
                    {
                        TileFieldAccess tileField = Region.GetRegion(tile).TileField;
                        if ((tileField.GetWallType(tile) == WallType.GoldWall) || (tileField.GetWallType(tile) == WallType.Gold))
                        {
                            foreach (Tile neighbour in tile.FourNeighbours())
                            {
                                if (tileField.IsDigged(neighbour))
                                {
                                    bool treasuryReachable = false;
                                    // The treasury scan repeats for every qualifying neighbour and
                                    // stops at the first reachable non-full treasury.
                                    foreach (Treasury treasury in World.CmpList<Treasury>(base.Entity.Owner))
                                    {
                                        if (!treasury.IsFull && base.Entity.IsReachable(treasury.Entity.Area.SampleTile.Center, neighbour.Center))
                                        {
                                            treasuryReachable = true;
                                            break;
                                        }
                                    }
                                    if (!treasuryReachable && treasureManager.IsNonFullRoyalTreasuryReachable(base.Entity, neighbour.Center))
                                    {
                                        treasuryReachable = true;
                                    }
                                    if (treasuryReachable)
                                    {
                                        this.AddIfUnknown(GoldDigJob.Create(tile, neighbour, Job.CategoryEn.GoldDig));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans every dug tile of the home region and creates a fortify job for each neighbour
        /// wall that passes CanFortify at the current throne-room tier; nothing is found without a
        /// throne room, home region or tile field.
        /// </summary>
        private void FindFortify()
        {
            DigManager manager = base.Entity.GetManager<DigManager>();
            ThroneRoom room = World.CmpList<ThroneRoom>(base.Entity.Owner).FirstOrDefault<ThroneRoom>();
            if (room != null)
            {
                int tier = room.Tier;
                Region homeRegion = Region.GetHomeRegion(base.Entity.Owner);
                if (homeRegion != null)
                {
                    TileFieldAccess tileField = homeRegion.TileField;
                    if (tileField != null)
                    {
                        foreach (Tile tile in tileField.all)
                        {
                            if (tileField.IsDigged(tile))
                            {
                                foreach (Tile neighbour in tile.FourNeighbours())
                                {
                                    if (CanFortify(tileField, manager, tile, neighbour, tier))
                                    {
                                        this.AddIfUnknown(FortifyWallJob.Create(neighbour, tile, base.Entity.Owner));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search in the job's category that relies on Job.Equals to decide whether two jobs
        /// are the same work.
        /// </summary>
        private Job GetKnownEquivalentJob(Job job)
        {
            foreach (Job knownJob in this.jobs[(int) job.Category])
            {
                if (job.Equals(knownJob))
                {
                    return knownJob;
                }
            }
            return null;
        }

        /// <summary>
        /// Workers outside the dungeon get nothing; a worker that still owns its current job gets
        /// it back; otherwise the chosen job is reassigned to this worker, which can take it from a
        /// previous worker who would arrive later.
        /// </summary>
        public Job NextJob(WorkerBrain worker)
        {
            if ((worker == null) || ((worker.GetRegion() == null) || worker.GetRegion().IsOutside))
            {
                this.Log("not giving job to worker outside the Dungeon", new object[0]);
                return null;
            }
            if ((worker.Data != null) && (worker.Data.ResponsibleWorker == worker.Entity))
            {
                this.Log("Give job to worker that he already has", new object[0]);
                return worker.Data;
            }
            Job job = this.GiveMeJobNoQuestions(worker);
            if (job != null)
            {
                job.ResponsibleWorker = worker.Entity;
                this.Log("Assigning new job {0} to {1}", new object[] { job, worker });
            }
            return job;
        }

        public List<Job> GetFortifyWallJobs()
        {
            return this.jobs[(int) Job.CategoryEn.Fortify];
        }

        /// <summary>
        /// Picks the reachable fortify job with the earliest arrival for this worker, skipping jobs
        /// whose current worker arrives no later; unlike NextJob it neither assigns the job nor
        /// touches hasWorker.
        /// </summary>
        public FortifyWallJob GiveFortifyWallJob(Entity worker)
        {
            FortifyWallJob job = null;
            float bestTime = float.MaxValue;
            // The foreach casts each entry to FortifyWallJob, so any other job type in this list
            // would throw.
            foreach (FortifyWallJob candidate in this.jobs[(int) Job.CategoryEn.Fortify])
            {
                if ((candidate.Stage != Job.Progress.Working) && (candidate.Stage != Job.Progress.Finished))
                {
                    float arrivalTime = candidate.GetArrivalTime(worker);
                    if (arrivalTime != float.MaxValue)
                    {
                        if (candidate.ResponsibleWorker != null)
                        {
                            float responsibleArrivalTime = candidate.GetArrivalTime(candidate.ResponsibleWorker);
                            if (responsibleArrivalTime <= arrivalTime)
                            {
                                continue;
                            }
                        }
                        if (arrivalTime < bestTime)
                        {
                            job = candidate;
                            bestTime = arrivalTime;
                        }
                    }
                }
            }
            return job;
        }

        /// <summary>
        /// Tries categories in three steps: the worker's evil-interest category while it is active,
        /// then each single-worker category that has no worker yet, then all remaining categories
        /// except Fortify; the first job found is counted in hasWorker and returned.
        /// </summary>
        public Job GiveMeJobNoQuestions(WorkerBrain worker)
        {
            // Bit mask of categories that already returned no job, so they are not searched again;
            // it needs category values below 32, since C# masks an int shift count to five bits.
            int triedCategories = 0;
            if (worker.EvilInterestCategoryUntil >= AI.Time)
            {
                // This step passes no cache, so currency jobs are not filtered by free storage
                // here.
                Job bestJobForCurrentWorker = this.GetBestJobForCurrentWorker(worker, worker.EvilInterestCategory);
                int interestMask = 1 << ((int) worker.EvilInterestCategory);
                if (bestJobForCurrentWorker != null)
                {
                    this.hasWorker[(int) worker.EvilInterestCategory]++;
                    return bestJobForCurrentWorker;
                }
                triedCategories |= interestMask;
            }
            // The query is deferred, so the cache reads the job lists only when GetStorage first
            // needs a manager.
            CurrencyOnTheWayCache cache = new CurrencyOnTheWayCache(this.jobs.SelectMany(j => j.OfType<IJobWithCurrencyManager>()));
            foreach (Job.CategoryEn category in Job.CategoryOneWorker)
            {
                int categoryMask = 1 << ((int) category);
                if ((triedCategories & categoryMask) == 0)
                {
                    if (this.hasWorker[(int) category] > 0)
                    {
                        // A single-worker category skipped because it already has a worker is not
                        // added to the mask, so the last step may still return one of its jobs.
                        continue;
                    }
                    Job job = this.GetBestJobForCurrentWorker(worker, category, cache);
                    if (job != null)
                    {
                        this.hasWorker[(int) category]++;
                        return job;
                    }
                    triedCategories |= categoryMask;
                }
            }
            foreach (Job.CategoryEn category in Enum<Job.CategoryEn>.GetValues())
            {
                int categoryMask = 1 << ((int) category);
                if ((triedCategories & categoryMask) == 0)
                {
                    if (category == Job.CategoryEn.Fortify)
                    {
                        continue;
                    }
                    Job job = this.GetBestJobForCurrentWorker(worker, category, cache);
                    if (job != null)
                    {
                        this.hasWorker[(int) category]++;
                        return job;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Undoes the hasWorker increment from GiveMeJobNoQuestions; the next refresh recounts from
        /// the lists anyway.
        /// </summary>
        public void WorkerStoppedDoingJob(Job job)
        {
            if (job != null)
            {
                this.hasWorker[(int) job.Category]--;
            }
        }

        private Job GetBestJobForCurrentWorker(WorkerBrain worker, Job.CategoryEn category)
        {
            return this.GetBestJobForCurrentWorker(worker, category, null);
        }

        /// <summary>
        /// Returns the candidate with the earliest arrival for this worker among jobs that are
        /// neither working nor finished and have not rejected the worker, after the storage and
        /// build-material checks below; unreachable candidates reject the worker for a while.
        /// </summary>
        private Job GetBestJobForCurrentWorker(WorkerBrain worker, Job.CategoryEn category, CurrencyOnTheWayCache cache)
        {
            if (worker.ForbiddenJobCategories.Contains(category))
            {
                return null;
            }
            Job job = null;
            float bestTime = float.MaxValue;
            Dictionary<int, float> dictionary = null;
            foreach (Job candidate in this.jobs[(int) category])
            {
                if ((candidate.Stage != Job.Progress.Working) && ((candidate.Stage != Job.Progress.Finished) && !candidate.RejectedWorker.Contains(worker)))
                {
                    if (cache != null)
                    {
                        IJobWithCurrencyManager currencyJob = candidate as IJobWithCurrencyManager;
                        if (currencyJob != null)
                        {
                            // With a cache, a currency job is skipped when no free storage is left
                            // in the worker's reachability area after subtracting currency already
                            // on the way.
                            float storage = cache.GetStorage(worker.Entity, currencyJob.Manager);
                            if (storage <= 0f)
                            {
                                continue;
                            }
                        }
                    }
                    BuildGimmickJob buildJob = candidate as BuildGimmickJob;
                    if (buildJob != null)
                    {
                        // Build jobs without a computed arrival yet are skipped rather than
                        // rejected, so they can be offered later.
                        if (!buildJob.IsArrivalCalculated)
                        {
                            continue;
                        }
                        ICostField costField = worker.Entity.GetCostField();
                        // Workshop currency per reachability area, built once per call on the
                        // first build job; example: piles holding 30 and 20 in one area give 50,
                        // enough for a job costing 40.
                        if (dictionary == null)
                        {
                            dictionary = new Dictionary<int, float>();
                            List<Pos> list = new List<Pos>();
                            WorkshopManager workshopManager = worker.Entity.GetManager<WorkshopManager>();
                            workshopManager.GetAllPilesWithCurrency(list, null);
                            foreach (Pos pos in list)
                            {
                                int reachabilityId = FlowFieldManager.Instance.GetReachabilityId(costField, pos);
                                float available;
                                dictionary.TryGetValue(reachabilityId, out available);
                                dictionary[reachabilityId] = available + workshopManager.GetAvailable(pos.ToTile());
                            }
                        }
                        int key = FlowFieldManager.Instance.GetReachabilityId(costField, buildJob.Tile.Center);
                        float availableAtTarget;
                        if (!dictionary.TryGetValue(key, out availableAtTarget) || (availableAtTarget < buildJob.Cost))
                        {
                            continue;
                        }
                    }
                    float arrivalTime = candidate.GetArrivalTime(worker);
                    if (arrivalTime == float.MaxValue)
                    {
                        // The worker is barred from this job until the random time: 900 to 1800
                        // seconds for Fortify, 10 to 15 seconds otherwise;
                        // RemoveFinishedJobsWithCategory lifts the bar once AI.Time passes it.
                        float rejectUntil = AI.Time + ((candidate.Category == Job.CategoryEn.Fortify) ? RandomUtil.NextFloat(900f, 1800f) : RandomUtil.NextFloat(10f, 15f));
                        this.Log("Reject {0} until {1} because {2} could not reach job target", new object[] { candidate, rejectUntil, worker });
                        candidate.RejectedWorker.Add(worker);
                        candidate.RejectedWorkerTimeouts.Add(rejectUntil);
                        continue;
                    }
                    if (candidate.ResponsibleWorker != null)
                    {
                        // Another worker keeps the job when it arrives no later; a
                        // ResponsibleWorker without a WorkerBrain gives a null argument here.
                        float responsibleArrivalTime = candidate.GetArrivalTime(candidate.ResponsibleWorker.Cmp<WorkerBrain>());
                        if (responsibleArrivalTime <= arrivalTime)
                        {
                            continue;
                        }
                    }
                    if (arrivalTime < bestTime)
                    {
                        job = candidate;
                        bestTime = arrivalTime;
                    }
                }
            }
            return job;
        }

        /// <summary>
        /// Finds the nearest non-working, non-finished, non-Fortify job with an interest position
        /// within EvilInterestDistance; comparing squared distances avoids square roots, e.g. a
        /// distance of 5 allows 25, and a point 3 by 4 away (25) still qualifies.
        /// </summary>
        public Pair<Job, float> GetEvilInterestJob(WorkerBrain worker)
        {
            float bestDistanceSq = float.MaxValue;
            Job bestJob = null;
            foreach (Job.CategoryEn category in Enum<Job.CategoryEn>.GetValues())
            {
                if (category != Job.CategoryEn.Fortify)
                {
                    foreach (Job job in this.jobs[(int) category])
                    {
                        if (job.Stage != Job.Progress.Finished)
                        {
                            if (job.Stage == Job.Progress.Working)
                            {
                                continue;
                            }
                            Pos position = worker.Entity.Location.Position;
                            float maxDistanceSq = Constants.Instance.EvilInterestDistance * Constants.Instance.EvilInterestDistance;
                            foreach (Pos pos in job.EvilInterestPositions)
                            {
                                float distanceSq = pos.DistanceSq(position);
                                if (distanceSq <= maxDistanceSq)
                                {
                                    if (distanceSq < bestDistanceSq)
                                    {
                                        bestDistanceSq = distanceSq;
                                        bestJob = job;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // With no job in range the result is a null job and float.MaxValue.
            return Pair.Create<Job, float>(bestJob, bestDistanceSq);
        }

        /// <summary>
        /// Per call of GiveMeJobNoQuestions, caches free storage for each currency manager per
        /// reachability area, minus currency that jobs are already carrying there.
        /// </summary>
        private class CurrencyOnTheWayCache
        {
            private IEnumerable<IJobWithCurrencyManager> jobs;
            private Dictionary<CurrencyManagerBase, Dictionary<int, float>> storage = new Dictionary<CurrencyManagerBase, Dictionary<int, float>>();

            public CurrencyOnTheWayCache(IEnumerable<IJobWithCurrencyManager> jobs)
            {
                this.jobs = jobs;
            }

            /// <summary>
            /// Fills a manager's dictionary on first use, using the cost field of the entity passed
            /// that time, and then returns the value for the entity's own area, or 0 when the area
            /// has no storage.
            /// </summary>
            public float GetStorage(Entity entity, CurrencyManagerBase manager)
            {
                ICostField costField = entity.GetCostField();
                Dictionary<int, float> dictionary;
                if (!this.storage.TryGetValue(manager, out dictionary))
                {
                    dictionary = new Dictionary<int, float>();
                    this.storage.Add(manager, dictionary);
                    foreach (Tile tile in manager.AllStorageTiles)
                    {
                        int reachabilityId = FlowFieldManager.Instance.GetReachabilityId(costField, tile.Center);
                        float freeSpace;
                        dictionary.TryGetValue(reachabilityId, out freeSpace);
                        // Free space per area is the sum of maximum minus current storage;
                        // example: tiles with capacity 100 holding 60 and 90 give 50.
                        dictionary[reachabilityId] = (freeSpace + manager.GetMaxStorage(tile)) - manager.Get(tile);
                    }
                    foreach (IJobWithCurrencyManager currencyJob in this.jobs)
                    {
                        if (currencyJob.Manager == manager)
                        {
                            if (!currencyJob.IsOnTheWay)
                            {
                                continue;
                            }
                            if (currencyJob.Amount <= 0f)
                            {
                                continue;
                            }
                            Tile targetTile = currencyJob.TargetTile;
                            if (targetTile == Tile.Invalid)
                            {
                                continue;
                            }
                            int key = FlowFieldManager.Instance.GetReachabilityId(costField, targetTile.Center);
                            float freeSpace;
                            dictionary.TryGetValue(key, out freeSpace);
                            // Clamped at zero after each job: continuing the example, a job
                            // carrying 30 leaves 20 and a second carrying 40 leaves 0, not -20.
                            dictionary[key] = Math.Max(0f, freeSpace - currencyJob.Amount);
                        }
                    }
                }
                int id = FlowFieldManager.Instance.GetReachabilityId(costField, entity.Location.Position);
                float result;
                dictionary.TryGetValue(id, out result);
                return result;
            }
        }
    }
}
