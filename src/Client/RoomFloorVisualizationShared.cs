/*
 * A ScriptableObject of settings shared by room floor visualizations: floor tile prefabs,
 * baseboard pieces, dirt border materials and rubish sets, each baked into mesh data that the
 * runtime fields hold. Init gates all of this. It runs the four Init steps only when nothing is
 * built yet or when BucketBaker's Version has changed since the last run, so readers such as
 * GetRandomFloor can call it on every use. Reinit forces a full rebuild and then makes every
 * active RoomFloorVisualization build again. The two border meshes are static, built once on first
 * request and shared by every instance of the asset.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using SeltaliaAsync.Evil.MeshBaking;
using Seltalia.Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

#endregion

namespace Seltalia.Client
{
    public class RoomFloorVisualizationShared : ScriptableObject
    {
        public enum BaseboardMode
        {
            WallOnly,
            Everywhere
        }

        /// <summary>
        /// Random is 0, so it is the type a new RubishData entry starts with.
        /// </summary>
        public enum RubishType
        {
            Random = 0,
            Grid,
            FloorLightQuickfix,
            FloorRubish,
        }

        [Serializable]
        public class FloorData
        {
            public GameObject[] floors;
        }

        [Serializable]
        public class BaseboardData
        {
            public BaseboardMode mode;
            public GameObject[] side;
            public GameObject[] cornerClosed;
            public GameObject[] cornerOpen;
            public bool wrapTerminators = true;
        }

        [Serializable]
        public class DirtData
        {
            public Material borderTerminated;
            public Material borderSide;
            public Material dirtSide;
            public Material dirtCorner;
            public float dirtArea = 1;
        }

        [Serializable]
        public class RubishData
        {
            public RubishType type;
            public GameObject[] objects;
            public float minDensity = 0.5f;
            public float maxDensity = 1.5f;
            public float minScale = 0.75f;
            public float maxScale = 1.00f;
        }

        /// <summary>
        /// A baked rubish object and, split off from it by CreateFloorMesh, a second mesh. The
        /// second mesh holds only the geometries with a material named "floor", re-textured with
        /// floorMaterial. floorMesh is null when the object has no such material.
        /// </summary>
        public class RubishMeshAsync
        {
            public MeshAndUnityRefs mainMesh;
            public MeshAndUnityRefs floorMesh;
        }

        /// <summary>
        /// Read by GetRandomFloor: when off, no floor is ever reported as the first, turnable mesh.
        /// </summary>
        [SerializeField] public bool rotateFloors = true;

        public Material floorMaterial;
        public RoomType roomType;

        public FloorData floorData;
        /// <summary>
        /// One baked entry per non-null floor prefab, filled by InitFloorData and cleared by
        /// Reinit.
        /// </summary>
        [NonSerialized] [HideInInspector] public MeshAndUnityRefs[] floorsAsync;

        public BaseboardData baseboardData;
        /// <summary>
        /// True only when all three baseboard lists still had at least one prefab after nulls were
        /// removed, and all three were baked.
        /// </summary>
        [NonSerialized] [HideInInspector] public bool baseboardConditionsMet;

        [NonSerialized] [HideInInspector] public MeshAndUnityRefs[] baseboardSideAsync;
        [NonSerialized] [HideInInspector] public MeshAndUnityRefs[] baseboardCornerClosedAsync;
        /// <summary>
        /// GetRandomFloor returns this when no floors are baked; Init sets it to null on every run.
        /// </summary>
        private MeshAndUnityRefs defaultFloor;
        [NonSerialized] [HideInInspector] public MeshAndUnityRefs[] baseboardCornerOpenAsync;

        public DirtData dirtData;

        public List<RubishData> rubish = new List<RubishData>();
        /// <summary>
        /// Indexed like rubish: rubishAsync[i] holds the baked objects of rubish[i], or stays null
        /// when that entry has no non-null objects.
        /// </summary>
        [NonSerialized] [HideInInspector] public RubishMeshAsync[][] rubishAsync;

        private static AsyncMesh tileMesh;
        /// <summary>
        /// Static, so one copy is shared by all instances of the asset; GetBorderMesh and
        /// GetBorderMeshShort build it on first call.
        /// </summary>
        private static AsyncMesh borderMesh;
        private static AsyncMesh borderMeshShort;

        /// <summary>
        /// Both are NonSerialized, so a freshly loaded asset always starts unbuilt.
        /// </summary>
        [NonSerialized] private bool isInitialized = false;
        /// <summary>
        /// BucketBaker's Version at the last build; when the baker's Version differs, the next Init
        /// rebuilds even though isInitialized is set.
        /// </summary>
        [NonSerialized] private int bakerVersion = -1;

        /// <summary>
        /// Clears the flag, floorsAsync and the baker cache before Init, so every prefab is baked
        /// again instead of the version check skipping the work. Only then are the scene's
        /// visualizations asked to build, so they build after the new data exists.
        /// </summary>
        public void Reinit()
        {
            isInitialized = false;

            floorsAsync = null;

            BucketBaker.Instance.ClearCache();

            Init();

            foreach (var visualization in FindObjectsOfType<RoomFloorVisualization>())
            {
                visualization.OnEnableBuild();
            }
        }

        public void Init()
        {
            // Example: the stored version is 3 and the baker now reports 4, so the whole init runs
            // again even though isInitialized is true.
            if (isInitialized && BucketBaker.Instance.Version == bakerVersion)
            {
                return;
            }

            isInitialized = true;
            bakerVersion = BucketBaker.Instance.Version;

            defaultFloor = null;

            InitMaterials();
            InitFloorData();
            InitBaseboardData();
            InitRubishData();
        }

        /// <summary>
        /// A floor tile look picked at random from the baked floors (null when there are none).
        /// isFirstMesh is true for the first floor of the list, the plain one that may be turned
        /// in steps of 90 degrees (when rotateFloors is on); floors cast no shadows.
        /// </summary>
        public MeshAndUnityRefs GetRandomFloor(out MeshInstanceData.Options options, out bool isFirstMesh)
        {
            // Makes sure the baked floors match the current baker version before one is picked.
            Init();
            options = MeshInstanceData.Options.None;
            isFirstMesh = false;
            // With no baked floors this returns defaultFloor, which Init has reset to null.
            if (floorsAsync == null || floorsAsync.Length == 0)
                return defaultFloor;
            // Example: with 3 floors and rotateFloors on, index 0 sets isFirstMesh to true and 1
            // or 2 leave it false. With rotateFloors off it stays false for every index.
            int index = RandomUtil.Next(0, floorsAsync.Length);
            isFirstMesh = index == 0 && rotateFloors;
            return floorsAsync[index];
        }

        /// <summary>
        /// Turns on a different terminator keyword for each of the two dirt border materials.
        /// Keywords belong to a material instance, so both borders need separate instances, or one
        /// material would carry both keywords.
        /// </summary>
        private void InitMaterials()
        {
            // If either border material is missing, neither keyword is set.
            if (dirtData.borderTerminated == null || dirtData.borderSide == null)
            {
                return;
            }

            if (dirtData.borderSide == dirtData.borderTerminated)
            {
                Debug.LogError("RoomFloorVisualization got the same material instances for materialBetween and materialTerminated. Assign two different instances.");
                return;
            }

            dirtData.borderTerminated.EnableKeyword("SCALE_TERMINATOR_ON");
            dirtData.borderSide.EnableKeyword("SCALE_TERMINATOR_OFF");
        }

        /// <summary>
        /// Drops null prefabs from floorData.floors in place, then bakes one mesh per remaining
        /// prefab. If the list is null or only holds nulls, floorsAsync keeps its earlier contents.
        /// </summary>
        private void InitFloorData()
        {
            var result = ClearInputData(ref floorData.floors);
            if (!result)
            {
                return;
            }

            BakeAsyncData(floorData.floors, ref floorsAsync);
        }

        private void InitBaseboardData()
        {
            // Reset first, so any early return below leaves baseboards switched off.
            baseboardConditionsMet = false;

            //  Clear all input data and check, if the user supplied no data.
            var resultA = ClearInputData(ref baseboardData.side);
            var resultB = ClearInputData(ref baseboardData.cornerOpen);
            var resultC = ClearInputData(ref baseboardData.cornerClosed);

            // Each list is cleaned in its own statement before this test, so nulls are stripped
            // from all three even when an earlier list is empty. Nothing is baked unless all three
            // still hold a prefab.
            if (!(resultA && resultB && resultC))
            {
                return;
            }

            BakeAsyncData(baseboardData.side, ref baseboardSideAsync);
            BakeAsyncData(baseboardData.cornerOpen, ref baseboardCornerOpenAsync);
            BakeAsyncData(baseboardData.cornerClosed, ref baseboardCornerClosedAsync);

            baseboardConditionsMet = true;
        }

        private void InitRubishData()
        {
            // A new jagged array on every Init, with one slot per rubish entry; slots for entries
            // with no non-null objects stay null.
            rubishAsync = new RubishMeshAsync[rubish.Count][];

            for (var i = 0; i < rubish.Count; i++)
            {
                if (ClearInputData(ref rubish[i].objects))
                {
                    BakeAsyncData(rubish[i].objects, ref rubishAsync[i]);
                }
            }
        }

        /// <summary>
        /// Array.Resize makes output the length of input, creating it when null. Each prefab is
        /// baked, and its floor mesh is split off afterwards, because CreateFloorMesh reads and
        /// edits the baked mainMesh's material ids.
        /// </summary>
        private void BakeAsyncData(GameObject[] input, ref RubishMeshAsync[] output)
        {
            Array.Resize(ref output, input.Length);
            for (var i = 0; i < input.Length; ++i)
            {
                output[i] = new RubishMeshAsync();
                output[i].mainMesh = input[i].BakeAsync();
                output[i].floorMesh = CreateFloorMesh(output[i].mainMesh);
            }
        }

        /// <summary>
        /// For every geometry of mainMesh that has a material named "floor", adds one geometry to a
        /// new result that shares the same mesh. In that geometry every slot is -2 except the floor
        /// slots, which get floorMaterial's id, and those same slots in mainMesh become -2.
        /// Example: materials [5, floor, 7] become [5, -2, 7] in mainMesh and [-2, floorId, -2] in
        /// the result. Returns null when no geometry uses a floor material.
        /// </summary>
        private MeshAndUnityRefs CreateFloorMesh(MeshAndUnityRefs mainMesh)
        {
            MeshAndUnityRefs floorMesh = null;

            if (mainMesh.geometries.AnyContent())
            {
                for (var meshId = 0; meshId < mainMesh.geometries.Length; meshId++)
                {
                    var visualMesh = mainMesh.geometries[meshId];

                    // This geometry's index in floorMesh, or -1 until its first floor slot is
                    // found. A geometry with several floor slots therefore still gets a single
                    // entry.
                    var visualMeshId = -1;
                    for (var materialId = 0; materialId < visualMesh.materials.Length; materialId++)
                    {
                        var visualMaterialId = visualMesh.materials[materialId];
                        var visualMaterial = BucketBaker.Instance.GetMaterial(visualMaterialId);

                        if (visualMaterial != null && visualMaterial.name == "floor")
                        {
                            if (visualMeshId < 0)
                            {
                                // Created only on the first floor slot found, which is why objects
                                // without one return null.
                                if (floorMesh == null)
                                {
                                    floorMesh = new MeshAndUnityRefs
                                    {
                                        unityRefs = null,
                                        geometries = new AsyncMeshAndMaterial[0]
                                    };
                                }

                                // Appends an entry: the new index is the old length (0 for the
                                // first), then the array grows by one.
                                visualMeshId = floorMesh.geometries.Length;
                                Array.Resize(ref floorMesh.geometries, floorMesh.geometries.Length + 1);
                                floorMesh.geometries[visualMeshId] = new AsyncMeshAndMaterial
                                {
                                    mesh = visualMesh.mesh,
                                    materials = new int[visualMesh.materials.Length],
                                };
                                // The slots array matches the source geometry's length, so slot
                                // indices line up. Every slot starts at -2 and only the floor
                                // slots are overwritten below.
                                floorMesh.geometries[visualMeshId].materials.Fill(-2);
                            }

                            // The floor slot moves to the result with floorMaterial's id, and
                            // mainMesh's own slot is set to -2. mainMesh is edited in place.
                            floorMesh.geometries[visualMeshId].materials[materialId] = BucketBaker.Instance.GetMaterialId(floorMaterial);
                            visualMesh.materials[materialId] = -2;
                        }
                    }
                }
            }

            return floorMesh;
        }

        /// <summary>
        /// Same resize rule as the rubish overload, but with one baked mesh per prefab and no floor
        /// split.
        /// </summary>
        private void BakeAsyncData(GameObject[] input, ref MeshAndUnityRefs[] output)
        {
            Array.Resize(ref output, input.Length);
            for (var i = 0; i < input.Length; ++i)
            {
                output[i] = input[i].BakeAsync();
            }
        }

        /// <summary>
        /// Removes null entries in place and reports whether any remain; a null array gives false.
        /// Walking backwards, a null at i is swapped with the last element and the array shrinks by
        /// one, so order is not kept. The element swapped in has already been checked. Example: [A,
        /// null, B, null] becomes [A, null, B] at i=3, then [A, B] at i=1, and returns true.
        /// </summary>
        private bool ClearInputData<T>(ref T[] array) where T : class
        {
            if (array == null)
            {
                return false;
            }

            for (var i = array.Length - 1; i >= 0; --i)
            {
                if (array[i] == null)
                {
                    ObjectUtils.Swap(ref array[i], ref array[array.Length - 1]);
                    Array.Resize(ref array, array.Length - 1);
                }
            }

            return array.Length > 0;
        }

        /// <summary>
        /// Builds a flat 3 by 3 vertex grid on the XZ plane, 3 units across and centred on the
        /// origin, with UVs from 0 to 1 and upward normals. The result is cached in borderMesh, and
        /// later calls return that same AsyncMesh.
        /// </summary>
        public static AsyncMesh GetBorderMesh()
        {
            if (borderMesh != null)
            {
                return borderMesh;
            }

            const int vertexCountH = 3;
            const int vertexCountV = 3;
            var vertices = new Vector3[vertexCountH * vertexCountV];
            var normals = new Vector3[vertexCountH * vertexCountV];
            var tangents = new Vector4[vertexCountH * vertexCountV];
            var uv1 = new Vector2[vertexCountH * vertexCountV];
            var uv2 = new Vector2[vertexCountH * vertexCountV];

            for (int x = 0; x < vertexCountH; x++)
            {
                for (int y = 0; y < vertexCountV; y++)
                {
                    float percentX = (float) x / (vertexCountH - 1);
                    float percentY = (float) y / (vertexCountV - 1);
                    // Vertex (x, y) is stored at x*3+y. Example: x=2, y=0 gives percentX 1,
                    // percentY 0, position (1.5, 0, -1.5) and UV (1, 0).
                    vertices[x * vertexCountV + y] = new Vector3((percentX - 0.5f) * 3, 0, (percentY - 0.5f) * 3);
                    uv1[x * vertexCountV + y] = new Vector2((float) x / (vertexCountH - 1), (float) y / (vertexCountV - 1));
                    uv2[x * vertexCountV + y] = uv1[x * vertexCountV + y];
                    normals[x * vertexCountV + y] = new Vector3(0, 1, 0);
                    tangents[x * vertexCountV + y] = new Vector4(1, 0, 0, -1);
                }
            }

            // 2 by 2 gives 4 cells of two triangles with three indices each, so there are 24
            // entries.
            var count = (vertexCountH - 1) * (vertexCountV - 1);
            var triangles = new int[2 * count * 3];
            for (var x = 0; x < vertexCountV - 1; x++)
            {
                for (var y = 0; y < vertexCountH - 1; y++)
                {
                    // Example: cell x=0, y=0 has index 0 and writes triangles 0,4,3 and 0,1,4,
                    // covering the quad of vertices 0, 1, 3 and 4.
                    var index = y * (vertexCountV - 1) + x;
                    triangles[index * 6] = y * vertexCountV + x;
                    triangles[index * 6 + 1] = (y + 1) * vertexCountV + (x + 1);
                    triangles[index * 6 + 2] = (y + 1) * vertexCountV + x;
                    triangles[index * 6 + 3] = y * vertexCountV + x;
                    triangles[index * 6 + 4] = y * vertexCountV + (x + 1);
                    triangles[index * 6 + 5] = (y + 1) * vertexCountV + (x + 1);
                }
            }

            var mesh = new Mesh();
            mesh.SetHideFlags(GoodHideFlags.HideAndDontSave);
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uv1;
            mesh.uv2 = uv2;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.RecalculateBounds();

            borderMesh = new AsyncMesh(mesh);
            return borderMesh;
        }

        /// <summary>
        /// The same grid as GetBorderMesh, squeezed into the last sixth of the X range. percentX
        /// runs from about 0.8333 to 1, so X spans about 1.0 to 1.5 and U spans the matching 0.8333
        /// to 1. It is cached separately in borderMeshShort.
        /// </summary>
        public static AsyncMesh GetBorderMeshShort()
        {
            if (borderMeshShort != null)
            {
                return borderMeshShort;
            }

            var size = 0.166666687f;

            const int vertexCountH = 3;
            const int vertexCountV = 3;
            var vertices = new Vector3[vertexCountH * vertexCountV];
            var normals = new Vector3[vertexCountH * vertexCountV];
            var tangents = new Vector4[vertexCountH * vertexCountV];
            var uv1 = new Vector2[vertexCountH * vertexCountV];
            var uv2 = new Vector2[vertexCountH * vertexCountV];

            for (int x = 0; x < vertexCountH; x++)
            {
                for (int y = 0; y < vertexCountV; y++)
                {
                    // Example: x=0 gives about 0.8333 and X 1.0, x=1 gives about 0.9167 and X
                    // 1.25, and x=2 gives 1 and X 1.5.
                    float percentX = (1 - size) + size * x / (vertexCountH - 1);
                    float percentY = (float) y / (vertexCountV - 1);
                    vertices[x * vertexCountV + y] = new Vector3((percentX - 0.5f) * 3, 0, (percentY - 0.5f) * 3);
                    uv1[x * vertexCountV + y] = new Vector2((float) x / (vertexCountH - 1) * size + (1 - size), (float) y / (vertexCountV - 1));
                    uv2[x * vertexCountV + y] = uv1[x * vertexCountV + y];
                    normals[x * vertexCountV + y] = new Vector3(0, 1, 0);
                    tangents[x * vertexCountV + y] = new Vector4(1, 0, 0, -1);
                }
            }

            var count = (vertexCountH - 1) * (vertexCountV - 1);
            var triangles = new int[2 * count * 3];
            for (var x = 0; x < vertexCountV - 1; x++)
            {
                for (var y = 0; y < vertexCountH - 1; y++)
                {
                    var index = y * (vertexCountV - 1) + x;
                    triangles[index * 6] = y * vertexCountV + x;
                    triangles[index * 6 + 1] = (y + 1) * vertexCountV + (x + 1);
                    triangles[index * 6 + 2] = (y + 1) * vertexCountV + x;
                    triangles[index * 6 + 3] = y * vertexCountV + x;
                    triangles[index * 6 + 4] = y * vertexCountV + (x + 1);
                    triangles[index * 6 + 5] = (y + 1) * vertexCountV + (x + 1);
                }
            }

            var mesh = new Mesh();
            mesh.SetHideFlags(GoodHideFlags.HideAndDontSave);
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uv1;
            mesh.uv2 = uv2;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.RecalculateBounds();
            borderMeshShort = new AsyncMesh(mesh);
            return borderMeshShort;
        }
    }
}
