/*
 * Drives detail-mesh generation for an OutsideTerrain on the same GameObject. After its
 * dependencies report ready, Init builds a temporary bucket hierarchy and one detail bucket, maps
 * the density layers onto that bucket's bounds, and starts a TerrainDetailBaker. Each EvilUpdate
 * first waits for, collects and applies the previous bake into the bucket, then hands the baker
 * the cull camera and time for the next bake, so baking runs between updates. DeInit stops the
 * baker and tears the hierarchy down, and OnDetailDefinitionChanged runs DeInit then Init to
 * rebuild.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;
using SeltaliaAsync.Evil.MeshBaking;



namespace Seltalia.Client {
    [ExecuteInEditMode]
    public class TerrainDetailManager : EvilBehaviour, IDepInitialized, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate {
        GameObject bucketRoot;
        GameObject meshBucketHolder;
        TerrainDetailBucketSystem bucketSystem;

        TerrainDetailBaker baker;

        /// <summary>
        /// Guards Init and DeInit so each runs only once per enable cycle.
        /// </summary>
        [NonSerialized]
        bool initialized = false;

        [NonSerialized]
        FrustumCullCamera cullCamera;

        TileBucket detailMeshBucket;


        #region IDepInitialized implementation

        void IDepInitialized.OnDepEnabled()
        {
            Init();
        }

        void IDepInitialized.OnDepDisabled()
        {
            DeInit();
        }

        #endregion

        string rootNodeName {
            // Appending the instance ID keeps root nodes apart for GameObjects that share a name.
            get { return gameObject.name + " - Terrain Details (" + gameObject.GetInstanceID() + ")"; }
        }



        /// <summary>
        /// Ready only when the BucketBaker exists, this GameObject's EvilTerrain is in the shared
        /// registry, and its TerrainHeightmapExport has been dep-enabled.
        /// </summary>
        bool DependencyCheck() {
            if (BucketBaker.Instance == null)
                return false;

            var terrainInDepencies = false;

            var terrain = this.GetComponent<EvilTerrain>();

            foreach (var item in EvilTerrain.EvilTerrains)
                if (item == terrain)
                    terrainInDepencies = true;

            var hmExport = terrain.GetComponent<TerrainHeightmapExport>();

            return terrainInDepencies && hmExport.WasDepEnabled;
        }


        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // In play mode with terrain details turned off in the config, the component disables
            // itself and never registers for initialization.
            if (Application.isPlaying && !Config.GraphicQualityTerrainDetails) {
                enabled = false;
                return;
            }

            // Registers with DepInitializer, passing DependencyCheck and the three dependency
            // events it waits on.
            Globals.DepInitializer.InitOnDependency(this,
                DependencyCheck,
                DepInitializer.DepEvent.BucketBaker, DepInitializer.DepEvent.TerrainCreated, DepInitializer.DepEvent.TerrainHeightmapExport);
        }

        protected override void OnEvilDisable()
        {
            try {
                Globals.OnDepInitUnityDisable(this);
            } finally {
                base.OnEvilDisable();
            }
        }


        public void OnDetailDefinitionChanged()
        {
            // Rebuilds only when already initialized, so a change made before dependencies are met
            // does nothing.
            if (initialized) {
                DeInit();
                Init();
            }
        }

        void Init()
        {
            if (initialized)
                return;

            // The flag is set before the terrain check, so a GameObject without an OutsideTerrain
            // is still treated as initialized.
            initialized = true;
            var terrain = GetComponent<OutsideTerrain>();

            LoggingBase<UnityEngine.Object>.Assert(terrain != null);

            if (terrain == null)
                return;

            if (bucketRoot == null)
                bucketRoot = GameObjectUtil.GetOrCreateTemp(rootNodeName);

            if (meshBucketHolder == null)
                meshBucketHolder = bucketRoot.GetOrAddChild("Mesh Buckets");


            if (bucketSystem == null) {
                var size = terrain.GetSize();
                // The bucket system is sized by the larger of the terrain's x and z tile counts.
                var minSize = Mathf.Max(size.X, terrain.GetSize().Z);
                bucketSystem = new TerrainDetailBucketSystem(minSize, terrain, meshBucketHolder, Color.white);
            }

            detailMeshBucket = bucketSystem.GetOrCreateBucket(0);

            if (baker == null)
                baker = new TerrainDetailBaker(ThreadPool.Instance, BucketBaker.Instance.GetAsyncBaker());

            var densityLayers = terrain.DetailData.BuildAsyncData();
            var transform4 = new float4();

            var size2 = terrain.GetSize();
            // The grid factors depend on the aspect ratio. For a 20×10 tile terrain, ratioX = 2,
            // so gridX = max(1, 0.5) = 1 and gridZ = max(1, 2) = 2. For a square terrain both are
            // 1.
            var ratioX = size2.X / (float)terrain.GetSize().Z;
            var gridX = Mathf.Max(1f, 1f / ratioX);

            // Scale factors divide the grid factors by the bucket bounds; the offsets below are
            // the origin-to-bounds-min distance multiplied by the same scale.
            transform4.x = gridX / detailMeshBucket.BucketInfo.Bounds.size.x;

            var ratioZ = ratioX;
            var gridZ = Mathf.Max(1f, ratioZ);

            transform4.y = gridZ / detailMeshBucket.BucketInfo.Bounds.size.z;

            var origin = detailMeshBucket.BucketInfo.Origin;

            var originBoundsDelta = origin - detailMeshBucket.BucketInfo.Bounds.min;

            transform4.z = originBoundsDelta.x * transform4.x;
            transform4.w = originBoundsDelta.z * transform4.y;

            // Every density layer, its own map and its shared map alike, receives the same
            // transform.
            for (var i = 0; i < densityLayers.Length; i++) {
                densityLayers[i].densityMap.ToUvTransform = transform4;
                densityLayers[i].sharedDensityMap.ToUvTransform = transform4;
            }

            // The baker is given the bucket and layers before Start, and that order is required.
            baker.Sync_Init(detailMeshBucket.BucketInfo, densityLayers);
            baker.Start();

            var currentRenderCamera = GodsCamera.CurrentRenderCamera;

            if (currentRenderCamera != null)
                UpdateCamera(currentRenderCamera);
        }


        private void UpdateCamera(Camera camera)
        {
            cullCamera = TileVisualization.GetCullCamera(35);
        }


        void DeInit()
        {
            if (!initialized)
                return;

            initialized = false;

            if (baker != null) {
                // The baker is stopped before the bucket system is cleaned up, the reverse of the
                // order Init creates them in.
                baker.Stop();
                baker = null;
            }

            if (bucketSystem != null) {
                bucketSystem.Cleanup();
                bucketSystem = null;
            }

            DestroyImmediate(bucketRoot);
            DestroyImmediate(meshBucketHolder);
        }


        /// <summary>
        /// Collecting first applies the bake started in the previous call; only then is the next
        /// bake started.
        /// </summary>
        public void EvilUpdate()
        {
            UpdateEndOfFrame();
            UpdateStartOfFrame();
        }

        void UpdateStartOfFrame()
        {
            // You need to have finished the previous frames job, or just jump this frame
            baker.Sync_WaitForResult();

            Profiler.BeginSample("Detail baking: kick off jobs");

            var currentRenderCamera = GodsCamera.CurrentRenderCamera;

            // Without a current render camera no new frame data is passed to the baker for this
            // update.
            if (currentRenderCamera != null) {
                UpdateCamera(currentRenderCamera);
                // Kick off the next frame of data to bake
                baker.Sync_SetFrameData(cullCamera, Time.realtimeSinceStartup);
            }

            Profiler.EndSample();
        }


        void UpdateEndOfFrame()
        {
            Profiler.BeginSample("Detail baking: finish frame");

            Profiler.BeginSample("Detail baking: WAIT");
            baker.Sync_WaitForResult();
            Profiler.EndSample();

            Profiler.BeginSample("Detail baking: COLLECT");
            var results = baker.Sync_CollectResult();
            Profiler.EndSample();

            Profiler.BeginSample("Detail baking: APPLY");
            BucketBaker.Instance.ApplyMeshResult(results, detailMeshBucket);
            Profiler.EndSample();

            Profiler.EndSample();
        }

        /// <summary>
        /// Forwards the explicit interface property to the inherited _Debug_Updater member.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
