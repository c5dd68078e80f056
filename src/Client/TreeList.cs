/*
 * Stores every tree of one kind as parallel arrays indexed 0..count-1, with allocCount giving the
 * array capacity. Serialized arrays hold the prototype id, normalized 2D position, orientation,
 * color and scales; the runtime arrays (heights, culling spheres, visibility state and cached
 * transforms) are rebuilt per tree by InitRuntimeDataTree whenever a tree is stored or the
 * heightmap changes. Init must run first because it sets the terrain and sizes all arrays.
 * Deletion marks ids with PROTOTYPE_TODELETE, and RemoveDeleted then fills the holes from the
 * tail. For drawing, CalculateEvilification fills the per-tree state and RetrieveVisible copies
 * the visible trees' transforms, shrunk by that state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Seltalia.Evil;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client {
    public class TreeList : ScriptableObject {
        /// <summary>
        /// Editable form of one tree; position is normalized to the terrain, 0..1 on each axis,
        /// with y as a fraction of terrain height.
        /// </summary>
        public struct MyTreeInstance {
            public int persistentId;
            public Color color;
            public Vector3 position;
            public float widthScale;
            public float heightScale;
            public Vector3 orientation;

            /// <summary>
            /// Multiplies each axis of position by the terrain size and adds the terrain position,
            /// e.g. (0.5, 0.1, 0.25) on a 1000x200x1000 terrain at the origin gives (500, 20, 250);
            /// the width scale applies to both x and z.
            /// </summary>
            public RenderTreeInstance ToRenderTree(Terrain terrain) {
                RenderTreeInstance ret = new RenderTreeInstance();
                ret.persistentId = persistentId;
                ret.color = color;

                Vector3 terrainPos = terrain.transform.position;
                Vector3 terrainSize = terrain.terrainData.size;
                Vector3 normalizedPos = position;
                float3 pos = UnityToRf.Convert(normalizedPos.CmpMultiply(terrainSize) + terrainPos);

                ret.transform = Matrix4x4.TRS(RfToUnity.Convert(pos), Quaternion.Euler(orientation), new Vector3(widthScale, heightScale, widthScale));

                return ret;
            }
        }

        public struct RenderTreeInstance {
            public int persistentId;
            public Matrix4x4 transform;
            public Color color;
        }

        /// <summary>
        /// Sentinel ids in persistentPrototypeIndex: entries marked TODELETE are removed by
        /// RemoveDeleted, and INVALID means no known prototype.
        /// </summary>
        private const int PROTOTYPE_TODELETE = -2;
        private const int PROTOTYPE_INVALID = -1;

        /// <summary>
        /// Older 3D positions; Init copies their x and z into position2D and then drops this array.
        /// </summary>
        [Obsolete]
        [SerializeField]
        private Vector3[] position;
        /// <summary>
        /// Number of live trees; the arrays can be longer, up to allocCount.
        /// </summary>
        public int count = 0;
        /// <summary>
        /// Length that all parallel arrays currently have, set by ReAlloc.
        /// </summary>
        public int allocCount;

        public int[] persistentPrototypeIndex; // -2: todelete, -1 invalid, [other] valid
        /// <summary>
        /// Normalized terrain coordinates, terrain x in x and terrain z in y.
        /// </summary>
        public Vector2[] position2D;
        public Vector3[] orientations;
        public Color[] color;
        public float[] widthScale;
        public float[] heightScale;
        /// <summary>
        /// Private and unmarked, so Unity does not serialize it; it is rebuilt per tree together
        /// with the bounds.
        /// </summary>
        private Matrix4x4[] runtimeTransformCache;

        [NonSerialized]
        private Terrain terrain;
        /// <summary>
        /// Per-tree value from CalculateEvilification; 0 hides the tree, and anything above 0 makes
        /// RetrieveVisible emit it.
        /// </summary>
        [NonSerialized]
        public float[] evilificationState;
        /// <summary>
        /// World-space culling spheres built from the prototype bounds and the tree's scales.
        /// </summary>
        [NonSerialized]
        public rfSphere[] bounds;
        /// <summary>
        /// Ground height under each tree divided by the terrain height.
        /// </summary>
        [NonSerialized]
        public float[] heights;

        [SerializeField]
        private TreePrototypeData prototypeData;

        [NonSerialized]
        private bool initialized;

        /// <summary>
        /// Raised after additions, bulk stores and clears, and after any removal that actually
        /// deleted trees.
        /// </summary>
        public event Action<TreeList> OnTreesChanged;

        public TreePrototypeData TreePrototypes { get { return prototypeData; } }

        /// <summary>
        /// Requires this list to be a saved asset, because the prototype asset path (list path
        /// minus extension plus _prototypes.asset) is derived from it; otherwise it throws
        /// InvalidOperationException.
        /// </summary>
        private void InitCreation() {
            if (!EditorUtility.IsPersistent(this))
                throw new InvalidOperationException();

            string dataPath = AssetDatabase.GetAssetPath(this);
            dataPath = dataPath.Substring(0, dataPath.LastIndexOf('.'));

            string prototypesPath = dataPath + "_prototypes.asset";

            var land = (TreePrototypeData)AssetDatabase.LoadAssetAtPath(prototypesPath, typeof(TreePrototypeData));
            if (land != null) {
                prototypeData = land;
                if (prototypeData != land) { // Data migration
                    UtilsClient.SetEvilDirty(this);
                }
            }

            if (prototypeData == null) { // First creation
                prototypeData = CreateInstance<TreePrototypeData>();
                AssetDatabase.CreateAsset(prototypeData, prototypesPath);
            }

            EditorUtility.SetDirty(this);
        }

        /// <summary>
        /// Order matters: ReAlloc(count) creates the non-serialized arrays at the serialized
        /// length, legacy positions are migrated, prototypes are initialized, and only then is
        /// runtime data built, since it reads prototype bounds.
        /// </summary>
        public void Init(Terrain terrain) {
            if (initialized)
                return;
            initialized = true;

            this.terrain = terrain;
            if (terrain != null) {
                var export = terrain.GetComponent<TerrainHeightmapExport>();
                if (export != null) {
                    // Heightmap edits rebuild every tree's height, bounds and transform.
                    export.onHeightChanged += OnHeightChanged;
                }
            }

            InitCreation();
            ReAlloc(count);
            if (position != null && position.Length > 0) {
                for (int i = 0; i < count; i++) {
                    position2D[i] = new Vector2(position[i].x, position[i].z);
                }
                position = null; // Drop old data.

                EditorUtility.SetDirty(this);
            }

            prototypeData.Init();
            InitRuntimeData();
        }

        /// <summary>
        /// Positions are normalized to the region, so each is multiplied by old/new: growing from
        /// 100 to 200 moves x 0.8 to 0.4, while shrinking from 200 to 100 moves 0.8 to 1.6, which
        /// lies outside and is deleted.
        /// </summary>
        public void OnRegionResize(Pos oldSize, Pos newSize) {
            if (oldSize == newSize)
                return; // Wow it's easy

            Pos invScale = oldSize.CmpDivide(newSize);
            Vector2 invScaleUnity = new Vector2(invScale.X, invScale.Z);
            for (int i = 0; i < count; i++) {
                position2D[i] = position2D[i].CmpMultiply2(invScaleUnity);
                // Only coordinates above 1 are tested; trees marked here are removed together
                // afterwards.
                if (position2D[i].x > 1 || position2D[i].y > 1) {
                    MarkForDeletion(i);
                }
            }

            RemoveDeleted();

            EditorUtility.SetDirty(this);
        }

        private void OnHeightChanged(object sender, TerrainHeightmapExport.HeightmapChangedEventArgs args) {
            InitRuntimeData();
        }

        private void InitRuntimeData() {
            for (int i = 0; i < count; i++) {
                InitRuntimeDataTree(i);
            }
        }

        /// <summary>
        /// Height must be sampled first because the world position uses it. The culling box is
        /// centered at the tree position plus the prototype bounds center and sized by the
        /// prototype bounds times the width and height scales, then turned into a sphere.
        /// </summary>
        private void InitRuntimeDataTree(int i) {
            InitTreeHeight(i);

            Vector3 terrainPos = terrain.transform.position;
            Vector3 terrainSize = terrain.terrainData.size;
            Vector3 normalizedPos = new Vector3(position2D[i].x, heights[i], position2D[i].y);
            float3 pos = UnityToRf.Convert(normalizedPos.CmpMultiply(terrainSize) + terrainPos);
            var prot = prototypeData.GetPrototype(persistentPrototypeIndex[i]);
            float3 size = new float3(widthScale[i] * prot.bounds.size.x,
                                     heightScale[i] * prot.bounds.size.y,
                                     widthScale[i] * prot.bounds.size.z);
            bounds[i] = new rfBounds(pos + prot.bounds.center, size).GetSphere();
            runtimeTransformCache[i] = Matrix4x4.TRS(RfToUnity.Convert(pos), Quaternion.Euler(orientations[i]), new Vector3(widthScale[i], heightScale[i], widthScale[i]));
        }

        /// <summary>
        /// GetInterpolatedHeight takes normalized coordinates and returns a world height; dividing
        /// by terrain height stores a fraction, e.g. 50 on a 200-high terrain gives 0.25.
        /// </summary>
        private void InitTreeHeight(int i) {
            Vector2 pos = position2D[i];
            heights[i] = terrain.terrainData.GetInterpolatedHeight(pos.x, pos.y) / terrain.terrainData.size.y;
        }

        /// <summary>
        /// Trees go before the prototype so that no live tree keeps an id that no longer exists.
        /// </summary>
        public void RemovePrototype(int persistentId) {
            if (persistentId == PROTOTYPE_INVALID)
                return; // Trivial case

            RemoveTreesUsing(persistentId);
            prototypeData.RemovePrototype(persistentId);
        }

        private void RemoveTreesUsing(int persistentId) {
            for (int i = 0; i < count; i++) {
                if (persistentPrototypeIndex[i] == persistentId) { // delete it!
                    MarkForDeletion(i);
                }
            }
            RemoveDeleted();
        }

        /// <summary>
        /// uvCenter and radius use the same normalized units as position2D, and PROTOTYPE_INVALID
        /// as the id matches trees of any prototype. Distances are compared squared to avoid a
        /// square root, and the arrays shrink to the new count afterwards.
        /// </summary>
        public void RemoveTrees(Pos uvCenter, float radius, int persistentId) {
            float sqrRadius = radius * radius;
            for (int i = 0; i < count; i++) {
                if (persistentId != PROTOTYPE_INVALID && persistentPrototypeIndex[i] != persistentId)
                    continue;

                var distSqr = uvCenter.DistanceSq(new Pos(position2D[i].x, position2D[i].y));
                if (distSqr > sqrRadius)
                    continue;

                MarkForDeletion(i);
            }
            RemoveDeleted();
            Compress();
        }

        /// <summary>
        /// Scans from 'from' inclusive; when nothing is found, index ends at count.
        /// </summary>
        private bool NextDeleted(int from, out int index) {
            index = from;
            while (index < count) {
                if (persistentPrototypeIndex[index] == PROTOTYPE_TODELETE) {
                    return true;
                }
                index++;
            }
            return false;
        }

        private void MarkForDeletion(int index) {
            persistentPrototypeIndex[index] = PROTOTYPE_TODELETE;
        }

        /// <summary>
        /// Fills each marked slot with the last unmarked tree, so surviving trees can change index.
        /// Trace with count 5 and marks at 1 and 4: end 4 is marked and dropped, end 3 moves into
        /// slot 1, no further mark lies below count 3, and count ends at 3.
        /// </summary>
        private void RemoveDeleted() {
            int del = 0;

            if (!NextDeleted(0, out del)) {
                return; // Nothing to do.
            }

            for (int end = count - 1; end >= 0; end--) {
                // Each step shrinks count by one, dropping the slot at end whether it was marked
                // or has just been moved down.
                count--; // remove old one

                // all items from start (included) to end (included) canbe ignored and removed.
                if (del >= end) {
                    break; // nothing more to do
                }

                if (persistentPrototypeIndex[end] != PROTOTYPE_TODELETE) {
                    MyTreeInstance instance;
                    RetrieveInstance(end, out instance);
                    // StoreInstance recomputes the height and runtime data for the new slot.
                    StoreInstance(del, instance);

                    if (!NextDeleted(del, out del))
                        break;
                }
            }
            RaiseTreesChanged();
        }

        /// <summary>
        /// When full, capacity grows by 25 percent with a minimum of 4: count 0 gives 4, count 8
        /// gives 10. count advances only if the prototype is known, but the change event fires
        /// either way.
        /// </summary>
        public void AddInstance(MyTreeInstance instance) {
            int needed = allocCount - count;
            if (needed <= 0) {// Auto restock
                ReAlloc(Mathf.Max(4, (int)(count * 1.25f))); // Lets alloc some more to prevent later allocations
            }

            if (StoreInstance(count, instance)) {
                count++;
            }
            RaiseTreesChanged();
        }

        /// <summary>
        /// Replaces all trees. The first pass counts acceptable entries and logs unknown prototypes
        /// so the arrays can be sized exactly; the second pass writes them compactly without
        /// logging again.
        /// </summary>
        public void Store(MyTreeInstance[] instances) {
            int valid = 0;
            for (int i = 0; i < instances.Length; i++) {
                if (!TreeData.IsInvalidTree(instances[i]) && IsPrototypeKnown(instances[i], true)) {
                    valid++;
                }
            }
            ReAlloc(valid);

            int w = 0;
            for (int i = 0; i < instances.Length; i++) {
                if (!TreeData.IsInvalidTree(instances[i]) && IsPrototypeKnown(instances[i], false)) {
                    StoreInstance(w++, instances[i]);
                }
            }
            count = valid;
            RaiseTreesChanged();
        }

        /// <summary>
        /// Trees failing the frustum test get state 0; visible ones are evaluated at their world XZ
        /// position, the normalized position times the terrain size plus the terrain position.
        /// Returns how many end up above 0.
        /// </summary>
        private int CalculateEvilification(FrustumCullCamera cullCam, Pos terrainPos, Pos terrainSize, Func<Pos, float> evilEval) {
            int ret = 0;
            for (int i = 0; i < count; i++) {
                var cull = cullCam.IsSphereVisible(bounds[i]);
                if (!cull) {
                    evilificationState[i] = 0;
                    continue;
                }

                Pos localPos = new Pos(position2D[i].x, position2D[i].y);
                Pos pos = localPos.CmpMultiply(terrainSize) + terrainPos;
                evilificationState[i] = evilEval(pos);

                if (evilificationState[i] > 0)
                    ret++;
            }

            return ret;
        }

        /// <summary>
        /// Appends trees with state above 0 to target, starting at targetPosition, and returns how
        /// many were added; target is not grown, so it needs room for them.
        /// </summary>
        public int RetrieveVisible(int targetPosition, ref RenderTreeInstance[] target) {
            var ret = targetPosition;
            for (int i = 0; i < count; i++) {
                var visible = evilificationState[i] > 0;
                if (visible) {
                    RenderTreeInstance instance;
                    RetrieveInstance(i, out instance);

                    var evilState = evilificationState[i];
                    // Partly evil trees shrink: scale = 0.25 + 0.75*(1.3s-0.3)^2 applies to the
                    // local x and z columns, stretch = min(1, s/0.3) applies to the local y
                    // column, and the translation stays. For s=0.5, scale is about 0.34 and
                    // stretch 1; for s=0.15, scale is about 0.26 and stretch 0.5.
                    if (evilState < 0.999f) {
                        float evilScale = evilState * 1.3f - 0.3f;
                        evilScale = 0.25f + 0.75f * evilScale * evilScale;
                        float evilStretch = Mathf.Min(1, evilState / 0.3f);
                        instance.transform.m00 *= evilScale;
                        instance.transform.m01 *= evilStretch;
                        instance.transform.m02 *= evilScale;
                        instance.transform.m10 *= evilScale;
                        instance.transform.m11 *= evilStretch;
                        instance.transform.m12 *= evilScale;
                        instance.transform.m20 *= evilScale;
                        instance.transform.m21 *= evilStretch;
                        instance.transform.m22 *= evilScale;
                    }

                    target[targetPosition++] = instance;
                }
            }
            return targetPosition - ret;
        }

        public MyTreeInstance[] Retrieve() { // Debug only, not performant
            // Returned positions carry the normalized height as y.
            var instances = new MyTreeInstance[count];
            for (int i = 0; i < count; i++) {
                RetrieveInstance(i, out instances[i]);
            }
            return instances;
        }

        /// <summary>
        /// Unity's prototypeIndex is treated as a persistent id here.
        /// </summary>
        private bool IsPrototypeKnown(TreeInstance instance, bool logError) {
            return IsPrototypeKnown(instance.prototypeIndex, logError);
        }

        private bool IsPrototypeKnown(MyTreeInstance instance, bool logError) {
            return IsPrototypeKnown(instance.persistentId, logError);
        }

        /// <summary>
        /// Only PROTOTYPE_INVALID counts as unknown; any other id, TODELETE included, passes.
        /// </summary>
        private bool IsPrototypeKnown(int persistentId, bool logError) {
            if (persistentId == PROTOTYPE_INVALID) {
                if (logError)
                    Debug.LogError("Tree " + persistentId + " not in prototypes list. Tree data corrupted, do something now.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The y of instance.position is ignored, and the height is resampled from the terrain. i
        /// must be below allocCount and the terrain must be set. For an unknown prototype it
        /// returns false and writes nothing.
        /// </summary>
        private bool StoreInstance(int i, MyTreeInstance instance) {
            if (!IsPrototypeKnown(instance, true))
                return false;

            persistentPrototypeIndex[i] = instance.persistentId;
            color[i] = instance.color;
            heightScale[i] = instance.heightScale;
            position2D[i] = new Vector2(instance.position.x, instance.position.z);
            widthScale[i] = instance.widthScale;
            orientations[i] = instance.orientation;
            InitRuntimeDataTree(i);
            return true;
        }

        public void RetrieveInstance(int i, out MyTreeInstance instance) {
            instance = new MyTreeInstance();
            instance.persistentId = persistentPrototypeIndex[i];
            instance.color = color[i];
            instance.heightScale = heightScale[i];
            instance.position = new Vector3(position2D[i].x, heights[i], position2D[i].y);
            instance.widthScale = widthScale[i];
            instance.orientation = orientations[i];
        }

        /// <summary>
        /// Reads the cached transform, so the runtime data for i must already be built.
        /// </summary>
        public void RetrieveInstance(int i, out RenderTreeInstance instance) {
            instance = new RenderTreeInstance();
            instance.persistentId = persistentPrototypeIndex[i];
            instance.color = color[i];
            instance.transform = runtimeTransformCache[i];
        }

        /// <summary>
        /// Removes unused space.
        /// </summary>
        public void Compress() {
            // Shrinks capacity to count; the next AddInstance grows it again.
            ReAlloc(count);
        }

        /// <summary>
        /// Groups prototypes by identical prefab reference: the first id seen for each prefab is
        /// kept, and later ones are remapped to it and removed. For ids 3, 5, 7 with prefabs A, B,
        /// A, trees using 7 switch to 3 and prototype 7 is deleted.
        /// </summary>
        public void MergePrototypes() {
            List<TreePrototypeEx> allGood = new List<TreePrototypeEx>();
            List<List<int>> merge = new List<List<int>>();
            foreach (int index in prototypeData.PersistentIds) {
                var tree = prototypeData.GetPrototype(index);
                bool found = false;
                for (int prototypeIndex = 0; prototypeIndex < allGood.Count; prototypeIndex++) {
                    var allGoodTree = allGood[prototypeIndex];
                    if (tree.prefab == allGoodTree.prefab) {
                        merge[prototypeIndex].Add(tree.persistentId);
                        found = true;
                        break;
                    }
                }

                if (!found) {
                    allGood.Add(tree);
                    merge.Add(new List<int>());
                }
            }

            // Removal waits until grouping is done, so PersistentIds is not modified while it is
            // iterated.
            for (int mergeTo = 0; mergeTo < allGood.Count; mergeTo++) {
                var mergeToPrototype = allGood[mergeTo];
                foreach (int i in merge[mergeTo]) {
                    for (int instanceIndex = 0; instanceIndex < count; instanceIndex++) {
                        if (persistentPrototypeIndex[instanceIndex] == i) {
                            persistentPrototypeIndex[instanceIndex] = mergeToPrototype.persistentId;
                        }
                    }

                    TreePrototypes.RemovePrototype(i);
                }
            }
        }

        /// <summary>
        /// Drops all trees and shrinks every array to zero length.
        /// </summary>
        public void Clear() {
            count = 0;
            Compress();
            RaiseTreesChanged();
        }

        /// <summary>
        /// Resizes every parallel array, keeping entries up to size and creating any that are null;
        /// count is left unchanged. Newly added orientation slots get a random orientation with up
        /// to 22 degrees of tilt.
        /// </summary>
        public void ReAlloc(int size) {
            Array.Resize(ref persistentPrototypeIndex, size);
            Array.Resize(ref color, size);
            Array.Resize(ref heightScale, size); 
            Array.Resize(ref position2D, size);
            Array.Resize(ref widthScale, size);
            Array.Resize(ref evilificationState, size);
            Array.Resize(ref bounds, size);
            Array.Resize(ref heights, size);
            Array.Resize(ref runtimeTransformCache, size);
            int oldOrientationsLength = orientations != null ? orientations.Length : 0;
            Array.Resize(ref orientations, size);

            for (int i = oldOrientationsLength; i < orientations.Length; i++) {
                orientations[i] = RandomOrientation(22);
            }

            allocCount = size;
        }

        /// <summary>
        /// A random yaw, then a pitch of up to randomPitch degrees, then another random yaw,
        /// returned as Euler angles: a random spin plus a tilt in a random direction.
        /// </summary>
        public static Vector3 RandomOrientation(float randomPitch) {
            return (Quaternion.Euler(0, RandomUtil.NextFloat() * 360, 0) * Quaternion.Euler(RandomUtil.NextFloat() * randomPitch, 0, 0) *  Quaternion.Euler(0, RandomUtil.NextFloat() * 360, 0)).eulerAngles;
        }

        private void RaiseTreesChanged() {
            if (OnTreesChanged != null)
                OnTreesChanged(this);
        }
    }
}
