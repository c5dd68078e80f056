/*
 * Builds the render meshes and collision planes of a tile field by driving a TileFieldBaker over
 * two bucket systems: one for meshes in buckets of 10 and one for collisions in buckets of 25.
 * Init creates the data accessors, the holder objects, the bucket systems and the baker, then
 * subscribes to tile and heightmap events. Deinit undoes all of it, and the isInitialized flag
 * turns repeated calls of either into no-ops. In play mode EvilStart calls Init and EvilUpdate
 * drives UpdateAlways; in edit mode OnDepEnabled calls Init and registers with UpdateAlwaysCaller.
 * Tile events only queue tiles in toRebuild, and UpdateAlways hands that queue to the baker
 * whenever the baker is idle.
 */
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode] [UpdatePriority(-900)] // No dependency on BucketBaker (update order), Config RoomTemplate collider/order/etc during editing.
    public class TileVisualization : EvilBehaviour, IDepInitialized, IEvilUpdateDebug, IEvilUpdate, IUpdateAlwaysEditor
    {
        const bool createCollisions = true;

        const bool burn0ut = false;
        const bool burn0utOnRequest = true;
        const bool burn0utClearBeforeRebuild = true;
        const float burn0utInterval = 1f;

        /// <summary>
        /// Copied onto the baker in Init, so a change here takes effect only after a reinit.
        /// </summary>
        [SerializeField] SeltaliaAsync.Evil.Tiling.TileFieldBaker.LODSetting lodSetting;

        [System.NonSerialized]
        private GameObject bucketRoot;
        [System.NonSerialized]
        private GameObject meshBucketHolder;
        [System.NonSerialized]
        private GameObject collisionBucketHolder;

        [System.NonSerialized]
        bool allBuildOnce = false;
        [System.NonSerialized]
        bool isInitialized;

        [System.NonSerialized]
        private TileBucketSystem bsColl;

        [field: System.NonSerialized]
        public Color playerColor = Color.magenta;

        public AsyncTileFieldData tileFieldData;
        public MeshDataAccess meshTileField;
        public CollisionDataAccess collisionTileField;

        [System.NonSerialized]
        private TileBucketSystem bsMesh;
        SeltaliaAsync.Evil.Tiling.TileFieldBaker baker;
        /// <summary>
        /// Bucket sizes handed to the mesh and collision bucket systems in Init.
        /// </summary>
        int meshBucketSize = 10;
        int collisionBucketSize = 25;
        bool burn0utRequest;
        float restartIn = 0;
        float lastStart;
        float lastBuildTime;
        [System.NonSerialized]
        System.Collections.Generic.List<Tile> toRebuild = new System.Collections.Generic.List<Tile>();

        void IDepInitialized.OnDepEnabled()
        {
            // In play mode Init comes from EvilStart and updates come through EvilUpdate, so only
            // edit mode initializes and registers here.
            if (!Application.isPlaying)
            {
                Init();
                UpdateAlwaysCaller.Register(this);
            }
        }

        void IDepInitialized.OnDepDisabled()
        {
            if (!Application.isPlaying)
                UpdateAlwaysCaller.UnRegister(this);

            // Deinit runs in both modes.
            Deinit();
        }

        void IEvilUpdate.EvilUpdate()
        {
            // Edit mode reaches UpdateAlways through UpdateAlwaysCaller instead.
            if (Application.isPlaying)
            {
                bool updateView = true;
                UpdateAlways(ref updateView);
            }
        }

        string rootNodeName
        {
            // The instance ID keeps the roots of objects with the same name apart.
            get { return gameObject.name + " - Tile Visualization (" + gameObject.GetInstanceID() + ")"; }
        }

        public uint LastRequestsDoneFrame
        {
            get { return baker.LastRequestsDoneFrame; }
        }

        public TileBucketSystem CollisionBucketSystem
        {
            get { return bsColl; }
        }

        public TileBucketSystem GetBucketSystem(AsyncTileBucketSystem.DataTypes dataType)
        {
            // Only the two data types built in Init are mapped; any other type throws.
            switch (dataType)
            {
                case AsyncTileBucketSystem.DataTypes.CollisionPlane:
                    return CollisionBucketSystem;
                case AsyncTileBucketSystem.DataTypes.Mesh:
                    return MeshBucketSystem;
                default:
                    throw new System.NotImplementedException("Unknown bucket system data type " + dataType);
            }
        }

        public TileBucketSystem MeshBucketSystem
        {
            get { return bsMesh; }
        }

        public void ToggleLodBaking_THIS_WILL_PROBABLY_CRASH_IN_EDITOR()
        {
            baker.DISABLE_LOD_TOGGLE();
        }

        #region DEBUG GUI STUFF

        [ContextMenu("Force Tier Raw")]
        void ForceTierRaw()
        {
            Debug_ForceTier(WallTier.Raw);
        }
        [ContextMenu("Force Tier 1")]
        void ForceTier1()
        {
            Debug_ForceTier(WallTier.Tier1);
        }
        [ContextMenu("Force Tier 2")]
        void ForceTier2()
        {
            Debug_ForceTier(WallTier.Tier2);
        }
        [ContextMenu("Force Tier 3")]
        void ForceTier3()
        {
            Debug_ForceTier(WallTier.Tier3);
        }

        void Debug_ForceTier(WallTier tier)
        {
            // Sets every sub-tile to the given tier; reached only from the context-menu entries
            // above.
            foreach (var subTile in tileFieldData.allSub)
                tileFieldData.SetTier(subTile, tier);
        }

        #endregion

        #region Setup

        protected override void EvilStart()
        {
            base.EvilStart();
            Init();
        }

        private bool DependencyCheck()
        {
            // The dependency counts as met only when a TileManagerClient sits on the same object
            // and has itself been dep-enabled.
            var map = GetComponent<TileManagerClient>();

            if (map == null)
                return false;

            return map.WasDepEnabled;
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Defers initialization until DependencyCheck passes.
            Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.TileManager);
        }

        protected override void OnEvilDisable()
        {
            Globals.OnDepInitUnityDisable(this);
            base.OnEvilDisable();
        }

        private void RebuildAll()
        {
            Deinit();
            Init();
        }

        SeltaliaAsync.Evil.Tiling.Lighting.LightConstraints GetLightConstraints()
        {
            var c = new SeltaliaAsync.Evil.Tiling.Lighting.LightConstraints();
            var dungeonLight = FindObjectOfType<DungeonLighting>();
            if (dungeonLight == null)
                c.maxBrightness = 2f;
            else
                c.maxBrightness = dungeonLight.maxBrightness;
            return c;
        }

        public void Init()
        {
            // Repeated calls return here, so Init runs once until Deinit clears the flag.
            if (isInitialized)
                return;
            isInitialized = true;
            // Precondition: this object carries a TileManagerClient and an InsideTerrain, both
            // read through GetComponent here.
            tileFieldData = GetComponent<TileManagerClient>().TileFieldEx.internalData;
            // The second argument is true only in edit mode.
            meshTileField = new MeshDataAccess(tileFieldData, !Application.isPlaying);
            collisionTileField = new CollisionDataAccess(tileFieldData);

            bucketRoot = GameObjectUtil.GetOrCreateTemp(rootNodeName);
            meshBucketHolder = GetOrAddBucketRootChild("Mesh Buckets");
            collisionBucketHolder = GetOrAddBucketRootChild("Collision Buckets");

            InsideTerrain terrain = GetComponent<InsideTerrain>();
            // This local shadows the playerColor field; the owner color from InsideTerrain is what
            // reaches the mesh bucket system, and the field keeps its value.
            Color playerColor = terrain.GetOwnerColor();

            bsMesh = new TileMeshBucketSystem(meshBucketSize, GetComponent<InsideTerrain>(), meshBucketHolder, playerColor);
            bsColl = new TileCollisionBucketSystem(collisionBucketSize, GetComponent<InsideTerrain>(), collisionBucketHolder);

            AsyncTileBucketSystem[] bucketSystems = new AsyncTileBucketSystem[]
            {
                bsMesh, 
                bsColl
            };

            // Play mode gives 1.1 * 2 * 20 = 44, edit mode 1.1 * 2 * 1 = 2.2.
            float minCameraDistance = 1.1f * 2 * (Application.isPlaying ? 20 : 1);

            var lc = GetLightConstraints();

            if (Application.isPlaying)
                Seltalia.Shared.ProfilerShared.Init(Seltalia.Shared.ProfilerType.AsyncTime);

            baker = new SeltaliaAsync.Evil.Tiling.TileFieldBaker(BucketBaker.Instance.GetAsyncBaker(), minCameraDistance);
            baker.lodSetting = lodSetting;
            // Must follow the baker's creation, because UpdateLodCamera calls baker.SetCamera.
            UpdateLodCamera();
            baker.Sync_Init(tileFieldData, bucketSystems, lc, !Application.isPlaying);

            baker.Start();

            // Events are hooked only after the baker has started, so the handlers find baker and
            // tileFieldData already set.
            TerrainHeightmapExport heightExport = gameObject.GetOrAddComponent<TerrainHeightmapExport>();
            heightExport.onHeightChanged += OnHeightChanged;

            // Wall type, discovery and visualization changes all feed the same rebuild queue.
            tileFieldData.onTileWalltypeChanged += OnTileChanged;
            tileFieldData.onTileDiscoveredChanged += OnTileChanged;
            tileFieldData.onTileVisualizationChanged += OnTileChanged;
        }

        [ContextMenu("Cleanup All")]
        public void Deinit()
        {
            if (!isInitialized)
                return;
            isInitialized = false;

            // Handlers are removed before tileFieldData is nulled below, so no event reaches
            // OnTileChanged with cleared state.
            tileFieldData.onTileWalltypeChanged -= OnTileChanged;
            tileFieldData.onTileDiscoveredChanged -= OnTileChanged;
            tileFieldData.onTileVisualizationChanged -= OnTileChanged;

            TerrainHeightmapExport heightExport = gameObject.GetOrAddComponent<TerrainHeightmapExport>();
            heightExport.onHeightChanged -= OnHeightChanged;

            // The baker is stopped before the bucket systems it was initialized with are cleaned
            // up.
            if (baker != null)
                baker.Stop();
            baker = null;

            allBuildOnce = false;

            if (bsColl != null)
            {
                bsColl.Cleanup();
                bsColl = null;
            }
            if (bsMesh != null)
            {
                bsMesh.Cleanup();
                bsMesh = null;
            }

            // DestroyImmediate removes the objects at once, which also works in edit mode, where
            // Destroy cannot be used.
            DestroyImmediate(meshBucketHolder);
            meshBucketHolder = null;
            DestroyImmediate(collisionBucketHolder);
            collisionBucketHolder = null;
            DestroyImmediate(bucketRoot);
            bucketRoot = null;
            // Pending tiles are dropped together with the baker that would have processed them.
            toRebuild.Clear();
            tileFieldData = null;
            meshTileField = null;
            collisionTileField = null;
        }
        private void OnHeightChanged(object sender, TerrainHeightmapExport.HeightmapChangedEventArgs e)
        {
            // Only tiles that are valid for the current tile field reach the baker.
            baker.OnHeightsChanged(FilterInvalid(e.ChangedTiles));
        }

        System.Collections.Generic.IEnumerable<Tile> FilterInvalid(System.Collections.Generic.IEnumerable<Tile> tiles)
        {
            // wasteful, needs cache
            foreach (var tile in tiles)
            {
                // The check is lazy: it runs when the baker enumerates the result, against
                // whatever tileFieldData holds at that time.
                if (tile.IsValid(tileFieldData))
                    yield return tile;
            }
        }

        #endregion
        #region Taking Action

        void OnTileChanged(object sender, AsyncTileFieldData.TileEventArgs e)
        {
            // requires a change of: all touching and _all subtiles_
            SmallTileList arr =  e.tile.EightNeighboursAndSelf(tileFieldData);
            // A change queues the tile and its eight neighbours, up to nine entries. Two adjacent
            // changes queue their shared neighbours twice, since the list keeps duplicates.
            for (int i = 0; i < arr.Length; i++)
                toRebuild.Add(arr[i]);
        }

        #endregion

        #region Cool guy effects

        [ContextMenu("Burn0ut")]
        void RequestBurn0ut()
        {
            burn0utRequest = true;
        }
        #endregion

        public void UpdateAlways(ref bool updateView)
        {
            // bsMesh is null before Init and after Deinit, so nothing runs while uninitialized.
            if (bsMesh == null)
                return;
            
            if (lazyReinit)
            {
                // The reinit waits for the baker to finish its current run, so a LazyReinit
                // request may stay pending for several frames.
                if (baker == null || !baker.IsAtWork())
                {
                    Profiler.BeginSample("TileVisualization.DeInit");
                    Deinit();
                    Profiler.EndSample();
                    Profiler.BeginSample("TileVisualization.Init");
                    Init();
                    Profiler.EndSample();
                    lazyReinit = false;
                }
            }

            Profiler.BeginSample("TileVisualization.UpdateLodCamera");
            UpdateLodCamera();
            Profiler.EndSample();
            DoBurn0ut(ref updateView);

            // Changes are handed over only between runs; while the baker works, toRebuild keeps
            // growing across frames.
            if (!baker.IsAtWork())
            {
                // baker is not running, lets add new changes, if any
                if (toRebuild.Count > 0)
                {
                    Profiler.BeginSample("tileFieldData.GetTileChanges");
                    // The queued tiles become changes, and the list is cleared only after AddDirty
                    // has received them.
                    var changes = tileFieldData.GetTileChanges(toRebuild);
                    Profiler.EndSample();
                    Profiler.BeginSample("baker.AddDirty");
                    baker.AddDirty(changes);
                    Profiler.EndSample();

                    toRebuild.Clear();
                }

                // re-run baker
                Profiler.BeginSample("TriggerRun");
                // Triggered on every idle update, even when no new changes were added.
                baker.TriggerRun(BucketBaker.CurrentBakingFrame);
                Profiler.EndSample();
            }
        }

        private void DoBurn0ut(ref bool updateView)
        {

        }


        bool lazyReinit;
        [ContextMenu("Rebuild All")]
        public void LazyReinit()
        {
            // Only sets a flag; UpdateAlways performs Deinit and Init once the baker is idle.
            lazyReinit = true;
        }

        private static UnityEditor.SceneView GetOwningSceneView(Camera camera)
        {
            var Views = UnityEditor.SceneView.sceneViews;
            for (int i = 0; i < Views.Count; i++)
            {
                var v = Views[i] as UnityEditor.SceneView;
                // Returns the first scene view that renders through this camera, or null when none
                // does, as for a game-view camera.
                if (v.camera == camera)
                    return v;
            }
             
            return null;
        }

        static FrustumCullCamera cachedCullCamera;
        static int cachedCullCameraFrame;
        public static FrustumCullCamera GetCullCamera()
        {
            // Rebuilt at most once per frame; later calls in the same frame get the cached
            // instance.
            if (cachedCullCameraFrame != Time.frameCount)
            {
                cachedCullCameraFrame = Time.frameCount;
                var cam = GodsCamera.CurrentRenderCamera;
                cachedCullCamera = GetCullCamera(cam.farClipPlane);
            }
            return cachedCullCamera;
        }

        public static FrustumCullCamera GetCullCamera(float maxFarClip)
        {
            var cam = GodsCamera.CurrentRenderCamera;

            // The far clip is capped by maxFarClip: a camera with far plane 500 and maxFarClip 100
            // culls at 100, while an orthographic scene view ignores the cap and uses 500.
            float farClip = MathEx.Min(maxFarClip, cam.farClipPlane);

            var sceneView = GetOwningSceneView(cam);
            if (sceneView != null && sceneView.orthographic)
                farClip = cam.farClipPlane;

            return new FrustumCullCamera(farClip)
            {
                Frustum = UnityToRf.Convert(GeometryUtility.CalculateFrustumPlanes(cam)),
                Position = UnityToRf.Convert(cam.transform.position)
            };
        }
        void UpdateLodCamera()
        {
            var cam = GodsCamera.CurrentRenderCamera;
            if (cam != null)
            {
                // Casts along the camera's forward axis. The LOD focus is where the ray hits the
                // dungeon top, or the camera position when it misses.
                var ray = new Ray(cam.transform.position, cam.transform.rotation * Vector3.forward);
                Vector3 point;
                if (!Picking.PickDungeonTop(ray, out point))
                    point = cam.transform.position;

                baker.SetCamera(point);
            }
        }

        public void OnLightConstraintsChanged()
        {
            // The new constraints reach the baker, then every tile is queued so the next idle
            // update rebakes the whole field.
            if(baker != null)
                baker.Sync_SetLightConstraints(GetLightConstraints());
            MarkAllDirty();
        }

        public void MarkAllDirty()
        {
            // Skipped before Init, when tileFieldData is not yet set.
            if (!isInitialized)
                return;
            toRebuild.AddRange(tileFieldData.all);
        }

        GameObject GetOrAddBucketRootChild(string name)
        {
            // An existing child of that name is reused; otherwise a DontSave child is created
            // under bucketRoot.
            Transform t = bucketRoot.transform.FindChild(name);
            if (t == null)
            {
                t = new GameObject(name).transform;
                t.gameObject.SetHideFlags(GoodHideFlags.DontSave);
                t.parent = bucketRoot.transform;
            }
            return t.gameObject;
        }

        #region IEvilUpdateDebug

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }

        #endregion
    }
}
