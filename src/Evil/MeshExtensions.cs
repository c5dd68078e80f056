/*
 * Estimates a mesh's memory size from its vertex count, the attributes it carries and its total
 * index count, and resizes arrays of meshes while destroying the ones dropped.
 */
using System;
using UnityEngine;

namespace Seltalia.Evil
{
	/// <summary>
	/// Holds helper methods to deal with meshes
	/// </summary>
	public static class MeshExtensions
	{
		public static int GetEstimatedSizeInBytes(
			this Mesh self
		)
		{
			// Example: 100 vertices at 24 bytes each plus 300 indices at 2 bytes each gives 2400 +
			// 600 = 3000.
			return self.vertexCount * self.GetEstimatedVertexSizeInBytes() + self.GetIndexCount() * self.GetIndexSizeInBytes();
		}
		
		public static int GetEstimatedVertexSizeInBytes(
			this Mesh self
		)
		{
			int result = 12;
			if (self.boneWeights != null)
				result += 32;
			if (self.colors != null)
				result += 4;
			if (self.normals != null)
				result += 12;
			if (self.tangents != null)
				result += 16;
			if (self.uv2 != null)
				result += 8;
			if (self.uv2 != null)
				result += 8;
			return result;
		}
		
		public static int GetIndexSizeInBytes(
			this Mesh self
		)
		{
			return 2;
		}
		
		public static int GetIndexCount(
			this Mesh self
		)
		{
			int sum = 0;
			// Indices are summed over every submesh.
			for (int i = 0, l = self.subMeshCount; i < l; i++)
				sum += self.GetIndices(i).Length;
			return sum;
		}
		
		public static void ResizeMeshArray(ref Mesh[] meshes, int count)
		{
			// A count of zero or less destroys every mesh at once and leaves the array null.
			if (count <= 0)
			{
				if (meshes == null)
					return;

				// destroy mesh before resizing
				for (int i = 0; i < meshes.Length; i++)
					UnityEngine.Object.DestroyImmediate(meshes[i]);

				meshes = null;	
			}
			else
			{
				Mesh[] oldMeshes = meshes;
							
				meshes = new Mesh[count];

				if (oldMeshes == null)
					return;
				
				for (int i = 0, l = oldMeshes.Length; i < l; ++i)
				{
					// The first count meshes are kept in place; any beyond count are destroyed
					// immediately.
					if (i < count)
						meshes[i] = oldMeshes[i];
					else
						UnityEngine.Object.DestroyImmediate(oldMeshes[i]);
				}
			}
		}
	}
}
