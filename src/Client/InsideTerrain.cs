/*
 * Builds two terrain colliders from one terrain. The floor collider uses the terrain's own data. A
 * hidden companion GameObject carries a copy of that data, and every tile of the bound tile field
 * raises its footprint in the copy by a fixed offset. Init subscribes to tile-field size changes,
 * re-enables the terrain and calls Apply, which makes the copy and fills it through
 * UpdateCollisions; DeInit unsubscribes and destroys the copy. Setup waits for the sibling
 * TileManagerClient: in edit mode it runs on dependency enable, and in play mode it runs from
 * OnClientPrefabInit. Scene saves tear this state down before the save and rebuild it afterwards.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using SeltaliaAsync.Evil;
using Seltalia.Evil;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Player = Seltalia.Shared.Loca.Player;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class InsideTerrain : EvilTerrain, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        public InsideTerrain()
        {
        
        }
        
        /// <summary>
        /// Forwards to UpdateAlways only while the application is playing, so the delayed collision
        /// rebuild it may trigger runs only in play mode from this entry point.
        /// </summary>
        void IEvilUpdate.EvilUpdate() {

            if (Application.isPlaying)
            {
                bool a = true;
                this.UpdateAlways(ref a);
            }
        }



        /// <summary>
        /// The instance ID keeps the temporary collider object distinct for each terrain, even when
        /// several terrain GameObjects share a name.
        /// </summary>
        private string tileTopColliderName
        {
            get { return this.gameObject.name + " - Tile Top Collider (" + this.gameObject.GetInstanceID() + ")"; }
        }

        public const string TYPESPLAT_TEXTURE_NAME = "TypeSplatTexture";
        public const string FILLSPLAT_TEXTURE_NAME = "FillSplatTexture";

        /// <summary>
        /// Deadline on the realtimeSinceStartup clock for a pending collision rebuild; zero or
        /// below means nothing is pending.
        /// </summary>
        float updateAt;

        [HideInInspector]
        [SerializeField]
        List<Texture2D> fillSplats = new List<Texture2D>();

        [HideInInspector]
        [SerializeField]
        List<Texture2D> typeSplats = new List<Texture2D>();

        [NonSerialized]
        UpdateMode updateMode = UpdateMode.Auto;

        /// <summary>
        /// floorCollisionData is the terrain's own data. topCollisionData is a copy instantiated in
        /// Apply and destroyed by Apply and DeInit.
        /// </summary>
        TerrainData floorCollisionData;
        TerrainData topCollisionData;

        GameObject tileTopColliderGo;

        //For top collision calculation
        bool updateCollision = true;

        /// <summary>
        /// Serialized, so a terrain disabled by DeactivateTerrain is still re-enabled by
        /// ReactivateTerrain after a reload.
        /// </summary>
        [SerializeField]
        bool didDeactivateTerrain;

        //Backing Field
        [SynchFromAttribute(57669)]
        EntryP<Player> _name;

        /// <summary>
        /// wasInitialized records the state when a save starts. isInitialized stops Init and DeInit
        /// from running twice, so the size handler is never subscribed twice.
        /// </summary>
        bool wasInitialized;
        bool isInitialized;
        
        public override EntryP<Player> Name
        {
            get
            {
                return _name;
            }
        }


        TileManagerClient MyTileManager
        {
            get { return base.GetComponent<TileManagerClient>(); }
        }

        bool IsBoundToTileField()
        {
            return MyTileManager != null;
        }

        /// <summary>
        /// Without a TileManagerClient on this GameObject, the dependency is never met.
        /// </summary>
        private bool DependencyCheck()
        {
            TileManagerClient tileManager = this.GetComponent<TileManagerClient>();
            if (tileManager == null)
                return false;

            return tileManager.WasDepEnabled;
        }

        /// <summary>
        /// Registers with DepInitializer, so OnDepEnabled is called once DependencyCheck passes.
        /// </summary>
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // depend on the tile manager
            Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.TileManager);
        }

        /// <summary>
        /// Re-enables the collider in case OnBeforeSceneSave turned it off. Only edit mode
        /// initializes here; play mode waits for OnClientPrefabInit.
        /// </summary>
        public override void OnDepEnabled()
        {
            TerrainCollider covercoll = GetComponent<TerrainCollider>();
            covercoll.enabled = true;
            
            base.OnDepEnabled();
            if (!Application.isPlaying) {
                Init();
                RaiseTerrainCreated();
            }
            
            EditorSaveEvents.OnBeforeSceneSave += OnBeforeSceneSave;
            EditorSaveEvents.OnAfterSceneSave += OnAfterSceneSave;
            
        }
        
        public override void OnDepDisabled()
        {
            base.OnDepDisabled();
            DeInit();
            
            EditorSaveEvents.OnBeforeSceneSave -= OnBeforeSceneSave;
            EditorSaveEvents.OnAfterSceneSave -= OnAfterSceneSave;
        }
        
        /// <summary>
        /// Destroys the DontSave copy and its collider object, and disables the floor collider, for
        /// the duration of the save; OnAfterSceneSave restores them.
        /// </summary>
        private void OnBeforeSceneSave()
        {
            wasInitialized = isInitialized;
            
            if (isInitialized)
                DeInit();
            
            TerrainCollider covercoll = GetComponent<TerrainCollider>();
            covercoll.enabled = false;
        }
        
        /// <summary>
        /// Rebuilds only while the component is enabled, but the collider is re-enabled either way.
        /// </summary>
        private void OnAfterSceneSave()
        {
            if (enabled)
            {
                Init();
            }
            
            TerrainCollider covercoll = GetComponent<TerrainCollider>();
            covercoll.enabled = true;
        }

        /// <summary>
        /// Play-mode setup. Apply, called from Init, already needs the data, so the collisions are
        /// filled before the fog component is chosen: the local owner's terrain gets
        /// FogOfWarDungeon and any other owner gets FogOfWarOutside. The initialized flag is set
        /// before listeners hear about the new terrain.
        /// </summary>
        public override void OnClientPrefabInit() {
            Init();
            this.UpdateCollisions();
            if (Application.isPlaying) {
                if (OwnerClient.Get(this) == OwnerClient.Myself) {
                    this.gameObject.AddComponent<FogOfWarDungeon>();
                } else {
                    this.gameObject.AddComponent<FogOfWarOutside>();
                }
            }

            this.IsClientPrefabInitialized = true;
            RaiseTerrainCreated();
        }

        void Init()
        {
            // The flag is set before the work starts, so a second call does nothing even if Apply
            // raises events.
            if (isInitialized)
                return;

            isInitialized = true;

            if (IsBoundToTileField())
            {
                MyTileManager.TileFieldEx.internalData.onSizeChanged += OnSizeChanged;
            }
            
            ReactivateTerrain();
            
            Apply();
        }
        
        void DeInit()
        {
            if (!isInitialized)
                return;
            
            isInitialized = false;
            
            // The tile field or its internal data may already be gone during teardown, so each is
            // checked before unsubscribing.
            if (IsBoundToTileField() && MyTileManager.TileFieldEx != null && MyTileManager.TileFieldEx.internalData != null)
            {
                MyTileManager.TileFieldEx.internalData.onSizeChanged -= OnSizeChanged;
            }
            if (tileTopColliderGo) Object.DestroyImmediate(tileTopColliderGo);
            if (topCollisionData) Object.DestroyImmediate(topCollisionData);
        }

        public Color GetOwnerColor()
        {
            var owner = OwnerClient.Get(this);
            // Terrain with an Unused owner falls back to white.
            if (owner != OwnerEn.Unused)
            {
                return ManagerBehaviour<PlayerStatsClient>.GetInstance(this, owner).PlayerColor;
            }
            return Color.white;
        }

        protected override void EvilStart()
        {
            base.EvilStart();
            
            // In play mode, initialization comes from OnClientPrefabInit instead.
            if (Application.isPlaying)
                return;

            Init();
            
            this.UpdateCollisions();
            if (Application.isPlaying) {
                if (OwnerClient.Get(this) == OwnerClient.Myself) {
                    this.gameObject.AddComponent<FogOfWarDungeon>();
                } else {
                    this.gameObject.AddComponent<FogOfWarOutside>();
                }
            }
        }

        public void SetUpdateMode(UpdateMode updateMode)
        {
            this.updateMode = updateMode;
        }

        /// <summary>
        /// An immediate call sets the deadline to now, so the next UpdateAlways after time advances
        /// rebuilds. A delayed call sets now plus 0.5 only if nothing is pending, so repeated calls
        /// never push the deadline back. For example, a call at t=10 gives 10.5, and a later call
        /// at t=10.3 keeps 10.5.
        /// </summary>
        void SetDirty( bool immediate, bool collisions){
            
            updateCollision = collisions;
            if (immediate) {
                updateAt = Time.realtimeSinceStartup;
            } else if (updateAt <= 0f){
                updateAt = Time.realtimeSinceStartup + 0.5f;
            }
        }

        public override Collider GetTileTopCollider()
        {
            if (tileTopColliderGo == null)
                return null;

            return tileTopColliderGo.GetComponent<Collider>();
        }

        public override void UpdateAlways(ref bool updateView)
        {
            // wasBuild is set by Apply, which guarantees the copy exists before a rebuild; the
            // strict comparison waits until the deadline has passed.
            if (wasBuild && updateCollision && updateAt > 0.0f && updateAt < Time.realtimeSinceStartup)
            {
                UpdateCollisions();
                updateAt = 0;
            }
            
            base.UpdateAlways(ref updateView);
        }

        /// <summary>
        /// Records that it disabled the terrain, so ReactivateTerrain re-enables only a terrain it
        /// turned off itself.
        /// </summary>
        void DeactivateTerrain()
        {
            if (terrain.enabled)
            {
                terrain.enabled = false;
                didDeactivateTerrain = true;
            }
        }

        void ReactivateTerrain()
        {
            if (!didDeactivateTerrain)
                return;

            didDeactivateTerrain = false;
            terrain.enabled = true;
        }

        /// <summary>
        /// Raises every heightmap sample by 100 and writes the whole square array back in one call.
        /// </summary>
        void OffsetTerrain()
        {
            float offsetHeight = 100f;
            int res = terrain.terrainData.heightmapResolution;
            float[,] heights = terrain.terrainData.GetNiceHeights(0, 0, res, res);
            for(int y = 0; y < res; y++) {
                for(int x = 0; x < res; x++) {
                    heights[x, y] += offsetHeight;
                }
            }
            terrain.terrainData.SetNiceHeights(0, 0, heights);
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            Apply();
        }

        [ContextMenu("Reapply")]
        void Apply()
        {
            // we don't need shadows and stuff
            terrain.castShadows = false;

            floorCollisionData = terrain.terrainData;

            TerrainCollider floorCollider = GetComponent<Collider>() as TerrainCollider;
            if(floorCollider != null) {
                floorCollider.terrainData = floorCollisionData;
            }

            if(topCollisionData != null) {
                DestroyImmediate(tileTopColliderGo);
                DestroyImmediate(topCollisionData);
            }

            tileTopColliderGo = GameObjectUtil.GetOrCreateTemp(tileTopColliderName);
            tileTopColliderGo.transform.position = terrain.transform.position;
            TerrainCollider topCoverColider = tileTopColliderGo.GetOrAddComponent<TerrainCollider>();
            topCollisionData = Instantiate(floorCollisionData);
            topCollisionData.SetHideFlags(GoodHideFlags.DontSave);
            topCoverColider.terrainData = topCollisionData;

            UpdateCollisions();

            wasBuild = true;

            gameObject.SetLayer(ConstantsClient.Layers.Floor);
            tileTopColliderGo.SetLayerRecursive(ConstantsClient.Layers.DirectPick);
        }
        
        void OnHeightmapChanged(object e)
        {
            SetDirty(false, true);
        }

        void OnTileMountainChanged(object sender, AsyncTileFieldData.TileEventArgs e)
        {
            SetDirty(false, true);
        }

        bool IsOnTerrain(Pos point)
        {
            // Bounds are inclusive at both edges. For example, with a position of (10,10), a size
            // of (64,64) and a point of (74,20), the local point is (64,10), which counts as
            // inside.
            var pos = TerrainPosition;
            point = new Pos(point.X - pos.X, point.Z - pos.Z);

            if (point.X < 0 || point.Z < 0)
            {
                return false;
            }

            var size = TerrainSize;
            if (point.X > size.X || point.Z > size.Z)
            {
                return false;
            }
            return true;
        }

        Vector2 CmpClamp(Vector2 v, Vector2 min, Vector2 max)
        {
            return new Vector2(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y));
        }

        /// <summary>
        /// Converts a 3×3 world-unit square centred on the tile into heightmap texel coordinates:
        /// xy of the transform scale and zw offset. It then clamps to the heightmap and rounds; the
        /// width counts both endpoints. For example, a centre at (5,5) with t=(2,2,0,0) gives min
        /// (3.5,3.5), texels 7 to 13, and width 1+13-7=7.
        /// </summary>
        HeightArea GetTileHeightSamples(Tile tile)
        {
            TerrainHeightmapExport heightmapExport = GetComponent<TerrainHeightmapExport>();

            Vector4 t = heightmapExport.worldToTexelTransform;
            Vector3 c = tile.GetCenterVec3();

            Vector2 min = new Vector2(c.x - 1.5f, c.z - 1.5f);
            Vector2 max = new Vector2(min.x + 3, min.y + 3);
            Vector2 start = new Vector2(min.x * t.x + t.z, min.y * t.y + t.w);
            Vector2 end = new Vector2(max.x * t.x + t.z, max.y * t.y + t.w);

            Vector2 Min = Vector2.zero;
            // The copy was instantiated from the floor data, so its dimensions match the data that
            // GetTileHeights reads.
            Vector2 Max = new Vector2(topCollisionData.heightmapWidth - 1, topCollisionData.heightmapHeight - 1);

            start = CmpClamp(start, Min, Max);
            end = CmpClamp(end, Min, Max);

            HeightArea hHeight = new HeightArea();
            hHeight.index.x = Mathf.RoundToInt(start.x);
            hHeight.index.y = Mathf.RoundToInt(start.y);
            hHeight.width = (1 + Mathf.RoundToInt(end.x) - hHeight.index.x);
            hHeight.height = (1 + Mathf.RoundToInt(end.y) - hHeight.index.y);

            return hHeight;
        }

        void UpdateCollisions()
        {
            // In edit mode, the top collider sits 10 units below the terrain.
            tileTopColliderGo.transform.position = terrain.transform.position;
            if(!Application.isPlaying) {
                tileTopColliderGo.transform.position += Vector3.down * 10f;
            }
            if (IsBoundToTileField())
            {
                // Reads the whole copy, overwrites each tile's area, and writes it back in one
                // call. Samples outside any tile keep their existing values. Without a tile
                // manager, only the position changes.
                float[,] heights = topCollisionData.GetNiceHeights( 0, 0, topCollisionData.heightmapWidth, topCollisionData.heightmapHeight );
                TileFieldData tileField = MyTileManager.TileFieldEx;
                foreach (Tile tile in tileField.all)
                {
                    HeightIndex heightIndex;
                    float[,] tileHeights;

                    GetTileHeights(tile, out heightIndex, out tileHeights);

                    for (int y = 0; y < tileHeights.GetLength(1); ++y)
                    {
                        for (int x = 0; x < tileHeights.GetLength(0); ++x)
                        {
                            // Each tile's samples land at that tile's texel offset within the full
                            // array.
                            heights[heightIndex.x + x, heightIndex.y + y] = tileHeights[x, y];
                        }
                    }
                }

                topCollisionData.SetNiceHeights( 0, 0, heights );
            }
        }

        /// <summary>
        /// Reads from the floor data rather than the copy, so each rebuild adds the 2.2 offset
        /// exactly once instead of stacking it on earlier results.
        /// </summary>
        void GetTileHeights(Tile tile, out HeightIndex index, out float[,] heights)
        {
            HeightArea hHeight = GetTileHeightSamples(tile);

            index = hHeight.index;
            heights = floorCollisionData.GetNiceHeights( hHeight.index.x, hHeight.index.y, hHeight.width, hHeight.height );
            float offsetValue = 2.2f;
            if (offsetValue != 0)
            {
                for (var z = 0; z < hHeight.height; ++z)
                {
                    for (var x = 0; x < hHeight.width; ++x)
                    {
                        heights[x, z] += offsetValue;
                    }
                }
            }
        }

        /// <summary>
        /// Left empty, so this terrain makes no shader updates.
        /// </summary>
        protected override void UpdateTerrainShaders(Material material)
        {
        }

        public enum UpdateMode
        {
            None,
            Auto,
            Wrap,
        }

        
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater {
            get { return this._Debug_Updater ; }
            set { this._Debug_Updater = value; }
        }
        
        /// <summary>
        /// Texel start of a sampled area; HeightArea adds its size in samples.
        /// </summary>
        struct HeightIndex
        {
            public int x;
            public int y;
        }

        struct HeightArea
        {
            public HeightIndex index;
            public int width;
            public int height;
        }
    }
}
