/*
 * Holds built cutout triangles and a combined floor mesh on one asset so behaviours can share
 * them, plus a floor vertex record that reads height, UV, normal and tangent from a mesh.
 */
using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using Seltalia;
using MeshBaking = SeltaliaAsync.Evil.MeshBaking;

namespace Seltalia.Client
{
	public class CutoutMeshShared : ScriptableObject
	{
		// Shared builtdata, should not be copied!
		public List<TriangleMesh2D<V2DEmpty>> cutoutMeshes;
		public MeshBaking.AsyncMesh floorMesh = null;
		/// <summary>
		/// Not serialized, so it resets to false on reload and floor extraction runs again.
		/// </summary>
		[NonSerialized]
		public bool triedToExtractFloor = false;

		public struct V2DFloor : IFetchVertex, ILerpData<V2DFloor>
		{
			public float height;
			public Pos uv0;
			public float3 normal;
			public float4 tangent;

			/// <summary>
			/// Adds each field scaled by weight, so a zeroed value given weights 0.25 and 0.75
			/// blends two vertices.
			/// </summary>
			public void AddWeighted(V2DFloor right, float weight)
			{
				height += right.height * weight;
				uv0 += right.uv0 * weight;
				normal += right.normal * weight;
				tangent += right.tangent * weight;
			}

			public void FetchVertex(MeshBaking.AsyncMesh mesh, int index)
			{
				height = mesh.GetPosition(index).y;
				uv0 = UnityToRf.Convert(mesh.GetUv0(index));
				normal = UnityToRf.Convert(mesh.GetNormal(index));
				tangent = UnityToRf.Convert(mesh.GetTangent(index));
			}
		}
	}
}
