/*
 * Keeps one TreeList asset per tree type for a terrain and routes lookups and edits to the right
 * one. Init records the terrain and its size, then InitCreation loads each list from an asset
 * named after the terrain data file with a _trees_<type> suffix, creating it when absent, and
 * finally initializes every list against the terrain. Paint layers map onto tree types through
 * GetTrees, and region resizes go to every list with the last known size as the old size. Trees
 * whose persistent id is zero or below count as invalid.
 */
using System;
using SeltaliaAsync.Evil;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client {
    public class TreeData : ScriptableObject {
        /// <summary>
        /// Ids at or below this value count as invalid in IsInvalidTree, so negative ids are
        /// invalid too.
        /// </summary>
        public const int INVALID_TREE_PROTOTYPE_ID = 0;

        [SerializeField]
        public Terrain terrain;

        [SerializeField]
        public TreeList[] trees;

        [SerializeField]
        private GameObject invalidTreeDummy;

        /// <summary>
        /// Size the trees were last laid out for; Init sets it from the terrain data size, and each
        /// resize replaces it, so successive resizes scale relative to the previous one.
        /// </summary>
        [NonSerialized]
        private Pos originalSize;

        [NonSerialized]
        private bool initialized;

        public void OnRegionResize(Tile newSize) {
            // The size in tiles is scaled by the tile size to get the region size in the units
            // the trees are rescaled in.
            OnRegionResize(originalSize, new Pos(newSize.X, newSize.Z) * Tile.SIZE);
        }

        /// <summary>
        /// Every list rescales its positions by old/new before originalSize is replaced, so the
        /// lists must receive the old value first.
        /// </summary>
        private void OnRegionResize(Pos oldSize, Pos newSize) {
            for (int i = 0; i < trees.Length; i++) {
                trees[i].OnRegionResize(oldSize, newSize);
            }

            originalSize = newSize;
        }

        /// <summary>
        /// Builds a placeholder render entry with id INVALID_TREE_PROTOTYPE_ID, so IsInvalidTree
        /// reports true for it.
        /// </summary>
        public static TreeList.RenderTreeInstance GetInvalidTree() {
            return new TreeList.RenderTreeInstance() { persistentId = INVALID_TREE_PROTOTYPE_ID };
        }

        public static bool IsInvalidTree(TreeList.RenderTreeInstance tree) {
            return tree.persistentId <= INVALID_TREE_PROTOTYPE_ID;
        }

        public static bool IsInvalidTree(TreeList.MyTreeInstance tree) {
            return tree.persistentId <= INVALID_TREE_PROTOTYPE_ID;
        }
        
        /// <summary>
        /// Editor-only setup through AssetDatabase. It needs terrain to be set because the list
        /// paths come from its terrain data path minus the extension, e.g. X/Land.asset gives
        /// X/Land_trees_&lt;type&gt;.asset.
        /// </summary>
        private void InitCreation() {
            if (invalidTreeDummy == null)
                invalidTreeDummy = (GameObject) AssetDatabase.LoadAssetAtPath("Assets/Terrain/InvalidTreeDummy.prefab", typeof(GameObject));

            // The length comes from the type count, so each enum value cast to int is a valid
            // index.
            if (trees == null)
                trees = new TreeList[TreePrototypeData.TreeTypeCount];
            
            string dataPath = AssetDatabase.GetAssetPath(terrain.terrainData);
            dataPath = dataPath.Substring(0, dataPath.LastIndexOf('.'));

            foreach (var type in Enum<TreePrototypeData.TreeType>.GetValues()) {
                int typeInt = (int)type;
                string path = dataPath + "_trees_" + type + ".asset";

                var land = (TreeList)AssetDatabase.LoadAssetAtPath(path, typeof(TreeList));
                if (land != null) {
                    trees[typeInt] = land;
                    if (trees[typeInt] != land) { // Data migration
                        UtilsClient.SetEvilDirty(this);
                    }
                }

                // A missing asset is created and saved at the derived path so later loads find it.
                if (trees[typeInt] == null) { // First creation
                    trees[typeInt] = CreateInstance<TreeList>();
                    AssetDatabase.CreateAsset(trees[typeInt], path);
                }
            }
            
            // Marks this object dirty so the editor saves the list references.
            EditorUtility.SetDirty(this);
        }

        /// <summary>
        /// Runs once per loaded instance: the flag is not serialized and starts false after each
        /// load. terrain must be assigned before InitCreation, which reads its terrain data path.
        /// </summary>
        public void Init(Terrain terrain) {
            if (initialized)
                return;
            initialized = true;

            this.terrain = terrain;

            originalSize = terrain.terrainData.size.ToPos();
            InitCreation();
            if (trees == null) {
                Debug.LogError("Standalone TreeData corrupted!");
            }

            // Null slots are skipped; each present list sets up its prototypes and runtime data
            // against the same terrain.
            for (int i = 0; i < trees.Length; i++) {
                if (trees[i] != null) {
                    trees[i].Init(terrain);
                }
            }
        }

        public TreePrototypeEx GetPrototype(OutsideTerrain.PaintLayer layer, int persistentId) {
            return GetTrees(layer).TreePrototypes.GetPrototype(persistentId);
        }

        public TreePrototypeEx GetPrototype(TreePrototypeData.TreeType layer, int persistentId) {
            return trees[(int)layer].TreePrototypes.GetPrototype(persistentId);
        }

        public void RemovePrototype(TreePrototypeData.TreeType type, int persistentId) {
            trees[(int)type].RemovePrototype(persistentId);
        }

        /// <summary>
        /// Asserts the list exists and marks it dirty so edits made through the returned list are
        /// saved; a null list is still returned.
        /// </summary>
        public TreeList GetTrees(TreePrototypeData.TreeType type) {
            var ret = trees[(int)type];
            LoggingBase<UnityEngine.Object>.Assert(ret != null);
            if (ret != null)
                EditorUtility.SetDirty(ret);
            return ret;
        }

        /// <summary>
        /// None falls back to Good; Good maps to tree type 0 and every other layer maps to type 1.
        /// </summary>
        public TreeList GetTrees(OutsideTerrain.PaintLayer layer) {
            if (layer == OutsideTerrain.PaintLayer.None)
                layer = OutsideTerrain.PaintLayer.Good; // Em, lets say it's default...

            int typeInt;
            if (layer == OutsideTerrain.PaintLayer.Good) {
                typeInt = 0;
            } else {
                typeInt = 1;
            }
            TreePrototypeData.TreeType type = (TreePrototypeData.TreeType) typeInt;
            return GetTrees(type);
        }
    }
}
