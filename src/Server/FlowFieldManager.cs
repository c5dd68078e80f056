using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;
using System;
using Seltalia.Shared;

namespace Seltalia.Server {
    /// <summary>
    /// Manages <see cref="FlowField"/>s intelligently.<para/>
    /// <see cref="NavGoalsCompareHelper"/>, <see cref="ICostField"/> and the instigating entity are used to
    /// find out if we can reuse a FlowField.<para/>
    /// A flowfield is released after all instigators released it using <see cref="Release"/>. This happens because
    /// it's common that one struct generates a seperate FlowField for wayfinding to it. If we would not
    /// share it across them we would need way more FlowFields. Also building a flowfield takes lots of time
    /// thus this is advisable.<para/>
    /// If a ICostField is "dirty" all FlowFields using it are also dirty and need to be rebuild. That's
    /// what this class does for you.
    /// </summary>
    public class FlowFieldManager : IComponent, IValidatableObject, IUpdate {
        #region Validate Object Stuff
        public Entity Entity { get; private set; }
        #endregion
        #region Inner Types
        /// <summary>
        /// Order is significant. Shedule keeps sheduled sorted ascending by this value and Update
        /// takes from the end, so Moving starts before PrepareMove, which starts before JustInCase.
        /// </summary>
        public enum Priority { JustInCase, PrepareMove, Moving }
        /// <summary>
        /// One shared FlowField and everyone who claimed it. Users and UserPriorities are parallel
        /// lists: index i of one belongs to index i of the other, so they must always be added to
        /// and removed from together.
        /// </summary>
        public class EntryValue {
            public FlowField Field;
            public List<Entity> Users = new List<Entity>();
            public List<Priority> UserPriorities = new List<Priority>();

            public EntryValue() {
            }
            public EntryValue(FlowField field, Entity user, Priority priority) {
                Field = field;
                AddUser(user, priority);
            }

            public void AddUser(Entity user, Priority priority) {
                Users.Add(user);
                UserPriorities.Add(priority);
            }
        }

        /// <summary>
        /// Two claims with the same goal set on the same cost field produce equal keys and so share
        /// one FlowField.
        /// </summary>
        public struct EntryKey {
            public NavGoalsCompareHelper Goals;
            public ICostField CostField;
        }
        #endregion
        private static FlowFieldManager instance;
        public static FlowFieldManager Instance {
            get {
                // Re-resolves the component from the world entity whenever the cached instance is
                // no longer valid.
                return instance.IsValid() ? instance : (instance = ((WorldImpl)World.Instance).Entity.Cmp<FlowFieldManager>());
            }
        }
        public static int totalRefCounts {
            get {
                // Counts cached fields, not users. It is zero until Instance has been used.
                return instance == null ? 0 : instance.fields.Count;
            }
        }

        Dictionary<EntryKey, EntryValue> fields = new Dictionary<EntryKey, EntryValue>();
        List<Pair<FlowField, Priority>> sheduled = new List<Pair<FlowField, Priority>>();
        /// <summary>
        /// pending and pendingBuilder are parallel: pendingBuilder[i] builds pending[i], so every
        /// insert, removal and replacement must keep their indices aligned.
        /// </summary>
        List<FlowField> pending = new List<FlowField>();
        List<FlowField.AsyncBuildData> pendingBuilder = new List<FlowField.AsyncBuildData>();

        [Persist]
        private HashSet<ICostField> reachabilityRegistered = new HashSet<ICostField>();
        [NonSerialized]
        private Dictionary<ICostField, ReachabilityField> reachabilityCache = new Dictionary<ICostField, ReachabilityField>();

        void IUpdate.Update() {
            // Finished builds are collected first so their freed slots let queued fields start in
            // the loop below.
            pending.RemoveAll(FlowFieldIsReady, pendingBuilder);
            // Takes the highest-priority entry from the end and stops at the first one that still
            // has to wait, leaving it and everything before it queued.
            while (sheduled.Count > 0 && !ShouldCalculateLater(sheduled[sheduled.Count - 1].First, sheduled[sheduled.Count - 1].Second)) {
                StartCalculate(sheduled[sheduled.Count - 1].First);
                sheduled.RemoveAt(sheduled.Count - 1);
            }

            // Nothing is building, so stop updating. StartCalculate registers again when the next
            // build begins.
            if (pending.Count == 0)
                AI.Updater.UnregisterUpdater(this);
        }

        public IEnumerable<FlowField> _EditorGetFields() {
            return fields.Values.Select(k => k.Field);
        }
        #region Private
        private FlowField Get(NavCell goal, ICostField costField, Entity flowFieldUser, Priority priority) {
            EntryKey key = new EntryKey {
                Goals = new NavGoalsCompareHelper(goal),
                CostField = costField
            };
            EntryValue value;
            FlowField f;
            if (!fields.TryGetValue(key, out value)) {
                // A new field starts dirty and is either built at once or queued, so it is not
                // usable until its build finishes.
                f = Create(costField, new[] { goal }, priority);
                fields.Add(key, new EntryValue(f, flowFieldUser, priority));
                PerfMon.Report(PerfCat.ClaimedFlowFieldCount, fields.Count);
            } else {
                f = value.Field;
                value.AddUser(flowFieldUser, priority);
            }
            return f;
        }

        private FlowField Create(ICostField costField, NavCell[] goals, Priority priority) {
            FlowField f = new FlowField(costField, goals);

            Shedule(f, priority);

            // This runs before the caller adds the new key, so a cost field gets its dirty
            // handlers registered only once, however many fields use it.
            bool isNewCostfield = true;
            foreach (EntryKey k in fields.Keys) {
                if (k.CostField == costField) {
                    isNewCostfield = false;
                    break;
                }
            }
            if (isNewCostfield)
                costField.RegisterDirty(OnCostFieldDirtyHighPrio, OnCostFieldDirtyLowPrio);
            return f;
        }

        private void Shedule(FlowField f, Priority priority) {
            // Marking it dirty keeps OnCostFieldDirty from scheduling it again while it waits or
            // builds.
            f.IsDirty = true;

            if (ShouldCalculateLater(f, priority)) {
                int i = 0;
                // Inserts after every entry of equal or lower priority. Because Update takes from
                // the end, the newest of equal priority runs first. For example, with [JustInCase,
                // PrepareMove, Moving], a new PrepareMove goes between PrepareMove and Moving.
                for (; i < sheduled.Count; i++) {
                    if (sheduled[i].Second > priority)
                        break;
                }
                sheduled.Insert(i, Pair.Create(f, priority));

            } else {
                StartCalculate(f);
            }
        }
        const int maxWorkersBeforeMoveCommandLate = 10;
        /// <summary>
        /// Nothing building means start now; more than 10 building means wait. Otherwise JustInCase
        /// always waits, PrepareMove waits only if others are already queued, and Moving always
        /// starts.
        /// </summary>
        private bool ShouldCalculateLater(FlowField f, Priority priority) {
            if (pending.Count == 0)
                return false;
            if (pending.Count > maxWorkersBeforeMoveCommandLate)
                return true;
            switch (priority) {
                case Priority.JustInCase:
                    return true;
                case Priority.PrepareMove:
                    return sheduled.Count > 0;
                case Priority.Moving:
                    return false;
            }
            return false;
        }

        private void StartCalculate(FlowField f) {
            // The cost field has to be initialised before the background build reads it.
            f.CostField.CheckInit();

            pending.Add(f);
            pendingBuilder.Add(f.StartAsyncRebuild());

            // The first pending build turns on per-frame polling in Update.
            if (pending.Count == 1)
                AI.Updater.RegisterUpdater(this);
        }

        /// <summary>
        /// Called after the key has left fields, so the scan below only sees other fields. When
        /// none of them use this cost field, its dirty handlers are removed.
        /// </summary>
        private void Destroy(FlowField f) {
            if (pending.Count > 0) {
                for (int i = 0; i < pending.Count; i++) {
                    if (pending[i] == f) {
                        pending.RemoveAt(i);
                        // The running build is cancelled before it is dropped, so its result is
                        // never filled into a released field.
                        pendingBuilder[i].Cancel();
                        pendingBuilder.RemoveAt(i);
                    }
                }
                if (pending.Count == 0)
                    AI.Updater.UnregisterUpdater(this);
            }
            for (int i = 0; i < sheduled.Count; i++) {
                if (sheduled[i].First == f) {
                    sheduled.RemoveAt(i);
                }
            }
            // Nothing builds any more, so the next queued field starts now; StartCalculate
            // registers the updater again, which starts the rest.
            if (pending.Count == 0 && sheduled.Count > 0) {
                StartCalculate(sheduled[sheduled.Count - 1].First);
                sheduled.RemoveAt(sheduled.Count - 1);
            }

            bool lastFlowfield4Costfield = true;
            foreach (EntryKey k in fields.Keys) {
                if (k.CostField == f.CostField) {
                    lastFlowfield4Costfield = false;
                    break;
                }
            }
            if (lastFlowfield4Costfield)
                f.CostField.UnregisterDirty(OnCostFieldDirtyHighPrio, OnCostFieldDirtyLowPrio);
        }

        /// <summary>
        /// Cost field changes reported through the high-priority handler rebuild as PrepareMove,
        /// and low-priority ones as JustInCase.
        /// </summary>
        private void OnCostFieldDirtyHighPrio(TileBounds bounds, ICostField costField) {
            OnCostFieldDirty(bounds, costField, Priority.PrepareMove);
        }

        private void OnCostFieldDirtyLowPrio(TileBounds bounds, ICostField costField) {
            OnCostFieldDirty(bounds, costField, Priority.JustInCase);
        }

        private void OnCostFieldDirty(TileBounds bounds, ICostField costField, Priority priority) {
            // Builds already running on this cost field restart in place from the changed data.
            // Replacing them in place keeps the pending indices aligned.
            for (int i = 0; i < pending.Count; i++) {
                if (pending[i].CostField == costField) {
                    pendingBuilder[i].Cancel();
                    pendingBuilder[i] = pending[i].StartAsyncRebuild();
                }
            }

            foreach (EntryValue v in fields.Values) {
                // Only finished, clean fields are rescheduled. Dirty ones are already pending or
                // queued and would otherwise be queued twice.
                if (v.Field.IsReady && !v.Field.IsDirty) {
                    Shedule(v.Field, priority);
                }
            }
        }

        /// <summary>
        /// Index predicate over the parallel lists. When the build has finished, the result is
        /// copied into the field and the dirty flag is cleared, and returning true drops index i
        /// from pending and pendingBuilder together.
        /// </summary>
        private bool FlowFieldIsReady(int i) {
            if (pendingBuilder[i].Finished) {
                pending[i].Fill(pendingBuilder[i]);
                pending[i].IsDirty = false;
                return true;
            }
            return false;
        }
        #endregion
        #region Public
        /// <summary>
        /// Claim an internally created or an existing FlowField. If no FlowField exists one will be created in the background.
        /// </summary>
        /// <param name="goal">Goal position a FlowField done through this will lead to</param>
        /// <param name="costField">CostField the FlowField will be based on</param>
        /// <param name="flowFieldUser">An passive entity having any kind of Location</param>
        /// <returns>The FlowField. Can be created in the background so will maybe take some time before returating a valid flowfield.</returns>
        public FlowField Claim(global::Pos goal, ICostField costField, Entity flowFieldUser, Priority priority) {
            // Goals are converted relative to the cost field's bounds start, so the same world
            // position on different cost fields gives different cells.
            var g = goal.ToNavCell(costField.Bounds.Start);
            return Get(g, costField, flowFieldUser, priority);
        }

        /// <summary>
        /// Claim an internally created or an existing FlowField. If no FlowField exists one will be created in the background.
        /// </summary>
        /// <param name="goals">Goal positions a FlowField done through this will lead to</param>
        /// <param name="costField">CostField the FlowField will be based on</param>
        /// <param name="flowFieldUser">An passive entity having any kind of Location</param>
        /// <returns>The FlowField. Can be created in the background so will maybe take some time before returating a valid flowfield.</returns>
        public FlowField Claim(IEnumerable<global::Pos> goals, ICostField costField, Entity flowFieldUser, Priority priority) {
            // Duplicate goals and goal order are normalised by NavGoalsCompareHelper, so reordered
            // goal lists still hit the same entry.
            var g = goals.Select(g2 => g2.ToNavCell(costField.Bounds.Start)).ToArray();
            EntryKey key = new EntryKey {
                Goals = new NavGoalsCompareHelper(g),
                CostField = costField
            };
            EntryValue value;
            if (!fields.TryGetValue(key, out value)) {
                var f = Create(costField, g, priority);
                fields.Add(key, new EntryValue(f, flowFieldUser, priority));
                return f;
            } else {
                value.AddUser(flowFieldUser, priority);
                return value.Field;
            }
        }

        /// <summary>
        /// Release a claimed flowfield.
        /// </summary>
        public void Release(FlowField field, Entity flowFieldUser) {
            // The key is rebuilt from the field's own goals and cost field, which matches the key
            // made when it was claimed.
            EntryKey key = new EntryKey {
                Goals = new NavGoalsCompareHelper(field.Goals),
                CostField = field.CostField
            };
            EntryValue value;
            if (fields.TryGetValue(key, out value)) {
                int i = value.Users.IndexOf(flowFieldUser);
                // An unknown user is only logged; the entry is still removed below if it has no
                // users left.
                if (i == -1)
                    LoggingBase<IComponent>.Fail("Released FlowField {0} for an unknown flowFieldUser {1}", field, flowFieldUser);
                else {
                    value.Users.RemoveAt(i);
                    value.UserPriorities.RemoveAt(i);
                }

                // The last user is gone, so the field is dropped from the cache and its build or
                // queue entry is cancelled.
                if (value.Users.Count == 0) {
                    fields.Remove(key);
                    Destroy(value.Field);
                    PerfMon.Report(PerfCat.ClaimedFlowFieldCount, fields.Count);
                }
            }
        }
        #endregion

        #region Reachability
        public bool IsReachable(ICostField costField, global::Pos start, global::Pos target) {
            // Positions whose X divided by 3000 rounds differently are reported unreachable
            // without consulting the field. For example, X 1400 rounds to 0 while 1600 (0.53)
            // rounds to 1.
            if (MathEx.RoundToInt(target.X / 3000f) != MathEx.RoundToInt(start.X / 3000f))
                return false; // ugly hack because costfield drawns on cells seperately -.- (= very bad performance)

            ReachabilityField rf;
            if (!reachabilityCache.TryGetValue(costField, out rf)) {
                // Reachability is built lazily per cost field. The cache is not serialized, but
                // the registration set is persisted, and handlers are only registered when the
                // cost field is not yet in that set.
                reachabilityCache.Add(costField, rf = new ReachabilityField(costField));

                if (reachabilityRegistered.Add(costField)) {
                    costField.Entity.OnBeforeDestroyed.Register(OnBeforeCostFieldDestroyed);
                    costField.RegisterDirty(OnDirty);
                }
            }
            return rf.IsReachable(start.ToNavCell(costField.Bounds.Start), target.ToNavCell(costField.Bounds.Start));
        }

        public int GetReachabilityId(ICostField costField, global::Pos position) {
            ReachabilityField rf;
            if (!reachabilityCache.TryGetValue(costField, out rf)) {
                reachabilityCache.Add(costField, rf = new ReachabilityField(costField));

                if (reachabilityRegistered.Add(costField)) {
                    costField.Entity.OnBeforeDestroyed.Register(OnBeforeCostFieldDestroyed);
                    costField.RegisterDirty(OnDirty);
                }
            }
            return rf.GetReachabilityId(position.ToNavCell(costField.Bounds.Start));
        }
        #endregion

        /// <summary>
        /// Drops both the registration and the cached field, so a later query builds afresh.
        /// </summary>
        private void OnBeforeCostFieldDestroyed(Entity sender) {
            var cf = sender.Cmp<ICostField>();
            if (cf != null) {
                reachabilityRegistered.Remove(cf);
                reachabilityCache.Remove(cf);
            }
        }

        /// <summary>
        /// Any change discards the cached reachability and unregisters the handler. The next query
        /// rebuilds the field and registers again.
        /// </summary>
        private void OnDirty(TileBounds bounds, ICostField costField) {
            reachabilityRegistered.Remove(costField);
            reachabilityCache.Remove(costField);
            costField.UnregisterDirty(OnDirty);
        }

        public Dictionary<ICostField, ReachabilityField> _EditorGetReachabilityCache() {
            return reachabilityCache;
        }

        /// <summary>
        /// details: -1 prints every entry with its users, -2 only the user lists, k &gt;= 0 only
        /// entry k in dictionary order, and the default -3 only the total count.
        /// </summary>
        public static string LogStats(int details = -3) {
            StringBuilder sb = new StringBuilder();
            var c = Instance.fields;
            sb.AppendLine("There are a total of " + c.Count + " flowfields.");
            int k = 0;
            foreach (var kvp in c) {
                if (details == -1 || details == k) {
                    sb.AppendFormat("#{4}: {0} goals used by {1} units took {2:0.###}s to create and consumes {3:0.##} KB\n", kvp.Value.Field.Goals.Length, kvp.Value.Users.Count, kvp.Value.Field._Debug_GetCreationTime(), kvp.Value.Field._Debug_GetMemoryUsage() / 1024, k);
                }
                if (details == -2 || details == -1 || details == k) {
                    for (int i = 0; i < kvp.Value.Users.Count; i++) {
                        sb.AppendFormat("  {0} as {1}\n", kvp.Value.Users[i], kvp.Value.UserPriorities[i]);
                    }
                }
                ++k;
            }
            return sb.ToString();
        }
    }
}
