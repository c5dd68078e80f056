using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using Seltalia;
using MeshBaking = SeltaliaAsync.Evil.MeshBaking;
using VertexData = SeltaliaAsync.Evil.MeshBaking.VertexData;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class CutoutMesh : ScriptableObjectContainerBehaviour
	{
		/// <summary>
		/// Holds a reference to all triangles that connect all edges in the combined meshes
		/// </summary>
		[SerializeField]
		private CutoutMeshShared sharedData;

		public bool worldSpaceCutout;

		private const float epsilon = 0.005f;

		private static List<CachedCutout> cache = new List<CachedCutout>();

		// Some editor settings
		public bool blockOnly;

		public bool debugShowEdges;

		public float minY = -0.01f;
		public float maxY = 0.01f;

		public List<TriangleMesh2D<V2DEmpty>> CutoutMeshes
		{
			get
			{
				if (sharedData.cutoutMeshes == null)
					CreateCutoutMeshes(false);
				return sharedData.cutoutMeshes;
			}
		}

		public MeshBaking.AsyncMesh FloorMesh
		{
			get
			{
				if (sharedData.floorMesh == null && !sharedData.triedToExtractFloor)
					ExtractFloor();

				return sharedData.floorMesh;
			}
		}

		private class CombineMeshData
		{
			public List<Mesh> meshes = new List<Mesh>();
			public List<int> submeshes = new List<int>();
			public List<Matrix4x4> transforms = new List<Matrix4x4>();
		}

		private struct CachedCutout
		{
			public Mesh mesh;
			public Matrix4x4 transform;
			public List<TriangleMesh2D<V2DEmpty>> cutouts;
		}

		public struct V2DFloor : IFetchVertex, ILerpData<V2DFloor>
		{
			public float height;
			public Pos uv0;
			public float3 normal;
			public float4 tangent;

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

		private void OnValidate()
		{
			if (sharedData == null)
				CreateSharedData();

			// Any inspector change drops the cutout so the next CutoutMeshes access rebuilds it.
			// The cache can still return older per-mesh shapes.
			sharedData.cutoutMeshes = null;
		}

		public void CreateSharedData()
		{
			if (sharedData != null)
				DestroyScriptableObject(sharedData);

			sharedData = CreateScriptableObject<CutoutMeshShared>();
			sharedData.name = "CutoutMeshShared";
		}

		public bool IsContained(Pos worldPoint)
		{
			Pos relativePoint = worldPoint;

			// For local-space cutouts the query point is brought into this object's space, which
			// is the same space the cutouts were baked in.
			if (!worldSpaceCutout) // Bake cutout as local space instead
				relativePoint = transform.InverseTransformPoint(worldPoint.ToVector3Zero()).ToPos();

			foreach (TriangleMesh2D<V2DEmpty> mesh in CutoutMeshes)
			{
				int x;
				float3 dummy;
				if (mesh.IsPointInside(relativePoint, out x, out dummy))
					return true;
			}

			return false;
		}

		private void ExtractFloor()
		{
			// Set before any work is done, so a failed or empty extraction is not retried on each
			// FloorMesh access. The flag is not serialized, so it resets on reload.
			sharedData.triedToExtractFloor = true;

			if (sharedData == null)
				CreateSharedData();

			CombineMeshData combineData = new CombineMeshData();

			// Find all child meshes that contains floor and collect into a CombineMeshData structure
			AssetLink[] allAssetLinks = GetComponents<AssetLink>();
			if (allAssetLinks.Length == 0)
				CollectFloorMeshes(combineData, transform);
			// The branch is chosen per AssetLink. Several links without an instance each collect
			// this object's own meshes again, which adds duplicate entries.
			foreach (AssetLink assetLink in allAssetLinks)
			{
				if (assetLink != null && assetLink.GetAssetInstance() != null)
				{
					// We have asset
					CollectFloorMeshes(combineData, assetLink.GetAssetInstance().transform);
				}
				else
				{
					// Otherwise, treat ourself as the asset
					CollectFloorMeshes(combineData, transform); 
				}
			}

			// Combine all found floor meshes
			sharedData.floorMesh = CreateFloor(combineData);
		}

		private void CollectFloorMeshes(CombineMeshData combineData, Transform parent)
		{
			foreach (MeshFilter meshFilter in parent.GetComponentsInChildren<MeshFilter>(true))
			{
				MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
				if (meshRenderer == null)
					continue;

				Mesh mesh = meshFilter.sharedMesh;
				Matrix4x4 transform = meshFilter.transform.localToWorldMatrix;
                if (!worldSpaceCutout)
                    transform = this.transform.worldToLocalMatrix * transform;

				CollectFloorMeshes(combineData, mesh, meshRenderer.sharedMaterials, transform);
			}

			foreach (SkinnedMeshRenderer skinnedMeshRenderer in parent.GetComponentsInChildren<SkinnedMeshRenderer>(true))
			{
				Mesh mesh = skinnedMeshRenderer.sharedMesh;
				Matrix4x4 transform = skinnedMeshRenderer.transform.localToWorldMatrix;
                if (!worldSpaceCutout)
                    transform = this.transform.worldToLocalMatrix * transform;

				CollectFloorMeshes(combineData, mesh, skinnedMeshRenderer.sharedMaterials, transform);
			}
		}

		private MeshBaking.AsyncMesh CreateFloor(CombineMeshData combineData)
		{
			if (combineData.meshes.Count == 0)
				return null;

			MeshBaking.AsyncMesh.Builder builder = new MeshBaking.AsyncMesh.Builder("floor");

			builder.CombineMeshes(new [] { combineData.meshes.ToArray() }, new [] { combineData.submeshes.ToArray() }, new [] { combineData.transforms.ToArray() });

			return builder.GetMesh();
		}

		private void CollectFloorMeshes(CombineMeshData combineData, Mesh mesh, Material[] allMaterials, Matrix4x4 transform)
		{
			// Materials beyond the submesh count, or submeshes without a material, are ignored.
			// Only submeshes whose material is named exactly "floor" are combined.
			int numMaterials = Mathf.Min(allMaterials.Length, mesh.subMeshCount);
			for (int i = 0; i < numMaterials; i++)
			{
				Material material = allMaterials[i];
				if (material == null || material.name != "floor")
					continue;

				combineData.meshes.Add(mesh);
				combineData.submeshes.Add(i);
				combineData.transforms.Add(transform);
			}
		}

		private void CreateCutoutMeshes(bool recreate)
		{
			if (sharedData == null)
				CreateSharedData();

			AssetLink assetLink = GetComponent<AssetLink>();
			if (assetLink != null && assetLink.GetAssetInstance() != null)
			{
				// Use asset
				sharedData.cutoutMeshes = CreateCutoutMeshes(assetLink.GetAssetInstance().transform, recreate);
				// A non-null but empty list still returns here, so the fallback to this object's
				// own transform only runs when null comes back.
				if (sharedData.cutoutMeshes != null)
					return;
			}

			// Otherwise, treat ourself as the asset
			sharedData.cutoutMeshes = CreateCutoutMeshes(transform, recreate);
		}

		private List<TriangleMesh2D<V2DEmpty>> CreateCutoutMeshes(Transform parent, bool recreate)
		{
			List<TriangleMesh2D<V2DEmpty>> cutoutMeshes = new List<TriangleMesh2D<V2DEmpty>>();
			foreach (MeshFilter meshFilter in parent.GetComponentsInChildren<MeshFilter>(true))
			{
				Mesh mesh = meshFilter.sharedMesh;
				Matrix4x4 transform = meshFilter.transform.localToWorldMatrix;
                if (!worldSpaceCutout)
                    transform = this.transform.worldToLocalMatrix * transform;

				cutoutMeshes.AddRange(BuildCutoutShape(mesh, transform, recreate));
			}

			foreach (SkinnedMeshRenderer skinnedMeshRenderer in parent.GetComponentsInChildren<SkinnedMeshRenderer>(true))
			{
				Mesh mesh = skinnedMeshRenderer.sharedMesh;
				Matrix4x4 transform = skinnedMeshRenderer.transform.localToWorldMatrix;
                if (!worldSpaceCutout)
                    transform = this.transform.worldToLocalMatrix * transform;

				cutoutMeshes.AddRange(BuildCutoutShape(mesh, transform, recreate));
			}

			// Holds at most one entry. An empty merge yields an empty list, and the caller treats
			// that list as not null, so it is kept.
			List<TriangleMesh2D<V2DEmpty>> result = new List<TriangleMesh2D<V2DEmpty>>(1);
			TriangleMesh2D<V2DEmpty> merged = MergeCutouts(cutoutMeshes);
			if (merged.TriangleCount > 0)
				result.Add(merged);

#if UNITY_EDITOR
			UnityEditor.SceneView.RepaintAll();
#endif
			return result;
		}

		private Matrix4x4 ScaleMatrix(Matrix4x4 transform, Vector3 scale)
		{
			transform.SetColumn(0, transform.GetColumn(0) * scale.x);
			transform.SetColumn(1, transform.GetColumn(1) * scale.y);
			transform.SetColumn(2, transform.GetColumn(2) * scale.z);
			return transform;
		}

		private MeshBaking.AsyncMesh GetTransformed(MeshBaking.AsyncMesh mesh, Matrix4x4 transform)
		{
			// Combines a single mesh with the given matrix to get a transformed copy.
			MeshBaking.AsyncMesh.Builder combinerBuilder = new MeshBaking.AsyncMesh.Builder(string.Empty);
			MeshBaking.AsyncMesh[][] allMeshes = new[] { new MeshBaking.AsyncMesh[]{ null } };
			int[][] allSubmeshes = new[] { new [] { 0 } };
			Matrix4x4[][] allTransforms = new[] { new [] { Matrix4x4.identity } };

			allMeshes[0][0] = mesh;
			allSubmeshes[0][0] = 0;
			allTransforms[0][0] = transform;
			combinerBuilder.CombineMeshes(allMeshes[0][0].VertexCount, allMeshes, allSubmeshes, allTransforms);

			return combinerBuilder.GetMesh();
		}

		private bool EdgeInRange(rfEdge edge)
		{
			return
				edge.start.y >= minY && edge.start.y <= maxY &&
				edge.end.y >= minY && edge.end.y <= maxY;
		}

		private List<TriangleMesh2D<V2DEmpty>> BuildCutoutShape(Mesh inMesh, Matrix4x4 meshTransform, bool recreate)
		{
			// Largest gap, in mesh units, that the hull extraction will bridge between edge
			// endpoints when it closes shapes.
			const float maxDistFromEdge = 0.01f;

			if (!worldSpaceCutout)
			{
				// The cache is only used for local-space cutouts. It is keyed on mesh reference
				// and transform equality, so any change to the relative transform misses the cache
				// and adds a new entry. Entries are never evicted, except when a matching entry is
				// rebuilt with recreate.
				for (int i = 0; i < cache.Count; ++i)
				{
					CachedCutout entry = cache[i];
					if (entry.mesh == inMesh && entry.transform == meshTransform)
					{
						if (recreate)
						{
							// On recreate the stale entry is dropped and the shape is rebuilt
							// below. The new entry is then appended, so one mesh and transform
							// pair keeps a single entry.
							cache.RemoveAt(i);
							break;
						}
						else
						{
							return entry.cutouts;
						}
					}
				}
			}

			// Convert to async mesh
			MeshBaking.AsyncMesh asyncMesh = new MeshBaking.AsyncMesh(inMesh);

			List<rfEdge2D> shapeEdges = new List<rfEdge2D>();
			EdgeExtractor edgeExtractor = new EdgeExtractor(asyncMesh);

			foreach (rfEdge edge in edgeExtractor.Edges)
			{
				// Edges are moved into cutout space before the height test, so minY and maxY apply
				// to the transformed Y and not to the mesh's own Y.
				edge.start = UnityToRf.Convert(meshTransform.MultiplyPoint3x4(RfToUnity.Convert(edge.start)));
				edge.end = UnityToRf.Convert(meshTransform.MultiplyPoint3x4(RfToUnity.Convert(edge.end)));

				// Only edges with both ends inside the minY..maxY band count. With the defaults of
				// -0.01 and 0.01, an edge from y=0 to y=0.02 is dropped.
				if (!EdgeInRange(edge))
					continue;

				shapeEdges.Add(new rfEdge2D()
				{
					start = edge.start.ToPos(),
					end = edge.end.ToPos()
				});
			}

			if(debugShowEdges)
				DebugDrawEdges(shapeEdges);

			ConcaveHull2D hullExtractor = new ConcaveHull2D(maxDistFromEdge);

			List<rfShape2D> allShapes = hullExtractor.ExtractClosedShapes(shapeEdges);

			// Cutout all shapes
			List<TriangleMesh2D<V2DEmpty>> cutoutMeshes = new List<TriangleMesh2D<V2DEmpty>>(allShapes.Count);

			for (int i = 0; i < allShapes.Count; i++)
			{
				allShapes[i].Analyze();
				// Open or degenerate shapes are skipped. Only shapes that analyze as enclosing an
				// area get triangulated.
				if (allShapes[i].State == rfShape2D.ShapeState.AreaShape)
				{
					TriangleMesh2D<V2DEmpty> cutout = allShapes[i].TriangulateXZ();

					if (cutout.Area > 0)
						cutoutMeshes.Add(cutout);
				}
			}

			if (!worldSpaceCutout)
			{
				// Cache result
				CachedCutout entry = new CachedCutout()
				{
					mesh = inMesh,
					transform = meshTransform,
					cutouts = cutoutMeshes
				};

				cache.Add(entry);
			}

			return cutoutMeshes;
		}

		private void DebugDrawEdges(List<rfEdge2D> shapeEdges)
		{
			for (int i = 0; i < shapeEdges.Count; ++i)
			{
				// Lifted 0.2 units above the ground so the debug lines stay visible over the
				// floor.
				Vector3 start = transform.TransformPoint(shapeEdges[i].start.ToVector3Zero()) + new Vector3(0, 0.2f, 0);
				Vector3 end = transform.TransformPoint(shapeEdges[i].end.ToVector3Zero()) + new Vector3(0, 0.2f, 0);
				DPM.AddLine(start, end, Color.red, 10);
			}
		}

		private TriangleMesh2D<V2DEmpty> MergeCutouts(List<TriangleMesh2D<V2DEmpty>> cutouts)
		{
			TriangleMesh2D<V2DEmpty> result = new TriangleMesh2D<V2DEmpty>();
			// Sorted by descending area, so the largest cutout goes in first and the later,
			// smaller ones only add the parts the result does not cover yet.
			cutouts.Sort((one, two) => -one.Area.CompareTo(two.Area));

			for (int i = 0; i < cutouts.Count; i++)
			{
				// Each cutout is cut against everything merged so far, and only the remainder is
				// appended, so overlapping cutouts do not produce duplicate triangles.
				TriangleCutter2D<V2DEmpty> cutter = new TriangleCutter2D<V2DEmpty>(cutouts[i], Matrix4x4.identity);
				cutter.CutMesh(result, Matrix4x4.identity);
				TriangleMesh2D<V2DEmpty> cutted = cutter.GetResult();
				for (int j = 0; j < cutted.triangles.Count; j++)
					result.Add(cutted.triangles[j]);
			}

			return result;
		}

		[InspectorButton]
		private void ShowCutout()
		{
			DPM.instance.Clear();
			CreateCutoutMeshes(true);
			foreach (TriangleMesh2D<V2DEmpty> cutoutMesh in sharedData.cutoutMeshes)
			{
				MeshBaking.AsyncMesh mesh = CreateAsyncMesh(cutoutMesh, 0);
				DPM.AddTriangles(mesh, transform.localToWorldMatrix, Color.green * 0.125f, Color.green, 20);
			}
		}

		private MeshBaking.AsyncMesh CreateAsyncMesh(TriangleMesh2D<V2DEmpty> mesh2D, float height)
		{
			MeshBaking.AsyncMesh.Builder meshBuilder = new MeshBaking.AsyncMesh.Builder("CutoutMesh");

			meshBuilder.PrepareMesh(VertexData.Attribute.Position, mesh2D.TriangleCount * 3, 1);
			meshBuilder.PrepareIndexBuffer(0, mesh2D.TriangleCount*3);

			for (int i = 0; i < mesh2D.TriangleCount; i++)
			{
				int outputOffset = i * 3;
				Triangle<V2DEmpty> triangle = mesh2D.GetTriangle(i);

				for (int j = 0; j < 3; j++)
				{
					int localIndex = outputOffset + j;
					var vert = triangle[j];
					meshBuilder.SetIndex(0, localIndex, localIndex);
					meshBuilder.SetPosition(localIndex, new float3(vert.pos.X, height, vert.pos.Z));
				}
			}

			return meshBuilder.GetMesh();
		}

		private static TriangleMesh2D<V2DEmpty> tileCollision = null;
		private static TriangleMesh2D<V2DEmpty> tileCollisionTransformed = null;

		public void GetTouchedTiles(Matrix4x4 transform, List<Tile> output)
		{
			GetTouchedTiles(CutoutMeshes, transform, output);
		}

		private static HashSet<Tile> touchedTilesChecked = new HashSet<Tile>(TileComparer.Default);
		/// <summary>
		/// Finds the 3-unit tiles overlapping the cutouts under the given transform. It flood-fills
		/// from the tile under the first vertex, and the shared static state means this is not
		/// reentrant.
		/// </summary>
		private void GetTouchedTiles<T>(List<TriangleMesh2D<T>> toCheck, Matrix4x4 transform, List<Tile> output) where T : ILerpData<T>
		{
			if (toCheck.Count == 0)
				return;

			Matrix4x4 worldToLocal = transform.inverse;

			if (tileCollision == null)
			{
				tileCollision = new TriangleMesh2D<V2DEmpty>();
				tileCollision.triangles = new List<Triangle<V2DEmpty>>(2);
				tileCollision.triangles.Add(new Triangle<V2DEmpty>());
				tileCollision.triangles.Add(new Triangle<V2DEmpty>());

				tileCollisionTransformed = new TriangleMesh2D<V2DEmpty>();
				tileCollisionTransformed.triangles = new List<Triangle<V2DEmpty>>(2);
				tileCollisionTransformed.triangles.Add(new Triangle<V2DEmpty>());
				tileCollisionTransformed.triangles.Add(new Triangle<V2DEmpty>());
			}

			// One tile step of 3 world units along X and Z, expressed in the cutout's local space.
			// The tile quad is built there, so the cutout triangles are not transformed.
			Pos tileTransX = (worldToLocal.MultiplyVector(new Vector3(
				Tile.SIZE,
				0,
				0
			))).ToPos();

			Pos tileTransZ = (worldToLocal.MultiplyVector(new Vector3(
				0,
				0,
				Tile.SIZE
			))).ToPos();

			Pos orgPos = (worldToLocal.MultiplyPoint3x4(Vector3.zero)).ToPos();

			Pos big = orgPos + tileTransX + tileTransZ;
			Pos one = orgPos + tileTransX;
			Pos two = orgPos + tileTransZ;

			// Two triangles split the unit tile quad along its origin-to-opposite-corner diagonal.
			tileCollision.triangles[0] = new Triangle<V2DEmpty>()
			{
				v0 = new V2D<V2DEmpty>() {pos = orgPos},
				v1 = new V2D<V2DEmpty>() {pos = big},
				v2 = new V2D<V2DEmpty>() {pos = two}
			};

			tileCollision.triangles[1] = new Triangle<V2DEmpty>()
			{
				v0 = new V2D<V2DEmpty>() {pos = orgPos},
				v1 = new V2D<V2DEmpty>() {pos = one},
				v2 = new V2D<V2DEmpty>() {pos = big}
			};

			// Assumes the first cutout has at least one triangle. Empty meshes are never added by
			// CreateCutoutMeshes.
			Triangle<T> v0 = toCheck[0].GetTriangle(0);
			Tile startTile = transform.MultiplyPoint3x4(v0.v0.pos.ToVector3Zero()).
				ToTile();

			TileFieldAccess tf = startTile.GetTileField();

			GetTouchedTiles_CheckCenterTile(
				toCheck,
				tileTransX,
				tileTransZ,
				startTile,
				tf,
				output
			);

			// The start tile and the three tiles toward negative X and Z are all seeds, because
			// the start vertex can sit on a tile corner that the cutout extends past.
			GetTouchedTiles_CheckCenterTile(
				toCheck,
				tileTransX,
				tileTransZ,
				startTile.Delta(-1, 0),
				tf,
				output
			);


			GetTouchedTiles_CheckCenterTile(
				toCheck,
				tileTransX,
				tileTransZ,
				startTile.Delta(-1, -1),
				tf,
				output
			);

			GetTouchedTiles_CheckCenterTile(
				toCheck,
				tileTransX,
				tileTransZ,
				startTile.Delta(0, -1),
				tf,
				output
			);

			// The visited set is static and is cleared only here, so a throw during the search
			// leaves stale entries for the next call.
			touchedTilesChecked.Clear();
		}

		private void GetTouchedTiles_CheckCenterTile<T>(List<TriangleMesh2D<T>> toCheck, Pos tileTransX, Pos tileTransZ, Tile startTile, TileFieldAccess tf, List<Tile> output) where T : ILerpData<T>
		{
			if (!GetTouchedTiles_CheckTile(
				toCheck,
				tileTransX,
				tileTransZ,
				startTile,
				output
			))
			{
				// if it wasn't intersecting, don't check neighbours
				return;
			}

			// Neighbours are only visited from intersecting tiles, so the fill stays within the
			// connected region the cutout covers. Recursion depth grows with the number of tiles
			// covered.
			foreach (Tile tile in startTile.FourNeighbours(tf.internalData))
			{
				GetTouchedTiles_CheckCenterTile(
					toCheck,
					tileTransX,
					tileTransZ,
					tile,
					tf,
					output
				);
			}
		}

		private bool GetTouchedTiles_CheckTile<T>(List<TriangleMesh2D<T>> toCheck, Pos tileTransX, Pos tileTransZ, Tile tile, List<Tile> output) where T : ILerpData<T>
		{
			// Each tile is tested once per query. A repeat visit reports no intersection, which
			// also stops recursion back into it.
			if (!touchedTilesChecked.Add(tile))
				return false;

			// Offsets the template quad to this tile. For example, tile (2,1) shifts it by
			// 2*tileTransX + 1*tileTransZ.
			Pos tileOffset = tileTransX * tile.X + tileTransZ * tile.Z;

			for (int i = 0; i < tileCollision.triangles.Count; ++i)
			{
				Triangle<V2DEmpty> tri = tileCollision.triangles[i];
				// Triangle is copied by value here, so the template in tileCollision stays at the
				// origin.
				tri.v0.pos += tileOffset;
				tri.v1.pos += tileOffset;
				tri.v2.pos += tileOffset;

				tileCollisionTransformed.triangles[i] = tri;
			}

			for (int i = 0; i < toCheck.Count; i++)
			{
				TriangleMesh2D<T> mesh = toCheck[i];
				if (mesh.CollidesWith(tileCollisionTransformed))
				{
					output.AddUniqueStruct(tile);
					return true;
				}
			}

			return false;
		}
	}
}
