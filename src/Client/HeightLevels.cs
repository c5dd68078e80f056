/*
 * Keeps a list of polygon areas, each paired by index with a height level byte, and answers which
 * level a point lies in by taking the first polygon that contains it. In play mode Start turns
 * every area with a non-zero level into a fog-of-war mesh with a collider, placed higher for
 * higher levels. CreateMesh instead builds an editor visualization of all areas tinted by
 * heightColors, and DestroyMesh removes whatever meshContainer holds when the component is
 * disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class HeightLevels : MonoBehaviour
    {
        /// <summary>
        /// Base y coordinate of the editor visualization meshes built by CreateMesh.
        /// </summary>
        [SerializeField]
        public float heightInEditor;

        [NonSerialized]
        private GameObject meshContainer;
        private const string DEBUG_GEOMETRY = "Height Level Visualization";

        /// <summary>
        /// Tint per height level for CreateMesh, indexed by the level byte, so it needs an entry
        /// for every level used; level 0 is fully transparent.
        /// </summary>
        [SerializeField]
        public Color[] heightColors =
        {
            new Color(0, 0, 0, 0),
            new Color(0.3529412f, 0.3529412f, 0.3529412f, 0.23529412f),
            new Color(0.627451f, 0.627451f, 0.627451f, 0.23529412f),
            new Color(0.8235294f, 0.8235294f, 0.8235294f, 0.23529412f)
        };

        [SerializeField]
        List<Polygon> polygons = new List<Polygon>();

        /// <summary>
        /// heights[i] is the level of polygons[i]; Add and Clear change both lists together to keep
        /// them aligned.
        /// </summary>
        [SerializeField]
        List<byte> heights = new List<byte>();

        public IEnumerable<Pos> AllPoints()
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                for (int j = 0; j < polygons[i].points.Count / 2; j++)
                {
                    yield return polygons[i].Point(j);
                }
            }
        }

        /// <summary>
        /// Returns a new list, so adding or removing entries in it leaves the stored polygons
        /// unchanged.
        /// </summary>
        public List<Polygon> GetPolygonsCopy()
        {
            return new List<Polygon>(polygons);
        }

        public List<byte> GetHeightsCopy()
        {
            return new List<byte>(heights);
        }

        public int Count
        {
            get { return polygons.Count; }
        }

        public Polygon this[int i]
        {
            get { return polygons[i]; }
        }

        /// <summary>
        /// Starts at -95 and adds 10 per level, e.g. level 2 gives -75; a point on no terrain stays
        /// at -95. GetOrAddComponent may add an empty HeightLevels, which reports level 0.
        /// </summary>
        public static float GetFowHeight(Pos point)
        {
            float baseHeight = -95;

            var evilTerrain = EvilTerrain.GetTerrainContaining(point);
            if(evilTerrain != null)
            {
                var heightLevelComponent = evilTerrain.GetOrAddComponent<HeightLevels>();
                baseHeight += 10 * heightLevelComponent.GetHeightLevel(point);
            }

            return baseHeight;
        }

        public byte GetHeightLevel(Vector3 point)
        {
            return GetHeightLevel(point.ToPos());
        }

        /// <summary>
        /// Overlapping polygons resolve to the earliest in list order; a point inside none is level
        /// 0.
        /// </summary>
        public byte GetHeightLevel(Pos point)
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                if (polygons[i].IsPointInside(point))
                    return heights[i];
            }
            return 0;
        }

        public void Add(Polygon polygon)
        {
            polygons.Add(polygon);
            heights.Add(0);
        }

        /// <summary>
        /// Same first-match order as GetHeightLevel; -1 means no area contains the point.
        /// </summary>
        public int FindAreaContaining(Pos point)
        {
            for (int i = 0; i < polygons.Count; i++)
            {
                if (polygons[i].IsPointInside(point))
                    return i;
            }

            return -1;
        }

        public void SetHeightLevel(int index, byte height)
        {
            heights[index] = height;
        }

        /// <summary>
        /// Cycles 0, 1, 2, 3 and back to 0, e.g. 3 becomes (3 + 1) % 4 = 0.
        /// </summary>
        public void SwitchHeightLevel(int index)
        {
            heights[index] = (byte)((heights[index] + 1) % 4);
        }

        public void Clear()
        {
            polygons.Clear();
            heights.Clear();
        }

        void Start()
        {
            // Runtime fog meshes are built only while playing; the editor uses CreateMesh instead.
            if (!Application.isPlaying)
                return;

            meshContainer = GameObjectUtil.CreateRuntimeObject(DEBUG_GEOMETRY + " " + GetInstanceID());

            for (int i = 0; i < polygons.Count; i++)
            {
                if (heights[i] == 0) // height level 0 is equal to no FOW
                {
                    continue;
                }

                Polygon poly = polygons[i];

                var childObject = new GameObject("Level " + i);
                childObject.transform.parent = meshContainer.transform;
                childObject.layer = (int) ConstantsClient.Layers.FogOfWar;

                var meshRenderer = childObject.AddComponent<MeshRenderer>();
                meshRenderer.castShadows = false;
                meshRenderer.receiveShadows = false;
                // Each renderer gets its own material instance, starting with a fully transparent
                // colour.
                meshRenderer.material = new Material((Material)Resources.Load("Materials/FogOfWarUncover", typeof(Material)));
                meshRenderer.material.color = new Color(0, 0, 0, 0);

                // Raises the child to 10 * level - 100, e.g. level 3 at -70, which is 5 below
                // GetFowHeight for the same level.
                meshRenderer.transform.position += Vector3.up * (10 * heights[i] - 100);
                Pos[] vertices = poly.GetVertexArray();
                Vector3[] verts = new Vector3[vertices.Length];
                for (int j = 0; j < vertices.Length; j++)
                    verts[j] = vertices[j].ToVector3Zero();

                var mesh = new Mesh();

                mesh.vertices = verts;

                int[] intArray;
                poly.Triangulate(out intArray);
                mesh.triangles = intArray;
                var meshFilter = childObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = mesh;

                // Added after the MeshFilter so the MeshCollider picks up its shared mesh.
                childObject.AddComponent<MeshCollider>();
            }
        }

        public void CreateMesh()
        {
            // Clears the previous visualization before building a new one.
            if (meshContainer != null)
            {
                DestroyMesh();
            }

            meshContainer = GameObjectUtil.CreateTemp(DEBUG_GEOMETRY + " " + GetInstanceID());
            meshContainer.layer = (int) ConstantsClient.Layers.IgnoreRaycast;

            for (int i = 0; i < polygons.Count; i++)
            {
                Polygon poly = polygons[i];

                var childObject = new GameObject("Height Level " + i);
                childObject.MakeTemp(DEBUG_GEOMETRY + " " + GetInstanceID());

                var meshRenderer = childObject.AddComponent<MeshRenderer>();
                meshRenderer.castShadows = false;
                meshRenderer.receiveShadows = false;
                meshRenderer.sharedMaterial = new Material((Material)Resources.Load("Materials/FieldOfView", typeof(Material)));
                meshRenderer.sharedMaterial.SetHideFlags(GoodHideFlags.HideAndDontSave);
                meshRenderer.sharedMaterial.color = heightColors[heights[i]];
                Pos[] vertices = poly.GetVertexArray();
                Vector3[] verts = new Vector3[vertices.Length];
                for (int j = 0; j < vertices.Length; j++)
                    verts[j] = vertices[j].ToVector3(heightInEditor + 5 * heights[i]);

                var mesh = new Mesh();
                mesh.vertices = verts;
                int[] intArray;
                try
                {
                    poly.Triangulate(out intArray);
                    mesh.triangles = intArray;
                    var meshFilter = childObject.AddComponent<MeshFilter>();
                    meshFilter.sharedMesh = mesh;
                }
                catch (Exception ex)
                {
                    // On a triangulation failure the error is logged and the visualization built
                    // so far is destroyed.
                    LoggingBase<UnityEngine.Object>.Error(ex.ModifyMessage("Error in Triangulation:\n", null));
                    DestroyMesh();
                }
            }
        }

        void OnDisable()
        {
            DestroyMesh();
        }

        /// <summary>
        /// Meshes created in code are not freed with their GameObject, so each child's mesh is
        /// destroyed first; Destroy is used in play mode and DestroyImmediate in edit mode.
        /// </summary>
        public void DestroyMesh()
        {
            if (meshContainer == null)
            {
                return;
            }

            // Runs from the last child down because DestroyImmediate detaches children at once,
            // which would shift the indices of a forward loop.
            for (int i = meshContainer.transform.childCount - 1; i >= 0 ; i--)
            {
                var child = meshContainer.transform.GetChild(i).gameObject;

                var meshFilter = child.GetComponent<MeshFilter>();
                if (meshFilter != null)
                {
                    var mesh = meshFilter.sharedMesh;
                    if (mesh != null)
                    {
                        if (Application.isPlaying)
                            Destroy(mesh);
                        else
                            DestroyImmediate(mesh);
                    }
                }


                if (Application.isPlaying)
                    Destroy(child);
                else
                    DestroyImmediate(child);
            }

            if(Application.isPlaying)
                Destroy(meshContainer);
            else
                DestroyImmediate(meshContainer);
        }
    }
}
