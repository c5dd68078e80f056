/*
 * Builds and maintains a room's decorative client-side floor: a floor mesh for each room tile,
 * dirt strips and baseboards along the room's outline, randomly scattered rubbish, and extra floor
 * meshes under interactable objects, all registered with a StaticGeometryManager. Tiles arrive
 * through OnTileAreaChanged (or, in the editor, from the template's RTileArea) and interactables
 * through OnWorkstationsChanged; both feed the tiles set and the lazyInteractChange queue. Cutout
 * meshes of interactables and rubbish punch holes into the floor meshes of the tiles they cover,
 * so changing either forces those floors to be rebuilt. Nothing is built until the dependency
 * check passes and OnDepEnabled sets wasEnabled. In play mode, border and interactable rebuilds
 * are deferred to the manager's beforeUpdateOnce event; in the editor they run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Biped;
using Seltalia;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using SeltaliaAsync.Evil.MeshBaking;
using SeltaliaCommon.Tiling.EdgeDetection;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Needs both a RoomClient and an RTileArea on the same object. The RoomClient is compared
    /// against RoomClient.Get(tile), so tiles owned by another room are left alone.
    /// ExecuteInEditMode lets the floor be built while editing scenes.
    /// </summary>
    [EvilRequireComponent(typeof(RoomClient))]
    [ExecuteInEditMode, EvilRequireComponent(typeof(RTileArea))]
    public class RoomFloorVisualization : ScriptableObjectContainerBehaviour, IDepInitialized, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        /// <summary>
        /// Vertical offset added to each tile centre when placing its floor mesh; at 0 the mesh
        /// sits at the tile centre's own height.
        /// </summary>
        private const float FLOOR_HEIGHT = 0;

        /// <summary>
        /// Interactable objects whose cutout meshes currently punch holes into the floor, with
        /// their world transforms; read by index through Cutouts and Transforms using the same
        /// index up to Count.
        /// </summary>
        [NonSerialized] private InteractCutoutTable interactCutouts = new InteractCutoutTable();

        /// <summary>
        /// Extra floor mesh for each interactable whose CutoutMesh has a FloorMesh, keyed by that
        /// interactable's GameObject so it can be removed when the object changes or leaves.
        /// </summary>
        [NonSerialized] private Dictionary<GameObject, MeshInstanceReference> interactFloors = 
            new Dictionary<GameObject, MeshInstanceReference>();

        /// <summary>
        /// Floor mesh per room tile, keyed by Tile.compressed; a tile with no entry has no custom
        /// floor, for example when GetRandomFloor returned null.
        /// </summary>
        [NonSerialized] private Dictionary<int, MeshInstanceReference> floorMeshes = new Dictionary<int, MeshInstanceReference>();
        /// <summary>
        /// Every dirt and baseboard piece of the current border; CreateBorder drops them all
        /// through DestroyAllBorders before building again, so edges never accumulate duplicates.
        /// </summary>
        [NonSerialized] private List<MeshInstanceReference> borderMeshes = new List<MeshInstanceReference>();
        /// <summary>
        /// Placed rubbish pieces; their order is not kept because DestroyRubish removes entries
        /// with RemoveAtUnsorted.
        /// </summary>
        [NonSerialized] private List<Rubish> allRubish = new List<Rubish>();
        /// <summary>
        /// Geometry manager that owns every mesh this component adds; taken from a tile centre, and
        /// CreateTileFloorMesh asserts that each later tile maps to the same manager.
        /// </summary>
        [NonSerialized] private StaticGeometryManager myStaticGeometryManager;
        /// <summary>
        /// Tiles belonging to the room, compared with TileComparer.Default. AddTile uses the result
        /// of HashSet.Add to ignore duplicates, and most visual steps bail out for tiles not in
        /// this set.
        /// </summary>
        [NonSerialized]
        private HashSet<Tile> tiles = new HashSet<Tile>(TileComparer.Default);
        /// <summary>
        /// True while OnLazyBorderUpdate is subscribed to beforeUpdateOnce, so many border changes
        /// within one frame lead to a single CreateBorder.
        /// </summary>
        [NonSerialized]
        private bool lazyBorderRegistered;
        /// <summary>
        /// Same role as lazyBorderRegistered, for OnLazyInteractUpdate.
        /// </summary>
        [NonSerialized]
        private bool lazyInteractRegistered;
        /// <summary>
        /// Seed for the border's random choices; 0 means not yet picked, and CreateBorder draws one
        /// the first time so later rebuilds reuse it.
        /// </summary>
        [NonSerialized]
        private int seed;
        /// <summary>
        /// Set during teardown so that floor, border and rubbish creation triggered by the removals
        /// is skipped.
        /// </summary>
        [NonSerialized]
        private bool inDestroy;
        /// <summary>
        /// Shared configuration (floor, rubbish, dirt and baseboard assets, plus the room type);
        /// created by CreateSharedData when missing and initialised in OnDepEnabled.
        /// </summary>
        [SerializeField]
        public RoomFloorVisualizationShared sharedData;
        /// <summary>
        /// Pending interactable changes, at most one per GameObject because InteractableChange
        /// overwrites an existing entry; DoInteractUpdate consumes and clears it.
        /// </summary>
        private List<InteractChange> lazyInteractChange = new List<InteractChange>();
        /// <summary>
        /// False until OnDepEnabled finishes its setup, and false again after OnDepDisabled. While
        /// false, AddTile only records tiles, and OnBorderDirty and OnInteractablesChanged do
        /// nothing.
        /// </summary>
        private bool wasEnabled;

        /// <summary>
        /// One queued interactable change; removals carry a null cutout.
        /// </summary>
        struct InteractChange
        {
            public GameObject gameObject;
            public CutoutMesh cutout;
            public bool isAdd;
        }
        /// <summary>
        /// Runs once dependencies are ready. It restores containers, ensures shared data exists,
        /// and in edit mode for scene (non-asset) instances loads the tile list from the template's
        /// RTileArea and collects nearby workstations. Because wasEnabled is still false at that
        /// point, AddTile and the interactable queue only record data. Setting wasEnabled and then
        /// calling OnEnableBuild turns everything recorded into meshes, so those two lines must
        /// stay in this order.
        /// </summary>
        void IDepInitialized.OnDepEnabled()
        {
            inDestroy = false;
            if (interactCutouts == null)
            {
                interactCutouts = new InteractCutoutTable();
            }
            
            if (interactFloors == null)
            {
                interactFloors = new Dictionary<GameObject, MeshInstanceReference>();
            }

            if (sharedData == null)
            {
                CreateSharedData();
            }

            sharedData.Init();
            if (tiles.Count > 0)
            {
                // Picks the manager from the first tile the set enumerates; which tile that is is
                // unspecified, so this relies on all room tiles sharing one manager.
                myStaticGeometryManager = StaticGeometryManager.GetStaticGeometryManager(tiles.First().Center);
            }
            // Only in the editor outside play mode, and only for instances that are not stored
            // assets.
            if (!Application.isPlaying && !EditorUtility.IsPersistent(this))
            {
                //editor only
                Template template = TemplateManager.FindTemplate(gameObject);
                if (template == null)
                {
                    return;
                }

                IComponentAccess ta = template.Cmp<RTileArea>();
                if (ta == null)
                {
                    Fail(template, "RoomFloorVisualization {0} does not have an TileArea in its server part {1}.", this);
                    return;
                }

                // Copies the template's "Tiles" list so the room can be shown while editing.
                List<Tile> tileList = new List<Tile>(ta.GetList<Tile>("Tiles"));

                if (tileList.Count > 0)
                {
                    myStaticGeometryManager = StaticGeometryManager.GetStaticGeometryManager(tileList[0].Center);
                }

                // Runs before AddTile so the queued interactable adds exist when OnEnableBuild
                // replays them; CollectInteractables tests against this local list.
                CollectInteractables(tileList);

                foreach (Tile tile in tileList)
                {
                    AddTile(tile);
                }
            }
            wasEnabled = true;
            OnEnableBuild();
        }

        /// <summary>
        /// Clears wasEnabled first, so the tiles re-added inside OnDisableRemoveVisuals are only
        /// recorded and not rebuilt. Tile dig and fill handlers are always unsubscribed, but
        /// persistent asset instances keep their visuals.
        /// </summary>
        void IDepInitialized.OnDepDisabled()
        {
            wasEnabled = false;
            UnRegisterTileDigged();
            if (EditorUtility.IsPersistent(this))
            {
                return;
            }
            OnDisableRemoveVisuals();
        }

        /// <summary>
        /// Subscribes to the dig and fill events of every tile manager, then calls
        /// UnregisterUpdate. Event += adds a new subscription on each call, so a second
        /// RegisterTileDigged without UnRegisterTileDigged would call OnTileChanged twice per
        /// event.
        /// </summary>
        void IEvilUpdate.EvilUpdate()
        {
            RegisterTileDigged();
            UnregisterUpdate();
        }

        /// <summary>
        /// Readiness test handed to DepInitializer. The baker, the template manager, the tile field
        /// at this object's position and an initialized StaticGeometryManager for that position
        /// must all exist; any missing piece returns false.
        /// </summary>
        private bool DependencyCheck()
        {
            if (BucketBaker.Instance == null)
            {
                return false;
            }
            if (!TemplateManager.IsInitialized)
            {
                return false;
            }
            if (transform.position.ToTile().GetTileField() == null)
            {
                return false;
            }
            StaticGeometryManager manager = StaticGeometryManager.GetStaticGeometryManager(transform.position.ToPos());
            if (manager == null || !manager.IsInitialized)
            {
                return false;
            }
            return true;
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Defers setup until DependencyCheck returns true, with DepEvent.EachFrame as the
            // trigger; OnDepEnabled then performs the actual build.
            Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.EachFrame, new DepInitializer.DepEvent[0]);
        }

        protected override void OnEvilDisable()
        {
            Globals.OnDepInitUnityDisable(this);
        }

        /// <summary>
        /// Rebuilds all visuals from recorded state. It snapshots the tiles and the GameObjects of
        /// pending add changes, clears both, then replays them through AddTile and AddInteractable.
        /// Clearing the set first is required because AddTile skips tiles that HashSet.Add reports
        /// as already present. Pending removals are dropped. The lists come from ListPool and are
        /// returned in finally.
        /// </summary>
        public void OnEnableBuild()
        {
            List<Tile> t = ListPool<Tile>.Get();
            List<GameObject> shouldBeBlocked = ListPool<GameObject>.Get();
            try
            {
                t.Append(tiles);
                for (int i = 0; i < lazyInteractChange.Count; i++)
                {
                    InteractChange change = lazyInteractChange[i];
                    if (change.isAdd)
                    {
                        shouldBeBlocked.Add(change.gameObject);
                    }
                }
                tiles.Clear();
                lazyInteractChange.Clear();
                for (int i = 0; i < t.Count; i++)
                {
                    AddTile(t[i]);
                }
                for (int i = 0; i < shouldBeBlocked.Count; i++)
                {
                    AddInteractable(shouldBeBlocked[i]);
                }
            }
            finally
            {
                ListPool<GameObject>.Free(ref shouldBeBlocked);
                ListPool<Tile>.Free(ref t);
            }
        }

        /// <summary>
        /// Tears down every mesh while keeping the logical state for the next enable, and inDestroy
        /// blocks rebuild requests raised by the removals. The interactables to keep are those in
        /// interactCutouts, plus queued adds, minus queued removals. After all meshes are
        /// destroyed, tiles are re-added. Because wasEnabled is false, AddTile only stores them,
        /// and AddInteractable only queues the change since OnInteractablesChanged returns early.
        /// OnEnableBuild later turns both back into meshes.
        /// </summary>
        private void OnDisableRemoveVisuals()
        {
            inDestroy = true;

            List<Tile> t = ListPool<Tile>.Get();
            List<GameObject> interactLeftOverList = ListPool<GameObject>.Get();
            try
            {
                t.Append(tiles);
                interactLeftOverList.Append(interactCutouts.GameObjects);

                for (int i = 0; i < lazyInteractChange.Count; i++)
                {
                    InteractChange change = lazyInteractChange[i];
                    if (change.isAdd)
                    {
                        interactLeftOverList.AddUniqueRef(change.gameObject);
                    }
                    else
                    {
                        interactLeftOverList.Remove(change.gameObject);
                    }
                }

                for (int i = 0; i < t.Count; i++)
                {
                    RemoveTile(t[i]);
                }
                DestroyAllBorders();
                DestroyAllRubish();
                DestroyAllInteractFloors();
                interactCutouts.Clear();
                lazyInteractChange.Clear();
                for (int i = 0; i < t.Count; i++)
                {
                    AddTile(t[i]);
                }
                for (int i = 0; i < interactLeftOverList.Count; i++)
                {
                    // Unity's overloaded bool test skips objects destroyed in the meantime.
                    if (interactLeftOverList[i])
                    {
                        AddInteractable(interactLeftOverList[i]);
                    }
                }
            }
            finally
            {
                ListPool<Tile>.Free(ref t);
                inDestroy = false;
            }
        }

        /// <summary>
        /// Edit-time scan. It clears the current interactable state, then passes each template
        /// whose client prefab has a WorkstationClient, and whose bounds touch at least one of the
        /// given tiles, to OnWorkstationsChanged as an added item. The parameter named tiles hides
        /// the tiles field, so every tiles reference inside means the passed list, and Contains is
        /// a linear search over it.
        /// </summary>
        private void CollectInteractables(List<Tile> tiles)
        {
            if (interactCutouts == null)
            {
                interactCutouts = new InteractCutoutTable();
            }
            
            if (interactFloors == null)
            {
                interactFloors = new Dictionary<GameObject, MeshInstanceReference>();
            }
            
            interactCutouts.Clear();
            lazyInteractChange.Clear();
            // Existing interactable floor meshes are removed here so none are left in the manager
            // after the tables are cleared.
            DestroyAllInteractFloors();

            RoomClient room = GetComponent<RoomClient>();
            if (room == null)
            {
                return;
            }

            if (tiles.Count == 0)
            {
                return;
            }

            TileFieldAccess tfAccess = tiles.First().GetTileField();
            if (tfAccess == null)
            {
                return;
            }

            foreach (Template t in TemplateManager._EditorAllReferences())
            {
                GameObject clientPrefab = t.ClientPrefab;
                if(t == null || clientPrefab == null)
                {
                    continue;
                }
                if (clientPrefab.GetComponent<WorkstationClient>() == null)
                {
                    continue;
                }
                // Bounds the template occupies when placed at its Location head position; only the
                // tiles these bounds touch matter for the room test below.
                EvilBounds bounds = t.GetDimReq(t.Cmp<Server.Location>().GetPosHead());
                bool anyInside = false;
                foreach (Tile tile in bounds.GetAllTouchedTiles(tiles.FirstOrDefault().GetTileField().internalData))
                {
                    if (tiles.Contains(tile))
                    {
                        anyInside = true;
                        break;
                    }
                }
                if (!anyInside)
                {
                    continue;
                }
                OnWorkstationsChanged(clientPrefab, CollectionChanged.ItemAdded);
            }
        }

        /// <summary>
        /// Replaces any existing shared data, destroying the old object first so it is not left
        /// behind.
        /// </summary>
        public void CreateSharedData()
        {
            if (sharedData != null)
            {
                DestroyScriptableObject(sharedData);
            }
            sharedData = CreateScriptableObject<RoomFloorVisualizationShared>();
            sharedData.name = "Data";
        }

        /// <summary>
        /// Listens on both digging and filling, since either changes which tiles are dug next to
        /// the room.
        /// </summary>
        private void RegisterTileDigged()
        {
            foreach (TileManagerClient manager in TileManagerClient.AllTileManagers)
            {
                manager.TileFieldEx.internalData.onTileDigged += OnTileChanged;
                manager.TileFieldEx.internalData.onTileFilled += OnTileChanged;
            }
        }

        private void UnRegisterTileDigged()
        {
            foreach (TileManagerClient manager in TileManagerClient.AllTileManagers)
            {
                manager.TileFieldEx.internalData.onTileDigged -= OnTileChanged;
                manager.TileFieldEx.internalData.onTileFilled -= OnTileChanged;
            }
        }

        /// <summary>
        /// A dig or fill matters only if one of the changed tile's EightNeighbours belongs to the
        /// room. In that case the border, whose dirt and baseboards depend on which tiles are dug,
        /// is marked dirty.
        /// </summary>
        private void OnTileChanged(object sender, AsyncTileFieldData.TileEventArgs args)
        {
            Tile t = args.tile;

            bool anyInside = false;
            SmallTileList neighbours = t.EightNeighbours();
            for (int i = 0; i < neighbours.Length; i++)
            {
                Tile tile = neighbours[i];
                if (tiles.Contains(tile))
                {
                    anyInside = true;
                    break;
                }
            }
            if (anyInside)
            {
                OnBorderDirty();
            }
        }

        /// <summary>
        /// Entry point for floor rebuilds caused by rubbish changes; ignored during teardown and
        /// for tiles outside the room, such as a tile a rubbish cutout touched that has since been
        /// removed.
        /// </summary>
        private void OnTileFloorMeshDirty(Tile tile)
        {
            if (inDestroy)
            {
                return;
            }
            if (!tiles.Contains(tile))
            {
                return;
            }

            UpdateTileFloor(tile);
        }

        /// <summary>
        /// Handles workstation collection changes. Finished marks the border dirty, while ItemAdded
        /// and ItemRemoved queue interactable changes. With a null GameObject, only the Finished
        /// branch can act.
        /// </summary>
        [SynchFrom(50629, false)]
        public void OnWorkstationsChanged(GameObject go, CollectionChanged change)
        {

            if (change == CollectionChanged.Finished)
            {
                OnBorderDirty();
            }

            if (go == null)
            {
                return;
            }

            if (change == CollectionChanged.ItemAdded)
            {
                AddInteractable(go);
            }
            else if (change == CollectionChanged.ItemRemoved)
            {
                RemoveInteractable(go);
            }
        }

        /// <summary>
        /// Objects without a CutoutMesh in their children are ignored entirely, so they neither
        /// punch holes nor get a floor mesh.
        /// </summary>
        private void AddInteractable(GameObject go)
        {
            CutoutMesh cutout = go.GetComponentInChildren<CutoutMesh>();
            if (cutout == null)
            {
                return;
            }

            InteractableChange(go, cutout, true);
        }

        /// <summary>
        /// Holds back the GameObject's deletion until BucketBaker reports the current frame done,
        /// using a PostponeDeletion reason that captures this frame number. It then queues the
        /// removal with no cutout.
        /// </summary>
        private void RemoveInteractable(GameObject go)
        {
            PostponeDeletion postpone = go.GetOrAddComponent<PostponeDeletion>();
            uint frame = (uint)Time.frameCount;
            postpone.AddReason(gameObject => CheckInteractDelete(gameObject, frame));

            InteractableChange(go, null, false);
        }

        /// <summary>
        /// Re-reads the CutoutMesh. With one, the object is queued as an add, which
        /// DoInteractUpdate checks with RemoveMismatched; without one, it is queued as a removal.
        /// </summary>
        public void ReplaceInteractable(GameObject go)
        {
            CutoutMesh cutout = go.GetComponentInChildren<CutoutMesh>();
            InteractableChange(go, cutout, cutout != null);
        }

        /// <summary>
        /// Deletion is allowed once the baker has finished the frame in which the removal was
        /// requested; until then it is postponed.
        /// </summary>
        private static PostponeDeletion.PostponeResult CheckInteractDelete(GameObject go, uint frame)
        {
            return BucketBaker.Instance.IsFrameDone(frame) ? PostponeDeletion.PostponeResult.CAN_BE_DELETED : PostponeDeletion.PostponeResult.POSTPONE;
        }


        /// <summary>
        /// Coalesces changes per GameObject: an existing queued entry for go is overwritten with
        /// the newest change, otherwise a new one is appended. For example, an add followed by a
        /// remove of the same object before the next update leaves only the removal. Processing is
        /// requested afterwards.
        /// </summary>
        private void InteractableChange(GameObject go, CutoutMesh cutout, bool isAdd)
        {
            InteractChange toAdd = new InteractChange() { gameObject = go, cutout = cutout, isAdd = isAdd };
            bool hadEntry = false;
            for (int i = 0; i < lazyInteractChange.Count; i++)
            {
                InteractChange change = lazyInteractChange[i];
                if (change.gameObject == go)
                {
                    lazyInteractChange[i] = toAdd;
                    hadEntry = true;
                }
            }

            if (!hadEntry)
            {
                lazyInteractChange.Add(toAdd);
            }
            OnInteractablesChanged();
        }

        /// <summary>
        /// Pair of 2D shapes; Contains is true only for points inside both the box and the circle.
        /// </summary>
        private struct DoubleBounds
        {
            public GameObject go;
            public rfBounds2D box;
            public rfCircle circle;

            public bool Contains(Pos pos)
            {
                return box.Contains(pos) && circle.Contains(pos);
            }
        }

        /// <summary>
        /// Routes tile area sync events to AddTile or RemoveTile; other change kinds are ignored.
        /// </summary>
        [SynchFrom(27698)]
        public void OnTileAreaChanged(Tile tile, CollectionChanged change)
        {
            if (change == CollectionChanged.ItemAdded)
            {
                AddTile(tile);
            }
            else if (change == CollectionChanged.ItemRemoved)
            {
                RemoveTile(tile);
            }
        }

        /// <summary>
        /// Adds a room tile. Invalid and already present tiles are ignored, and before enabling the
        /// tile is only recorded. Otherwise the walls get this room's type, the border is marked
        /// dirty, rubbish is placed, and the floor is rebuilt. Rubbish comes before the floor so
        /// the floor mesh is cut by the new rubbish cutouts.
        /// </summary>
        private void AddTile(Tile t)
        {
            if (!t.IsValid())
            {
                return;
            }

            if (!tiles.Add(t))
            {
                return;
            }

            if (!wasEnabled)
            {
                return;
            }
            
            if (myStaticGeometryManager == null)
            {
                myStaticGeometryManager = StaticGeometryManager.GetStaticGeometryManager(t.Center);
            }

            UpdateWallRoom(t, true);
            OnBorderDirty();
            CreateRubish(t);
            OnTileFloorMeshDirty(t);
        }

        /// <summary>
        /// Removes the tile's rubbish, floor holes, floor mesh and wall room type while the tile is
        /// still in the set, because SetTileHole skips tiles not in it. Removing from the set
        /// inside try and again in finally ensures the tile leaves the set even if a step throws;
        /// otherwise the second Remove does nothing.
        /// </summary>
        private void RemoveTile(Tile t)
        {
            if(!tiles.Contains(t))
            {
                return;
            }
            try
            {
                RemoveRubishOnTile(t);
                RemoveTileFloor(t);
                UpdateWallRoom(t, false);
                tiles.Remove(t);
                OnBorderDirty();
            }
            finally
            {
                tiles.Remove(t);
            }
        }

        /// <summary>
        /// Rebuilds one tile floor. The old mesh is removed, the tile's four subtiles are marked as
        /// holes in the tile field, and a new mesh is cut against the current interactable and
        /// rubbish cutouts.
        /// </summary>
        private void UpdateTileFloor(Tile t)
        {
            Profiler.BeginSample("UpdateTileFloorMesh");
            try
            {
                if (!tiles.Contains(t))
                {
                    return;
                }

                RemoveTileFloorMesh(t);
                SetTileHole(t, true);

                CreateTileFloorMesh(t);
            }
            finally
            {
                Profiler.EndSample();
            }
        }

        /// <summary>
        /// Picks a random floor variant from the shared data. Only when GetRandomFloor reports the
        /// first mesh does the tile get a random rotation of 90 * RandomUtil.Next(0, 3) degrees;
        /// other variants keep rotation 0. The resulting reference is stored for the tile in
        /// floorMeshes.
        /// </summary>
        private void CreateTileFloorMesh(Tile t)
        {
            MeshInstanceData.Options options;
            bool isFirstMesh;
            var visualDataRef = sharedData.GetRandomFloor(out options, out isFirstMesh);
            if (visualDataRef == null)
            {
                return;
            }

            int rnd = isFirstMesh ? RandomUtil.Next(0, 3) : 0;
            Quaternion rotation = Quaternion.AngleAxis(90 * rnd, Vector3.up);

            Assert(myStaticGeometryManager == StaticGeometryManager.GetStaticGeometryManager(t.Center), "You tried to add tiles of different StaticGeometryManagers. (Tile: {0})", t);

            floorMeshes[t.compressed] = AddMeshApplyCutouts(t, visualDataRef, t.GetCenterVec3() + FLOOR_HEIGHT * Vector3.up, rotation, Vector3.one, options);
        }

        /// <summary>
        /// Reverse of UpdateTileFloor: the holes are cleared before the mesh goes, which works only
        /// while the tile is still in the set.
        /// </summary>
        private void RemoveTileFloor(Tile t)
        {
            Profiler.BeginSample("RemoveTileFloorMesh");
            try
            {
                SetTileHole(t, false);
                RemoveTileFloorMesh(t);
            }
            finally
            {
                Profiler.EndSample();
            }
        }

        private void RemoveTileFloorMesh(Tile t)
        {
            MeshInstanceReference old;
            if (floorMeshes.TryGetValue(t.compressed, out old))
            {
                myStaticGeometryManager.RemoveMesh(old);
                floorMeshes.Remove(t.compressed);
            }
        }

        /// <summary>
        /// Marks or unmarks all four subtiles (indices 0 to 3) of the tile as holes. Skipped for
        /// tiles outside the set and for tiles that RoomClient.Get assigns to a different room, so
        /// rooms do not override each other's holes.
        /// </summary>
        private void SetTileHole(Tile t, bool state)
        {
            if (!tiles.Contains(t))
            {
                return;
            }

            RoomClient room = RoomClient.Get(t);
            if (room != null && room != GetComponent<RoomClient>())
            {
                return;
            }

            TileFieldAccess tfAccess = t.GetTileField();
            if (tfAccess != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    tfAccess.SetHole(new SubTile(t, i), state);
                }
            }
        }

        /// <summary>
        /// Scales the three basis columns and leaves the translation column, so the shape shrinks
        /// or grows around its own origin without moving. For example, scale 0.995 turns an x-axis
        /// column (1,0,0,0) into (0.995,0,0,0), while a translation of (4,0,2) stays.
        /// </summary>
        private Matrix4x4 ScaleMatrix(Matrix4x4 transform, float scale)
        {
            transform.SetColumn(0, transform.GetColumn(0) * scale);
            transform.SetColumn(1, transform.GetColumn(1) * scale);
            transform.SetColumn(2, transform.GetColumn(2) * scale);
            return transform;
        }

        /// <summary>
        /// Cuts a floor mesh before registering it. Every non-blockOnly interactable cutout is
        /// used, but rubbish cutouts only when the rubbish touches this tile, and each cutout is
        /// shrunk to 99.5% via ScaleMatrix. Cutting runs only when at least one cutout exists and
        /// the geometry has content; each geometry's mesh is replaced by its cut version in the
        /// value-type copy before AddObject. The pooled list and the profiler sample are closed in
        /// finally, including on the return path.
        /// </summary>
        private MeshInstanceReference AddMeshApplyCutouts(Tile tile, MeshAndUnityRefs visualDataRef, Vector3 position, Quaternion rotation, Vector3 scale, MeshInstanceData.Options options)
        {
            MeshAndUnityRefsValueType visualData = visualDataRef.AsValueType();
            Profiler.BeginSample("AddMeshApplyCutouts");
            List<CutoutMeshAndTransform> cutouts = ListPool<CutoutMeshAndTransform>.Get();
            try
            {
                Profiler.BeginSample("CollectCutouts");

                Profiler.BeginSample("Interactables");
                for (int i = 0; i < interactCutouts.Count; i++)
                {
                    CutoutMesh interactable = interactCutouts.Cutouts[i];
                    if (interactable.blockOnly)
                    {
                        continue;
                    }

                    Matrix4x4 transform = ScaleMatrix(interactCutouts.Transforms[i], 0.995f);
                    List<TriangleMesh2D<V2DEmpty>> cutoutMeshes = interactable.CutoutMeshes;
                    for (int j = 0; j < cutoutMeshes.Count; j++)
                    {
                        TriangleMesh2D<V2DEmpty> cutout = cutoutMeshes[j];
                        cutouts.Add(new CutoutMeshAndTransform { transform = transform, mesh = cutout });
                    }
                }

                Profiler.EndSample();

                Profiler.BeginSample("Rubish");
                for (int i = 0; i < allRubish.Count; i++)
                {
                    if (allRubish[i].cutout == null || allRubish[i].cutout.blockOnly || !allRubish[i].touchedTiles.Contains(tile)) 
                    {
                        continue;
                    }
                    CutoutMesh interactable = allRubish[i].cutout;
                    Matrix4x4 transform = ScaleMatrix(allRubish[i].transform, 0.995f);
                    List<TriangleMesh2D<V2DEmpty>> cutoutMeshes = interactable.CutoutMeshes;
                    for (int j = 0; j < cutoutMeshes.Count; j++)
                    {
                        TriangleMesh2D<V2DEmpty> cutout = cutoutMeshes[j];
                        cutouts.Add(new CutoutMeshAndTransform { transform = transform, mesh = cutout });
                    }
                }
                Profiler.EndSample();

                Profiler.EndSample();

                if (cutouts.Count > 0 && visualData.geometries.AnyContent())
                {
                    Profiler.BeginSample("ApplyCutouts");
                    Matrix4x4 meshTransform = Matrix4x4.TRS(position, rotation, scale);
                    for (int i = 0; i < visualData.geometries.Length; i++)
                    {
                        AsyncMeshAndMaterialValueType geo = visualData.geometries[i];
                        geo.mesh = ApplyCutouts(geo.mesh, meshTransform, cutouts);
                        visualData.geometries[i] = geo;
                    }
                    Profiler.EndSample();
                }
                Profiler.BeginSample("AddMesh");
                try
                {
                    return myStaticGeometryManager.AddObject(visualData, position, rotation, scale, options);
                }
                finally
                {
                    Profiler.EndSample();
                }
            }
            finally
            {
                ListPool<CutoutMeshAndTransform>.Free(ref cutouts);
                Profiler.EndSample();
            }
        }

        struct CutoutMeshAndTransform
        {
            public Matrix4x4 transform;
            public TriangleMesh2D<V2DEmpty> mesh;
        }

        /// <summary>
        /// Meshes lacking position, UV0 or normal data are returned unchanged because V2DFloor
        /// reads those attributes. Each cutout is applied with |=, which evaluates CutMesh every
        /// time rather than stopping at the first success. If nothing was cut, the original mesh is
        /// kept and no rebuilt copy is made.
        /// </summary>
        private AsyncMesh ApplyCutouts(AsyncMesh mesh, Matrix4x4 meshTransform,
            List<CutoutMeshAndTransform> cutouts)
        {
            if (!mesh.HasAttribute(VertexData.Attribute.POSITION) ||
                !mesh.HasAttribute(VertexData.Attribute.UV0) ||
                !mesh.HasAttribute(VertexData.Attribute.NORMAL))
            {
                return mesh;
            }
            TriangleMesh2D<V2DFloor> mesh2D = new TriangleMesh2D<V2DFloor>(mesh);
            TriangleCutter2D<V2DFloor> cutter = new TriangleCutter2D<V2DFloor>(mesh2D, meshTransform);

            bool anyCut = false;
            for (int i = 0; i < cutouts.Count; i++)
            {
                CutoutMeshAndTransform vData = cutouts[i];
                anyCut |= cutter.CutMesh(vData.mesh, vData.transform);
            }
            if (!anyCut)
            {
                return mesh;
            }
            TriangleMesh2D<V2DFloor> resultMesh2D = cutter.GetResult();
            return CreateAsyncMesh(resultMesh2D);
        }

        /// <summary>
        /// Debug helper: converts the 2D mesh and passes 75% of color together with color itself to
        /// DPM.AddTriangles.
        /// </summary>
        private void ShowMesh<T>(TriangleMesh2D<T> mesh2D, Matrix4x4 transform, Color color) where T : ILerpData<T>
        {
            ShowMesh(CreateAsyncMesh(mesh2D), transform, color);
        }

        private void ShowMesh(AsyncMesh mesh, Matrix4x4 transform, Color color)
        {
            DPM.AddTriangles(mesh, transform, color * 0.75f, color);
        }

        /// <summary>
        /// Flat debug mesh. Only positions are written, at height 0, with one vertex per triangle
        /// corner and an identity index buffer in which index n points to vertex n; for example, 2
        /// triangles give 6 vertices and indices 0 to 5.
        /// </summary>
        private AsyncMesh CreateAsyncMesh<T>(TriangleMesh2D<T> mesh2D) where T : ILerpData<T>
        {
            AsyncMesh.Builder mb = new AsyncMesh.Builder("RoomFloorVisualization");
            mb.PrepareMesh(VertexData.Attribute.POSITION
                           | VertexData.Attribute.NORMAL
                           | VertexData.Attribute.TANGENT
                           | VertexData.Attribute.UV0
                , mesh2D.TriangleCount * 3, 1);
            mb.PrepareIndexBuffer(0, mesh2D.TriangleCount * 3);

            for (int i = 0; i < mesh2D.TriangleCount; i++)
            {
                int index = i * 3;
                Triangle<T> triangle = mesh2D.GetTriangle(i);
                for (int j = 0; j < 3; j++)
                {
                    int cur = index + j;
                    V2D<T> v = triangle[j];
                    mb.SetIndex(0, cur, cur);
                    mb.SetPosition(cur, new float3((float)v.pos.X, 0, (float)v.pos.Z));
                }
            }
            return mb.GetMesh();
        }

        /// <summary>
        /// Same layout as the generic builder, but it also restores height, normal, tangent and UV0
        /// from each vertex's V2DFloor data. Overload resolution picks this version over the
        /// generic one for TriangleMesh2D&lt;V2DFloor&gt;, so ApplyCutouts gets full vertex data
        /// back.
        /// </summary>
        private AsyncMesh CreateAsyncMesh(TriangleMesh2D<V2DFloor> mesh2D)
        {
            AsyncMesh.Builder mb = new AsyncMesh.Builder("RoomFloorVisualization");
            mb.PrepareMesh(VertexData.Attribute.POSITION
                           | VertexData.Attribute.NORMAL
                           | VertexData.Attribute.TANGENT
                           | VertexData.Attribute.UV0
                , mesh2D.TriangleCount * 3, 1);

            mb.PrepareIndexBuffer(0, mesh2D.TriangleCount * 3);

            for (int i = 0; i < mesh2D.TriangleCount; i++)
            {
                int index = i * 3;
                Triangle<V2DFloor> triangle = mesh2D.GetTriangle(i);
                for (int j = 0; j < 3; j++)
                {
                    int cur = index + j;
                    V2D<V2DFloor> v = triangle[j];
                    mb.SetIndex(0, cur, cur);
                    mb.SetPosition(cur, new float3((float)v.pos.X, v.cargo.height, (float)v.pos.Z));
                    mb.SetNormal(cur, v.cargo.normal.Convert());
                    mb.SetTangent(cur, v.cargo.tangent.Convert());
                    mb.SetUv0(cur, v.cargo.uv0.Convert());
                }
            }

            return mb.GetMesh();
        }

        /// <summary>
        /// Per-vertex floor attributes carried through 2D cutting; FetchVertex reads them from the
        /// source mesh, taking height from the position's y.
        /// </summary>
        public struct V2DFloor : IFetchVertex, ILerpData<V2DFloor>
        {
            public float height;
            public Pos uv0;
            public float3 normal;
            public float4 tangent;

            /// <summary>
            /// Accumulates right's attributes scaled by weight. Starting from zero, adding a with
            /// 0.25 and b with 0.75 gives 0.25a + 0.75b; for example, heights 0 and 0.4 blend to
            /// 0.3.
            /// </summary>
            public void AddWeighted(V2DFloor right, float weight)
            {
                height += right.height * weight;
                uv0 += right.uv0 * weight;
                normal += right.normal * weight;
                tangent += right.tangent * weight;
            }

            public void FetchVertex(AsyncMesh mesh, int index)
            {
                height = mesh.GetPosition(index).y;
                uv0 = mesh.GetUv0(index).Convert();
                normal = mesh.GetNormal(index).Convert();
                tangent = mesh.GetTangent(index).Convert();
            }
        }

        /// <summary>
        /// Marks each undug four-neighbour of t as adjacent to this room's type, or to VOID when
        /// state is false. Dug neighbours are skipped, and tiles that RoomClient.Get assigns to
        /// another room are left unchanged.
        /// </summary>
        private void UpdateWallRoom(Tile t, bool state)
        {
            TileFieldAccess tfAccess = t.GetTileField();
            if (tfAccess == null)
            {
                return;
            }

            RoomClient room = RoomClient.Get(t);
            if (room != null && room != GetComponent<RoomClient>())
            {
                return;
            }

            RoomType type = state ? sharedData.roomType : RoomType.VOID;

            SmallTileList list = t.FourNeighbours(tfAccess.internalData);
            for (int i = 0; i < list.Length; i++)
            {
                Tile tile = list[i];
                if (tfAccess.IsDigged(tile))
                {
                    continue;
                }
                tfAccess.SetAdjacentRoom(t, tile, type);
            }
        }
        
        /// <summary>
        /// Requests a border rebuild. It is ignored during teardown or before enable. Outside play
        /// mode it rebuilds immediately; in play mode it is deferred to the manager's next
        /// beforeUpdateOnce, so many changes share one rebuild.
        /// </summary>
        private void OnBorderDirty()
        {
            if (inDestroy || !wasEnabled)
            {
                return;
            }
            if (!EditorApplication.isPlaying)
            {
                CreateBorder();
            }
            else
            {
                RegisterLazyBorderUpdate();
            }
        }

        /// <summary>
        /// Same scheduling as OnBorderDirty, applied to the queued interactable changes.
        /// </summary>
        private void OnInteractablesChanged()
        {
            if (inDestroy || !wasEnabled)
            {
                return;
            }
            if (!EditorApplication.isPlaying)
            {
                DoInteractUpdate();
            }
            else
            {
                RegisterLazyInteractUpdate();
            }
        }

        /// <summary>
        /// Clears the flag before processing so that changes queued during or after this run
        /// register the handler again.
        /// </summary>
        private void OnLazyInteractUpdate(StaticGeometryManager manager)
        {
            lazyInteractRegistered = false;
            DoInteractUpdate();
        }

        /// <summary>
        /// Applies queued interactable changes. For adds, the new cutout and world matrix are
        /// compared with the stored entry: a mismatch drops the old floor mesh, and a successful
        /// add creates a new one. Removals drop the floor mesh. Tiles reported through oldPlace are
        /// collected without duplicates. All rubbish on those tiles is then removed, recreated
        /// against the new blocking set, and finally the tile floors are re-cut, so the floors
        /// reflect both the new interactables and the new rubbish.
        /// </summary>
        private void DoInteractUpdate()
        {
            List<Tile> affectedTiles = ListPool<Tile>.Get();
            try
            {
                for (int i = 0; i < lazyInteractChange.Count; i++)
                {
                    InteractChange change = lazyInteractChange[i];
                    GameObject go = change.gameObject;
                    CutoutMesh toCheck = change.cutout;
                    bool isAdd = change.isAdd;

                    Tile[] oldPlace = null;

                    if (isAdd)
                    {
                        Matrix4x4 transform = go.transform.localToWorldMatrix;
                        if (interactCutouts.RemoveMismatched(go, toCheck, transform))
                        {
                            DestroyInteractFloor(go);
                        }
                        if (interactCutouts.Add(go, toCheck, transform, out oldPlace))
                        {
                            CreateInteractFloor(go, toCheck);
                        }
                    }
                    else
                    {
                        if (interactCutouts.Remove(go, out oldPlace))
                        {
                            DestroyInteractFloor(go);
                        }
                    }

                    if (oldPlace != null)
                    {
                        affectedTiles.AppendUnique(oldPlace);
                    }
                }

                lazyInteractChange.Clear();

                //remove rubish on affected tiles
                for (int i = 0; i < affectedTiles.Count; i++)
                {
                    Tile t = affectedTiles[i];
                    RemoveRubishOnTile(t);
                }

                //re-add allowed rubish
                for (int i = 0; i < affectedTiles.Count; i++)
                {
                    Tile tile = affectedTiles[i];
                    CreateRubish(tile);
                }

                //re-render  needed floors holes have been punched
                for (int i = 0; i < affectedTiles.Count; i++)
                {
                    Tile t = affectedTiles[i];
                    UpdateTileFloor(t);
                }
            }
            finally
            {
                ListPool<Tile>.Free(ref affectedTiles);
            }
        }

        /// <summary>
        /// The flag keeps a second subscription from being added before OnLazyBorderUpdate runs and
        /// resets it.
        /// </summary>
        private void RegisterLazyBorderUpdate()
        {
            if (lazyBorderRegistered)
            {
                return;
            }

            lazyBorderRegistered = true;
            myStaticGeometryManager.beforeUpdateOnce += OnLazyBorderUpdate;
        }

        private void RegisterLazyInteractUpdate()
        {
            if (lazyInteractRegistered)
            {
                return;
            }

            lazyInteractRegistered = true;
            myStaticGeometryManager.beforeUpdateOnce += OnLazyInteractUpdate;
        }

        private void OnLazyBorderUpdate(StaticGeometryManager manager)
        {
            lazyBorderRegistered = false;
            CreateBorder();
        }

        /// <summary>
        /// Rebuilds the whole border from scratch. Old pieces are destroyed, the static edgeCreator
        /// computes the edges of all room tiles, and rnd is reseeded with this room's seed, so the
        /// random choices depend only on the seed and the order of calls. Dirt is laid before
        /// baseboards and both draw from the same sequence. edgeCreator is cleared afterwards
        /// because all instances share it.
        /// </summary>
        private void CreateBorder()
        {
            if (inDestroy)
            {
                return;
            }

            DestroyAllBorders();

            List<Tile> create = ListPool<Tile>.Get();
            try
            {
                create.Append(tiles);
                edgeCreator.CreateEdges(create);

                if (seed == 0)
                {
                    seed = RandomUtil.Next();
                }
                rnd.Reinitialize(seed);

                CreateDirtBorder(edgeCreator);
                CreateBaseboard(edgeCreator);

                edgeCreator.Clear();
            }
            finally
            {
                ListPool<Tile>.Free(ref create);
            }
        }

        /// <summary>
        /// True if any of the eight neighbours is not dug.
        /// </summary>
        private bool IsNeighbouringWall(Tile tile)
        {
            TileFieldAccess tfAccess = tile.GetTileField();
            SmallTileList neightbours = tile.EightNeighbours(tfAccess.internalData);
            for (int i = 0; i < neightbours.Length; i++)
            {
                Tile n = neightbours[i];
                if (!tfAccess.IsDigged(n))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Random generator shared by all instances; it is reseeded at the start of each border
        /// build and each rubbish build, so results depend on that seed rather than on earlier use.
        /// </summary>
        [NonSerialized]
        private static RandomMono rnd = new RandomMono();
        /// <summary>
        /// Scratch edge sets shared by all instances: edgeCreator holds the room outline, and
        /// edgeCreator2 and edgeCreator3 hold the wall and non-wall parts used for baseboards. Each
        /// is cleared after use.
        /// </summary>
        private static TileEdgeCreator edgeCreator = new TileEdgeCreator();
        private static TileEdgeCreator edgeCreator2 = new TileEdgeCreator();
        private static TileEdgeCreator edgeCreator3 = new TileEdgeCreator();
        /// <summary>
        /// Positions where FloorLightQuickfix rubbish was placed; GetRubishAmountForTile measures
        /// distances to them, and DestroyAllRubish empties the list.
        /// </summary>
        private List<Pos> lightQuickFix = new List<Pos>();


        /// <summary>
        /// How a baseboard run ends, as chosen by GetEdgeTermination. None, returned for LEFT or
        /// RIGHT edges that meet another wall edge, places nothing. CornerOpen and CornerClosed
        /// place corner pieces. Straight and NoWallStraight place end caps, the latter optionally
        /// with a wrap-around piece.
        /// </summary>
        private enum EdgeTermination
        {
            None,
            NoWallStraight,
            Straight,
            CornerOpen,
            CornerClosed,
        }

        /// <summary>
        /// Reseeds the shared rnd randomly, then tries every rubbish category on the tile in order.
        /// </summary>
        private void CreateRubish(Tile tile)
        {
            if (inDestroy)
            {
                return;
            }

            rnd.Reinitialize(RandomUtil.Next());
            for (int i = 0; i < sharedData.rubish.Count; i++)
            {
                CreateRubish(i, tile);
            }
        }

        /// <summary>
        /// Places up to amount pieces of one rubbish category. FloorRubish uses a random point
        /// inside the tile; other types use the tile centre. A piece is dropped if its point is
        /// blocked, its mesh entry is null, its cutout reaches tiles outside the room, or its
        /// cutout overlaps an existing one. Rotation is a random yaw, and the uniform scale lies
        /// between minScale and maxScale; for example, 0.8 and 1.2 with a roll of 0.5 give 1.0. The
        /// same index selects from both rubishAsync[rubishIndex] and rubish.objects, so those must
        /// line up.
        /// </summary>
        private void CreateRubish(int rubishIndex, Tile tile)
        {
            if (sharedData == null || sharedData.rubishAsync == null)
            {
                Fail("fail!");
            }
            if (sharedData.rubishAsync[rubishIndex] == null || sharedData.rubishAsync[rubishIndex].Length == 0)
            {
                return;
            }

            RoomFloorVisualizationShared.RubishData rubish = sharedData.rubish[rubishIndex];
            int amount = GetRubishAmountForTile(tile, rubish);
            for (int i = 0; i < amount; i++)
            {
                Pos rubPos = tile.Center;
                if (rubish.type == RoomFloorVisualizationShared.RubishType.FloorRubish)
                {
                    rubPos = GetRandomPoint(tile);
                }

                if (IsBlocked(rubPos))
                {
                    continue;
                }

                int index = rnd.Next(sharedData.rubishAsync[rubishIndex].Length);
                RoomFloorVisualizationShared.RubishMeshAsync visualDataRef = sharedData.rubishAsync[rubishIndex][index];
                if (visualDataRef == null)
                {
                    continue;
                }
                Quaternion rotation = Quaternion.AngleAxis(rnd.NextFloat() * 360, Vector3.up);
                Vector3 scale = Vector3.one * ((rubish.maxScale - rubish.minScale) * rnd.NextFloat() + rubish.minScale);
                Matrix4x4 transform = Matrix4x4.TRS(rubPos.ToVector3Zero(), rotation, scale);

                Rubish toAdd = new Rubish();
                toAdd.transform = transform;
                CutoutMesh cutout = rubish.objects[index].GetComponent<CutoutMesh>();
                if (cutout != null)
                {
                    var touchedTiles = ListPool<Tile>.Get();
                    try
                    {
                        cutout.GetTouchedTiles(transform, touchedTiles);
                        if (!AllContained(touchedTiles))
                        {
                            // A continue inside try still runs finally, so the pooled list is
                            // returned.
                            continue;
                        }
                        if (IsBlocked(cutout.CutoutMeshes, transform, touchedTiles))
                        {
                            continue;
                        }
                        // Copied to an array because the pooled list is freed below.
                        var alloc = touchedTiles.ToArray();
                        toAdd.cutout = cutout;
                        toAdd.transform = transform;
                        toAdd.touchedTiles = alloc;

                    }
                    finally
                    {
                        ListPool<Tile>.Free(ref touchedTiles);
                    }
                }
                else
                {
                    toAdd.touchedTiles = new[] { tile };
                }
                if (rubish.type == RoomFloorVisualizationShared.RubishType.FloorLightQuickfix)
                {
                    lightQuickFix.Add(rubPos);
                }
                

                // One reference for the main mesh, plus a second when the variant has a floor
                // mesh; that floor mesh also ignores brick AO.
                toAdd.meshes = new MeshInstanceReference[visualDataRef.floorMesh != null ? 2 : 1];
                toAdd.meshes[0] = myStaticGeometryManager.AddObject(visualDataRef.mainMesh.AsValueType(), rubPos.ToVector3Zero(), rotation, scale, MeshInstanceData.Options.IS_BRICK);
                if (visualDataRef.floorMesh != null)
                {
                    toAdd.meshes[1] = myStaticGeometryManager.AddObject(visualDataRef.floorMesh.AsValueType(), rubPos.ToVector3Zero(), rotation, scale, MeshInstanceData.Options.IS_BRICK | MeshInstanceData.Options.IGNORE_BRICK_AO);
                }
                allRubish.Add(toAdd);

                // Only rubbish with a cutout affects floors, so only then are its tiles re-cut.
                if (toAdd.cutout != null)
                {
                    for (int j = 0; j < toAdd.touchedTiles.Length; j++)
                    {
                        OnTileFloorMeshDirty(toAdd.touchedTiles[j]);
                    }
                }
            }
        }

        /// <summary>
        /// True only when every touched tile is a room tile; an empty list returns true.
        /// </summary>
        private bool AllContained(List<Tile> touchedTiles)
        {
            for (int i = 0; i < touchedTiles.Count; i++)
            {
                if (!tiles.Contains(touchedTiles[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Number of pieces for one category on one tile, with density rolled between minDensity
        /// and maxDensity. FloorRubish rounds the density and never goes below 0: min 0.5, max 2.5
        /// and a roll of 0.25 give 1.0, so one piece. Grid uses a step of max(1, round(1/density)):
        /// density 0.25 gives a step of 4, so for non-negative coordinates only tiles whose X and Z
        /// are both multiples of 4 get a piece. FloorLightQuickfix scales amount by the distance to
        /// earlier such points, zeroes it next to walls, and caps it at 1.
        /// </summary>
        private int GetRubishAmountForTile(Tile tile, RoomFloorVisualizationShared.RubishData rubish)
        {
            int amount = 0;
            float density = rubish.minDensity + rnd.NextFloat() * (rubish.maxDensity - rubish.minDensity);
            if (rubish.type == RoomFloorVisualizationShared.RubishType.FloorLightQuickfix)
            {
                Pos center = tile.Center;
                float inner = 3;
                float outer = 3;
                float max = inner + outer;
                for (int i = 0; i < lightQuickFix.Count; i++)
                {
                    if (lightQuickFix[i].DistanceSq(center) < max * max)
                    {
                        float distance = lightQuickFix[i].Distance(center);
                        // Within inner + outer = 6 units, the factor ramps from 0 at distance 3 to
                        // 1 at distance 6; for example, a distance of 4.5 gives 0.5.
                        amount = Mathf.RoundToInt(amount * Mathf.Clamp01((distance - inner) / outer));
                    }
                    if (amount > 0 && IsNeighbouringWall(tile))
                    {
                        amount = 0;
                    }
                }
                amount = Mathf.Min(1, amount);
            }
            else if (rubish.type == RoomFloorVisualizationShared.RubishType.FloorRubish)
            {
                amount = MathEx.Max(MathEx.RoundToInt(density), 0);
            }
            else if (rubish.type == RoomFloorVisualizationShared.RubishType.Grid)
            {
                int test = MathEx.Max(1, MathEx.RoundToInt(1 / density)); 
                amount = tile.X % test + tile.Z % test == 0 ? 1 : 0;
            }
            return amount;
        }

        /// <summary>
        /// Walks from the end so that indices below i are unaffected when DestroyRubish removes
        /// entry i.
        /// </summary>
        private void RemoveRubishOnTile(Tile tile)
        {
            for (int i = allRubish.Count - 1; i >= 0; i--)
            {
                if (allRubish[i].touchedTiles.Contains(tile))
                {
                    DestroyRubish(i);
                }
            }
        }

        /// <summary>
        /// Also forgets the light positions, so the next build starts without distance data.
        /// </summary>
        private void DestroyAllRubish()
        {
            for (int i = allRubish.Count - 1; i >= 0; i--)
            {
                DestroyRubish(i);
            }
            allRubish.Clear();
            lightQuickFix.Clear();
        }

        /// <summary>
        /// Removes the entry first, then its meshes. Rubbish with a cutout re-cuts its touched
        /// tiles so the holes close, which OnTileFloorMeshDirty skips during teardown.
        /// </summary>
        private void DestroyRubish(int index)
        {
            Rubish rubish = allRubish[index];
            allRubish.RemoveAtUnsorted(index);

            for (int i = 0; i < rubish.meshes.Length; i++)
            {
                myStaticGeometryManager.RemoveMesh(rubish.meshes[i]);
            }
            if (rubish.cutout != null)
            {
                foreach (Tile t in rubish.touchedTiles)
                {
                    OnTileFloorMeshDirty(t);
                }
            }
        }

        /// <summary>
        /// Uniform point in the tile bounds: Min plus (u, v) scaled by Size. For example, bounds
        /// Min (6, 9), Size (3, 3), u 0.5 and v 0.2 give (7.5, 9.6).
        /// </summary>
        Pos GetRandomPoint(Tile tile)
        {
            EvilBounds bounds = tile.GetBounds();
            Pos test = new Pos(rnd.NextFloat(), rnd.NextFloat());
            test = test.CmpMultiply(tile.GetBounds().Size);

            return bounds.Min + test;
        }

        /// <summary>
        /// A point is blocked if any interactable cutout contains it, or if the cutout of rubbish
        /// touching the point's tile contains it.
        /// </summary>
        bool IsBlocked(Pos point)
        {
            for (int i = 0; i < interactCutouts.Count; i++)
            {
                if (interactCutouts.Cutouts[i].IsContained(point))
                {
                    return true;
                }
            }
            for (int i = 0; i < allRubish.Count; i++)
            {
                bool anyTouch = false;
                Tile test = point.ToTile();

                for (int j = 0; j < allRubish[i].touchedTiles.Length; j++)
                {
                    if (allRubish[i].touchedTiles[j] == test)
                    {
                        anyTouch = true;
                        break;
                    }
                }
                if (!anyTouch)
                {
                    //if rubish does not overlap with the tile we check for blockage, we skip this rubish
                    continue;
                }

                if (allRubish[i].cutout == null)
                {
                    continue;
                }

                if (allRubish[i].cutout.IsContained(point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tests a candidate cutout against existing ones in the candidate's local space. Each
        /// other triangle is mapped with inverse(candidate) * other transform, so the candidate
        /// meshes need no transforming. All interactable cutouts are checked, but rubbish only when
        /// it shares a touched tile with the candidate; the first collision returns true.
        /// </summary>
        bool IsBlocked(List<TriangleMesh2D<V2DEmpty>> toCheck, Matrix4x4 transform, List<Tile> touchedTiles)
        {
            Matrix4x4 inverted = transform.inverse; 
            for (int i = 0; i < interactCutouts.Count; i++)
            {
                var interact = interactCutouts.Cutouts[i];
                Matrix4x4 interactTransform = inverted * interactCutouts.Transforms[i];
                for (int j = 0; j < interact.CutoutMeshes.Count; j++)
                {
                    var cutoutMesh = interact.CutoutMeshes[j];
                    for (int triIndex = 0; triIndex < cutoutMesh.triangles.Count; triIndex++)
                    {
                        var tri = cutoutMesh.triangles[triIndex];
                        tri.v0.pos = interactTransform.MultiplyPoint3x4(tri.v0.pos.ToVector3Zero()).ToPos();
                        tri.v1.pos = interactTransform.MultiplyPoint3x4(tri.v1.pos.ToVector3Zero()).ToPos();
                        tri.v2.pos = interactTransform.MultiplyPoint3x4(tri.v2.pos.ToVector3Zero()).ToPos();

                        for (int i1 = 0; i1 < toCheck.Count; i1++)
                        {
                            if (toCheck[i1].CollidesWith(tri))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            
            for (int i = 0; i < allRubish.Count; i++)
            {
                var rubishAlloc = allRubish[i];
                if (rubishAlloc.cutout == null)
                {
                    continue;
                }

                bool rubishIsOnTouchedTile = false;
                for (int ii = 0; ii < touchedTiles.Count; ii++)
                {
                    if (rubishAlloc.touchedTiles.Contains(touchedTiles[ii]))
                    {
                        rubishIsOnTouchedTile = true;
                        break;
                    }
                }
                if (!rubishIsOnTouchedTile)
                {
                    continue;
                }

                Matrix4x4 rubishBasedTransform = inverted * rubishAlloc.transform;
                for (int j = 0; j < rubishAlloc.cutout.CutoutMeshes.Count; j++)
                {
                    var cutoutMesh = rubishAlloc.cutout.CutoutMeshes[j];
                    for (int triIndex = 0; triIndex < cutoutMesh.triangles.Count; triIndex++)
                    {
                        var tri = cutoutMesh.triangles[triIndex];
                        tri.v0.pos = rubishBasedTransform.MultiplyPoint3x4(tri.v0.pos.ToVector3Zero()).ToPos();
                        tri.v1.pos = rubishBasedTransform.MultiplyPoint3x4(tri.v1.pos.ToVector3Zero()).ToPos();
                        tri.v2.pos = rubishBasedTransform.MultiplyPoint3x4(tri.v2.pos.ToVector3Zero()).ToPos();

                        for (int i1 = 0; i1 < toCheck.Count; i1++)
                        {
                            if (toCheck[i1].CollidesWith(tri))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A placed rubbish piece: one or two mesh references, an optional cutout with its world
        /// transform, and the tiles it covers (just its own tile when it has no cutout).
        /// </summary>
        struct Rubish
        {
            public MeshInstanceReference[] meshes;
            public CutoutMesh cutout;
            public Matrix4x4 transform;
            public Tile[] touchedTiles;
        }

        /// <summary>
        /// Lays dirt along every outline edge in edgeCreator order, drawing from the shared rnd.
        /// </summary>
        private void CreateDirtBorder(TileEdgeCreator edges)
        {
            foreach (TileEdge edge in edges)
            {
                CreateDirtOnEdge(edge);
            }
        }

        /// <summary>
        /// Baseboards need their shared assets, checked through baseboardConditionsMet. In
        /// Everywhere mode, all edge segments count as wall edges and noWall stays empty.
        /// Otherwise, edges are split into runs facing undug tiles (wall) and runs facing dug tiles
        /// (no wall). Each wall run then gets a start and an end termination.
        /// </summary>
        private void CreateBaseboard(TileEdgeCreator edges)
        {
            if (!sharedData.baseboardConditionsMet)
            {
                return;
            }

            TileEdgeCreator hasWall = edgeCreator2;
            TileEdgeCreator noWall = edgeCreator3;
            if (sharedData.baseboardData.mode == RoomFloorVisualizationShared.BaseboardMode.Everywhere)
            {
                GetEdgesWithWallStatus(edges, hasWall, true, true);
            }
            else
            {
                GetEdgesWithWallStatus(edges, hasWall, true, false);
                GetEdgesWithWallStatus(edges, noWall, false, true);
            }

            foreach (TileEdge edge in hasWall)
            {
                EdgeTermination start = GetEdgeTermination(hasWall, noWall, edge, true);
                EdgeTermination end = GetEdgeTermination(hasWall, noWall, edge, false);
                CreateBaseboardOnEdge(edge, start, end);
            }

            edgeCreator2.Clear();
            edgeCreator3.Clear();
        }


        /// <summary>
        /// Chooses the end piece at edge.min (start) or edge.max (end). If another wall edge shares
        /// that point, LEFT and RIGHT edges return None, and other edges return CornerClosed when
        /// the neighbour runs from the point in the edge's InnerDirection, or CornerOpen otherwise.
        /// Without a neighbour, it checks the tile one step past the end and one step outward: dug
        /// gives NoWallStraight and undug gives Straight. For example, direction (1,0) and
        /// InnerDirection (0,1) at the start give (-1,0) - (0,1) = (-1,-1).
        /// </summary>
        private EdgeTermination GetEdgeTermination(TileEdgeCreator wallEdges, TileEdgeCreator nonWallEdges, TileEdge edge, bool start)
        {
            var point = start ? edge.min : edge.max;
            TileEdge result;
            if (GetConnectedEdge(wallEdges, point, edge, out result))
            {
                if (edge.side == TileEdge.Side.RIGHT || edge.side == TileEdge.Side.LEFT)
                {
                    return EdgeTermination.None;
                }
                var other = result.min == point ? result.max : result.min;
                var dir = other - point;
                dir = new Vector2i(Math.Sign(dir.X), Math.Sign(dir.Z));
                if (edge.InnerDirection == dir)
                {
                    return EdgeTermination.CornerClosed;
                }
                else
                {
                    return EdgeTermination.CornerOpen;
                }
            }
            Tile limit = start ? edge.GetInnerTile(0) : edge.GetInnerTile(edge.Length - 1);
            Vector2i dir2 = (start ? -edge.direction : edge.direction) - edge.InnerDirection;
            if (limit.Delta(dir2.X, dir2.Z).IsDigged())
            {
                return EdgeTermination.NoWallStraight;
            }
            return EdgeTermination.Straight;
        }

        /// <summary>
        /// Returns the first edge other than exclude that starts or ends at point; with several
        /// matches, the enumeration order decides.
        /// </summary>
        private bool GetConnectedEdge(TileEdgeCreator edges, Vector2i point, TileEdge exclude, out TileEdge result)
        {
            foreach (TileEdge edge in edges)
            {
                if (edge == exclude)
                {
                    continue;
                }

                if (edge.min == point || edge.max == point)
                {
                    result = edge;
                    return true;
                }
            }
            result = default(TileEdge);
            return false;
        }

        /// <summary>
        /// Splits each edge into maximal runs of unit segments whose outside tile (the inner tile
        /// minus InnerDirection) matches the filter, and adds each run to output. The test passes
        /// undug tiles when outputWall is set and dug tiles when outputDigged is set; with both
        /// true every segment passes, so whole edges are copied.
        /// </summary>
        private void GetEdgesWithWallStatus(TileEdgeCreator edges, TileEdgeCreator output, bool outputWall, bool outputDigged)
        {
            foreach (TileEdge edge in edges)
            {
                TileFieldAccess tf = edge.GetInnerTile(0).GetTileField();

                bool active = false;
                TileEdge current = new TileEdge();
                int length = edge.Length;
                for (int i = 0; i < length; i++)
                {
                    Tile inner = edge.GetInnerTile(i);
                    Tile bottomTile = inner.Delta(-edge.InnerDirection.X, -edge.InnerDirection.Z);
                    bool isDigged = tf.IsDigged(bottomTile);
                    if (!isDigged == outputWall || isDigged == outputDigged)
                    {
                        TileEdge next = edge.GetSegment(i, i + 1);
                        if (!active)
                        {
                            current = next;
                            active = true;
                        }
                        else
                        {
                            current.Connect(next);
                        }
                    }
                    else if (active)
                    {
                        output.AddEdge(current);
                        active = false;
                    }
                }
                if (active)
                {
                    output.AddEdge(current);
                    active = false;
                }
            }
        }


        /// <summary>
        /// Walks the edge in subtile steps from a subtile beside the first inner tile toward end,
        /// placing the start termination on the first step, the end termination on the step just
        /// before end, and straight pieces in between. The loop stops only when a step lands
        /// exactly on end.
        /// </summary>
        void CreateBaseboardOnEdge(TileEdge edge, EdgeTermination inTerm, EdgeTermination outTerm)
        {
            Tile first = edge.GetInnerTile(0);
            Tile last = edge.GetInnerTile(edge.Length);

            Vector2i dir = edge.direction;

            int sx = MathEx.RoundToInt(edge.InnerToBorderDirection.X);
            int sz = MathEx.RoundToInt(edge.InnerToBorderDirection.Z);
            SubTile current = new SubTile(first, sx, sz);
            SubTile end = new SubTile(last, sx + dir.X * 2, sz + dir.Z * 2);

            bool isFirst = true;
            bool isLast = false;
            while (current != end)
            {
                if (isFirst)
                {
                    PlaceBaseboardTermination(edge, current, false, inTerm);
                }
                else if (isLast)
                {
                    PlaceBaseboardTermination(edge, current, true, outTerm);
                }
                else
                {
                    PlaceBaseboardSide(edge, current);
                }

                current = current.GetDelta(dir.X, dir.Z);
                isFirst = false;
                isLast = end == current.GetDelta(dir.X, dir.Z);
            }
        }

        /// <summary>
        /// NoWallStraight places an end cap and, if wrapTerminators is set, a second wrapped piece.
        /// </summary>
        private void PlaceBaseboardTermination(TileEdge edge, SubTile current, bool isEnd, EdgeTermination term)
        {
            switch (term)
            {
                case EdgeTermination.None: break;
                case EdgeTermination.NoWallStraight:
                    PlaceBaseboardEnd(edge, current, isEnd, false);
                    if (sharedData.baseboardData.wrapTerminators)
                    {
                        PlaceBaseboardEnd(edge, current, isEnd, true);
                    }
                    break;
                case EdgeTermination.Straight: PlaceBaseboardEnd(edge, current, isEnd); break;
                case EdgeTermination.CornerOpen: PlaceBaseboardCornerOpen(edge, current, isEnd); break;
                case EdgeTermination.CornerClosed: PlaceBaseboardCornerClosed(edge, current, isEnd); break;
            }
        }


        /// <summary>
        /// Rows are indexed by (int)edge.side. Columns 0 and 1 give the end and start angle;
        /// columns 2 and 3 give the angle added for the wrap-around part at the end and start. For
        /// example, row 0 at a start with wrap gives 0 + 270 = 270 degrees.
        /// </summary>
        private static readonly int[,] TerminatorRotations = new[,] { {90, 0, 90, 270 }, { 90, 180, 270, 90 }, { 180, 270, 270, 90 }, { 0, 270, 90, 270 } };
        /// <summary>
        /// End cap placed 0.75 units from the subtile centre toward the border; the wrap-around
        /// part is moved a further 1.5 units against InnerDirection. Its mesh is picked from
        /// baseboardCornerOpenAsync.
        /// </summary>
        private void PlaceBaseboardEnd(TileEdge edge, SubTile current, bool isEnd, bool wrapAroundPart = false)
        {
            Pos offset = current.Center + 0.75f*edge.InnerToBorderDirection;

            float angle = TerminatorRotations[(int) edge.side, isEnd ? 0 : 1];
            if (wrapAroundPart)
            {
                angle += TerminatorRotations[(int) edge.side, isEnd ? 2 : 3];
                offset -= 1.5f * new Pos(edge.InnerDirection.X, (float)edge.InnerDirection.Z);
            }
            Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
            MeshAndUnityRefs cornerData = sharedData.baseboardCornerOpenAsync[rnd.Next(sharedData.baseboardCornerOpenAsync.Length)];
            var meshReference = myStaticGeometryManager.AddObject(cornerData.AsValueType(), offset.ToVector3Zero(),
                rotation, Vector3.one, MeshInstanceData.Options.IS_BRICK);
            borderMeshes.Add(meshReference);
        }

        /// <summary>
        /// Open corner: angle 0 at the start and 90 at the end on BOTTOM edges; 270 and 180 on
        /// other sides.
        /// </summary>
        private void PlaceBaseboardCornerOpen(TileEdge edge, SubTile current, bool isEnd)
        {
            Pos offset = current.Center + 0.75f * edge.InnerToBorderDirection;

            float angle = edge.side != TileEdge.Side.BOTTOM ? 
                isEnd ? 180 : 270 
                : isEnd ? 90 : 0;

            Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
            MeshAndUnityRefs cornerData = sharedData.baseboardCornerOpenAsync[rnd.Next(sharedData.baseboardCornerOpenAsync.Length)];
            var meshReference = myStaticGeometryManager.AddObject(cornerData.AsValueType(), offset.ToVector3Zero(),
                rotation, Vector3.one, MeshInstanceData.Options.IS_BRICK);
            borderMeshes.Add(meshReference);
        }

        /// <summary>
        /// Closed corner: angle 0 at the start and 270 at the end on BOTTOM edges; 90 and 180 on
        /// other sides.
        /// </summary>
        private void PlaceBaseboardCornerClosed(TileEdge edge, SubTile current, bool isEnd)
        {
            Pos offset = current.Center + 0.75f * edge.InnerToBorderDirection;

            float angle = edge.side != TileEdge.Side.BOTTOM ? 
                isEnd ? 180 : 90 
                : isEnd ? 270 : 0;

            Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.up);
            MeshAndUnityRefs cornerData = sharedData.baseboardCornerClosedAsync[rnd.Next(sharedData.baseboardCornerClosedAsync.Length)];
            var meshReference = myStaticGeometryManager.AddObject(cornerData.AsValueType(), offset.ToVector3Zero(),
                rotation, Vector3.one, MeshInstanceData.Options.IS_BRICK);
            borderMeshes.Add(meshReference);
        }

        /// <summary>
        /// Straight piece rotated by 90 degrees per side index, using a random variant from
        /// baseboardSideAsync.
        /// </summary>
        private void PlaceBaseboardSide(TileEdge edge, SubTile current)
        {
            Quaternion rotation = Quaternion.AngleAxis((int)edge.side * 90f, Vector3.up);
            Pos offset = current.Center + 0.75f * edge.InnerToBorderDirection;


            MeshAndUnityRefs sideData = sharedData.baseboardSideAsync[rnd.Next(sharedData.baseboardSideAsync.Length)];
            var meshReference = myStaticGeometryManager.AddObject(sideData.AsValueType(), offset.ToVector3Zero(), rotation, Vector3.one, MeshInstanceData.Options.IS_BRICK);
            borderMeshes.Add(meshReference);
        }

        /// <summary>
        /// Dirt needs both the terminated material and the side material.
        /// </summary>
        private bool DirtConditionsMet()
        {
            return sharedData.dirtData.borderTerminated != null && sharedData.dirtData.borderSide != null;
        }

        /// <summary>
        /// Dirt strip for one edge: a terminated piece at inner tile 0, a side piece for each tile
        /// stepped by direction up to inner tile Length, and a terminated piece there, rotated the
        /// other way. All pieces use the shared border mesh lifted 0.05 above the floor, stretched
        /// by dirtArea along z, and mirrored on z with a 50% chance from rnd. Vertical edges are
        /// detected by equal min.X and max.X, and the _Area material value is set before use.
        /// </summary>
        private void CreateDirtOnEdge(TileEdge edge)
        {
            if (!DirtConditionsMet())
            {
                return;
            }
            sharedData.dirtData.borderTerminated.SetFloat("_Area", sharedData.dirtData.dirtArea);

            Assert(myStaticGeometryManager != null, "You tried to create a room border but we don't have a StaticGeometryManagers set.");

            Tile first = edge.GetInnerTile(0);
            Tile last = edge.GetInnerTile(edge.Length);

            Vector2i dir = edge.direction;
            bool isVert = edge.min.X == edge.max.X;

            AsyncMesh separatedBorderMesh = RoomFloorVisualizationShared.GetBorderMesh();

            Vector3 scale = new Vector3(1, 1, sharedData.dirtData.dirtArea);
            int[] materials = { BucketBaker.Instance.GetMaterialId(sharedData.dirtData.borderTerminated) };
            //create terminator

            Pos offset = first.Center + edge.GetInnerTileToBorderOffset();
            MeshInstanceReference willBeFirst = myStaticGeometryManager.AddMesh(
                separatedBorderMesh,
                materials,
                offset.ToVector3Zero() + Vector3.up * 0.05f, isVert
                    ? Quaternion.AngleAxis(270, Vector3.up)
                    : Quaternion.identity,
                scale.CmpMultiply(rnd.NextFloat() < 0.5f
                    ? Vector3.one
                    : new Vector3(1, 1, -1)), MeshInstanceData.Options.IS_BRICK | MeshInstanceData.Options.IGNORE_BRICK_AO);
            borderMeshes.Add(willBeFirst);

            Tile current = first.Delta(dir.X, dir.Z);
            while (current != last)
            {
                int[] materials2 = { BucketBaker.Instance.GetMaterialId(sharedData.dirtData.borderSide) };
                Pos offset2 = current.Center + edge.GetInnerTileToBorderOffset();
                MeshInstanceReference mesh2 = myStaticGeometryManager.AddMesh(separatedBorderMesh, materials2,
                    offset2.ToVector3Zero() + Vector3.up * 0.05f, isVert
                        ? Quaternion.AngleAxis(90, Vector3.up)
                        : Quaternion.identity,
                    scale.CmpMultiply(rnd.NextFloat() < 0.5f
                        ? Vector3.one
                        : new Vector3(1, 1, -1)), MeshInstanceData.Options.IS_BRICK | MeshInstanceData.Options.IGNORE_BRICK_AO);

                borderMeshes.Add(mesh2);

                current = current.Delta(dir.X, dir.Z);
            }

            int[] materials3 = { BucketBaker.Instance.GetMaterialId(sharedData.dirtData.borderTerminated) };
            Pos offset3 = last.Center + edge.GetInnerTileToBorderOffset();
            MeshInstanceReference willBeLast = myStaticGeometryManager.AddMesh(
                separatedBorderMesh,
                materials3,
                offset3.ToVector3Zero() + Vector3.up * 0.05f, isVert
                    ? Quaternion.AngleAxis(90, Vector3.up)
                    : Quaternion.AngleAxis(180, Vector3.up),
                scale.CmpMultiply(rnd.NextFloat() < 0.5f
                    ? Vector3.one
                    : new Vector3(1, 1, -1)), MeshInstanceData.Options.IS_BRICK | MeshInstanceData.Options.IGNORE_BRICK_AO);

            borderMeshes.Add(willBeLast);

            AdditionalDirt(edge);
        }

        /// <summary>
        /// Adds dirt patches beside edge tiles whose neighbour across the edge (toward the positive
        /// side, or the negative side for BOTTOM and LEFT edges) is dug and belongs to no room. One
        /// random length (0.6 to 2.6), width (0.8 to 1.8) and mirror are rolled per edge, so all
        /// patches on that edge match. innerScale shifts each patch relative to the neighbour: a
        /// width of 1.0 gives 0 (the tile centre), while 1.8 gives -0.4 (away from it).
        /// </summary>
        private void AdditionalDirt(TileEdge edge)
        {
            if (sharedData.dirtData.dirtSide == null || sharedData.dirtData.dirtCorner == null)
            {
                return;
            }

            bool isVert = edge.min.X == edge.max.X;
            bool isDirVert = isVert;
            Tile dir = !isVert ? new Tile(1, 0) : new Tile(0, 1);
            Tile innerDir = !isVert ? new Tile(0, 1) : new Tile(1, 0);

            // Number of tiles treated is the larger of the edge's x and z extents; for example,
            // min (2,5) and max (6,5) give 4.
            int amountToTreat = MathEx.Max(edge.max.X - edge.min.X, edge.max.Z - edge.min.Z);
            AsyncMesh separatedBorderMesh = RoomFloorVisualizationShared.GetBorderMesh();
            float rndLength = rnd.NextFloat() * 2 + 0.6f;
            float lengthInner = rnd.NextFloat() * 1 + 0.8f;
                    
            Vector3 bottomScale = new Vector3(lengthInner, 1, rndLength);

            float innerScale = 0.5f * (1 - lengthInner);

            bottomScale.z *= rnd.NextFloat() < 0.5f ? 1 : -1;


            for (int i = 0; i < amountToTreat; i++)
            {
                Tile current = edge.GetInnerTile(0).Delta(dir.X*i, dir.Z*i);
                bool negativeSide = edge.side == TileEdge.Side.BOTTOM || edge.side == TileEdge.Side.LEFT;
                float angle = isDirVert ? 0f : -90f;
                angle += !negativeSide ? 0 : 180f;
                int diX = !negativeSide ? 1 : -1;
                Tile check = current.Delta(innerDir.X*diX, innerDir.Z*diX);

                bool isDigged = check.IsDigged();
                RoomClient checkRoom = RoomClient.Get(check);
                if (isDigged && checkRoom == null)
                {
                    int[] materials = { BucketBaker.Instance.GetMaterialId(sharedData.dirtData.dirtSide) };

                    Pos offset = current.Center + innerScale * (check.Center - current.Center);

                    MeshInstanceReference mesh = myStaticGeometryManager.AddMesh(
                        separatedBorderMesh,
                        materials,
                        offset.ToVector3Zero() + Vector3.up * 0.05f,
                        Quaternion.AngleAxis(angle, Vector3.up), bottomScale, MeshInstanceData.Options.IS_BRICK | MeshInstanceData.Options.IGNORE_BRICK_AO);
                    borderMeshes.Add(mesh);
                }
            }
        }

        /// <summary>
        /// Only interactables whose cutout provides a FloorMesh get a floor, drawn with the shared
        /// floor material at the GameObject's position, rotation and local scale. Dictionary.Add
        /// throws if go already has an entry, so any existing floor must be destroyed first.
        /// </summary>
        private void CreateInteractFloor(GameObject go, CutoutMesh interactable)
        {
            if (interactable.FloorMesh == null)
            {
                return;
            }
            Profiler.BeginSample("CreateInteractFloor");
            int[] materials = { BucketBaker.Instance.GetMaterialId(sharedData.floorMaterial) };
            MeshInstanceReference interactRef = myStaticGeometryManager.AddMesh(
                interactable.FloorMesh,
                materials,
                go.transform.position, go.transform.rotation, go.transform.localScale,
                MeshInstanceData.Options.IGNORE_BRICK_AO | MeshInstanceData.Options.IS_BRICK);
            interactFloors.Add(go, interactRef);
            Profiler.EndSample();
        }

        /// <summary>
        /// Does nothing for objects that have no floor entry.
        /// </summary>
        private void DestroyInteractFloor(GameObject go)
        {
            MeshInstanceReference old;
            if (!interactFloors.TryGetValue(go, out old))
            {
                return;
            }
            myStaticGeometryManager.RemoveMesh(old);
            interactFloors.Remove(go);
        }

        /// <summary>
        /// Removes every interactable floor from the manager, then empties the dictionary.
        /// </summary>
        private void DestroyAllInteractFloors()
        {
            foreach (MeshInstanceReference old in interactFloors.Values)
            {
                myStaticGeometryManager.RemoveMesh(old);
            }
            interactFloors.Clear();
        }

        /// <summary>
        /// Removes every dirt and baseboard piece from the manager, then empties the list.
        /// </summary>
        private void DestroyAllBorders()
        {
            for (int i = 0; i < borderMeshes.Count; i++)
            {
                myStaticGeometryManager.RemoveMesh(borderMeshes[i]);
            }
            borderMeshes.Clear();
        }

        /// <summary>
        /// The colour's alpha is 0, so the per-tile cubes are not visible; the previous gizmo
        /// colour is restored afterwards.
        /// </summary>
        private void OnDrawGizmos()
        {
            Color old = Gizmos.color;
            Gizmos.color = new Color(0, 0, 0, 0);
            foreach (Tile t in tiles)
            {
                Gizmos.DrawCube(t.Center.ToVector3Ground(), new Vector3(3, .6f, 3));
            }
            Gizmos.color = old;
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get; set; }
    }
}
