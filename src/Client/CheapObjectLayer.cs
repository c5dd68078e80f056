/*
 * Stores a large set of lightweight rendered instances as parallel per-instance arrays, plus a
 * table of shared mesh, material and cull-layer entries that instances reference by index. Each
 * array's length follows objectCount when its feature flag is enabled, and entry 0 of the shared
 * table is the invalid slot. The Set* methods grow the arrays through EnsureSize and SetSize and
 * deduplicate meshes through GetOrAddMeshIndex. RemoveInvalid, SortByMesh and UpdateBounds then
 * compact, group and bound the instances. Each frame DetermineVisibility tests the layer box and
 * then each instance sphere, emitting one draw entry per material, while NeedsEvilificationUpdate
 * caches its visibility and sector-change result once per update tick.
 */
using System;
using System.Collections.Generic;
using Biped;
using UnityEngine;

namespace Seltalia.Client
{
    [AddComponentMenu("Cheap Object/Layer")]
    [ExecuteInEditMode]
    public class CheapObjectLayer : MonoBehaviour
    {
        /// <summary>
        /// Bit flags that choose which per-instance arrays SetSize allocates and ExchangeInstances
        /// swaps. Arrays of absent features are kept at length zero, so per-instance accessors for
        /// those features fail on any index.
        /// </summary>
        [Flags]
        public enum ObjectFeatures
        {
            /// <summary>
            /// Geometry is zero, so HasFeature(Geometry) is true for every features value, and
            /// geometry is always sized and swapped with the instance count.
            /// </summary>
            Geometry = 0,
            MaterialConfig = 1 << 0,

            TransformEvilification = 1 << 1,
            MaterialEvilification = 1 << 2,

            Evilification = 1 << 3,
        }

        [SerializeField, EnumFlags] ObjectFeatures features;

        public OutsideTerrain.PaintLayer paintLayer;
        public string category;

        /// <summary>
        /// Assigning a different set of flags reruns SetSize with the current count. Newly enabled
        /// feature arrays are allocated, and disabled ones are cut to length zero, which drops
        /// their data. Assigning the same value does nothing.
        /// </summary>
        public ObjectFeatures Features
        {
            get { return features; }
            set
            {
                if (features == value)
                {
                    return;
                }
                features = value;
                SetSize(objectCount);
            }
        }
        /// <summary>
        /// Number of live instances; after SetSize every enabled per-instance array has this
        /// length.
        /// </summary>
        [SerializeField] int objectCount;

        /// <summary>
        /// Setting the count goes through SetSize, which keeps the leading entries and drops or
        /// default-fills the tail.
        /// </summary>
        public int ObjectCount
        {
            get { return objectCount; }
            set { SetSize(value); }
        }

        /// <summary>
        /// One shared draw configuration that many instances point to by index. Its bounds are in
        /// the mesh's own space, because GetOrAddMeshIndex computes them with an identity
        /// transform; UpdateInstanceBounds moves them into place per instance.
        /// </summary>
        [Serializable]
        struct CO_StaticMesh
        {
            public Mesh mesh;
            public Material[] materials;
            public ConstantsClient.Layers cullLayer;
            public rfBounds bounds;
        }

        /// <summary>
        /// Shared mesh table. Entry 0 is the invalid slot that OnEnable creates and
        /// RemoveSharedMesh refuses to delete, and instances with meshIndex 0 are the ones
        /// RemoveInvalid discards.
        /// </summary>
        [SerializeField] CO_StaticMesh[] meshesShared;

        [Serializable]
        struct CO_Geometry
        {
            /// <summary>
            /// transform is the matrix actually drawn and can be replaced by
            /// SetInstanceRenderTransform_Unsafe. originalTransform keeps the value from
            /// SetInstanceTransform so that ResetInstanceRenderTransform_Unsafe can restore it.
            /// </summary>
            public Matrix4x4 transform;
            public Matrix4x4 originalTransform;
            /// <summary>
            /// Index into meshesShared; RemoveSharedMesh shifts it down when a lower entry is
            /// removed.
            /// </summary>
            public int meshIndex;
            /// <summary>
            /// Sphere stored by UpdateInstanceBounds, tested per instance in DetermineVisibility
            /// and merged into the layer box by UpdateBounds.
            /// </summary>
            public rfSphere bounds;
        }
        [SerializeField] CO_Geometry[] geometry;

        /// <summary>
        /// Serialized blocks and their Unity MaterialPropertyBlocks are kept index-parallel. The
        /// Unity array is not serialized, so SetSize rebuilds it from properties[i].propertyBlock,
        /// which is why OnEnable calls SetSize.
        /// </summary>
        [SerializeField] MyMaterialPropertyBlock[] properties;
        [NonSerialized] MaterialPropertyBlock[] propertiesUnity;

        #region Evilification

        [Serializable]
        public struct CO_Evilification
        {
            public float sectorState;
            public Pos triggerPosition;
        }

        /// <summary>
        /// Three indices into meshesShared per instance. RemoveUnusedMeshes counts them as
        /// references, and RemoveSharedMesh renumbers them.
        /// </summary>
        [Serializable]
        public struct CO_MaterialEvilification
        {
            public int goodMesh;
            public int evilMesh;
            public int blendMesh;

            public int Count { get { return 3; } }

            /// <summary>
            /// Indexer over the three mesh slots so callers can loop up to Count; any index other
            /// than 0, 1 or 2 throws InvalidOperationException.
            /// </summary>
            public int this[int i]
            {
                get
                {
                    switch (i)
                    {
                        case 0: return goodMesh;
                        case 1: return evilMesh;
                        case 2: return blendMesh;
                        default: throw new InvalidOperationException();
                    }
                }
            }
        }

        [Serializable]
        public struct CO_TransformEvilification
        {
            public enum Mode
            {
                Move,
                Rotate
            }

            public Mode mode;

            public Vector3 moveDirection;

            public Vector3 rotationCenter;
            public Quaternion rotation;
        }

        [SerializeField]
        CO_Evilification[] evilification;
        [SerializeField]
        CO_MaterialEvilification[] materialEvilification;
        [SerializeField]
        CO_TransformEvilification[] transformEvilification;

        #endregion


        /// <summary>
        /// Per-instance ids; SetSize resizes this array to objectCount whatever the feature flags
        /// are.
        /// </summary>
        [SerializeField]
        PersistentId[] prefabIds;
        /// <summary>
        /// Union of all instance spheres as of the last UpdateBounds call, used to reject the whole
        /// layer before any per-instance test.
        /// </summary>
        [SerializeField] rfBounds bounds;

        /// <summary>
        /// Sector state recorded the last time NeedsEvilificationUpdate reported an update. The -1
        /// start value makes the first visible check report a change unless VisualState is also -1.
        /// </summary>
        [NonSerialized] public float sectorLastVisualState = -1;
        [NonSerialized] public OutsideTerrain.PaintLayer sectorLastPreviousType;
        [NonSerialized] public OutsideTerrain.PaintLayer sectorLastCurrentType;

        /// <summary>
        /// isVisible is rewritten by NeedsEvilificationUpdate on each tick, while isVisibleManual
        /// is serialized and never written here. DetermineVisibility draws nothing unless both are
        /// true.
        /// </summary>
        [NonSerialized] public bool isVisible = true;
        public bool isVisibleManual = true;

        /// <summary>
        /// Restores the default shared entry 0 when the table is empty, then reruns SetSize so the
        /// non-serialized Unity property blocks exist for the serialized count.
        /// </summary>
        void OnEnable()
        {
            // script recompilation wipes meshesShared...
            if (meshesShared == null || meshesShared.Length == 0)
            {
                meshesShared = new CO_StaticMesh[1];
            }
            SetSize(objectCount);
        }

        /// <summary>
        /// Appends draw entries for every visible instance to drawOut and returns how many were
        /// appended, so one list can collect several layers. debug_CullChecks grows by one for the
        /// layer box plus one per instance sphere tested; a hidden layer adds nothing.
        /// </summary>
        public int DetermineVisibility(FrustumCullCamera cullCamera, List<DrawDataWithProperties> drawOut, ref int debug_CullChecks)
        {
            if (!isVisible || !isVisibleManual)
            {
                return 0;
            }

            ++debug_CullChecks;
            if (!cullCamera.IsAABBVisible(bounds))
            {
                return 0;
            }

            // Remember the starting length so the return value counts only this call's additions.
            int originalCount = drawOut.Count;
            for (int i = 0; i < objectCount; ++i)
            {
                ++debug_CullChecks;
                if (!cullCamera.IsSphereVisible(geometry[i].bounds))
                {
                    continue;
                }
                // Skips instances whose matrix shrinks (1,1,1) to a squared length of 0.001 or
                // less. For example, a uniform scale of 0.01 gives (0.01,0.01,0.01), whose squared
                // length is 0.0003, so that instance is skipped.
                if (geometry[i].transform.MultiplyVector(new Vector3(1,1,1)).sqrMagnitude <= 0.001f)
                {
                    continue; // this apparently happens and leads to AxisInvalidException in rfFrustum (because mesh bounds can't be transformed)
                }

                Matrix4x4 transform;
                // Uses the render transform, which can differ from originalTransform.
                GetInstanceRenderTransform_Unsafe(i, out transform);

                Mesh mesh;
                Material[] materials;
                ConstantsClient.Layers cullLayer;
                GetInstanceMesh_Unsafe(i, out mesh, out materials, out cullLayer);

                MaterialPropertyBlock properties;
                // All entries emitted for this instance share this one block.
                GetInstancePropertiesUnity_Unsafe(i,out properties);

                for (int j=0; j<materials.Length; ++j)
                {
                    // Materials beyond the mesh's submesh count fall back to submesh 0: with 3
                    // materials and 2 submeshes, the entries use submeshes 0, 1 and 0.
                    int subMeshIndex = j < mesh.subMeshCount ? j : 0;
                    drawOut.Add(new DrawDataWithProperties
                    {
                        mesh = mesh,
                        subMesh = subMeshIndex,
                        material = materials[j],
                        transform = transform,
                        properties = properties,
                        cullLayer = (int) cullLayer
                    });
                }
            }

            return drawOut.Count - originalCount;
        }

        /// <summary>
        /// Same culling, counting and submesh mapping as the overload above, but the entries carry
        /// no property block.
        /// </summary>
        public int DetermineVisibility(FrustumCullCamera cullCamera, List<DrawDataNoProperties> drawOut, ref int debug_CullChecks)
        {
            if (!isVisible || !isVisibleManual)
            {
                return 0;
            }

            ++debug_CullChecks;
            if (!cullCamera.IsAABBVisible(bounds))
            {
                return 0;
            }

            int originalCount = drawOut.Count;
            for (int i = 0; i < objectCount; ++i)
            {
                ++debug_CullChecks;
                if (!cullCamera.IsSphereVisible(geometry[i].bounds))
                {
                    continue;
                }
                if (geometry[i].transform.MultiplyVector(new Vector3(1, 1, 1)).sqrMagnitude <= 0.001f)
                {
                    continue; // this apparently happens and leads to AxisInvalidException in rfFrustum (because mesh bounds can't be transformed)
                }

                Matrix4x4 transform;
                GetInstanceRenderTransform_Unsafe(i, out transform);

                Mesh mesh;
                Material[] materials;
                ConstantsClient.Layers cullLayer;
                GetInstanceMesh_Unsafe(i, out mesh, out materials, out cullLayer);

                for (int j = 0; j < materials.Length; ++j)
                {
                    int subMeshIndex = j < mesh.subMeshCount ? j : 0;
                    drawOut.Add(new DrawDataNoProperties
                    {
                        mesh = mesh,
                        subMesh = subMeshIndex,
                        material = materials[j],
                        transform = transform,
                        cullLayer = (int) cullLayer
                    });
                }
            }

            return drawOut.Count - originalCount;
        }

        /// <summary>
        /// Marks an instance for removal by pointing it at the invalid entry 0; it stays in the
        /// arrays until RemoveInvalid runs.
        /// </summary>
        public void SetInvalid(int instance)
        {
            SetMeshIndex(instance, 0);
        }

        /// <summary>
        /// Compacts the layer. Every instance whose meshIndex is 0 or out of range is swapped past
        /// the last valid one, then the count is cut and unreferenced shared meshes are dropped.
        /// Swapping does not keep order, so SortByMesh runs afterwards where grouping matters.
        /// Example with mesh indices [2,0,3,0]: the last valid slot is 2, and slot 1 swaps with it
        /// to give [2,3,0,0]. The last valid slot then drops to 1, and the new count is 2.
        /// </summary>
        public void RemoveInvalid()
        {
            // With no instances, lastValidIndex below would be -1 and index outside geometry,
            // hence this early exit.
            if (objectCount == 0)
            {
                return;
            }

            // invalidate all objects with wrong index
            for (int i = 0; i < objectCount; ++i)
            {
                CO_Geometry geo = geometry[i];
                // Any index outside the table, negatives included, is treated like the explicit
                // invalid index 0.
                if (geo.meshIndex <= 0 || geo.meshIndex >= meshesShared.Length)
                {
                    SetMeshIndex(i, 0);
                }
            }

            // move all invalid objects behind the last valid object
            int lastValidIndex = objectCount - 1;
            // Stops at 0 so the index never goes negative; slot 0 itself is checked when the new
            // count is chosen.
            while (lastValidIndex > 0 && geometry[lastValidIndex].meshIndex == 0)
            {
                --lastValidIndex;
            }

            // move potentially invalid objects behind last valid one
            for (int dstIndex = 0; dstIndex < lastValidIndex; ++dstIndex)
            {
                // The loop bound lastValidIndex is reread on every pass, so the scan ends once it
                // meets the shrinking valid tail.
                if (geometry[dstIndex].meshIndex != 0)
                {
                    continue;
                }

                // Moves the invalid instance into the tail and brings a valid one forward,
                // together with all its feature data.
                ExchangeInstances(lastValidIndex, dstIndex);

                // NEXT ITERATION!!!
                while (lastValidIndex > 0 && geometry[lastValidIndex].meshIndex == 0)
                {
                    --lastValidIndex;
                }
            }

            // If even slot 0 is invalid the count becomes 0; otherwise it is one past the last
            // valid slot.
            int newObjectCount = geometry[lastValidIndex].meshIndex != 0 ? lastValidIndex + 1 : lastValidIndex;
            SetSize(newObjectCount);

            // Runs after the count is cut, so only surviving instances keep shared meshes alive.
            RemoveUnusedMeshes();

        }

        /// <summary>
        /// Orders instances by ascending meshIndex in place with a bottom-up merge sort, merging
        /// runs of width 1, 2, 4 and so on. Equal indices keep their relative order, so instances
        /// with the same mesh end up contiguous. Merging rotates elements with repeated swaps
        /// rather than using a buffer, so every feature array moves together through
        /// ExchangeInstances.
        /// </summary>
        public void SortByMesh()
        {
            for (int size = 1; size < objectCount; size *= 2)
            {
                Merge(size);
            }
        }

        // inspired by http://en.wikipedia.org/wiki/Merge_sort#Bottom-up_implementation_using_lists
        void Merge(int size)
        {
            // Merges each pair of neighbouring sorted runs, [start, start+size) and [start+size,
            // start+2*size), clipped to objectCount. When a right element is smaller than the
            // current left one, Push rotates it in front of that left element, and the left run's
            // end moves up by one. Example with size 2 and indices [2,5,1,4]: 1 moves to the front
            // to give [1,2,5,4], then 4 moves before 5 to give [1,2,4,5].
            for (int leftStart = 0; leftStart < objectCount; leftStart += 2 * size)
            {
                int left = leftStart;
                int right = leftStart + size;

                int leftEnd = Mathf.Min(right, objectCount);
                int rightEnd = Mathf.Min(right + size, objectCount);

                while (left < leftEnd)
                {
                    // Once the right run is used up, the remaining left elements are already in
                    // place.
                    if (right >= rightEnd)
                    {
                        break;
                    }

                    // if right isn't less than left both are at the same level so left stays (higher priority)
                    if (GetInstanceMeshIdx_Unsafe(right) < GetInstanceMeshIdx_Unsafe(left))
                    {
                        // After the rotation, the next right candidate and the shifted left run
                        // each sit one slot higher.
                        Push(right, left);

                        ++right;
                        ++leftEnd;
                    }

                    ++left;
                }
            }
        }


        /// <summary>
        /// Moves the instance at from down to to and shifts the instances from to through from-1 up
        /// one place, keeping their order. From [a,b,c] with from 2 and to 0, the swaps give
        /// [c,b,a] and then [c,a,b]. When to is not below from, nothing moves.
        /// </summary>
        void Push(int from, int to)
        {
            while (to < from)
            {
                ExchangeInstances(from, to);
                ++to;
            }
        }

        /// <summary>
        /// True only when every bit of feature is set, so it is always true for the zero-valued
        /// Geometry flag.
        /// </summary>
        public bool HasFeature(ObjectFeatures feature)
        {
            return (features & feature) == feature;
        }

        /// <summary>
        /// The _Unsafe accessors index the arrays directly. The instance must be below objectCount
        /// and the matching feature enabled, or an IndexOutOfRangeException results, and these
        /// setters do not grow the layer.
        /// </summary>
        public CO_Evilification GetInstanceEvilification_Unsafe(int instance)
        {
            return evilification[instance];
        }

        public void SetInstanceEvilification_Unsafe(int instance, CO_Evilification data)
        {
            evilification[instance] = data;
        }

        public CO_MaterialEvilification GetInstanceMaterialEvilification_Unsafe(int instance)
        {
            return materialEvilification[instance];
        }

        public void SetInstanceMaterialEvilification_Unsafe(int instance, CO_MaterialEvilification data)
        {
            materialEvilification[instance] = data;
        }

        public CO_TransformEvilification GetInstanceTransformEvilification_Unsafe(int instance)
        {
            return transformEvilification[instance];
        }

        public void SetInstanceTransformEvilification_Unsafe(int instance, CO_TransformEvilification data)
        {
            transformEvilification[instance] = data;
        }

        /// <summary>
        /// Reads the id stored by SetInstancePrefabId, without a range check.
        /// </summary>
        public void GetInstancePrefabId_Unsafe(int instance, out PersistentId prefabId)
        {
            prefabId = prefabIds[instance];
        }

        /// <summary>
        /// Grows the layer so the index exists, then stores the id.
        /// </summary>
        public void SetInstancePrefabId(int instance, PersistentId prefabId)
        {
            EnsureSize(instance + 1);
            prefabIds[instance] = prefabId;
        }

        /// <summary>
        /// Grows the layer, then stores both the block and its Unity MaterialPropertyBlock at the
        /// same index; null clears both slots.
        /// </summary>
        public void SetInstanceProperties(int instance, MyMaterialPropertyBlock properties)
        {
            EnsureSize(instance + 1);
            this.properties[instance] = properties;
            propertiesUnity[instance] = properties != null
                ? properties.propertyBlock
                : null;
        }

        public int GetInstanceMeshIdx_Unsafe(int instance)
        {
            return geometry[instance].meshIndex;
        }

        /// <summary>
        /// Returns originalTransform, the value from SetInstanceTransform, not the render
        /// transform, which may have been altered.
        /// </summary>
        public void GetInstanceTransform_Unsafe(int instance, out Matrix4x4 m)
        {
            m = geometry[instance].originalTransform;
        }

        // also does range checking solver much harder (and probably slower)
        public void GetInstanceMesh_Safe(int instance, out Mesh mesh, out Material[] materials, out ConstantsClient.Layers cullLayer)
        {
            // Values returned when the instance or its mesh index is out of range: a null mesh,
            // null materials and the Default layer.
            mesh = null;
            materials = null;
            cullLayer = ConstantsClient.Layers.Default;

            if (instance < 0 || instance >= geometry.Length)
            {
                return;
            }
            CO_Geometry objGeo = geometry[instance];
            if (objGeo.meshIndex < 0 || objGeo.meshIndex >= meshesShared.Length)
            {
                return;
            }
            CO_StaticMesh meshShared = meshesShared[objGeo.meshIndex];
            mesh = meshShared.mesh;
            materials = meshShared.materials;
            cullLayer = meshShared.cullLayer;
        }

        /// <summary>
        /// Same lookup as GetInstanceMesh_Safe without range checks, so both the instance and its
        /// mesh index must be valid.
        /// </summary>
        public void GetInstanceMesh_Unsafe(int instance, out Mesh mesh, out Material[] materials, out ConstantsClient.Layers cullLayer)
        {
            CO_Geometry objGeo = geometry[instance];
            CO_StaticMesh meshShared = meshesShared[objGeo.meshIndex];
            mesh = meshShared.mesh;
            materials = meshShared.materials;
            cullLayer = meshShared.cullLayer;
        }

        public void GetInstanceProperties_Unsafe(int instance, out MyMaterialPropertyBlock properties)
        {
            properties = this.properties[instance];
        }

        public void GetInstancePropertiesUnity_Unsafe(int instance, out MaterialPropertyBlock properties)
        {
            properties = propertiesUnity[instance];
        }
       

        /// <summary>
        /// Sets both the render and original transform. Instance bounds are not recomputed here:
        /// SetMeshIndex does that when the mesh index changes, so setting the transform before the
        /// mesh, as CopyInstance does, makes those bounds use the new matrix.
        /// </summary>
        public void SetInstanceTransform(int instance, Matrix4x4 matrix)
        {
            EnsureSize(instance + 1);
            geometry[instance].transform = matrix;
            geometry[instance].originalTransform = matrix;
        }

        /// <summary>
        /// Grows the layer, finds or creates the matching shared entry, and points the instance at
        /// it; bounds are refreshed only when the index actually changes.
        /// </summary>
        public void SetInstanceMesh(int instance, Mesh mesh, Material[] materials, ConstantsClient.Layers cullLayer)
        {
            EnsureSize(instance + 1);

            int meshIndex;
            GetOrAddMeshIndex(mesh, materials, cullLayer, out meshIndex);
            SetMeshIndex(instance, meshIndex);
        }

        /// <summary>
        /// Changes only the drawn matrix; originalTransform and the stored sphere stay as they
        /// were.
        /// </summary>
        public void SetInstanceRenderTransform_Unsafe(int instance, Matrix4x4 matrix)
        {
            geometry[instance].transform = matrix;
        }

        /// <summary>
        /// Undoes SetInstanceRenderTransform_Unsafe by copying originalTransform back.
        /// </summary>
        public void ResetInstanceRenderTransform_Unsafe(int instance)
        {
            geometry[instance].transform = geometry[instance].originalTransform;
        }

        public void GetInstanceRenderTransform_Unsafe(int instance, out Matrix4x4 matrix)
        {
            matrix = geometry[instance].transform;
        }

        /// <summary>
        /// Finds a shared entry with the same mesh reference and the same cull layer. Its materials
        /// must be the same array, or an array of equal length holding the same material at each
        /// position. Without a match, a new entry is appended at the end, so existing indices never
        /// change. The loop variable is the out parameter itself, so an early return leaves it at
        /// the matching index.
        /// </summary>
        public void GetOrAddMeshIndex(Mesh mesh, Material[] materials, ConstantsClient.Layers cullLayer, out int meshIndex)
        {
            // find already existing shared mesh
            for (meshIndex = 0; meshIndex < meshesShared.Length; ++meshIndex)
            {
                CO_StaticMesh sharedMesh = meshesShared[meshIndex];
                if (sharedMesh.mesh != mesh || sharedMesh.cullLayer != cullLayer)
                {
                    continue;
                }
                Material[] sharedMats = sharedMesh.materials;
                // Same array reference, so no element comparison is needed.
                if (sharedMats == materials)
                {
                    return;
                }

                if (sharedMats.Length != materials.Length)
                {
                    continue;
                }
                bool matchesSm = true;
                for (int j=0; j<sharedMats.Length; ++j)
                {
                    if (sharedMats[j] == materials[j])
                    {
                        continue;
                    }
                    matchesSm = false;
                    break;
                }
                if (!matchesSm)
                {
                    continue;
                }
                return;
            }

            // not found, create new shared mesh
            meshIndex = meshesShared.Length;
            Array.Resize(ref meshesShared, meshesShared.Length + 1);

            // Bounds are taken in the mesh's own space; a null mesh gets rfBounds.FarAway.
            rfBounds bounds = mesh != null ? GetMeshBounds(mesh, Matrix4x4.identity) : rfBounds.FarAway;

            ref CO_StaticMesh meshShared = ref meshesShared[meshIndex];
            // The materials array is cloned so later edits to the caller's array leave this entry
            // unchanged. The clone is shallow, so the Material objects themselves are shared.
            meshShared = new CO_StaticMesh
                {
                    mesh = mesh,
                    materials = (Material[]) materials.Clone(),
                    bounds = bounds,
                    cullLayer = cullLayer
                };
        }

        /// <summary>
        /// Writes the index without recomputing bounds and without range checks; call
        /// UpdateInstanceBounds afterwards when the sphere must follow the new mesh.
        /// </summary>
        public void SetMeshIndexNoBounds_Unsafe(int instance, int meshIndex)
        {
            geometry[instance].meshIndex = meshIndex;
        }

        /// <summary>
        /// Skips both the write and the bounds update when the index is unchanged.
        /// </summary>
        void SetMeshIndex(int instance, int meshIndex)
        {
            int oldMeshIdx = geometry[instance].meshIndex;
            if (oldMeshIdx == meshIndex)
            {
                return;
            }
            geometry[instance].meshIndex = meshIndex;
            UpdateInstanceBounds(instance);
        }

        /// <summary>
        /// Counts references to each shared entry from every geometry slot and, when that feature
        /// is enabled, from the three material evilification slots of each instance, ignoring
        /// out-of-range indices. Entries with no references are then removed.
        /// </summary>
        public void RemoveUnusedMeshes()
        {
            int[] sharedMeshUsage = new int[meshesShared.Length];
            for (int i = 0; i < geometry.Length; ++i)
            {
                CO_Geometry geo = geometry[i];
                if (geo.meshIndex >= 0 && geo.meshIndex < sharedMeshUsage.Length)
                {
                    ++sharedMeshUsage[geo.meshIndex];
                }
            }
            if (HasFeature(ObjectFeatures.MaterialEvilification))
            {
                for (int i = 0; i < materialEvilification.Length; ++i)
                {
                    CO_MaterialEvilification mat = materialEvilification[i];
                    for (int j = 0; j < mat.Count; ++j)
                    {
                        int meshIdx = mat[j];
                        if (meshIdx >= 0 && meshIdx < sharedMeshUsage.Length)
                        {
                            ++sharedMeshUsage[meshIdx];
                        }
                    }
                }
            }

            // IMPORTANT: skip meshIndex == 0 because the default invalid mesh should never get deleted
            for (int i = sharedMeshUsage.Length - 1; i >= 1; --i)
            {
                // Walks from the highest index down because each removal shifts only the entries
                // above it, so the counts for lower indices stay valid. Example: with unused
                // entries 2 and 4 in a table of 5, removing 4 first leaves entry 2 in place for
                // its own removal.
                if (sharedMeshUsage[i] == 0)
                {
                    RemoveSharedMesh(i);
                }
            }
        }

        /// <summary>
        /// Deletes one shared entry and renumbers references so they keep pointing at the same
        /// meshes.
        /// </summary>
        void RemoveSharedMesh(int index)
        {
            if (index == 0)
            {
                Debug.LogError("Error: request to delete null shared mesh which must never get deleted!");
                return;
            }

            // Shifts the entries above index down by one; there is nothing to shift when the last
            // entry is removed.
            if (meshesShared.Length > index + 1)
            {
                Array.Copy(meshesShared, index + 1, meshesShared, index, meshesShared.Length - index - 1);
            }
            Array.Resize(ref meshesShared, meshesShared.Length - 1);

            // Instances on the removed mesh fall back to 0 (invalid); higher indices shift down by
            // one. materialEvilification indices above the removed one shift down as well.
            for (int i = 0; i < objectCount; ++i)
            {
                if (geometry[i].meshIndex == index)
                {
                    geometry[i].meshIndex = 0;
                    continue;
                }
                if (geometry[i].meshIndex > index)
                {
                    --geometry[i].meshIndex;
                }
            }
            if (HasFeature(ObjectFeatures.MaterialEvilification))
            {
                for (int i = 0; i < materialEvilification.Length; ++i)
                {
                    ref CO_MaterialEvilification mat = ref materialEvilification[i];
                    if (mat.goodMesh > index) { --mat.goodMesh; }
                    if (mat.evilMesh > index) { --mat.evilMesh; }
                    if (mat.blendMesh > index) { --mat.blendMesh; }
                }
            }
        }

        /// <summary>
        /// Swaps each per-instance array that exists for the enabled features, so all of an
        /// instance's data moves together. geometry and prefabIds are always swapped, because the
        /// Geometry test is always true.
        /// </summary>
        void ExchangeInstances(int from, int to)
        {
            if (HasFeature(ObjectFeatures.Geometry))
            {
                ObjectUtils.Swap(ref geometry[from], ref geometry[to]);
                ObjectUtils.Swap(ref prefabIds[from], ref prefabIds[to]);
            }
            if (HasFeature(ObjectFeatures.MaterialConfig))
            {
                ObjectUtils.Swap(ref properties[from], ref properties[to]);
                ObjectUtils.Swap(ref propertiesUnity[from], ref propertiesUnity[to]);
            }
            if (HasFeature(ObjectFeatures.Evilification))
            {
                ObjectUtils.Swap(ref evilification[from], ref evilification[to]);
            }
            if (HasFeature(ObjectFeatures.MaterialEvilification))
            {
                ObjectUtils.Swap(ref materialEvilification[from], ref materialEvilification[to]);
            }
            if (HasFeature(ObjectFeatures.TransformEvilification))
            {
                ObjectUtils.Swap(ref transformEvilification[from], ref transformEvilification[to]);
            }
        }

        /// <summary>
        /// Copies one instance from another layer, only for features both layers have. The mesh is
        /// resolved again through this layer's shared table, since indices differ between layers.
        /// The geometry block always runs and grows this layer through EnsureSize first, which lets
        /// the later _Unsafe setters write at targetIndex.
        /// </summary>
        public void CopyInstance(CheapObjectLayer source, int sourceIndex, int targetIndex)
        {
            if (source.HasFeature(ObjectFeatures.Geometry) && HasFeature(ObjectFeatures.Geometry))
            {
                Matrix4x4 transform;
                source.GetInstanceTransform_Unsafe(sourceIndex,out transform);
                SetInstanceTransform(targetIndex, transform);

                Mesh mesh;
                Material[] materials;
                ConstantsClient.Layers cullLayer;
                source.GetInstanceMesh_Safe(sourceIndex,out mesh,out materials,out cullLayer);
                SetInstanceMesh(targetIndex,mesh,materials,cullLayer);
                
                PersistentId prefabId;
                source.GetInstancePrefabId_Unsafe(sourceIndex, out prefabId);
                SetInstancePrefabId(targetIndex, prefabId);
            }
            if (source.HasFeature(ObjectFeatures.MaterialConfig) && HasFeature(ObjectFeatures.MaterialConfig))
            {
                MyMaterialPropertyBlock properties;
                source.GetInstanceProperties_Unsafe(sourceIndex,out properties);
                SetInstanceProperties(targetIndex, properties);
            }

            if (source.HasFeature(ObjectFeatures.Evilification) && HasFeature(ObjectFeatures.Evilification))
            {
                CO_Evilification evil = source.GetInstanceEvilification_Unsafe(sourceIndex);
                SetInstanceEvilification_Unsafe(targetIndex, evil);
            }
            if (source.HasFeature(ObjectFeatures.MaterialEvilification) && HasFeature(ObjectFeatures.MaterialEvilification))
            {
                CO_MaterialEvilification evil = source.GetInstanceMaterialEvilification_Unsafe(sourceIndex);
                SetInstanceMaterialEvilification_Unsafe(targetIndex, evil);
            }
            if (source.HasFeature(ObjectFeatures.TransformEvilification) && HasFeature(ObjectFeatures.TransformEvilification))
            {
                CO_TransformEvilification evil = source.GetInstanceTransformEvilification_Unsafe(sourceIndex);
                SetInstanceTransformEvilification_Unsafe(targetIndex, evil);
            }
        }

        /// <summary>
        /// Drops all instances; the shared mesh table is left as it is.
        /// </summary>
        public void Clear()
        {
            SetSize(0);
        }
        /// <summary>
        /// Only grows; a smaller size leaves the layer untouched.
        /// </summary>
        public void EnsureSize(int size)
        {
            if (objectCount < size)
            {
                SetSize(size);
            }
        }

        /// <summary>
        /// Sets the count and resizes each feature array to it, or to zero when the feature is
        /// disabled; Array.Resize keeps existing entries up to the new length and fills new slots
        /// with defaults. objectCount is written first so the EnsureSize inside
        /// SetInstanceProperties sees the new size and does not call back in.
        /// </summary>
        public void SetSize(int size)
        {
            objectCount = size;

            Array.Resize(ref geometry,
                HasFeature(ObjectFeatures.Geometry)
                    ? size
                    : 0);
            Array.Resize(ref properties,
                HasFeature(ObjectFeatures.MaterialConfig)
                    ? size
                    : 0);
            Array.Resize(ref propertiesUnity,
                HasFeature(ObjectFeatures.MaterialConfig)
                    ? size
                    : 0);
            Array.Resize(ref evilification,
                HasFeature(ObjectFeatures.Evilification)
                    ? size
                    : 0);
            Array.Resize(ref materialEvilification,
                HasFeature(ObjectFeatures.MaterialEvilification)
                    ? size
                    : 0);
            Array.Resize(ref transformEvilification,
                HasFeature(ObjectFeatures.TransformEvilification)
                    ? size
                    : 0);
            Array.Resize(ref prefabIds, size);

            // Every property block, old or new, is created if missing and initialised, and its
            // Unity block is refreshed; this is what restores propertiesUnity after
            // deserialization.
            if (HasFeature(ObjectFeatures.MaterialConfig))
            {
                for (int i = 0; i < properties.Length; ++i)
                {
                    if (properties[i] == null)
                    {
                        SetInstanceProperties(i, new MyMaterialPropertyBlock());
                    }
                    properties[i].Init();
                    propertiesUnity[i] = properties[i].propertyBlock;
                }
            }
        }

        /// <summary>
        /// Rebuilds the layer box from Nothingness by extending it with each instance sphere; with
        /// no instances it stays Nothingness. Layer culling in DetermineVisibility and
        /// NeedsEvilificationUpdate reads this box, so it must be rebuilt after instances change.
        /// </summary>
        public void UpdateBounds()
        {
            bounds = rfBounds.Nothingness;
            for (int i = 0; i < objectCount; ++i)
            {
                bounds.Extend(geometry[i].bounds);
            }
        }

        /// <summary>
        /// Moves the shared entry's mesh-space box by the current render transform, wraps it in a
        /// sphere, stores that on the instance and returns it. The struct is copied, edited and
        /// written back because geometry holds values.
        /// </summary>
        public rfSphere UpdateInstanceBounds(int i)
        {
            int meshIdx = GetInstanceMeshIdx_Unsafe(i);
            CO_Geometry geo = geometry[i];
            geo.bounds = meshesShared[meshIdx].bounds.Transformed(geometry[i].transform.Convert()).GetSphere();
            geometry[i] = geo;

            return geometry[i].bounds;
        }

        rfBounds GetMeshBounds(Mesh mesh, Matrix4x4 transform)
        {
            // tight bounds are super slow, fallback to fast bounds transform
            return GetFastBounds(mesh, transform);
        }

        /// <summary>
        /// Transforms the mesh's own axis-aligned box, which is cheap but can be looser than the
        /// transformed vertices.
        /// </summary>
        rfBounds GetFastBounds(Mesh mesh, Matrix4x4 transform)
        {
            return mesh.bounds.Convert().Transformed(transform.Convert());
        }

        // if some meshes have 100k vertices and about 500k objects this is system destroying slow
        rfBounds GetTightBounds(Mesh mesh, Matrix4x4 transform)
        {
            // Extends an empty box by every transformed vertex, giving a box that hugs the
            // transformed vertices.
            rfBounds meshBounds = rfBounds.Nothingness;
            for (int i=0; i<mesh.vertexCount; ++i)
            {
                Vector3 transformedVertex = transform.MultiplyPoint3x4(mesh.vertices[i]);
                meshBounds.Extend(transformedVertex.Convert());
            }
            return meshBounds;
        }


        /// <summary>
        /// Frame stamp that limits NeedsEvilificationUpdate to one evaluation per
        /// UpdateAlwaysCaller update.
        /// </summary>
        uint CurrentEvilificationFrame { get { return UpdateAlwaysCaller.CurrentUpdate; } }

        /// <summary>
        /// Results of the last NeedsEvilificationUpdate evaluation and the stamp they belong to.
        /// </summary>
        uint evilificationLastFrame;
        bool evilificationLastNeededUpdate;
        bool evilificationLastVisibilityChanged;

        /// <summary>
        /// Runs or reuses this tick's check and reports whether that check changed isVisible.
        /// </summary>
        public bool EvilificationVisibilityChanged(ClientSector sector, FrustumCullCamera cullCam)
        {
            NeedsEvilificationUpdate(sector, cullCam);
            return evilificationLastVisibilityChanged;
        }

        /// <summary>
        /// Evaluates once per update tick and returns cached results on repeat calls. It decides
        /// whether the layer should be shown and whether its sector has changed since the last
        /// reported update. It also writes isVisible, which DetermineVisibility reads.
        /// </summary>
        public bool NeedsEvilificationUpdate(ClientSector sector, FrustumCullCamera cullCam)
        {
            uint currentFrame = CurrentEvilificationFrame;
            if (currentFrame == evilificationLastFrame)
            {
                return evilificationLastNeededUpdate;
            }

            // Example: objects for paint layer A in a sector turning from A to B stay shown while
            // VisualState is below 1, say 0.4, and are hidden once it reaches 1.
            bool visibleBasedOnCategory = sector == null // non terrain mode
                || paintLayer == OutsideTerrain.PaintLayer.None // not important
                || sector.CurrentType == paintLayer // object matches current sector state
                || (sector.PreviousType == paintLayer && sector.VisualState < 1f); // object matches previous sector type and current sector state is still in transition

            // The box test reads Bounds, so UpdateBounds must have run for it to reflect the
            // instances.
            bool newVisibility = visibleBasedOnCategory && cullCam.IsAABBVisible(Bounds);
            evilificationLastVisibilityChanged = isVisible != newVisibility;
            isVisible = newVisibility;

            // An update is needed only for a visible layer in a sector whose visual state,
            // previous type or current type differs from the recorded values. Hidden layers don't
            // record, so a change made while hidden is still reported once they become visible.
            evilificationLastNeededUpdate = newVisibility
                && sector != null
                && (sectorLastVisualState != sector.VisualState
                    || sectorLastPreviousType != sector.PreviousType
                    || sectorLastCurrentType != sector.CurrentType);

            if (evilificationLastNeededUpdate)
            {
                sectorLastVisualState = sector.VisualState;
                sectorLastPreviousType = sector.PreviousType;
                sectorLastCurrentType = sector.CurrentType;
            }
            evilificationLastFrame = currentFrame;
            return evilificationLastNeededUpdate;
        }

        /// <summary>
        /// Direct access to the layer box; setting it replaces whatever UpdateBounds computed.
        /// </summary>
        public rfBounds Bounds { get { return bounds; } set { bounds = value; } }
    }
}
