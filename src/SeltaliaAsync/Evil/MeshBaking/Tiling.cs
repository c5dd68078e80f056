// Stand-in for the renderer's mesh baking: the tile field baker, the terrain detail baker and the
// data they bake from. They keep what they are given; each run finishes at once with nothing
// to draw.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The view frustum the bakers cull against.
/// </summary>
public class FrustumCullCamera
{
	public readonly float FarClip;
	public rfPlane[] Frustum;
	public float3 Position;

	public FrustumCullCamera(float farClip)
	{
		FarClip = farClip;
	}

	/// <summary>
	/// The stand-in culls nothing.
	/// </summary>
	public bool IsAABBVisible(rfBounds bounds)
	{
		return true;
	}

	public bool IsSphereVisible(rfSphere sphere)
	{
		return true;
	}
}

/// <summary>
/// Density maps of one kind of terrain detail.
/// </summary>
public class DetailDensityMap
{
	public float4 ToUvTransform;
}

public class DetailLayerAsync
{
	public DetailDensityMap densityMap = new DetailDensityMap();
	public DetailDensityMap sharedDensityMap = new DetailDensityMap();
}

/// <summary>
/// Terrain details (grass and the like) of an outside terrain, with the evilification map that
/// switches them to their evil look.
/// </summary>
public class DetailData : ScriptableObject
{
	[SerializeField]
	SeltaliaAsync.Evil.Tile size;

	[NonSerialized]
	byte[] evilification;

	public int EvilificationWidth { get; private set; }
	public int EvilificationHeight { get; private set; }

	public void Init(Terrain terrain)
	{
	}

	public void OnRegionResize(SeltaliaAsync.Evil.Tile newSize)
	{
		size = newSize;
	}

	public void BindEvilification(int width, int height, byte[] data)
	{
		EvilificationWidth = width;
		EvilificationHeight = height;
		evilification = data;
	}

	public DetailLayerAsync[] BuildAsyncData()
	{
		return new DetailLayerAsync[0];
	}
}

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// Granite border meshes of a tile field, with their material ids.
	/// </summary>
	public class AsyncNonTileSetVisuals
	{
		public float graniteBorderWidth;
		public MeshBaking.AsyncMeshAndMaterial graniteBorderSide;
		public MeshBaking.AsyncMeshAndMaterial graniteBorderTerm;
		public MeshBaking.AsyncMeshAndMaterial graniteBorderTermShort;
	}

	public class TerrainDetailBaker
	{
		readonly ThreadPool pool;
		readonly MeshBaking.AsyncBucketBaker bucketBaker;
		TileBucketInfo bucket;
		DetailLayerAsync[] layers;

		public TerrainDetailBaker(ThreadPool pool, MeshBaking.AsyncBucketBaker bucketBaker)
		{
			this.pool = pool;
			this.bucketBaker = bucketBaker;
		}

		public void Sync_Init(TileBucketInfo bucket, DetailLayerAsync[] layers)
		{
			this.bucket = bucket;
			this.layers = layers;
		}

		public void Start()
		{
		}

		public void Stop()
		{
		}

		public void Sync_SetFrameData(FrustumCullCamera camera, float time)
		{
		}

		public void Sync_WaitForResult()
		{
		}

		public MeshBaking.InstancesMeshAndMaterial[] Sync_CollectResult()
		{
			return new MeshBaking.InstancesMeshAndMaterial[0];
		}
	}
}

namespace SeltaliaAsync.Evil.Tiling
{
	public static class Lighting
	{
		public class LightConstraints
		{
			public float maxBrightness = 2f;
		}
	}

	/// <summary>
	/// Bakes the tile meshes of a field into the buckets of its bucket systems.
	/// </summary>
	public class TileFieldBaker
	{
		public enum LODSetting
		{
			Auto,
			High,
			Low,
			Editor,
		}

		public LODSetting lodSetting;
		readonly MeshBaking.AsyncBucketBaker bucketBaker;
		readonly float minCameraDistance;
		AsyncTileFieldData field;
		AsyncTileBucketSystem[] bucketSystems;
		Lighting.LightConstraints lightConstraints;
		bool editor;
		bool lodDisabled;
		Vector3 camera;
		readonly HashSet<Tile> dirty = new HashSet<Tile>(TileComparer.Default);

		public uint LastRequestsDoneFrame { get; private set; }

		public TileFieldBaker(MeshBaking.AsyncBucketBaker bucketBaker, float minCameraDistance)
		{
			this.bucketBaker = bucketBaker;
			this.minCameraDistance = minCameraDistance;
		}

		public void Sync_Init(AsyncTileFieldData field, AsyncTileBucketSystem[] bucketSystems, Lighting.LightConstraints lightConstraints, bool editor)
		{
			this.field = field;
			this.bucketSystems = bucketSystems;
			this.lightConstraints = lightConstraints;
			this.editor = editor;
			AddDirty(field.all);
		}

		public void Sync_SetLightConstraints(Lighting.LightConstraints lightConstraints)
		{
			this.lightConstraints = lightConstraints;
		}

		public void DISABLE_LOD_TOGGLE()
		{
			lodDisabled = !lodDisabled;
		}

		public void SetCamera(Vector3 point)
		{
			camera = point;
		}

		public void Start()
		{
		}

		public void Stop()
		{
			dirty.Clear();
		}

		public bool IsAtWork()
		{
			return false;
		}

		public void AddDirty(IEnumerable<Tile> tiles)
		{
			foreach (var tile in tiles)
			{
				dirty.Add(tile);
			}
		}

		public void OnHeightsChanged(IEnumerable<Tile> tiles)
		{
			AddDirty(tiles);
		}

		/// <summary>
		/// Bakes the dirty tiles; here that is done at once. A run without dirty tiles requests nothing.
		/// </summary>
		public void TriggerRun(uint frame)
		{
			if (dirty.Count == 0)
				return;
			dirty.Clear();
			LastRequestsDoneFrame = frame;
		}
	}
}

namespace SeltaliaAsync.Evil.AsyncDPM
{
	/// <summary>
	/// A debug primitive drawer that can be fed from worker threads.
	/// </summary>
	public interface IDPM
	{
	}

	public struct DPMRectangle
	{
		public float3[] verts;
		public float4 faceColor;
		public float4 outlineColor;
	}

	public struct DPMCircle
	{
		public float3 center;
		public float3 normal;
		public float radius;
		public float4 faceColor;
	}

	/// <summary>
	/// The primitives one worker queued; Aquire locks them for reading until disposed.
	/// </summary>
	public class AsyncDPMData : IDisposable
	{
		public readonly List<DPMRectangle> solidRectanglesWithOutline = new List<DPMRectangle>();
		public readonly List<DPMCircle> solidCircles = new List<DPMCircle>();

		public void Aquire()
		{
			System.Threading.Monitor.Enter(this);
		}

		public void Dispose()
		{
			System.Threading.Monitor.Exit(this);
		}
	}

	/// <summary>
	/// Locked access to all worker-thread debug primitive lists.
	/// </summary>
	public class ListAccessor : IDisposable
	{
		static readonly List<AsyncDPMData> all = new List<AsyncDPMData>();

		public List<AsyncDPMData> DPMs
		{
			get { return all; }
		}

		public static ListAccessor Get()
		{
			System.Threading.Monitor.Enter(all);
			return new ListAccessor();
		}

		public void Dispose()
		{
			System.Threading.Monitor.Exit(all);
		}
	}
}
