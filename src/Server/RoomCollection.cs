/*
 * Tracks the workstations that stand inside one room and derives the room's storage capacity from
 * its tile area. The list is rebuilt by scanning the owner's workstations against a set of tiles,
 * or grown one at a time as gimmicks are built. Each listed workstation gets a non-serialized
 * destroy handler that removes it again, so the list and the handlers must change together.
 * Merging and splitting rooms move workstations and their handlers between collections. Every
 * change is pushed through the Dirty_RoomCollection calls and through the OnWorkstationCreated,
 * OnWorkstationDestroyed and OnCapacityDirty events.
 */
namespace Seltalia.Server {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SeltaliaAsync.Evil;
    using Seltalia.Shared;

    public class RoomCollection : IDisposable, IComponent, IComponentCreationCallback, IComponentPriorized, IRoomMerger, IRoomGimmickBuildCallback, Seltalia.Shared.IValidatableObject {

        /// <summary>
        /// Current UI selection; it is changed only through SetSelectedWorkstation, which skips the
        /// dirty call when the value is unchanged.
        /// </summary>
        [Synch, Persist, Hidden]
        Workstation selectedWorkstation;

        /// <summary>
        /// The workstations currently placed inside the room.
        /// </summary>
        [NonSerialized, Synch, ShowInInspector]
        public List<Workstation> Workstations = new List<Workstation>();

        /// <summary>
        /// Multiplier applied to each free tile in Capacity and returned per tile by
        /// GetCapacityAtTile.
        /// </summary>
        [Description("So many production points can be put on one room tile.")]
        [Persist]
        float capacityPerTile = 1.0f;

        public Entity Entity { get; private set; }

        /// <summary>
        /// Each access builds a new registrar bound to this component and the event name, so
        /// raising and registering meet through that name.
        /// </summary>
        public EventRegistrar OnWorkstationCreated {
            get { return new EventRegistrar(this, "OnWorkstationCreated"); }
        }

        public EventRegistrar OnWorkstationDestroyed {
            get { return new EventRegistrar(this, "OnWorkstationDestroyed"); }
        }

        /// <summary>
        /// Lazily yields only workstations with a positive productionFactor, in the list's current
        /// sorted order.
        /// </summary>
        public IEnumerable<Workstation> ProductionWorkstations {
            get {
                for (int i = 0; i < Workstations.Count; i++) {
                    if (Workstations[i].productionFactor > 0)
                        yield return Workstations[i];
                }
            }
        }

        public bool HasProductionWorkstation {
            get {
                for (int i = 0; i < Workstations.Count; i++) {
                    if (Workstations[i].productionFactor > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Setting this recomputes and publishes Capacity at once, because capacity scales linearly
        /// with the per-tile value.
        /// </summary>
        [Buffable]
        public float CapacityPerTile {
            get {
                return capacityPerTile;
            }
            set {
                capacityPerTile = value;
                SetCapacityDirty();
            }
        }

        [Synch]
        public float Capacity {
            // Starts from the room's tile count and subtracts each workstation's footprint. For
            // example, 12 tiles and one 2x3 workstation give 12 - 6 = 6, or 7 if that workstation
            // has a currency pile; with capacityPerTile 1.0 the result is 6.0 or 7.0. A negative
            // count is clamped to 0.
            get {
                int tileCount = Entity.Area.Count;
                foreach (var workstation in Workstations) {
                    var pos = GimmickDimensionRequirement.GetDimRequirement(workstation.Entity);
                    tileCount -= (int)pos.X * (int)pos.Z;

                    if (workstation.HasCurrencyPile)
                        tileCount++; // Workstation does not block tile for storage even if it occupies it.
                }
                    
                return (Math.Max(0, tileCount) * capacityPerTile);
            }
        }

        public EventRegistrar OnCapacityDirty {
            get { return new EventRegistrar(this, "OnCapacityDirty"); }
        }

        [Synch]
        public bool HasWorkstations {
            get { return Workstations.Count > 0; }
        }

        public Workstation SelectedWorkstation {
            get {
                return selectedWorkstation;
            }
            set {
                SetSelectedWorkstation(value);
            }
        }

        /// <summary>
        /// The comparison avoids sending a dirty update when the same workstation is selected
        /// again.
        /// </summary>
        [RPCTarget]
        void SetSelectedWorkstation(Workstation station) {
            if (selectedWorkstation != station) {
                selectedWorkstation = station;
                Dirty_RoomCollection.SelectedWorkstation(this, station);
            }
        }

        [RPCTarget]
        void SelectNextWorkstation() {
            if (!HasWorkstations)
                return;

            int index = 0;
            for (int i = 0; i < Workstations.Count; i++) {
                if (Workstations[i] == selectedWorkstation) {
                    index = (i + 1) % Workstations.Count;
                    break;
                }
            }

            SetSelectedWorkstation(Workstations[index]);
        }

        [RPCTarget]
        void SelectPreviousWorkstation() {
            if (!HasWorkstations)
                return;

            int index = 0;
            for (int i = 0; i < Workstations.Count; i++) {
                if (Workstations[i] == selectedWorkstation) {
                    index = (i + Workstations.Count - 1) % Workstations.Count;
                    break;
                }
            }

            SetSelectedWorkstation(Workstations[index]);
        }

        #region Initialization

        /// <summary>
        /// The scan runs on every creation, so the non-serialized destroy handlers are attached
        /// again. The Register0 listeners are added only for a new room.
        /// </summary>
        public void OnEndCreate(bool isNewCreated) {
            ScanWorkstations();

            if (isNewCreated) {
                Entity.OnOwnerChanged.Register0(ScanWorkstations);
                Entity.Area.TileAreaChanged.Register0(SetCapacityDirty);
                OnWorkstationDestroyed.Register0(() => SetCapacityDirty());
            }
        }

        #region Workstation scanning

        public void ScanWorkstations() {
            ScanWorkstationsForTiles(Entity.Area.Tiles);
        }
        #region Modifying entity area

        /// <summary>
        /// Rebuilds the list from all of the owner's workstations whose tile is in tiles, then
        /// sorts it and publishes it. The previous list is kept in tmp, so the destroy handler is
        /// removed only from workstations that dropped out and added only to workstations that are
        /// new. A workstation that stays in the room therefore keeps exactly one registration.
        /// </summary>
        public void ScanWorkstationsForTiles(IEnumerable<SeltaliaAsync.Evil.Tile> tiles) {
            List<Workstation> tmp = Workstations;
            Workstations = World.CmpList<Workstation>(Entity.Owner).Where(w => tiles.Contains(w.Entity.Location.Tile)).ToList();
            SortWorkstations();
            Dirty_RoomCollection.HasWorkstations(this, HasWorkstations);
            Dirty_RoomCollection.Workstations(this, Workstations);

            if (tmp != null) {
                foreach (var workstation in tmp) {
                    if (!Workstations.Contains(workstation))
                        workstation.Entity.OnBeforeDestroyed.Unregister(OnBeforeWorkstationDestroyedNonSerialized);
                }
            }

            foreach (var workstation in Workstations) {
                if (tmp == null || !tmp.Contains(workstation))
                    workstation.Entity.OnBeforeDestroyed.Register_NonSerialized(OnBeforeWorkstationDestroyedNonSerialized);
            }
        }

        #endregion

        #region Event listeners

        /// <summary>
        /// Runs before a listed workstation's entity is destroyed. It removes the workstation,
        /// sends HasWorkstations false only when the list has just become empty, and raises
        /// OnWorkstationDestroyed, which OnEndCreate links to a capacity refresh.
        /// </summary>
        void OnBeforeWorkstationDestroyedNonSerialized(Entity sender) {
            var workstation = sender.Cmp<Workstation>();
            if (workstation != null) {
                Workstations.Remove(workstation);
                if (Workstations.Count == 0) {
                    Dirty_RoomCollection.HasWorkstations(this, false);
                }
                Dirty_RoomCollection.Workstations(this, Workstations);
                OnWorkstationDestroyed.Raise();
            }
        }

        #endregion

        #endregion

        #endregion

        #region Uninitialization

        /// <summary>
        /// Goes backwards because destroying a workstation can fire its destroy handler, which
        /// removes it from this list; counting down keeps the remaining indices valid.
        /// </summary>
        public void Dispose() {
            for (int i = Workstations.Count - 1; i >= 0; i--) {
                World.Destroy(Workstations[i]);
            }
            Workstations.Clear();
        }

        #endregion

        #region Wiring / Cloning

        /// <summary>
        /// Moves every workstation into the target room's collection, and does nothing if the
        /// target has no RoomCollection. The target is sorted and published before the workplaces
        /// are told about the merge. Each destroy handler is switched to the target, so a later
        /// destroy removes the workstation from the list that now holds it.
        /// </summary>
        public void CopyRoomTo(Room room) {
            var compareRoom = room.Entity.Cmp<RoomCollection>();
            if (compareRoom != null) {
                compareRoom.Workstations.AddRange(Workstations);
                compareRoom.SortWorkstations();
                Dirty_RoomCollection.Workstations(compareRoom, compareRoom.Workstations);
                Dirty_RoomCollection.HasWorkstations(compareRoom, compareRoom.HasWorkstations);
                foreach (var workstation in Workstations) {
                    foreach (var workplace in workstation.Workplaces) {
                        workplace.OnRoomMerged();
                    }
                }
                foreach (Workstation workstation in Workstations) {
                    workstation.Entity.OnBeforeDestroyed.Register_NonSerialized(compareRoom.OnBeforeWorkstationDestroyedNonSerialized);
                    workstation.Entity.OnBeforeDestroyed.Unregister(OnBeforeWorkstationDestroyedNonSerialized);
                }
                Workstations.Clear();
                Dirty_RoomCollection.Workstations(this, Workstations);
                Dirty_RoomCollection.HasWorkstations(this, HasWorkstations);
            }
        }

        /// <summary>
        /// Keeps only the tiles that stay with this room and rescans against them. Workstations
        /// standing on the split-off tiles leave the list and lose this room's destroy handler.
        /// </summary>
        public void SplitAreaOff(List<SeltaliaAsync.Evil.Tile> tiles) {
            var remainingTiles = new HashSet<SeltaliaAsync.Evil.Tile>(Entity.Area.Tiles, TileComparer.Default);
            remainingTiles.ExceptWith(tiles);
            ScanWorkstationsForTiles(remainingTiles);
        }

        #endregion

        /// <summary>
        /// Orders by UiPriority, highest first, then by ascending entity Id, so workstations with
        /// equal priority always come out in the same order.
        /// </summary>
        void SortWorkstations() {
            Workstations.Sort(new Comparison<Workstation>((a, b) => {
                int ret = -a.UiPriority.CompareTo(b.UiPriority);
                if (ret != 0) return ret;
                return a.Entity.Id.CompareTo(b.Entity.Id);
            }));
        }

        /// <summary>
        /// Publishes the recomputed capacity before raising OnCapacityDirty, so listeners read the
        /// new value.
        /// </summary>
        void SetCapacityDirty() {
            Dirty_RoomCollection.Capacity(this, Capacity);
            OnCapacityDirty.Raise();
        }

        #region IComponentCreationCallback Members

        public ComponentCreationPriority ConstructionPriority {
            get { return ComponentCreationPriority.RoomCollection; }
        }

        #endregion

        public bool AnyWorkstationIsResearching {
            get {
                foreach (var workstation in Workstations) {
                    if (workstation.IsResearching)
                        return true;
                }
                return false;
            }
        }

        #region IRoomGimmickBuildCallback MEMBERS

        public LocaContext CanBuildGimmick(Seltalia.Shared.OwnerEn owner, EntityTemplate gimmick, ref PosHead location) {
            return LocaContext.Null;
        }

        /// <summary>
        /// Adds a newly built workstation, registers its destroy handler and sends HasWorkstations
        /// true only on the change from zero to one. Capacity is refreshed later in
        /// OnGimmickBuildPostEndCreate.
        /// </summary>
        public void OnGimmickBuildPreEndCreate(Entity gimmick) {
            var workstation = gimmick.Cmp<Workstation>();
            if (workstation != null) {
                Workstations.Add(workstation);
                SortWorkstations();
                workstation.Entity.OnBeforeDestroyed.Register_NonSerialized(OnBeforeWorkstationDestroyedNonSerialized);

                if (Workstations.Count == 1) {
                    Dirty_RoomCollection.HasWorkstations(this, true);
                }
                Dirty_RoomCollection.Workstations(this, Workstations);
                OnWorkstationCreated.Raise();
            }
        }

        public void OnGimmickBuildPostEndCreate(Entity gimmick) {
            SetCapacityDirty();
        }

        #endregion


        /// <summary>
        /// Only production workstations count here. Their currency-pile tile keeps full per-tile
        /// capacity and every other tile they touch gets 0. Tiles not touched by any of them return
        /// CapacityPerTile.
        /// </summary>
        public float GetCapacityAtTile(Tile tile) {
            foreach (var workstation in ProductionWorkstations) {
                if (workstation.HasCurrencyPile && tile == workstation.CurrencyPilePosition.ToTile())
                    return CapacityPerTile;
                foreach (var t in workstation.Entity.GetAllTouchedTiles()) {
                    if (t == tile)
                        return 0;
                }
            }
            return CapacityPerTile;
        }

        /// <summary>
        /// For each tile touched by a production workstation, the allowed amount is CapacityPerTile
        /// on its pile tile and 0 elsewhere. Any excess is taken from the tile and summed. For
        /// example, a pile tile holding 3 with capacity 1 gives up 2. The total is put back through
        /// AddToRoomOrCreateLoot at the room's center tile.
        /// </summary>
        public void TryFixCurrencyCapacity(CurrencyManagerBase manager) {
            float surplus = 0;
            foreach (var workstation in ProductionWorkstations) {
                foreach (var tile in workstation.Entity.GetAllTouchedTiles()) {
                    float have = manager.Get(tile);
                    float occupied = !workstation.HasCurrencyPile || tile != workstation.CurrencyPilePosition.ToTile() ? 0 : CapacityPerTile;
                    if (have > occupied) {
                        float payment = have - occupied;
                        surplus += payment;
                        manager.PayFrom(tile, ref payment);
                    }
                }
            }
            if (surplus > 0) {
                manager.AddToRoomOrCreateLoot(surplus, Entity.Area.CenterTile.Center);
            }
        }
    }
}
