// Stand-in for the Unity engine (Mesh, CombineInstance): a mesh keeps its vertex data and submeshes;
// bounds and combining are computed, nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }

		public int subMeshIndex { get; set; }

		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		List<int[]> subMeshes = new List<int[]> { new int[0] };
		List<MeshTopology> topologies = new List<MeshTopology> { MeshTopology.Triangles };

		public Vector3[] vertices
		{
			get { return (Vector3[])verts.Clone(); }
			set { verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public int vertexCount
		{
			get { return verts.Length; }
		}

		/// <summary>
		/// Each of these attribute getters returns the stored array itself, so writing into it
		/// changes the mesh. Unity's Mesh returns a fresh copy on every read, as vertices does
		/// here.
		/// </summary>
		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector4[] tangents { get; set; } = new Vector4[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Vector2[] uv2 { get; set; } = new Vector2[0];

		public Color[] colors { get; set; } = new Color[0];

		public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];

		public Bounds bounds { get; set; }

		public int subMeshCount
		{
			get { return subMeshes.Count; }
			set
			{
				while (subMeshes.Count < value)
				{
					subMeshes.Add(new int[0]);
					topologies.Add(MeshTopology.Triangles);
				}
				if (subMeshes.Count > value)
				{
					subMeshes.RemoveRange(value, subMeshes.Count - value);
					topologies.RemoveRange(value, topologies.Count - value);
				}
			}
		}

		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				for (int i = 0; i < subMeshes.Count; i++)
				{
					if (topologies[i] == MeshTopology.Triangles)
					{
						all.AddRange(subMeshes[i]);
					}
				}
				return all.ToArray();
			}
			set
			{
				// Indices are stored without being checked against vertexCount. Unity refuses
				// triangles that reference out-of-range vertices and reports an error.
				subMeshes = new List<int[]> { (int[])value.Clone() };
				topologies = new List<MeshTopology> { MeshTopology.Triangles };
				RecalculateBounds();
			}
		}

		internal Mesh Copy()
		{
			return new Mesh
			{
				name = name + " Instance",
				verts = verts,
				normals = normals,
				tangents = tangents,
				uv = uv,
				uv2 = uv2,
				colors = colors,
				boneWeights = boneWeights,
				bounds = bounds,
				subMeshes = new List<int[]>(subMeshes),
				topologies = new List<MeshTopology>(topologies)
			};
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			verts = new Vector3[0];
			normals = new Vector3[0];
			tangents = new Vector4[0];
			uv = new Vector2[0];
			uv2 = new Vector2[0];
			colors = new Color[0];
			boneWeights = new BoneWeight[0];
			subMeshes = new List<int[]> { new int[0] };
			topologies = new List<MeshTopology> { MeshTopology.Triangles };
			bounds = new Bounds();
		}

		public int[] GetIndices(int submesh)
		{
			return (int[])subMeshes[submesh].Clone();
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			// A submesh index past the end grows subMeshCount in this stub. Unity reports an
			// out-of-bounds submesh and sets nothing.
			if (submesh >= subMeshCount)
			{
				subMeshCount = submesh + 1;
			}
			subMeshes[submesh] = (int[])indices.Clone();
			topologies[submesh] = topology;
		}

		public void RecalculateBounds()
		{
			if (verts.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Vector3 min = verts[0], max = verts[0];
			foreach (var v in verts)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Joins the given meshes: into one submesh when mergeSubMeshes, else one submesh per instance;
		// positions and normals are carried through each instance's transform when useMatrices.
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			var v = new List<Vector3>();
			var n = new List<Vector3>();
			var t = new List<Vector2>();
			var t2 = new List<Vector2>();
			var c = new List<Color>();
			var subs = new List<int[]>();
			var merged = new List<int>();
			foreach (var ci in combine)
			{
				if (ci.mesh == null)
				{
					continue;
				}
				int offset = v.Count;
				Mesh m = ci.mesh;
				Matrix4x4 mat = ci.transform;
				for (int i = 0; i < m.verts.Length; i++)
				{
					v.Add(useMatrices ? mat.MultiplyPoint3x4(m.verts[i]) : m.verts[i]);
					if (m.normals.Length == m.verts.Length)
					{
						n.Add(useMatrices ? mat.MultiplyVector(m.normals[i]).normalized : m.normals[i]);
					}
				}
				t.AddRange(m.uv);
				t2.AddRange(m.uv2);
				c.AddRange(m.colors);
				int[] src = m.subMeshes[Math.Min(ci.subMeshIndex, m.subMeshes.Count - 1)];
				var idx = new int[src.Length];
				for (int i = 0; i < src.Length; i++)
				{
					idx[i] = src[i] + offset;
				}
				if (mergeSubMeshes)
				{
					merged.AddRange(idx);
				}
				else
				{
					subs.Add(idx);
				}
			}
			// Clear also empties tangents and boneWeights, which this loop never collects, so the
			// combined mesh has neither. Unity's CombineMeshes keeps the tangents of the source
			// meshes.
			Clear();
			verts = v.ToArray();
			normals = n.Count == v.Count ? n.ToArray() : new Vector3[0];
			uv = t.Count == v.Count ? t.ToArray() : new Vector2[0];
			uv2 = t2.Count == v.Count ? t2.ToArray() : new Vector2[0];
			colors = c.Count == v.Count ? c.ToArray() : new Color[0];
			if (mergeSubMeshes)
			{
				subs.Add(merged.ToArray());
			}
			subMeshes = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
			topologies = new List<MeshTopology>();
			foreach (var s in subMeshes)
			{
				topologies.Add(MeshTopology.Triangles);
			}
			RecalculateBounds();
		}
	}

	public struct BoneWeight
	{
	}
}
