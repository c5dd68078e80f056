/*
 * Keeps a static registry of the scene's terrain components and answers spatial queries against
 * it: which terrain contains a point, which one is closest, and what their tile position and size
 * are. OnDepEnabled and OnDepDisabled add each terrain to that shared list and remove it again,
 * and in edit mode they hook up scene-save, one-shot reload and selection callbacks. Static
 * helpers build a per-terrain decoration hierarchy under "00_World/Decoration" with optimized and
 * layered containers. Subclasses supply the name, prefab init and shader update through the
 * abstract members.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using SeltaliaAsync.Evil;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client {
    public abstract class EvilTerrain : EvilBehaviour, IDepInitialized, IClientPrefabInit,IClientPrefabInitPriorized, IUpdateAlwaysEditor {

        protected bool wasBuild = false;

        /// <summary>
        /// Not serialized, so the cache starts empty after each deserialization and is filled again
        /// on first access.
        /// </summary>
        [NonSerialized]
        Terrain _terrain;

        protected Terrain terrain
        {
            // Caches the Terrain component on first use; Unity's overloaded null check also treats
            // a destroyed component as null, so it is fetched again.
            get { return _terrain != null ? _terrain : (_terrain = GetComponent<Terrain>()); }
        }
        public Pos TerrainPosition
        {
            get { return terrain.GetPosition().ToPos(); }
        }

        public Pos TerrainSize
        {
            get { return terrain.terrainData.size.ToPos(); }
        }

        public float GetBottomHeight(Vector3 samplePos)
        {
            // Starts at half the terrain data height and converts the local value to world space
            // by adding the terrain's y position; the sample position is not read.
            var result = terrain.terrainData.size.y * 0.5f;

            if (!(this is InsideTerrain))
                result -= 4;

            return result + terrain.transform.position.y;
        }

        [SerializeField]
        public GameObject collisionBucketTemplate;
        [SerializeField]
        public GameObject meshBucketTemplate;

        [SerializeField]
        public Vector4 cameraBounds = new Vector4(3.0f, 3.0f, 3.0f, 3.0f);
        public string Icon = "evilness";

        /// <summary>
        /// Shared by every instance; filled and emptied only through OnDepEnabled and
        /// OnDepDisabled.
        /// </summary>
        static List<EvilTerrain> evilTerrains = new List<EvilTerrain>();

        public static List<EvilTerrain> EvilTerrains
        {
            get { return evilTerrains; }
        }

        /// <summary>
        /// Returns the first registered terrain whose GameObject also carries an OutsideTerrain
        /// component, or null if none does.
        /// </summary>
        public static OutsideTerrain GetOutsideTerrain()
        {
            for (int i = 0; i < EvilTerrains.Count; i++) {
                var bucketContainer = EvilTerrains[i].GetComponent<OutsideTerrain>();
                if (bucketContainer != null) {
                    return bucketContainer;
                }
            }
            return null;
        }

        public static EvilTerrain GetTerrainContaining(Vector3 v)
        {
            return GetTerrainContaining(v.ToPos());
        }

        public static EvilTerrain GetTerrainContaining(Pos myPos)
        {
            for (int i = 0; i < EvilTerrains.Count; i++) {
                EvilTerrain et = EvilTerrains[i];
                if (et.ContainsPos(myPos)) {
                    return et;
                }
            }
            return null;
        }

        /// <summary>
        /// Linear scan with squared distances, so no square root is taken. A terrain containing the
        /// point scores 0. On a tie the earlier registered terrain wins because the comparison is
        /// strict, and an empty registry returns null.
        /// </summary>
        public static EvilTerrain GetClosestTerrain(Vector3 v)
        {
            EvilTerrain bestTarget = null;
            float closestDistanceSquared = Mathf.Infinity;
            for (int i = 0; i < EvilTerrains.Count; i++) {
                EvilTerrain et = EvilTerrains[i];
                var dSquared = et.GetDistanceSquared(v);
                if (dSquared < closestDistanceSquared) {
                    closestDistanceSquared = dSquared;
                    bestTarget = et;
                }
            }
            return bestTarget;
        }

        public Collider GetCollider()
        {
            return GetComponent<Collider>();
        }

        public virtual Collider GetTileTopCollider()
        {
            return GetCollider();
        }

        public int GetIndex()
        {
            return RegionShared.PosToRegionIndex(transform.position.ToPos());
        }

        /// <summary>
        /// Converts the world x and z position to tile coordinates by dividing by Tile.SIZE and
        /// rounding; for example x = 250 with a SIZE of 100 gives tile 3, since 2.5 rounds to the
        /// even neighbour.
        /// </summary>
        public Tile GetPosition()
        {
            var pos = transform.position;
            return new Tile(Mathf.RoundToInt(pos.x / Tile.SIZE), Mathf.RoundToInt(transform.position.z / Tile.SIZE));
        }

        /// <summary>
        /// Returns Tile.Invalid when the GameObject has no Terrain component; otherwise it rounds
        /// the x and z extents to whole tiles.
        /// </summary>
        public Tile GetSize()
        {
            if (terrain == null)
                return Tile.Invalid;

            var size = TerrainSize;

            return new Tile(Mathf.RoundToInt(size.X / Tile.SIZE), Mathf.RoundToInt(size.Z / Tile.SIZE));
        }

        public Pos GetCenterPosition()
        {
            // Offsets the corner by half the size, so a terrain at (0, 0, 0) with size (200, 50,
            // 100) has its centre at (100, 25, 50).
            return transform.position.ToPos() + 0.5f * TerrainSize;
        }

        public abstract Shared.Loca.EntryP<Shared.Loca.Player> Name
        {
            get;
        }
        /// <summary>
        /// Converts tile units to world units on x and z only; the terrain height and the y
        /// position are kept as they are.
        /// </summary>
        public virtual void Resize(Tile position, Tile size)
        {
            terrain.terrainData.size = new Vector3(size.X * Tile.SIZE, terrain.terrainData.size.y, size.Z * Tile.SIZE);
            terrain.transform.position = new Vector3(position.X * Tile.SIZE, terrain.transform.position.y, position.Z * Tile.SIZE);
        }


        public virtual void UpdateAlways(ref bool updateView)
        {
        }

        protected override void OnEvilDisable()
        {
            try {
                // The try/finally runs the base disable even when the dependency unregistration
                // throws.
                Globals.OnDepInitUnityDisable(this);
            } finally {
                base.OnEvilDisable();
            }
        }

        public virtual void OnDepEnabled()
        {
            // Strips the terrain features before the terrain is registered, so it is visible to
            // queries only once it has been prepared.
            PrepareTerrainFeatures();

            LoggingBase<UnityEngine.Object>.Assert(!EvilTerrains.Contains(this));

            // Setup things.
            EvilTerrains.Add(this);

            // Make sure required routines can exist.
            if (meshBucketTemplate == null)
                meshBucketTemplate = AssetDatabase.LoadAssetAtPath(@"Assets/Terrain/TileMeshBucket.prefab", typeof(GameObject)) as GameObject;

            if (collisionBucketTemplate == null)
                collisionBucketTemplate = AssetDatabase.LoadAssetAtPath(@"Assets/Terrain/TileCollisionBucket.prefab", typeof(GameObject)) as GameObject;

            UpdateAlwaysCaller.Register(this);

            // These hooks are edit-mode only and are removed in OnDepDisabled under the same
            // condition, keeping subscription and unsubscription paired.
            if (!Application.isPlaying) {
                EditorSaveEvents.OnAfterSceneSave += OnAfterSceneSave;
                UpdateAlwaysCaller.Update += RecreateAfterReload;
                UnityEditor.EditorApplication.update += ForbidTerrainSelection;
            }
        }


        public virtual void OnDepDisabled()
        {
            LoggingBase<UnityEngine.Object>.Assert(EvilTerrains.Contains(this));

            // Mirrors OnDepEnabled in reverse: the instance leaves the shared registry and the
            // always-update caller.
            EvilTerrains.Remove(this);

            UpdateAlwaysCaller.UnRegister(this);

            if (!Application.isPlaying) {
                EditorSaveEvents.OnAfterSceneSave -= OnAfterSceneSave;
                UpdateAlwaysCaller.Update -= RecreateAfterReload;
                UnityEditor.EditorApplication.update -= ForbidTerrainSelection;
            }
        }

        protected void RaiseTerrainCreated()
        {
            Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.TerrainCreated);
        }

        /// <summary>
        /// To prevent artists bad performances when selecting a terrain by accident we can forbid selecting multiple objects when a terrain is part of the selection. The moment they select just this one it's allowed again.
        /// </summary>
        void ForbidTerrainSelection()
        {
            // Runs on every editor update and acts only when more than one object is selected. It
            // drops any GameObject that has an EvilTerrain on itself or a child and writes the
            // reduced selection back.
            if (!Application.isPlaying && UnityEditor.Selection.objects.Length > 1) {
                var selectionObjs = UnityEditor.Selection.objects.ToList();

                // Iterating backwards lets RemoveAt shift only the entries that have already been
                // checked.
                for (var i = selectionObjs.Count - 1; i >= 0; i--) {
                    var o = selectionObjs[i] as GameObject;
                    if (o != null) {
                        if (o.GetComponent<EvilTerrain>() != null || o.GetComponentInChildren<EvilTerrain>() != null) {
                            selectionObjs.RemoveAt(i);
                        }
                    }
                }

                UnityEditor.Selection.objects = selectionObjs.ToArray();
            }
        }

        #region IClientPrefabInit implementation

        public ClientPrefabInitPriority GetClientPrefabInitPriority()
        {
            return ClientPrefabInitPriority.EvilTerrain;
        }

        public abstract void OnClientPrefabInit();

        public bool IsClientPrefabInitialized
        {
            get; protected set;
        }

        #endregion

        void OnAfterSceneSave()
        {
            // Refreshes the shaders after a scene save only once wasBuild is true.
            if (wasBuild)
                UpdateAndFixTerrain();
        }

        public virtual void UpdateAndFixTerrain()
        {
            UpdateTerrainShaders();
        }

        protected void UpdateTerrainShaders()
        {
            // Does nothing when the GameObject has no Terrain component; otherwise it passes the
            // terrain's material template to the subclass overload.
            if (terrain == null)
                return;

            Material material = terrain.materialTemplate;
            UpdateTerrainShaders(material);
        }

        protected abstract void UpdateTerrainShaders(Material material);

        /// <summary>
        /// Checks only x and z against the rectangle from TerrainPosition to TerrainPosition +
        /// TerrainSize, with both edges included. For a terrain at x = 0 with size 100, x = 100
        /// counts as inside and x = -0.1 does not.
        /// </summary>
        public bool ContainsPos(Pos myPos)
        {
            var terrainPos = TerrainPosition;
            var terrainSize = TerrainSize;

            var pos = myPos - terrainPos;

            if (pos.X < 0 || pos.Z < 0)
                return false;

            if (pos.X > terrainSize.X || pos.Z > terrainSize.Z)
                return false;

            return true;
        }

        public float GetDistanceSquared(Vector3 v)
        {
            var terrainPos = TerrainPosition;
            var terrainSize = TerrainSize;

            // On each axis the largest of the three values is the gap past the far edge, 0 inside,
            // or the gap before the near edge. With a terrain at x = 0 and size 100, x = 130 gives
            // dx = 30, and x = 50 gives 0.
            float dx = Mathf.Max(v.x - terrainPos.X - terrainSize.X, 0f, terrainPos.X - v.x);
            float dz = Mathf.Max(v.z - terrainPos.Z - terrainSize.Z, 0f, terrainPos.Z - v.z);

            return dx * dx + dz * dz;
        }

        void RecreateAfterReload()
        {
            Profiler.BeginSample("EvilTerrain.RecreateAfterReload");

            // nifty, we can use this event to only run it once
            UpdateAlwaysCaller.Update -= RecreateAfterReload;

            UpdateAndFixTerrain();

            Profiler.EndSample();
        }

        static GameObject PrepareRegion(EvilTerrain et)
        {
            if (et == null)
                return null;

            var terrainName = et != null ? et.name : "[none]";

            // The path is built from the terrain's name, so two terrains with the same name share
            // one decoration root.
            var root = GameObjectUtil.GetOrAddChild(null, string.Format("00_World/Decoration/{0}", terrainName));

            if (et != null)
                root.GetOrAddComponent<TerrainLink>().Terrain = et;

            var optimized = root.GetOrAddChild("Optimized");

            var optimizer = optimized.GetOrAddComponent<CheapObjectManager>();

            var res = optimized.GetOrAddComponent<CheapObjectRenderer>();

            return root;
        }

        /// <summary>
        /// Returns null for the Preview layer and for any missing terrain. An OutsideTerrain gets a
        /// container for every other layer, while any other terrain gets one only for the Default
        /// layer; for example the path "Trees" with layer Default resolves to the child
        /// "Trees/Default".
        /// </summary>
        public static GameObject GetLayerContainer(EvilTerrain et, OutsideTerrain.PaintLayer paintLayer, string path)
        {
            var root = PrepareRegion(et);

            if (root == null)
                return null;

            if (paintLayer == OutsideTerrain.PaintLayer.Preview)
                return null;

            if (et is OutsideTerrain || paintLayer == OutsideTerrain.PaintLayer.Default)
                return root.GetOrAddChild(string.Format("{0}/{1}", path, paintLayer.ToString()));

            return null;
        }


        public static GameObject GetLayerContainer(EvilTerrain et, OutsideTerrain.PaintLayer paintLayer)
        {
            return GetLayerContainer(et, paintLayer, "Unoptimized");
        }

        public static GameObject GetLayerTreeContainer(EvilTerrain et, OutsideTerrain.PaintLayer paintLayer)
        {
            return GetLayerContainer(et, paintLayer, "Trees");
        }

        /// <summary>
        /// Builds the region hierarchy if needed and returns the CheapObjectManager on its
        /// "Optimized" child, making sure a CheapObjectRenderer sits beside it.
        /// </summary>
        public static CheapObjectManager GetRegionOptimizer(EvilTerrain et)
        {
            var root = PrepareRegion(et);

            if (root == null)
                return null;

            var optimized = root.GetOrAddChild("Optimized");

            var optimizer = optimized.GetOrAddComponent<CheapObjectManager>();

            var res = optimized.GetOrAddComponent<CheapObjectRenderer>();

            return optimizer;
        }

        /// <summary>
        /// Empties the terrain's tree instances and prototypes, passes the terrain to InternalClass
        /// with drawTreesAndFoliage set to false, and sets basemapDistance to float.MaxValue.
        /// </summary>
        public void PrepareTerrainFeatures()
        {
            if (terrain == null)
                return;

            terrain.terrainData.treeInstances = new TreeInstance[0];
            terrain.terrainData.treePrototypes = new TreePrototype[0];

            var int3 = new InternalClass(terrain);
            int3.Set("drawTreesAndFoliage", false);
            terrain.basemapDistance = float.MaxValue;
        }
    }
}
