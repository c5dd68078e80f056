// Stand-in for the renderer's mesh baking: buckets split a field into squares and requests are
// accepted, but a bake finishes at once with an empty result.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SeltaliaAsync.Evil.MeshBaking
{
	/// <summary>
	/// Something that asks for bakes; inactive requesters get no results.
	/// </summary>
	public interface IRequester
	{
		bool Active { get; }
	}

	public class AsyncBucketInfo
	{
	}

	/// <summary>
	/// The meshes to merge into one bucket, one list per instance.
	/// </summary>
	public class BucketInput
	{
		public AsyncMeshAndMaterialValueType[][] meshList = new AsyncMeshAndMaterialValueType[0][];
		public bool collapseVertices = true;
	}

	public class BucketRequest
	{
		public AsyncBucketInfo bucket;
		public readonly BucketInput dataInput = new BucketInput();

		public static BucketRequest GetPooled(AsyncBucketInfo bucket)
		{
			return new BucketRequest { bucket = bucket };
		}
	}

	public class BakingResult : IDisposable
	{
		public AsyncMeshAndMaterialValueType[] geometries;
		public UnityRef[] unityRefs;

		public void Dispose()
		{
			geometries = null;
			unityRefs = null;
		}
	}

	/// <summary>
	/// Takes bucket requests and reports each as finished with an empty result.
	/// </summary>
	public class AsyncBucketBaker
	{
		readonly ThreadPool pool;
		bool running;
		uint frame;
		readonly List<BucketRequest> finished = new List<BucketRequest>();

		public event Action<AsyncBucketInfo, BakingResult> onBucketFinished;
		public event Action<uint> onFrameFinished;

		public AsyncBucketBaker(ThreadPool pool)
		{
			this.pool = pool;
		}

		public void Start()
		{
			running = true;
		}

		public void Stop()
		{
			running = false;
			finished.Clear();
		}

		public bool IsAtWork()
		{
			return false;
		}

		public void RequestBucket(BucketRequest request, uint frame)
		{
			if (running) finished.Add(request);
		}

		public void TriggerRun(IRequester requester, uint frame)
		{
			this.frame = frame;
		}

		public void SetCameraRay(Ray ray)
		{
		}

		public void SetDisplacement(float[,] heightSamples, Vector4 worldToUvTransform)
		{
		}

		/// <summary>
		/// Hands out the results of all requests so far.
		/// </summary>
		public void Sync_CollectResult()
		{
			var done = finished.ToArray();
			finished.Clear();
			foreach (var request in done)
			{
				if (onBucketFinished != null) onBucketFinished(request.bucket, new BakingResult());
			}
			if (onFrameFinished != null) onFrameFinished(frame);
		}
	}

	/// <summary>
	/// Mesh plus materials of instanced geometry.
	/// </summary>
	public struct InstancesMeshAndMaterial
	{
		public InstancesMesh mesh;
		public int[] materials;
	}

	public class InstancesMesh
	{
		public readonly AsyncMesh SingleInstance;

		public InstancesMesh(AsyncMesh singleInstance)
		{
			SingleInstance = singleInstance;
		}

		public int GetMeshCount()
		{
			return 0;
		}

		public void UpdateDynamicUnityMesh(string name, VertexData.Attribute attributes, bool retain, ref Mesh[] meshes)
		{
		}
	}

	public static class MeshInstanceData
	{
		[Flags]
		public enum Options
		{
			None = 0,
			GenerateShadows = 1,
			IS_BRICK = 2,
			IGNORE_BRICK_AO = 4,
		}
	}
}

namespace SeltaliaAsync.Evil
{
	public enum TileBucketLod
	{
		High = 0,
		Low = 1,
		Editor = 2,
	}

	/// <summary>
	/// One square bucket of a bucket system.
	/// </summary>
	public class TileBucketInfo : MeshBaking.AsyncBucketInfo
	{
		public const int LOD_COUNT = 3;

		public readonly AsyncTileBucketSystem Owner;
		public readonly int BucketIndex;
		public Bounds RenderBounds;

		public TileBucketInfo(AsyncTileBucketSystem owner, int bucketIndex)
		{
			Owner = owner;
			BucketIndex = bucketIndex;
		}

		public Vector3 Origin
		{
			get { return Owner.GetBucketOrigin(BucketIndex); }
		}

		/// <summary>
		/// The ground area of the bucket in world units.
		/// </summary>
		public Bounds Bounds
		{
			get
			{
				float size = Owner.BucketSize * Tile.SIZE;
				var origin = Origin;
				return new Bounds(origin + new Vector3(size / 2, 0, size / 2), new Vector3(size, 0, size));
			}
		}
	}

	/// <summary>
	/// Splits a tile rectangle into square buckets of bucketSize tiles, numbered row by row.
	/// </summary>
	public class AsyncTileBucketSystem
	{
		public enum ContentTypes
		{
			Tiles,
			StaticMeshes,
			TerrainDetail,
		}

		public enum DataTypes
		{
			Mesh,
			Collision,
			CollisionPlane,
			Walls,
		}

		public readonly DataTypes DataType;
		public readonly int BucketSize;
		readonly Tile position;
		readonly int countX, countZ;
		TileBucketInfo[] infos;

		public AsyncTileBucketSystem(ContentTypes type, DataTypes dataType, int bucketSize, Tile position, Tile size)
		{
			DataType = dataType;
			BucketSize = bucketSize;
			this.position = position;
			countX = (size.X + bucketSize - 1) / bucketSize;
			countZ = (size.Z + bucketSize - 1) / bucketSize;
			infos = new TileBucketInfo[countX * countZ];
			for (int i = 0; i < infos.Length; i++)
			{
				infos[i] = new TileBucketInfo(this, i);
			}
		}

		public int GetBucketCount()
		{
			return infos.Length;
		}

		public TileBucketInfo GetBucketInfo(int bucketIndex)
		{
			return infos[bucketIndex];
		}

		/// <summary>
		/// -1 when the tile lies in no bucket.
		/// </summary>
		public int GetBucketIndexForTile(Tile tile)
		{
			int bx = (tile.X - position.X) / BucketSize;
			int bz = (tile.Z - position.Z) / BucketSize;
			if (tile.X < position.X || tile.Z < position.Z || bx >= countX || bz >= countZ) return -1;
			return bz * countX + bx;
		}

		public int GetBucketIndexForPos(Pos pos)
		{
			return GetBucketIndexForTile(new Tile((int)Math.Floor(pos.X / Tile.SIZE), (int)Math.Floor(pos.Z / Tile.SIZE)));
		}

		public Vector3 GetBucketOrigin(int bucketIndex)
		{
			int bx = bucketIndex % countX;
			int bz = bucketIndex / countX;
			return new Vector3((position.X + bx * BucketSize) * Tile.SIZE, 0, (position.Z + bz * BucketSize) * Tile.SIZE);
		}

		public virtual void Cleanup()
		{
			infos = new TileBucketInfo[0];
		}
	}
}
