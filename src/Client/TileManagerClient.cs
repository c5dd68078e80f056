/*
 * Keeps the client-side copy of a rectangular tile field attached to a terrain. It builds a
 * TileFieldData and a MeshDataAccess from a byte array of tile flags and a list of wall upgrades,
 * and chooses the tile sets used to render it. It also applies server RPCs for digging, filling,
 * discovery, wall type, wall tier and gold damage, adding particles, camera shake and sounds.
 * _Init is reached from OnClientPrefabInit in play mode or from OnDepEnabled in the editor, and it
 * adds the instance to a static list used to find the manager that owns a tile. In the editor,
 * flags and wall upgrades are read from and written to the server TileManager component on the
 * object's template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Client;
using Seltalia.Evil;
using SeltaliaAsync.Evil; using MeshBaking = SeltaliaAsync.Evil.MeshBaking;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Mathf = UnityEngine.Mathf;
using Math = System.Math;

namespace Seltalia.Client {
    /// <summary>
    /// Attached to a terrain, manages the map tiles, digging, etc.
    /// </summary>
    [ExecuteInEditMode]
    public class TileManagerClient : EvilBehaviour, IDepInitialized, IClientPrefabInit, IClientPrefabInitPriorized, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate, IUpdateAlwaysEditor {
        /// <summary>
        /// Raw tile flag bytes. TileFieldData receives this array by reference, and Resize swaps in
        /// the resized array; the editor reloads it from the template's Base64Flags property.
        /// </summary>
        [SynchFrom(16362)]
        byte[] tileFieldFlags;

        /// <summary>
        /// Wall tier upgrades that InitTileField and OnFlagsChanged reapply to the tile field; each
        /// entry stores its tiles in compressed form.
        /// </summary>
        [SynchFrom(52848)]
        List<SubTileImprovementData> wallUpgrades;

        /// <summary>
        /// Configured tile sets; InitTileSets pads this to at least four slots and fills slots 0
        /// and 3 with default assets when they are empty.
        /// </summary>
        [SerializeField]
        public TileSet[] tileSets;

        /// <summary>
        /// Copy of tileSets that is actually acquired and handed to the tile field; in play mode
        /// slots 0 and 3 are replaced with the owner's faction sets.
        /// </summary>
        [NonSerialized]
        TileSet[] activeTileSets;

        /// <summary>
        /// Set by OnValidate when the inspector's tileSets no longer match activeTileSets, and
        /// consumed by the next UpdateAlways call.
        /// </summary>
        [NonSerialized]
        bool reinitTileSetsNextUpdate;

        [SerializeField]
        public GameObject onTileDiggedParticle;

        /// <summary>
        /// Created only in play mode by OnDepEnabled and destroyed in OnDepDisabled; it stays null
        /// when no prefab is set, which makes spawning a no-op.
        /// </summary>
        [NonSerialized]
        ParticleCache onTileDiggedParticleCache;

        [SerializeField]
        public GameObject onTileFilledParticle;

        /// <summary>
        /// Falls back to a cache of the digged prefab when no filled prefab is set.
        /// </summary>
        [NonSerialized]
        ParticleCache onTileFilledParticleCache;

        [SerializeField]
        public GameObject onTileDiscoveredParticle;

        [NonSerialized]
        ParticleCache onTileDiscoveredParticleCache;

        /// <summary>
        /// Tile field state; it is null until InitTileField or CreateNewTilefield runs and after
        /// DeInitTileField, and the static lookups skip managers in that state.
        /// </summary>
        [NonSerialized]
        TileFieldData _data;

        /// <summary>
        /// View over _data's internal data, exposed as CloakedTileField; it is always recreated
        /// together with _data.
        /// </summary>
        [NonSerialized]
        MeshDataAccess _visibleTileField;

        [NonSerialized]
        bool isInitialized;

        /// <summary>
        /// Tile coordinates of the field's origin; Position returns (minX, minY).
        /// </summary>
        [SerializeField]
        int minX;

        [SerializeField]
        int minY;

        /// <summary>
        /// maxX and maxY hold the field's extent rather than an end coordinate: Size returns them,
        /// and Resize and Create assign the size to them.
        /// </summary>
        [SerializeField]
        int maxX;

        [SerializeField]
        int maxY;

        /// <summary>
        /// Raised for each discovered tile after its staggered delay in DiscoverTiles.
        /// </summary>
        public event Action<SeltaliaAsync.Evil.Tile> TileDiscovered;
        public Material graniteBorderSide;

        public Material graniteBorderTerm;

        private bool debugDraw = false;

        /// <summary>
        /// Raised with the compressed tile after every dig or fill RPC.
        /// </summary>
        public event Action<int> TileDiggedStatusChange;

        [NonSerialized]
        int deInitFrame = -1;

        /// <summary>
        /// Seconds between discovery rings; DiscoverTiles multiplies it by the ring index.
        /// </summary>
        public float discoverDelay = 0.05f;

        public float graniteBorderWidth = 1f;

        /// <summary>
        /// Cached shared mesh built once by GetSingleTilePlane.
        /// </summary>
        static Mesh tileMarkerMesh;

        /// <summary>
        /// Guarded by WasDepEnabled so a repeated enable does nothing. Particle caches are built
        /// only in play mode, where _Init comes later from OnClientPrefabInit. In the editor it
        /// initializes immediately, but returns without raising the TileManager dependency event if
        /// the stored size has a zero dimension.
        /// </summary>
        void IDepInitialized.OnDepEnabled () {
            if (WasDepEnabled)
                return;

            WasDepEnabled = true;

            if (Application.isPlaying) {
                string idString = " (" + GetInstanceID() + ")";

                if (this.onTileDiggedParticle != null)
                    CreateParticleCache ("_digged_" + idString, onTileDiggedParticle, ref onTileDiggedParticleCache);

                if (this.onTileDiscoveredParticle != null)
                    CreateParticleCache ("_discovered_" + idString, onTileDiscoveredParticle, ref onTileDiscoveredParticleCache);

                GameObject onFill = onTileFilledParticle;
                if (onFill == null)
                    onFill = onTileDiggedParticle;

                if (onFill != null)
                    CreateParticleCache ("_filled_" + idString, onFill, ref onTileFilledParticleCache);
            }

            if (!Application.isPlaying) {
                if (this.maxX == 0 || this.maxY == 0)
                    return;

                this._Init ();
            }

            Globals.DepInitializer.RaiseDepEvent (DepInitializer.DepEvent.TileManager);
        }

        /// <summary>
        /// Undoes OnDepEnabled: it records the frame, destroys all three particle caches, then
        /// deinitializes the tile field and tile sets.
        /// </summary>
        void IDepInitialized.OnDepDisabled () {
            if (!WasDepEnabled)
                return;

            WasDepEnabled = false;

            deInitFrame = Time.frameCount;

            DestroyParticleCache (ref onTileDiggedParticleCache);
            DestroyParticleCache (ref onTileFilledParticleCache);
            DestroyParticleCache (ref onTileDiscoveredParticleCache);
            this.DeInit ();
        }

        /// <summary>
        /// Runs only while playing; in the editor the same UpdateAlways is driven through
        /// UpdateAlwaysCaller, which _Init registers with.
        /// </summary>
        void IEvilUpdate.EvilUpdate () {
            if (Application.isPlaying) {
                bool differentPosition = true;
                UpdateAlways (ref differentPosition);
            }
        }

        /// <summary>
        /// Managers added in _Init and removed in DeInit; the lookups below scan it linearly in
        /// registration order.
        /// </summary>
        static List<TileManagerClient> registeredTileManagers = new List<TileManagerClient>();

        public static ROList<TileManagerClient> AllTileManagers {
            get {
                return registeredTileManagers.ReadOnly();
            }
        }

        /// <summary>
        /// Returns the first registered manager whose initialized tile field contains the tile, or
        /// null if none does.
        /// </summary>
        public static TileManagerClient GetTileManager (SeltaliaAsync.Evil.Tile tile) {
            var tilemanagers = registeredTileManagers;
            for (int i = 0; i < tilemanagers.Count; i++) {
                var tm = tilemanagers[i];
                if (tm.TileFieldEx != null && tm.TileFieldEx.IsInTileField (tile))
                    return tm;
            }
            return null;
        }

        public static TileFieldData GetTileField (SeltaliaAsync.Evil.Tile tile) {
            var ntf = GetTileManager (tile);
            // Unity's bool conversion also treats a destroyed manager as missing.
            return ntf ? ntf.TileFieldEx : null;
        }

        public static TileFieldAccess GetCloakedTileField (SeltaliaAsync.Evil.Tile tile) {
            var ntf = GetTileManager (tile);
            return ntf ? ntf.CloakedTileField : null;
        }

        public static OwnerEn GetTileManagerOwner (SeltaliaAsync.Evil.Tile tile) {
            return OwnerClient.Get (GetTileManager (tile));
        }

        #region Write tile flags to the global Base64Flags property
        /// <summary>
        /// Stores the bytes as Base64 in the Base64Flags property of the server TileManager
        /// component on this object's template, adding that component if absent.
        /// </summary>
        public void Editor_SaveFlags (byte[] data) {
            var tm = TemplateManager.FindTemplate (gameObject);

            // set the tilefield on the found template
            var access = tm.GetOrAddComponent<Seltalia.Server.TileManager>();
            var flags = access.Get ("Base64Flags");

            flags.Value = Convert.ToBase64String (data);
        }

        /// <summary>
        /// Besides returning the decoded flags, this appends the template's WallUpgrades entries to
        /// wallUpgrades as a side effect.
        /// </summary>
        byte[] Editor_LoadFlags () {
            var tm = TemplateManager.FindTemplate (gameObject);

            LoggingBase<UnityEngine.Object>.Assert (tm != null, "Could not find template behind {0}", gameObject);

            // get the tilefield from the found template
            var access = tm.GetOrAddComponent<Seltalia.Server.TileManager>();

            wallUpgrades.AddRange (access.Get ("WallUpgrades").GetList<SubTileImprovementData>());

            var flags = access.Get ("Base64Flags");

            return Convert.FromBase64String (flags.Value);
        }

        public void Editor_SaveTileField () {
            if (tileFieldFlags != null)
                this.Editor_SaveFlags (tileFieldFlags);
        }
        #endregion

        /// <summary>
        /// Tells the client to let FOW know that the following tiles has been discovered.
        /// </summary>
        [RPCTarget]
        void DiscoverTiles (List<SeltaliaAsync.Evil.Tile> tiles, List<int> depths) {
            // Shakes the camera and plays one sound at the first tile's center, regardless of
            // where the other tiles are.
            GodsCamera.StartCameraShake (1f, 0.5f);

            SoundManager.PlaySoundAt (tiles [0].GetCenterVec3 (), "room_discovered");

            // depths holds cumulative last indices per ring, and tile 0 is skipped here, so it
            // gets no particle. For example, with depths [0, 2], tiles 1 and 2 spawn particles
            // after discoverDelay times 1.
            int tileIx = 1;
            for (int n = 0; n < depths.Count; n++) {
                while (tileIx <= depths [n]) {
                    StartCoroutine (SpawnDiscoverParticleDelayed (tiles [tileIx], discoverDelay * n));
                    tileIx++;
                }
            }

            // The second pass starts at tile 0 and lags the particles by 2.5 discoverDelay. With
            // depths [0, 2] and delay 0.05, tile 0 is reported at 0.125s and tiles 1 and 2 at
            // 0.175s.
            tileIx = 0;
            for (int n = 0; n < depths.Count; n++) {
                while (tileIx <= depths [n]) {
                    StartCoroutine (FowDiscoverDelayed (tiles [tileIx], 2.5f * discoverDelay + discoverDelay * n));
                    tileIx++;
                }
            }
        }

        /// <summary>
        /// Each tile gets its own coroutine, so all delays count from the same moment rather than
        /// adding up.
        /// </summary>
        IEnumerator SpawnDiscoverParticleDelayed (SeltaliaAsync.Evil.Tile tile, float delay) {
            yield return new WaitForSeconds (delay);
            this.SpawnDiscoverParticle (tile);
        }

        IEnumerator FowDiscoverDelayed (SeltaliaAsync.Evil.Tile tile, float delay) {
            yield return new WaitForSeconds (delay);
            if (TileDiscovered != null)
                TileDiscovered (tile);
        }

        public ClientPrefabInitPriority GetClientPrefabInitPriority () {
            return ClientPrefabInitPriority.TileManagerClient;
        }

        /// <summary>
        /// In play mode the synched flags and upgrades must already be set before initialization
        /// builds the tile field from them.
        /// </summary>
        public void OnClientPrefabInit () {
            LoggingBase<UnityEngine.Object>.Assert (this.tileFieldFlags != null && this.wallUpgrades != null);

            this._Init ();
        }

        public TileFieldData TileFieldEx {
            get { return _data; }
        }

        public TileFieldAccess CloakedTileField {
            get { return _visibleTileField; }
        }

        public SeltaliaAsync.Evil.Tile Position {
            get { return new SeltaliaAsync.Evil.Tile (minX, minY); }
        }

        public SeltaliaAsync.Evil.Tile Size {
            get { return new SeltaliaAsync.Evil.Tile (maxX, maxY); }
        }

        public Terrain TerrainEx {
            get { return GetComponent<Terrain> (); }
        }

        [RPCTarget]
        void TileDigged (SeltaliaAsync.Evil.Tile tile, bool digged) {
            if (digged) {
                // Shakes the camera only when the tile center projects inside the screen
                // rectangle; filling never shakes.
                var pos = GodsCamera.instance.Camera.WorldToScreenPoint (tile.GetCenterVec3 ());

                if (pos.x >= 0 && pos.y >= 0 && pos.x < Screen.width && pos.y < Screen.height)
                    GodsCamera.StartCameraShake(0.5f, 0.5f);
            }

            if (digged)
                SpawnDiggedParticle (tile);
            else
                SpawnFilledParticle (tile);

            // do it on the viewfield too, because FOW for example needs this information
            this.TileFieldEx.SetDigged (tile, digged);

            // quick removal of gold tiles
            if (digged && damagedGoldTiles.ContainsKey (tile))
                damagedGoldTiles.Remove (tile);

            if (TileDiggedStatusChange != null)
                TileDiggedStatusChange (tile.compressed);
        }

        [RPCTarget]
        void TileWallTypeChanged (SeltaliaAsync.Evil.Tile tile, WallType wallType) {
            // no side effects atm
            this.TileFieldEx.SetWallType (tile, wallType);
        }

        [RPCTarget]
        void TileUpgradeWall (SeltaliaAsync.Evil.Tile floorTile, SeltaliaAsync.Evil.Tile wallTile, WallTier wallTier) {
            // Applies the upgrade only to local tile field data; UpgradeWall also persists it to
            // the template.
            this.TileFieldEx.UpgradeWall (floorTile, wallTile, wallTier);
        }

        /// <summary>
        /// Called by the server to indicate that a tile has been revealed.
        /// </summary>
        [RPCTarget]
        void TileDiscoveredChanged (SeltaliaAsync.Evil.Tile tile, bool state) {
            this.TileFieldEx.SetDiscovered (tile, state);
        }

        /// <summary>
        /// Called by the server to change the visualization index of a tile
        /// </summary>
        [RPCTarget]
        void TileVisualizationChanged (SeltaliaAsync.Evil.Tile tile, int index) {
            this.TileFieldEx.SetTileSetIndex (tile, index);
        }

        void SpawnFilledParticle (SeltaliaAsync.Evil.Tile tile) {
            this.SpawnTileParticleSystem (tile, this.onTileFilledParticleCache, true);
        }

        void SpawnDiggedParticle (SeltaliaAsync.Evil.Tile tile) {
            this.SpawnTileParticleSystem (tile, this.onTileDiggedParticleCache, true);
        }

        void SpawnDiscoverParticle (SeltaliaAsync.Evil.Tile tile) {
            this.SpawnTileParticleSystem (tile, this.onTileDiscoveredParticleCache, true);
        }

        /// <summary>
        /// Returns early when there is no cache or, with cull set, when the tile center is not
        /// nearly visible. Otherwise it casts a ray straight down from height 200 over the tile
        /// center onto the dungeon floor and spawns a single particle system with a random yaw
        /// there; when the ray misses the floor, nothing spawns.
        /// </summary>
        void SpawnTileParticleSystem (SeltaliaAsync.Evil.Tile tile, ParticleCache particleCache, bool cull) {
            if (particleCache == null)
                return;

            if (cull) {
                if (!GodsCamera.instance.Camera.IsPointNearlyVisible (tile.Center.ToVector3Ground())) return;
            }

            Vector3 hitPoint;

            var ray = new Ray (new Vector3 (tile.Center.X, 200.0f, tile.Center.Z), Vector3.down);

            Vector3 p;
            if (Picking.PickDungeon (ray, Picking.PickMode.Floor, out hitPoint)) {
                p = hitPoint;

                if (particleCache)
                    particleCache.SpawnNonLooped (p, Quaternion.AngleAxis (RandomUtil.NextFloat() * 360, Vector3.up));
            }
        }

        /// <summary>
        /// Remaining gold for tiles the server reported as damaged, keyed with TileComparer so
        /// equal tiles share an entry.
        /// </summary>
        Dictionary<SeltaliaAsync.Evil.Tile, float> damagedGoldTiles = new Dictionary<SeltaliaAsync.Evil.Tile, float>(TileComparer.Default);

        [RPCTarget]
        void GoldTileDamaged (SeltaliaAsync.Evil.Tile tile, float left) {
            this.damagedGoldTiles [tile] = left;
        }

        /// <summary>
        /// Tiles without a damage record return -1 for evil granite, or the configured full amount
        /// for gold and rich gold. A damaged tile returns its recorded remainder, except that plain
        /// gold returns the full constant in every case.
        /// </summary>
        public float GetGoldAmount (SeltaliaAsync.Evil.Tile tile) {
            LoggingBase<UnityEngine.Object>.Assert (TileFieldEx.IsInTileField (tile));
            LoggingBase<UnityEngine.Object>.Assert (TileFieldEx.IsGoldWallType (tile));

            var wallType = TileFieldEx.GetWallType (tile);
            float amount;
            if (!damagedGoldTiles.TryGetValue (tile, out amount)) {
                if (wallType == WallType.EvilGranite)
                    return -1.0f;
                else if (wallType == WallType.Gold) {
                    return ConstantsClient.Instance.WallGoldAmount;
                } else if (wallType == WallType.RichGold) {
                    return ConstantsClient.Instance.WallRichGoldAmount;
                }
            }

            if (wallType == WallType.Gold) {
                return ConstantsClient.Instance.WallGoldAmount;
            }

            return amount;
        }

        /// <summary>
        /// Subscribed to the internal tile field events in InitTileField and removed in
        /// DeInitTileField, so sounds follow every dig or fill applied to the data.
        /// </summary>
        void OnTileDigged (object sender, AsyncTileFieldData.TileEventArgs e) {
            SoundManager.PlaySoundAt (e.tile.GetCenterVec3 (), "wall_crumble");
        }

        void OnTileFilled (object sender, AsyncTileFieldData.TileEventArgs e) {
            SoundManager.PlaySoundAt (e.tile.GetCenterVec3 (), "wall_fillin");
        }

        /// <summary>
        /// The object name includes the prefix, which contains the instance ID, so each manager
        /// gets its own temporary cache object; ten instances are created up front.
        /// </summary>
        void CreateParticleCache (string prefix, GameObject prefab, ref ParticleCache cache) {
            var go = GameObjectUtil.GetOrCreateTemp ("TileManager_ParticleCache" + prefix);
            cache = go.AddComponent<ParticleCache>();
            cache.SetPrefab (prefab);
            cache.Precreate (10);
        }

        /// <summary>
        /// Destroys the cache's whole GameObject immediately, which also works in edit mode, and
        /// clears the reference so later spawns return early.
        /// </summary>
        void DestroyParticleCache (ref ParticleCache cache) {
            if (cache)
                DestroyImmediate (cache.gameObject);

            cache = null;
        }

        void DestroyDiscoverParticleCache () {
            if (onTileDiscoveredParticleCache && onTileDiscoveredParticleCache.gameObject)
                DestroyImmediate (onTileDiscoveredParticleCache.gameObject);

            onTileDiscoveredParticleCache = null;
        }

        /// <summary>
        /// Initialization waits until the template manager is ready and a BucketBaker exists;
        /// InitNonTileSetVisuals calls BucketBaker.Instance, which needs it.
        /// </summary>
        private bool DependencyCheck () {
            if (!TemplateManager.IsInitialized)
                return false;

            if (BucketBaker.Instance == null)
                return false;

            return true;
        }

        protected override void OnEvilEnable () {
            base.OnEvilEnable ();

            // Asks the dependency initializer to call OnDepEnabled once DependencyCheck passes,
            // tied to the BucketBaker and DungeonInitializer events.
            Globals.DepInitializer.InitOnDependency (this, DependencyCheck, DepInitializer.DepEvent.BucketBaker, DepInitializer.DepEvent.DungeonInitializer);
        }

        protected override void OnEvilDisable () {
            // The finally block makes the base disable run even if unregistering from the
            // dependency initializer throws.
            try {
                Globals.OnDepInitUnityDisable (this);
            } finally {
                base.OnEvilDisable ();
            }
        }

        public bool WasDepEnabled { get; private set; }

        /// <summary>
        /// Only flags the change here; the tile sets are reinitialized later in UpdateAlways. A
        /// length mismatch, or any slot whose reference differs, sets the flag.
        /// </summary>
        void OnValidate () {
            if (!isInitialized || this.activeTileSets == null)
                return;

            this.reinitTileSetsNextUpdate = activeTileSets.Length != tileSets.Length;
            if (!this.reinitTileSetsNextUpdate) {
                for (int i = 0; i < activeTileSets.Length; i++) {
                    if (tileSets[i] != activeTileSets[i]) {
                        this.reinitTileSetsNextUpdate = true;
                        break;
                    }
                }
            }
        }

        [ContextMenu ("Reinit all tile sets")]
        void ReInitAllTileSets () {
            foreach (var act in this.activeTileSets)
                if (act != null)
                    act.OnDefinitionChanged ();
        }

        /// <summary>
        /// Ignores tile sets this manager did not acquire; for its own sets it re-hands the array
        /// to the tile field and lazily rebuilds the visualizations.
        /// </summary>
        public void OnTileSetChanged (TileSet tileset) {
            if (this.activeTileSets.Contains (tileset)) {
                if (this._data != null)
                    this._data.TileSets = this.activeTileSets;

                this.RecreateVisualizations();
            }
        }

        void RecreateVisualizations () {
            foreach (var vis in Visualizations) {
                vis.LazyReinit ();
            }
        }

        #region Init & DeInit
        /// <summary>
        /// Does nothing if already initialized or if the component is disabled. Tile sets are
        /// initialized before the tile field so InitTileField can pass the active sets on to the
        /// new data.
        /// </summary>
        public void _Init () {
            if (isInitialized || !this.enabled)
                return;
            isInitialized = true;

            LoggingBase<UnityEngine.Object>.Assert (!registeredTileManagers.Contains (this));
            registeredTileManagers.Add (this);

            UpdateAlwaysCaller.Register (this);
            this.InitTileSets ();
            this.InitTileField ();
        }

        /// <summary>
        /// Tears down in the reverse order of _Init: tile field first, then tile sets are released.
        /// </summary>
        void DeInit () {
            if (!isInitialized)
                return;
            isInitialized = false;

            UpdateAlwaysCaller.UnRegister (this);

            LoggingBase<UnityEngine.Object>.Assert (registeredTileManagers.Contains (this));
            registeredTileManagers.Remove (this);

            this.DeInitTileField ();
            this.DeInitTileSets ();
        }

        /// <summary>
        /// Loads flags from the template only in the editor; a failure is logged and the current
        /// array is kept. _data is created only if CreateNewTilefield has not already made it. The
        /// flags array is passed by ref so the constructor may assign it.
        /// </summary>
        void InitTileField () {
            if (wallUpgrades == null)
                wallUpgrades = new List<SubTileImprovementData>();

            // try to load tilefield
            if (!Application.isPlaying) {
                try {
                    tileFieldFlags = Editor_LoadFlags();
                } catch (Exception e) {
                    Debug.LogException (e);
                }
            }

            if (this._data == null) {
                this._data = new TileFieldData(minX, minY, maxX, maxY, ref tileFieldFlags);
                _visibleTileField = new MeshDataAccess(this._data.internalData, !Application.isPlaying);
            }

            this._data.TileSets = this.activeTileSets;

            InitNonTileSetVisuals ();

            // Upgrades stored with compressed tiles are uncompressed and applied after the data
            // exists.
            foreach (var impr in wallUpgrades) {
                this.TileUpgradeWall (SeltaliaAsync.Evil.Tile.Uncompress (impr.tile), SeltaliaAsync.Evil.Tile.Uncompress (impr.wallTile), impr.wallTier);
            }

            this._data.internalData.onTileDigged += OnTileDigged;
            this._data.internalData.onTileFilled += this.OnTileFilled;
        }

        /// <summary>
        /// Falls back to materials under Resources when none are assigned. Material IDs are
        /// resolved here through BucketBaker on the calling thread before the async visuals use
        /// them. Both the side and term entries use the full border mesh, and only the short term
        /// uses the short mesh.
        /// </summary>
        void InitNonTileSetVisuals () {
            // garnites visualization
            Material borderSideMat = this.graniteBorderSide;
            Material borderTermMat = this.graniteBorderTerm;

            if (borderSideMat == null)
                borderSideMat = (Material)Resources.Load ("Materials/graniteborder_side", typeof (Material));
            if (borderTermMat == null)
                borderTermMat = (Material)Resources.Load ("Materials/graniteborder_term", typeof (Material));

            var graniteBorderMesh = RoomFloorVisualizationShared.GetBorderMesh();
            var graniteBorderMeshShort = RoomFloorVisualizationShared.GetBorderMeshShort();

            _data.internalData.AsyncNonTileSetVisuals = new AsyncNonTileSetVisuals {
                graniteBorderWidth = this.graniteBorderWidth,
                graniteBorderSide = new MeshBaking.AsyncMeshAndMaterial {
                    // we need to validate from the main thread nothing bad happens, and is additionally also required for conversion!
                    materials = new [] { BucketBaker.Instance.GetMaterialId (borderSideMat) },
                    mesh = graniteBorderMesh,
                },
                graniteBorderTerm = new MeshBaking.AsyncMeshAndMaterial {
                    // we need to validate from the main thread nothing bad happens, and is additionally also required for conversion!
                    materials = new [] { BucketBaker.Instance.GetMaterialId (borderTermMat) },
                    mesh = graniteBorderMesh,
                },
                graniteBorderTermShort = new MeshBaking.AsyncMeshAndMaterial {
                    materials = new [] { BucketBaker.Instance.GetMaterialId (borderTermMat) },
                    mesh = graniteBorderMeshShort,
                },
            };
        }

        /// <summary>
        /// Unsubscribes the sound handlers before dropping both data references, so the old data no
        /// longer calls into this manager.
        /// </summary>
        void DeInitTileField () {
            if (this._data == null)
                return;

            this._data.internalData.onTileDigged -= OnTileDigged;
            this._data.internalData.onTileFilled -= OnTileFilled;

            this._data = null;
            _visibleTileField = null;
        }

        /// <summary>
        /// Packs each ushort as two little-endian bytes; for example 0x1234 becomes 0x34 followed
        /// by 0x12.
        /// </summary>
        byte[] CompressFlags (ushort[] flags) {
            var arr = new byte[flags.Length * 2];

            for (int i = 0; i < flags.Length; i++) {
                var f = flags[i];
                arr[i * 2] = (byte)(f & 0xff);
                arr[i * 2 + 1] = (byte)(f >> 8);
            }

            return arr;
        }

        /// <summary>
        /// Reverses CompressFlags; with an odd byte count, the last byte is dropped by the integer
        /// division.
        /// </summary>
        ushort[] UncompressFlags (byte[] flags) {
            var arr = new ushort[flags.Length / 2];

            for (int i = 0; i < arr.Length; i++) {
                arr[i] = (ushort)(flags[i * 2] + (flags[i * 2 + 1] << 8));
            }

            return arr;
        }

        /// <summary>
        /// Widens each byte into its own ushort without packing, unlike UncompressFlags.
        /// </summary>
        ushort[] ToUShortFlags (byte[] flags) {
            var arr = new ushort[flags.Length];

            for (int i = 0; i < arr.Length; i++)
                arr[i] = flags[i];

            return arr;
        }
        #endregion

        /// <summary>
        /// Yields exactly one item, the TileVisualization on this object, which may be null.
        /// </summary>
        IEnumerable<TileVisualization> Visualizations {
            get {
                yield return GetComponent<TileVisualization>();
            }
        }

        /// <summary>
        /// Editor reload path. Visualizations are torn down while the flags are reloaded from the
        /// template and swapped into the existing data, and they are rebuilt after the wall
        /// upgrades are reapplied.
        /// </summary>
        public void OnFlagsChanged () {
            foreach (var vis in Visualizations)
                vis.Deinit ();

            tileFieldFlags = Editor_LoadFlags();
            this._data.internalData.ReplaceData (tileFieldFlags);

            foreach (var impr in wallUpgrades) {
                this.TileFieldEx.UpgradeWall (SeltaliaAsync.Evil.Tile.Uncompress (impr.tile), SeltaliaAsync.Evil.Tile.Uncompress (impr.wallTile), impr.wallTier);
            }

            foreach (var vis in Visualizations)
                vis.Init ();
        }

        /// <summary>
        /// Both arguments are tile coordinates, and the terrain must already match them. The baker
        /// is stopped during the resize so it does not run while the data changes. The resized
        /// array then becomes tileFieldFlags and is saved to the template.
        /// </summary>
        public void Resize (SeltaliaAsync.Evil.Tile position, SeltaliaAsync.Evil.Tile size) {
            minX = position.X;
            minY = position.Z;
            maxX = size.X;
            maxY = size.Z;

            var terrain = GetComponent<EvilTerrain>();
            DebugUtils.Assert (terrain.GetPosition () == position, "TileManager is being resized, but the terrain does not match the new position!");
            DebugUtils.Assert (terrain.GetSize () == size, "TileManager is being resized, but the terrain does not match the new size!");

            foreach (var vis in Visualizations)
                vis.Deinit ();

            BucketBaker.Instance.Stop_Baker ();

            _data.internalData.Resize (minX, minY, maxX, maxY);
            tileFieldFlags = _data.internalData.GetFlagsReference();

            Editor_SaveFlags (tileFieldFlags);

            BucketBaker.Instance.Start_Baker ();

            foreach (var vis in Visualizations)
                vis.Init ();
        }

        /// <summary>
        /// Guarantees at least four slots, keeping existing entries, with editor asset defaults in
        /// slots 0 and 3. In play mode, when the owner's player stats exist, the active copy gets
        /// the faction's minimum and granite sets in those slots. Every non-null active set is
        /// acquired and later released by DeInitTileSets.
        /// </summary>
        void InitTileSets () {
            if (tileSets == null || tileSets.Length < 4) {
                var newSetList = new TileSet[4];
                if (tileSets != null) {
                    for (int i = 0; i < Math.Min (newSetList.Length, tileSets.Length); i++)
                        newSetList[i] = tileSets[i];
                }

                tileSets = newSetList;
            }

            if (tileSets[0] == null)
                tileSets[0] = AssetDatabase.LoadAssetAtPath ("Assets/Terrain/Dungeon/TileSetHorde.asset", typeof (TileSet)) as TileSet;
            if (tileSets[3] == null)
                tileSets[3] = AssetDatabase.LoadAssetAtPath ("Assets/Terrain/Dungeon/GraniteSetHorde.asset", typeof (TileSet)) as TileSet;

            activeTileSets = (TileSet[])tileSets.Clone();
            
            if (Application.isPlaying) {
                var owner = OwnerClient.Get (this);

                var pstats = ManagerBehaviour<PlayerStatsClient>.GetInstance (owner, false);
                if (pstats != null) {
                    this.activeTileSets[0] = ConstantsClient.Instance.GetMinimumTileSet (pstats.CurrentFaction);
                    this.activeTileSets[3] = ConstantsClient.Instance.GetGraniteTileSet (pstats.CurrentFaction);
                }
            }

            for (int i = 0; i < activeTileSets.Length; i++) {
                var ac = activeTileSets[i];
                if (ac != null)
                    ac.Aquire (this);
            }

            if (this._data != null)
                this._data.TileSets = this.activeTileSets;
        }

        void DeInitTileSets () {
            foreach (var set in this.activeTileSets) {
                if (set != null)
                    set.Release (this);
            }

            this.activeTileSets = null;
        }

        /// <summary>
        /// this == null uses Unity's destroyed-object check, since the UpdateAlwaysCaller registry
        /// can still hold a destroyed instance.
        /// </summary>
        public void UpdateAlways (ref bool updateView) {
            if (this == null) return;

            if (this.reinitTileSetsNextUpdate) {
                this.ReInitAllTileSets ();
                this.reinitTileSetsNextUpdate = false;
            }
        }

        /// <summary>
        /// Appends the upgrade as a serialized child of the template's WallUpgrades list and
        /// applies it to the live tile field; it does not add it to the wallUpgrades field.
        /// </summary>
        public void UpgradeWall (SeltaliaAsync.Evil.Tile tile, SeltaliaAsync.Evil.Tile wallTile, WallTier wallTier) {
            var tm = TemplateManager.FindTemplate (gameObject);

            // get the tilefield from the found template
            var access = tm.GetOrAddComponent<Seltalia.Server.TileManager>();
            var impr = access.Get ("WallUpgrades").AddChild();
            var data = new SubTileImprovementData ();
            data.wallTier = wallTier;
            data.tile = tile.compressed;
            data.wallTile = wallTile.compressed;

            impr.Value = data.ToString();

            TileFieldEx.UpgradeWall (tile, wallTile, wallTier);
        }

        /// <summary>
        /// Builds once and then returns the cached mesh. It is a 3 by 3 grid of vertices spanning
        /// -1.5 to 1.5 on X and Z: for x = 0, (0/2 - 0.5) * 1 * 3 = -1.5. That gives 4 quads, 8
        /// triangles and 24 indices, facing up.
        /// </summary>
        public static Mesh GetSingleTilePlane () {
            if (tileMarkerMesh)
                return tileMarkerMesh;

            var TileSize = Vector3.one;
            var xCount = 3;
            var zCount = 3;

            Vector3[] vertices = new Vector3[xCount * zCount];
            Vector4[] tangents = new Vector4[xCount * zCount];
            Vector3[] normals = new Vector3[xCount * zCount];
            Vector2[] uv = new Vector2[xCount * zCount];

            for (int x = 0; x < xCount; x++) {
                for (int z = 0; z < zCount; z++) {
                    vertices[ x * zCount + z] = new Vector3 ((((float)x / (xCount - 1)) - 0.5f) * TileSize.x * xCount, 0, (((float)z / (zCount - 1)) - 0.5f) * TileSize.z * zCount);
                    uv[ x * zCount + z] = new Vector2 ((float)x / (xCount - 1), (float)z / (zCount - 1));
                                                                                            
                    normals[x * zCount + z] = new Vector3 (0, 1.0f, 0);
                    tangents[x * zCount + z] = new Vector4 (1.0f, 0, 0, -1.0f);
                }
            }

            int tileCount = (xCount - 1) * (zCount - 1);
            int[] triangles = new int[2 * tileCount * 3];

            for (int z = 0; z < zCount - 1; z++) {
                for (int x = 0; x < xCount - 1; x++) {
                    // Quad index for the six indices; for x = 1 and z = 0 it is 1 * 2 + 0 = 2,
                    // filling slots 12 to 17.
                    var index = x * (zCount - 1) + z;

                    triangles[index * 6] = (x * zCount) + z;
                    triangles[index * 6 + 1] = ((x + 1) * zCount) + (z + 1);
                    triangles[index * 6 + 2] = ((x + 1) * zCount) + z;

                    triangles[index * 6 + 3] = (x * zCount) + z;
                    triangles[index * 6 + 4] = (x * zCount) + z + 1;
                    triangles[index * 6 + 5] = ((x + 1) * zCount) + (z + 1);
                }
            }

            var mesh = new Mesh ();
            mesh.name = "TilePlane";
            ObjectExtensions.SetHideFlags (mesh, GoodHideFlags.HideAndDontSave);
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uv;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.RecalculateBounds ();
            tileMarkerMesh = mesh;
            return mesh;
        }

        /// <summary>
        /// Starts an empty field at the current bounds with no upgrades, saves its flags to the
        /// template, initializes it and raises the TileManager dependency event.
        /// </summary>
        public void CreateNewTilefield () {
            this.wallUpgrades = new List<SubTileImprovementData>();

            this._data = new TileFieldData (minX, minY, maxX, maxY, ref tileFieldFlags);
            _visibleTileField = new MeshDataAccess(this._data.internalData, !Application.isPlaying);

            Editor_SaveFlags (tileFieldFlags);

            this._Init ();

            Globals.DepInitializer.RaiseDepEvent (DepInitializer.DepEvent.TileManager);
        }

        /// <summary>
        /// Adds a manager whose origin is the object's world position in tile units, builds a new
        /// field of the given size, then enables it directly.
        /// </summary>
        public static void Create (GameObject go, SeltaliaAsync.Evil.Tile size) {
            var tm = go.AddComponent<TileManagerClient>();

            SeltaliaAsync.Evil.Tile middle;
            var pos = go.transform.position;
            // World position is divided by the tile size in world units and rounded; e.g. x =
            // 10.4 gives tile 3.
            middle = new SeltaliaAsync.Evil.Tile (Mathf.RoundToInt (pos.x / SeltaliaAsync.Evil.Tile.SIZE), Mathf.RoundToInt (go.transform.position.z / SeltaliaAsync.Evil.Tile.SIZE));

            tm.minX = middle.X;
            tm.minY = middle.Z;
            tm.maxX = size.X;
            tm.maxY = size.Z;

            tm.CreateNewTilefield ();

            tm.OnEvilEnable ();
        }

        /// <summary>
        /// Only when debugDraw is set, draws for each tile's four subtiles a translucent quad at
        /// height 2.45. Each quad runs from the tile center half a tile in the subtile's direction,
        /// coloured by subtile type; unmatched types stay black.
        /// </summary>
        public void OnDrawGizmos () {
            if (!this.debugDraw)
                return;

            var tileField = this.TileFieldEx;
            foreach (SeltaliaAsync.Evil.Tile tile in tileField.all) {
                var tileCenter = tile.Center;
                for (int y = 0; y < 4; y++) {
                    var subtile = new SubTile (tile, y);
                    var subState = tileField.GetSubTileState (subtile);

                    var color = Color.black;
                    switch (subState.type) {
                        case SubTileTypes.Floor:
                            color = Color.green;
                            break;
                        case SubTileTypes.Wall:
                            color = Color.white;
                            break;
                        case SubTileTypes.Granite:
                            color = Color.blue;
                            break;
                        case SubTileTypes.GraniteSmooth:
                            color = Color.cyan;
                            break;
                        case SubTileTypes.Gold:
                            color = Color.yellow;
                            break;
                        case SubTileTypes.Nature:
                            color = Color.magenta;
                            break;
                        case SubTileTypes.Void:
                            color = Color.red;
                            break;
                    }

                    color.a = 0.2f;

                    var pos = tileCenter;
                    var off = new Pos (subtile.Dx * SeltaliaAsync.Evil.Tile.SIZE * 0.5f, subtile.Dz * SeltaliaAsync.Evil.Tile.SIZE * 0.5f);

                    var corners = new [] { new Pos (tileCenter.X, tileCenter.Z).ToVector3 (2.45f), new Pos (pos.X + off.X, tileCenter.Z).ToVector3 (2.45f), new Pos (pos.X + off.X, pos.Z + off.Z).ToVector3 (2.45f), new Pos (tileCenter.X, pos.Z + off.Z).ToVector3 (2.45f) };

                    Handles.DrawSolidRectangleWithOutline (corners, color, color);
                }
            }
        }

        /// <summary>
        /// Explicit interface property that forwards to the inherited _Debug_Updater member.
        /// </summary>
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
