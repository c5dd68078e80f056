// Stand-in for the renderer's mesh baking: meshes and builders keep what is set on them, but
// nothing is merged, uploaded or drawn. Moving a mesh to Unity hands over an empty mesh.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeltaliaAsync.Evil.MeshBaking
{
	public static class VertexData
	{
		[Flags]
		public enum Attribute
		{
			None = 0,
			Position = 1,
			Normal = 2,
			Tangent = 4,
			Color = 8,
			Coord0 = 16,
			Uv = Coord0,
			Coord1 = 32,
			POSITION = Position,
			NORMAL = Normal,
			TANGENT = Tangent,
			UV0 = Coord0,
		}
	}

	/// <summary>
	/// Thread-safe copy of a mesh: positions and the index lists of its submeshes.
	/// </summary>
	public class AsyncMesh
	{
		public string name;
		VertexData.Attribute attributes;
		Vector3[] positions = new Vector3[0];
		int[][] indices = new int[0][];

		public AsyncMesh(Mesh mesh)
		{
			name = mesh != null ? mesh.name : string.Empty;
			attributes = VertexData.Attribute.Position;
		}

		AsyncMesh(string name)
		{
			this.name = name;
		}

		public VertexData.Attribute Attributes
		{
			get { return attributes; }
		}

		public bool HasAttribute(VertexData.Attribute attribute)
		{
			return (attributes & attribute) == attribute;
		}

		public int VertexCount
		{
			get { return positions.Length; }
		}

		public int SubMeshCount
		{
			get { return indices.Length; }
		}

		public int GetIndexCount(int subMesh)
		{
			return indices[subMesh].Length;
		}

		public int GetIndex(int subMesh, int i)
		{
			return indices[subMesh][i];
		}

		public Vector3 GetPosition(int index)
		{
			return positions[index];
		}

		public Vector2 GetUv0(int index)
		{
			return Vector2.zero;
		}

		public Vector3 GetNormal(int index)
		{
			return Vector3.up;
		}

		public Vector4 GetTangent(int index)
		{
			return new Vector4(1, 0, 0, 1);
		}

		public void MoveToUnityMesh(ref Mesh mesh, string meshName)
		{
			if (mesh == null) mesh = new Mesh();
			mesh.name = meshName;
		}

		public void UpdateDynamicUnityMesh(string meshName, bool keepIndices, ref Mesh mesh)
		{
			MoveToUnityMesh(ref mesh, meshName);
		}

		public class Builder
		{
			[Flags]
			public enum Options
			{
				NONE = 0,
			}

			readonly AsyncMesh mesh;

			public Builder(string name)
			{
				mesh = new AsyncMesh(name);
			}

			public Builder(string name, AsyncMesh reuse)
			{
				mesh = reuse ?? new AsyncMesh(name);
				mesh.name = name;
			}

			public void PrepareMesh(VertexData.Attribute attributes, int vertexCount, int subMeshCount)
			{
				mesh.attributes = attributes;
				mesh.positions = new Vector3[vertexCount];
				mesh.indices = new int[subMeshCount][];
			}

			public void PrepareIndexBuffer(int subMesh, int indexCount)
			{
				mesh.indices[subMesh] = new int[indexCount];
			}

			public void SetPosition(int index, Vector3 position)
			{
				mesh.positions[index] = position;
			}

			public void SetPosition(int index, float3 position)
			{
				mesh.positions[index] = new Vector3(position.x, position.y, position.z);
			}

			public void SetNormal(int index, Vector3 normal)
			{
			}

			public void SetTangent(int index, Vector4 tangent)
			{
			}

			public void SetUv0(int index, Vector2 uv)
			{
			}

			public void SetIndex(int subMesh, int i, int vertex)
			{
				mesh.indices[subMesh][i] = vertex;
			}

			public void CombineMeshes(Mesh[][] meshes, int[][] subMeshes, Matrix4x4[][] transforms)
			{
			}

			public void CombineMeshes(int vertexCount, AsyncMesh[][] meshes, int[][] subMeshes, Matrix4x4[][] transforms)
			{
			}

			public AsyncMesh GetMesh()
			{
				return mesh;
			}
		}
	}

	/// <summary>
	/// A mesh with the material ids of its submeshes.
	/// </summary>
	public class AsyncMeshAndMaterial
	{
		public AsyncMesh mesh;
		public int[] materials;
	}

	public struct AsyncMeshAndMaterialValueType
	{
		public AsyncMesh mesh;
		public int[] materials;
	}

	/// <summary>
	/// A Unity object placed with a baked piece, by the id the bucket baker gave it.
	/// </summary>
	public struct UnityRef
	{
		public int unityId;
		public Vector3 position;
		public Quaternion orientation;
		public Vector3 scale;
	}

	/// <summary>
	/// Baked look of an object: its meshes and the Unity objects that go with it.
	/// </summary>
	public class MeshAndUnityRefs
	{
		public AsyncMeshAndMaterial[] geometries;
		public UnityRef[] unityRefs;

		public MeshAndUnityRefs Clone()
		{
			var copy = new MeshAndUnityRefs();
			copy.geometries = geometries == null ? null : (AsyncMeshAndMaterial[])geometries.Clone();
			copy.unityRefs = unityRefs == null ? null : (UnityRef[])unityRefs.Clone();
			return copy;
		}

		public MeshAndUnityRefsValueType AsValueType()
		{
			var value = new MeshAndUnityRefsValueType();
			value.unityRefs = unityRefs;
			if (geometries != null)
			{
				value.geometries = new AsyncMeshAndMaterialValueType[geometries.Length];
				for (int i = 0; i < geometries.Length; i++)
				{
					value.geometries[i].mesh = geometries[i].mesh;
					value.geometries[i].materials = geometries[i].materials;
				}
			}
			return value;
		}
	}

	public struct MeshAndUnityRefsValueType
	{
		public AsyncMeshAndMaterialValueType[] geometries;
		public UnityRef[] unityRefs;

		public MeshAndUnityRefs AsRefType(bool copyArrays)
		{
			var refs = new MeshAndUnityRefs();
			refs.unityRefs = unityRefs == null || !copyArrays ? unityRefs : (UnityRef[])unityRefs.Clone();
			if (geometries != null)
			{
				refs.geometries = new AsyncMeshAndMaterial[geometries.Length];
				for (int i = 0; i < geometries.Length; i++)
				{
					refs.geometries[i] = new AsyncMeshAndMaterial { mesh = geometries[i].mesh, materials = geometries[i].materials };
				}
			}
			return refs;
		}
	}

	/// <summary>
	/// Would merge meshes by material; here the result is the meshes that were set.
	/// </summary>
	public class MeshMerger
	{
		readonly List<AsyncMeshAndMaterialValueType> result = new List<AsyncMeshAndMaterialValueType>();

		public MeshMerger(AsyncMesh.Builder.Options options)
		{
		}

		/// <summary>
		/// Negative material ids are placeholders (-2 is a removed slot), not registered materials.
		/// </summary>
		public static bool IsSpecialMaterialId(int materialId)
		{
			return materialId < 0;
		}

		public void SetMeshes(AsyncMeshAndMaterialValueType[][] meshes, Matrix4x4[] transforms, int start, int count)
		{
			result.Clear();
			for (int i = start; i < start + count; i++)
			{
				foreach (var m in meshes[i])
				{
					if (m.mesh != null) result.Add(m);
				}
			}
		}

		public AsyncMeshAndMaterialValueType[] ClaimResult(string name)
		{
			var r = result.ToArray();
			result.Clear();
			return r;
		}
	}

	public static class BakeExtensions
	{
		/// <summary>
		/// Bakes a game object into its async form. The stand-in keeps no geometry.
		/// </summary>
		public static MeshAndUnityRefs BakeAsync(this GameObject go, Matrix4x4 transform)
		{
			return new MeshAndUnityRefs();
		}

		public static MeshAndUnityRefs BakeAsync(this GameObject go)
		{
			return BakeAsync(go, Matrix4x4.identity);
		}
	}
}
