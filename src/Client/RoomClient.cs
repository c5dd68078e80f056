/*
 * Client-side mirrors of server rooms. Fields and methods marked SynchFrom receive synced values,
 * and their setters or sync handlers turn each update into a C# event for UI and other listeners.
 * RoomClient keeps a static map from tile to room, which its tile sync handler fills and clears,
 * so any tile can be resolved to its room and rooms can be filtered by the local owner.
 * RoomWithWorkstationsClient tracks a workstation array and a selection, and relays each station's
 * working-unit changes as one room-level event. ThroneRoomClient registers itself per owner and
 * answers tier-upgrade, spawn and cooldown-reset checks from PlayerStatsClient values, while
 * TreasuryClient and WorkshopClient expose synced amounts with change events.
 */
using Seltalia.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaliaAsync.Evil;
using UnityEngine;
using UnityEngine.Events;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    /// <summary>
    /// Each instance registers itself in the shared rooms map for every tile it holds, and
    /// subclasses override RoomRemoteType to return their own name string.
    /// </summary>
    public class RoomClient : RingMenuProviderClient
    {
        [SerializeField]
        public Color RoomColor;

        [NonSerialized]
        [SynchFrom(27698)]
        HashSet<Tile> tiles;
        public event Action OnEfficiencyFactorChanged;

        [SynchFrom(8651)]
        float efficiencyFactor;

        [SerializeField]
        public Texture markerTexture;
        /// <summary>
        /// Maps each tile to the room that last claimed it. A removed tile keeps its key with a
        /// null value instead of being deleted, so lookups and the room queries below have to cope
        /// with null entries.
        /// </summary>
        static Dictionary<Tile, RoomClient> rooms = new Dictionary<Tile, RoomClient>(TileComparer.Default);

        public static event Action<RoomClient, Tile> OnRoomTileChanged;

        public IEnumerable<Tile> Tiles
        {
            get
            {
                // Falls back to a fresh empty set so callers can enumerate before the first sync;
                // TileCount likewise reports zero before the first sync.
                return tiles ?? new HashSet<Tile>(TileComparer.Default);
            }
        }

        public int TileCount
        {
            get
            {
                return tiles == null ? 0 : tiles.Count;
            }
        }

        public float DisplayedEfficiencyFactor
        {
            get
            {
                // Subtracts the fortified wall bonus, stored as a whole percentage, from the
                // synced factor. For example, a factor of 1.25 with a raw bonus of 25 displays as
                // 1.0.
                return efficiencyFactor - ConstantsClient.Instance.FortifiedWallBonusRaw / 100f;
            }
        }

        /// <summary>
        /// Shares its sync id with efficiencyFactor and raises OnEfficiencyFactorChanged whenever
        /// that id is synced.
        /// </summary>
        [SynchFrom(8651)]
        void SynchEfficiencyFactor()
        {
            if (OnEfficiencyFactorChanged != null)
                OnEfficiencyFactorChanged();
        }

        [SynchFrom(63819)]
        public float GoldCostPerTile { get; private set; }

        [Description("EvilHand - Rune to display when building this room.")]
        [SerializeField]
        public EvilHandRunes rune = EvilHandRunes.Nothing;
        
        public virtual string RoomRemoteType
        {
            get { return "Room"; }
        }

        /// <summary>
        /// Returns null both for tiles that were never claimed and for tiles whose room was
        /// removed, since removal stores null.
        /// </summary>
        public static RoomClient Get(Tile tile)
        {
            RoomClient r;
            if (!rooms.TryGetValue(tile, out r))
                return null;
            return r;
        }

        /// <summary>
        /// Receives per-item changes of the synced tile set. An added tile overwrites any previous
        /// owner in the map. A removed tile is cleared only if this room still owns it, so a room
        /// that has already claimed that tile keeps it. When the batch finishes, the room
        /// recenters. Every change, including Finished, is then passed on to RoomTilesChanged.
        /// </summary>
        [SynchFrom(27698)]
        void OnTilesChanged(Tile tile, CollectionChanged change)
        {
            if (change == CollectionChanged.ItemAdded)
                rooms[tile] = this;
            else if (change == CollectionChanged.ItemRemoved)
            {
                var r = RoomClient.Get(tile);
                if (r == this)
                    rooms[tile] = null;
            }
            else if (change == CollectionChanged.Finished)
                CheckRoomCenter();
            RoomTilesChanged(tile, change);
        }

        protected virtual void RoomTilesChanged(Tile tile, CollectionChanged change)
        {
            if (OnRoomTileChanged != null)
                OnRoomTileChanged(this, tile);
        }

        /// <summary>
        /// Moves the room's transform to the mean of its tile centers, so two tiles centered at
        /// (0,0,0) and (2,0,0) place it at (1,0,0). A room with no tiles goes to the origin.
        /// </summary>
        protected virtual void CheckRoomCenter()
        {
            if (tiles.Count == 0)
                transform.position = Vector3.zero;
            else
            {
                var sum = Vector3.zero;
                foreach (var tile in tiles)
                    sum += tile.GetCenterVec3();
                transform.position = sum / tiles.Count;
            }
        }

        /// <summary>
        /// Clears only the map entries that still point at this room and raises a removal
        /// notification for each one, so listeners drop those tiles before the object is destroyed.
        /// </summary>
        protected override void EvilDestroy()
        {
            foreach (var tile in Tiles)
            {
                if (Get(tile) == this)
                {
                    rooms[tile] = null;
                    RoomTilesChanged(tile, CollectionChanged.ItemRemoved);
                }
            }
            base.EvilDestroy();
        }

        /// <summary>
        /// Distinct is needed because a room appears once per tile among the map's values. Null
        /// entries left by removals are skipped, and only rooms of the given type or a subtype
        /// owned by the local player are yielded.
        /// </summary>
        public static IEnumerable<RoomClient> GetMyRooms(Type type)
        {
            foreach (var r in rooms.Values.Distinct())
                if (
                    r != null &&
                    type.IsAssignableFrom(r.GetType()) &&
                    OwnerClient.Get(r) == OwnerClient.Myself
                )
                    yield return r;
        }

        /// <summary>
        /// Same query as the Type overload; the is T test also rejects the null entries.
        /// </summary>
        public static IEnumerable<T> GetMyRooms<T>() where T : RoomClient
        {
            foreach (var r in rooms.Values.Distinct())
                if (
                    r is T &&
                    OwnerClient.Get(r) == OwnerClient.Myself
                )
                    yield return r as T;
        }

        public virtual string OnDebugDetailMenu()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Adds workstation tracking to a room: a synced workstation array, a synced selection and a
    /// synced capacity, each with its own change event.
    /// </summary>
    public abstract class RoomWithWorkstationsClient : RoomClient
    {
        [NonSerialized]
        [SynchFrom(24949)]
        public bool HasWorkstations;

        public static event Action HasWorkstationsChanged;

        [SynchFrom(24949)]
        void OnHasWorkstationsChanged()
        {
            if (HasWorkstationsChanged != null)
                HasWorkstationsChanged();
        }

        public event Action OnCapacityChanged;

        float capacity;

        /// <summary>
        /// The setter raises OnCapacityChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        [SynchFrom(53551)]
        public float Capacity
        {
            get
            {
                return capacity;
            }
            set
            {
                capacity = value;
                if (OnCapacityChanged != null)
                    OnCapacityChanged();
            }
        }


        public event Action OnSelectedWorkstationChanged;
        public WorkstationClient selectedWorkstation;

        [SynchFrom(17363)]
        public WorkstationClient SelectedWorkstation
        {
            get
            {
                return selectedWorkstation;
            }
            private set
            {
                // A workstation with a negative uiPriority cannot be selected, and the assignment
                // is dropped without changing the selection or raising the event.
                if (value != null && value.uiPriority < 0) return;
                selectedWorkstation = value;
                if (OnSelectedWorkstationChanged != null)
                    OnSelectedWorkstationChanged();
            }
        }
        /// <summary>Selects the workstation here at once and asks the server to select it (it syncs back).</summary>
        public void SetSelectedWorkstation(WorkstationClient station)
        {
            SelectedWorkstation = station;
            RRoomCollection.SetSelectedWorkstation(this, station);
        }

        public event Action<WorkstationClient[], WorkstationClient[]> OnWorkstationsChanged;

        /// <summary>
        /// Starts as an empty array so the setter's first unsubscribe loop has an array to walk.
        /// </summary>
        WorkstationClient[] workstations = new WorkstationClient[] { };
        [SynchFrom(50629)]
        public WorkstationClient[] Workstations
        {
            get
            {
                return workstations ?? new WorkstationClient[] { };
            }
            private set
            {
                // Keeps the previous array so OnWorkstationsChanged can report both the old and
                // the new stations.
                var old = workstations;

                // Remove old callbacks.
                for (int i = 0; i < workstations.Length; i++)
                    RegisterWorkstationCallbacks(workstations[i], false);

                // Register callbacks for new Workstations.
                workstations = value;
                // The flag starts true and is cleared once the current selection is found in the
                // new array. If it stays true, the selection is reset to null through the
                // property, which also raises OnSelectedWorkstationChanged.
                bool selectedExists = true;
                for (int i = 0; i < workstations.Length; i++)
                {
                    RegisterWorkstationCallbacks(workstations[i], true);
                    if (SelectedWorkstation == workstations[i])
                        selectedExists = false;
                }

                // Clear the selection if the selected Workstation doesn't exist anymore.
                if (selectedExists)
                    SelectedWorkstation = null;

                if (OnWorkstationsChanged != null)
                    OnWorkstationsChanged(old, workstations);
            }
        }

        /// <summary>
        /// The setter unsubscribes the old stations before subscribing the new ones, so a replaced
        /// station no longer raises this room's event. Each station's OnWorkingUnitsChanged is
        /// forwarded as the room's own OnWorkingUnitsChanged. An override that subscribes more
        /// handlers needs to remove them in the false branch as well.
        /// </summary>
        protected virtual void RegisterWorkstationCallbacks(WorkstationClient workstation, bool register)
        {
            if (register)
            {
                workstation.OnWorkingUnitsChanged += RaiseWorkingUnitsChanged;
            }
            else
            {
                workstation.OnWorkingUnitsChanged -= RaiseWorkingUnitsChanged;
            }
        }

        public event Action OnWorkingUnitsChanged;
        protected void RaiseWorkingUnitsChanged()
        {
            if (OnWorkingUnitsChanged != null)
                OnWorkingUnitsChanged();
        }
    }

    /// <summary>
    /// One throne room per owner, looked up through GetInstance. Its server-synced costs and
    /// thresholds feed the upgrade, spawn and cooldown checks below.
    /// </summary>
    public class ThroneRoomClient : RoomClient, IClientPrefabInit
    {
        [SynchFrom(60017)]
        private float spawnCreaturesGoldCost;
        [SynchFrom(9432)]
        private float spawnCreaturesManaCost;
        [SynchFrom(3802)]
        private float evilnessTier2;
        [SynchFrom(3803)]
        private float evilnessTier3;
        [SynchFrom(55404)]
        private PosHead dungeonHeartLocation;
        [NonSerialized]
        [SynchFrom(16955)]
        public EntityReference theLord;
        [SynchFrom(60124)]
        private PosHead praiseCenter;
        /// <summary>
        /// Shows or hides the child named by theLordNameForHiding, and does nothing if no such
        /// child exists.
        /// </summary>
        [SynchFrom(19481)]
        void OnHideTheLord(bool hide)
        {
            var obj = transform.FindChildRecursive(theLordNameForHiding);
            if (obj != null)
                obj.gameObject.SetActive(!hide);
        }

        /// <summary>
        /// Filled in OnClientPrefabInit; a later throne room for the same owner replaces the
        /// earlier entry.
        /// </summary>
        static Dictionary<OwnerEn, ThroneRoomClient> throneRooms = new Dictionary<OwnerEn, ThroneRoomClient>();

        public float SpawnCreaturesGoldCost
        {
            get
            {
                return spawnCreaturesGoldCost;
            }
        }
        public float SpawnCreaturesManaCost
        {
            get
            {
                return spawnCreaturesManaCost;
            }
        }

        [NonSerialized]
        [SynchFrom(41919)]
        Template upgradeTier2;
        [NonSerialized]
        [SynchFrom(41920)]
        Template upgradeTier3;

        public string theLordNameForHiding = "DL_Target";
        public string dissmissHoleName = string.Empty;

        /// <summary>
        /// Returns the evilness needed for the next tier. Tier 1 needs evilnessTier2 and tier 2
        /// needs evilnessTier3. Any other tier gets float.MaxValue, so no amount reaches it.
        /// </summary>
        public float EvilnessNextTier
        {
            get
            {
                switch (ManagerBehaviour<PlayerStatsClient>.Instance.Tier)
                {
                    case 1:
                        return evilnessTier2;
                    case 2:
                        return evilnessTier3;
                    default:
                        return float.MaxValue;
                }
            }
        }

        /// <summary>
        /// Switches every visual controller below this room to the new tier's representation.
        /// Representations are zero-based, so tier 2 selects representation 1.
        /// </summary>
        [SynchFrom(48845)]
        void OnTierChanged(int oldTier, int newTier)
        {
            foreach (var controller in transform.GetComponentsInChildren<VisualRepresentationController>())
                controller.SetRepresentation(newTier - 1);
            OnTierChangedCallback.Invoke();
        }

        void IClientPrefabInit.OnClientPrefabInit()
        {
            var owner = OwnerClient.Get(this);

            throneRooms[owner] = this;
        }

        CombatClient heart;
        /// <summary>
        /// Finds the CombatClient among the children on first use and caches it. Unity's null check
        /// makes it search again if the cached component has been destroyed.
        /// </summary>
        public CombatClient Heart
        {
            get
            {
                if (heart == null)
                    heart = GetComponentInChildren<CombatClient>();
                return heart;
            }
        }

        /// <summary>
        /// After base startup, moves the heart's entity reference and the lord reference to their
        /// synced locations; either step is skipped if its reference is absent.
        /// </summary>
        protected override void EvilStart()
        {
            base.EvilStart();
            var dungeonHeartReference = Heart == null ? null : Heart.GetComponent<EntityReference>();
            if (dungeonHeartReference != null)
            {
                dungeonHeartReference.SetLocation(dungeonHeartLocation);
            }
            if (theLord != null)
            {
                theLord.SetLocation(praiseCenter);
            }
        }

        public UnityEvent OnTierChangedCallback;

        public static ThroneRoomClient GetInstance(OwnerEn owner)
        {
            ThroneRoomClient tr;
            if (throneRooms.TryGetValue(owner, out tr))
                return tr;
            return null;
        }

        /// <summary>
        /// Returns a translation giving the reason the upgrade is refused, or Null when it is
        /// allowed; a Valid result means refusal. The checks run in order: already at that tier,
        /// then for Tier3 the Tier2 dependency, then evilness below the threshold, then build
        /// costs. For example, at tier 1 with enough evilness, Tier3 fails on the dependency before
        /// evilness or cost is checked. Ids that do not start with Tier, or that match no case,
        /// return Null.
        /// </summary>
        public LocaManager.Translation CanUpgrade(string upgradeId)
        {
            if (upgradeId.StartsWith("Tier"))
            {
                switch (upgradeId)
                {
                    case "Tier2":

                        if (ManagerBehaviour<PlayerStatsClient>.Instance.Tier >= 2)
                            return Loca.upgrade_already;

                        if (ManagerBehaviour<PlayerStatsClient>.Instance.Evilness < evilnessTier2)
                            return Loca.builderror_not_enough_evilness;

                        var msg = BuildCostClient.CanBuild(upgradeTier2);
                        // Only a Valid build message blocks the upgrade; otherwise the switch
                        // breaks and Null is returned.
                        if (msg.Valid)
                            return msg;
                        break;

                    case "Tier3":
                        if (ManagerBehaviour<PlayerStatsClient>.Instance.Tier >= 3)
                            return Loca.upgrade_already;
                        if (ManagerBehaviour<PlayerStatsClient>.Instance.Tier < 2)
                            return Loca.builderror_dependency_not_met;
                        if (ManagerBehaviour<PlayerStatsClient>.Instance.Evilness < evilnessTier3)
                            return Loca.builderror_not_enough_evilness;

                        var msg2 = BuildCostClient.CanBuild(upgradeTier3);
                        if (msg2.Valid)
                            return msg2;
                        break;

                    default:
                        break;
                }

                return LocaManager.Translation.Null;
            }

            return LocaManager.Translation.Null;
        }

        /// <summary>
        /// Builds the cost text for a tier upgrade. Build costs come first, followed by a newline
        /// only when they are non-empty, then the evilness line with its threshold wrapped in a
        /// white rich-text color tag. Unknown ids return an empty string.
        /// </summary>
        public string GetUpgradeCost(string upgradeId)
        {
            string ret = string.Empty;

            if (upgradeId.StartsWith("Tier"))
            {
                switch (upgradeId)
                {
                    case "Tier2":
                        ret = BuildCostClient.GetBuildCostString(upgradeTier2);
                        if (!string.IsNullOrEmpty(ret))
                            ret += "\n";
                        ret += LocaManager.GetDirect<Loca.Cost>(Loca.buildcost_evilness, new string[] { "EvilnessCost", string.Format("<color=#FFFFFF>{0}</color>", evilnessTier2) });
                        break;
                    case "Tier3":
                        ret = BuildCostClient.GetBuildCostString(upgradeTier3);
                        if (!string.IsNullOrEmpty(ret))
                            ret += "\n";
                        ret += LocaManager.GetDirect<Loca.Cost>(Loca.buildcost_evilness, new string[] { "EvilnessCost", string.Format("<color=#FFFFFF>{0}</color>", evilnessTier3) });
                        break;

                    default:
                        break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Decides whether the monster prefab at index type can be hired now. The focus point and
        /// gold checks apply only when the prefab has hiring info.
        /// </summary>
        public bool CanSpawn(int type)
        {
            var proto = ManagerBehaviour<PlayerStatsClient>.Instance.MonsterPrefabs[type];
            var hi = proto.Cmp<RHiringInfo>();
            if (hi != null)
            {
                // Check focus point requirements.
                var neededFPs = hi.GetValue<int>("FocusPoints");
                var manager = ManagerBehaviour<ImpersonateManagerClient>.Instance;
                // Refuses when the points already in use plus the points needed would exceed the
                // maximum. For example, 9 in use plus 2 needed against a maximum of 10 is refused.
                if (neededFPs > 0 && (manager.FocusPoints + neededFPs > manager.FocusPointsMax))
                    return false;

                // Check gold requirements.
                var hireCost = GetEffectiveHiringCost(hi);
                if (hireCost > ManagerBehaviour<PlayerStatsClient>.Instance.Gold)
                    return false;
            }

            // Check room requirements.
            if (ManagerBehaviour<PlayerStatsClient>.Instance.HasRoomNeededToSpawn(type).Valid)
                return false;

            // A Valid result from HasRoomNeededToSpawn is a refusal message, as with the
            // translations in CanUpgrade, so reaching this line means every check passed.
            return true;
        }

        /// <summary>
        /// Reads HiringCost from the component; a missing component counts as free.
        /// </summary>
        public static float GetEffectiveHiringCost(IComponentAccess hi)
        {
            if (hi == null)
                return 0;
            return hi.GetValue<float>("HiringCost");
        }

        /// <summary>
        /// Checks in order that some creature is still on cooldown, then gold, then mana against
        /// the synced reset costs. Loca.Null means the reset is allowed.
        /// </summary>
        public LocaManager.Translation CanResetCooldown()
        {
            if (AllCreaturesMax())
                return Loca.throne_room_all_creatures_off_cooldown;
            if (ManagerBehaviour<PlayerStatsClient>.Instance.Gold < spawnCreaturesGoldCost)
                return Loca.not_enough_gold;
            if (ManagerBehaviour<PlayerStatsClient>.Instance.Mana < spawnCreaturesManaCost)
                return Loca.not_enough_mana;

            return Loca.Null;
        }
        /// <summary>
        /// True when no spawn slot has a respawn time still in the future, which includes the case
        /// of no slots at all.
        /// </summary>
        bool AllCreaturesMax()
        {
            for (int i = 0; i < ManagerBehaviour<PlayerStatsClient>.Instance.MonsterSpawnCount; i++)
            {
                if (ManagerBehaviour<PlayerStatsClient>.Instance.GetNextRespawnTime(i) - ServerTime.time > 0)
                    return false;
            }
            return true;
        }

        public override string RoomRemoteType
        {
            get { return "ThroneRoom"; }
        }

        GameObject dismissHole;
        /// <summary>
        /// Finds the first object in this hierarchy whose name contains dissmissHoleName, ignoring
        /// case, and that has a Renderer, then caches it. If nothing matches, it logs the available
        /// names and falls back to this room's own gameObject, which is also cached so the search
        /// is not repeated.
        /// </summary>
        public GameObject GetDismissHole()
        {
            if (dismissHole == null)
            {
                foreach (var child in gameObject.GetSelfAndChildrenRecursive())
                {
                    if (child.name.ContainsIgnoreCase(dissmissHoleName) && child.GetComponent<Renderer>() != null)
                    {
                        dismissHole = child;
                        break;
                    }
                }
                if (dismissHole == null)
                {
                    LoggingBase<UnityEngine.Object>.Fail(this, "Couldn't find dismiss hole. This logic is super fragile ... we were trying to find an object that contains the string '{0}', the available names we found were:\n'{1}'", new object[] { dissmissHoleName, gameObject.GetSelfAndChildrenRecursive().Select(g => g.name).ToStringSeparator("', '") });
                    dismissHole = gameObject;
                }
            }
            return dismissHole;
        }
    }

    /// <summary>
    /// Holds the synced gold stored in this treasury and its capacity; each setter raises its
    /// change event on every assignment.
    /// </summary>
    public class TreasuryClient : RoomClient
    {
        float currentGold;

        [SynchFrom(63182)]
        public float CurrentGold
        {
            get
            {
                return currentGold;
            }
            set
            {
                currentGold = value;
                if (OnCurrentGoldChanged != null)
                    OnCurrentGoldChanged();
            }
        }
        public event Action OnCurrentGoldChanged;

        float goldCapacity;

        [SynchFrom(6789)]
        public float GoldCapacity
        {
            get
            {
                return goldCapacity;
            }
            set
            {
                goldCapacity = value;
                if (OnGoldCapacityChanged != null)
                    OnGoldCapacityChanged();
            }
        }

        public event Action OnGoldCapacityChanged;

        public override string RoomRemoteType
        {
            get { return "Treasury"; }
        }
    }

    /// <summary>
    /// A workstation room that also tracks a synced toolbox amount with its own change event.
    /// </summary>
    public class WorkshopClient : RoomWithWorkstationsClient
    {
        float toolboxesForRoom;

        public event Action OnToolboxesForRoomChanged;

        [SynchFrom(58386)]
        public float ToolboxesForRoom
        {
            get
            {
                return toolboxesForRoom;
            }
            set
            {
                toolboxesForRoom = value;
                if (OnToolboxesForRoomChanged != null)
                    OnToolboxesForRoomChanged();
            }
        }

        public override string RoomRemoteType
        {
            get { return "Workshop"; }
        }

    }
    
}
