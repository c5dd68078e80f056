/*
 * Collects static mesh instances for a terrain, groups them into spatial buckets and hands dirty
 * buckets to the shared BucketBaker. Init runs once a BucketBaker exists, through DepInitializer,
 * or on client prefab init. It builds the bucket system, hooks heightmap changes and marks every
 * bucket dirty. AddMesh, AddObject, RemoveMesh and height changes only mark buckets dirty.
 * UpdateAlways turns the dirty set into bake requests and triggers the baker. It is called from
 * EvilUpdate in play mode and after Init registers with UpdateAlwaysCaller. OnEvilDisable tears
 * down the bucket system and its temporary GameObjects, so the next enable rebuilds everything.
 */
using MeshBaking = SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SeltaliaAsync.Evil;
using System;
using System.Runtime.CompilerServices;

namespace Seltalia.Client
{
	[UpdatePriority(-901)]
	[ExecuteInEditMode]
	public partial class StaticGeometryManager : EvilBehaviour, MeshBaking.IRequester, IDepInitialized, IClientPrefabInit, IEvilUpdate, IUpdateAlwaysEditor
	{
		GameObject bucketRoot;
		GameObject meshBucketHolder;
		StaticMeshesBucketSystem bucketSystem;

		[System.NonSerialized]
		bool isInitialized;

		/// <summary>
		/// Ids start at 1 and only increase, so ids of removed meshes are never handed out again.
		/// </summary>
		uint idCounter = 1;
		/// <summary>
		/// Buckets are not indexed separately, so collecting one bucket's instances scans this
		/// whole dictionary.
		/// </summary>
		Dictionary<uint, MeshInstance> meshes = new Dictionary<uint, MeshInstance>();
		/// <summary>
		/// Because this is a set, several changes to one bucket between updates produce a single
		/// bake request.
		/// </summary>
		HashSet<int> dirtyBuckets = new HashSet<int>();

		/// <summary>
		/// Only read when Init creates the bucket system, so a change takes effect after the next
		/// disable and enable.
		/// </summary>
		public int bucketSize = 10;

		[System.NonSerialized]
		int deInitFrame = -1;

		/// <summary>
		/// The bucket index and bucket-relative transform are fixed when the instance is added.
		/// </summary>
		struct MeshInstance
		{
			public int bucketIndex;
			public MeshBaking.MeshAndUnityRefsValueType visualData;
			public Matrix4x4 transform;
			public MeshBaking.MeshInstanceData.Options options;
		}

		bool MeshBaking.IRequester.Active
		{
			// Uses UnityEngine.Object's bool conversion, so the requester reports inactive once
			// this component is destroyed.
			get { return this; }
		}

		void IDepInitialized.OnDepEnabled()
		{
			Init();
		}

		void IDepInitialized.OnDepDisabled()
		{ }

		void IEvilUpdate.EvilUpdate()
		{
			// Outside play mode this does nothing here.
			if(Application.isPlaying)
			{
				bool updateView = true;
				UpdateAlways(ref updateView);
			}
		}

		public static StaticGeometryManager GetStaticGeometryManager(Pos pos)
		{
			var tileManager = TileManagerClient.GetTileManager(pos.ToTile());
			// Returns null when no tile manager is found for the position's tile, or when that
			// tile manager has no StaticGeometryManager.
			return tileManager ? tileManager.GetComponent<StaticGeometryManager>() : null;
		}

		string rootNodeName
		{
			// The instance id keeps temp roots apart for managers on objects with the same name.
			get { return gameObject.name + " - Static Geometry (" + gameObject.GetInstanceID() + ")"; }
		}

		public bool IsInitialized
		{
			get { return isInitialized; }
		}

		public void OnClientPrefabInit()
		{
			Init();
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			// Init waits for DependencyCheck, because UpdateAlways and KickOffBucket use
			// BucketBaker.Instance without a null check.
			Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.BucketBaker);
		}

		bool DependencyCheck()
		{
			// Wait for the BucketBaker to become available somehow - several ways possible:
			// - Instance initialization happens in BucketBaker's OnEvilEnable.
			// - Instance initialization could happen via global onInitialized pattern.
			// - Via DepInitializer
			return BucketBaker.Instance != null;
		}

		protected override void OnEvilDisable()
		{
			deInitFrame = Time.frameCount;
			// Clearing the flag lets the next enable run Init again in full.
			isInitialized = false;

			UpdateAlwaysCaller.UnRegister(this);

			var te = gameObject.GetOrAddComponent<TerrainHeightmapExport>();
			te.onHeightChanged -= OnHeightChanged;

			if(bucketSystem != null)
			{
				bucketSystem.Cleanup();
				bucketSystem = null;
			}

			// The destroyed objects compare equal to null afterwards, so Init recreates both.
			DestroyImmediate(bucketRoot);
			DestroyImmediate(meshBucketHolder);
			
			base.OnEvilDisable();
		}

		void Init()
		{
			// Init can be reached from both OnDepEnabled and OnClientPrefabInit, so the second
			// call returns here.
			if(isInitialized)
				return;
			isInitialized = true;

			// don't immediately rebake - collect all baking calls, and only bake at the end of the frame.
			UpdateAlwaysCaller.Register(this);

			var te = gameObject.GetOrAddComponent<TerrainHeightmapExport>();
			te.onHeightChanged += OnHeightChanged;

			// need to do this check in Init() - Awake() is too early to call it for the new game, and doesn't get called when reloading the scripts
			
			if(bucketRoot == null)
				bucketRoot = GameObjectUtil.GetOrCreateTemp(rootNodeName);

			if(meshBucketHolder == null)
				meshBucketHolder = bucketRoot.GetOrAddChild("Mesh Buckets");

			// The bucket system gets white unless the terrain is an InsideTerrain, which supplies
			// its owner colour.
			if(bucketSystem == null)
			{
				var ev = GetComponent<EvilTerrain>();
				LoggingBase<UnityEngine.Object>.Assert(ev != null);
				var c = Color.white;
				if(ev is InsideTerrain)
				{
					c = ((InsideTerrain) ev).GetOwnerColor();
				}

				bucketSystem = new StaticMeshesBucketSystem(bucketSize, ev, meshBucketHolder, c);
			}
			
			// Nothing is baked here; the dirty buckets wait for the next UpdateAlways.
			RebuildAll();


			// Mark as intitialized to trigger the load of the static geometry -
			// this is mostly needed for the server, as the client will 
			// instantiate the AssetLink as soon as the Tile arrives.
			// Note: Don't do this in Awake.
			Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.StaticGeometryManager);
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			// Marks every bucket dirty; skipped until Init has created bucketSystem, since Init
			// rebuilds everything itself.
			if(bucketSystem != null)
				RebuildAll();
		}
		
		/// <summary>
		/// Raised once at the next UpdateAlways and then cleared, so a handler must subscribe again
		/// to be called again.
		/// </summary>
		public event Action<StaticGeometryManager> beforeUpdateOnce;

		public void UpdateAlways(ref bool updateView)
		{
			// give interested listeners one chance to delay static bucket baking!
			if(beforeUpdateOnce != null)
			{
				// Handlers run before the dirty set is read, so buckets they dirty, for example by
				// adding meshes, go into this same run.
				beforeUpdateOnce(this);
				beforeUpdateOnce = null;
			}

			foreach(var bucketIndex in dirtyBuckets)
			{
				KickOffBucket(bucketIndex);
			}

			// The set is cleared only after every request is queued; a bucket dirtied later is
			// requested on a later call.
			dirtyBuckets.Clear();

			// The baker is triggered even when no bucket was dirty.
			BucketBaker.Instance.TriggerRun(this);
		}

		[ContextMenu("Rebuild All")]		void RebuildAll()
		{
			for(int i = 0; i < bucketSystem.GetBucketCount(); i++)
				MarkBucketDirty(i);
		}

		void OnHeightChanged(object sender, TerrainHeightmapExport.HeightmapChangedEventArgs e)
		{
			foreach(var tile in e.ChangedTiles)
				MarkBucketDirty(bucketSystem.GetBucketIndexForTile(tile));
		}

		void MarkBucketDirty(int bucketIndex)
		{
			// An index of -1 is dropped silently; any other negative index fails the assert below.
			if(bucketIndex == -1)
				return;

			LoggingBase<UnityEngine.Object>.Assert(bucketIndex >= 0);
			dirtyBuckets.Add(bucketIndex);
		}

		void KickOffBucket(int bucketIndex)
		{
			var bucketInfo = bucketSystem.GetBucketInfo(bucketIndex);
			var request = MeshBaking.BucketRequest.GetPooled(bucketInfo);

			GetBucketMeshData(bucketInfo, request.dataInput);
			request.dataInput.collapseVertices = false;

			BucketBaker.Instance.RequestBucket(request);
		}

		/// <summary>Hands the baker the meshes of all instances in the bucket.</summary>
		void GetBucketMeshData(TileBucketInfo bucketInfo, MeshBaking.BucketInput input)
		{
			// A bucket is always resent with all its instances, not just the changed ones, so a
			// bucket whose last mesh was removed sends an empty list.
			var meshList = new List<MeshBaking.AsyncMeshAndMaterialValueType[]>();
			foreach(var instance in GetBucketInstances(bucketInfo))
				meshList.Add(instance.visualData.geometries);
			input.meshList = meshList.ToArray();
		}

		IEnumerable<MeshInstance> GetBucketInstances(TileBucketInfo bucketInfo)
		{
			foreach(var instance in meshes.Values)
			{
				if(instance.bucketIndex == bucketInfo.BucketIndex)
					yield return instance;
			}
		}

		public MeshInstanceReference AddMesh(UnityEngine.Mesh mesh, Material[] materials, Vector3 position, Quaternion orientation, Vector3 scale, MeshBaking.MeshInstanceData.Options options)
		{
			// The Unity mesh and materials are converted through BucketBaker first, so this needs
			// BucketBaker.Instance.
			return AddMesh(GetAsyncMesh(mesh), GetAsyncMaterials(materials), position, orientation, scale, options);
		}
		public MeshInstanceReference AddMesh(MeshBaking.AsyncMesh asyncMesh, int[] asyncMaterials, Vector3 position, Quaternion orientation, Vector3 scale, MeshBaking.MeshInstanceData.Options options)
		{
			MeshInstance instance;
			instance.visualData = new MeshBaking.MeshAndUnityRefsValueType()
			{
				geometries = new MeshBaking.AsyncMeshAndMaterialValueType[]
				{
					new MeshBaking.AsyncMeshAndMaterialValueType()
					{
						mesh = asyncMesh,
						materials = asyncMaterials,
					}
				}
			};

			// The bucket is picked from the world position, then the position is made relative to
			// the bucket origin. For example, a mesh at x = 25 in a bucket with origin x = 20 is
			// stored at local x = 5.
			instance.bucketIndex = bucketSystem.GetBucketIndexForPos(position.ToPos());
			instance.options = options;

			var bucketOrigin = bucketSystem.GetBucketOrigin(instance.bucketIndex);
			position -= bucketOrigin;

			// SetTRS overwrites every element, so the all-zero matrix from new Matrix4x4() is
			// fully replaced.
			instance.transform = new Matrix4x4();
			instance.transform.SetTRS(position, orientation, scale);

			var id = idCounter++;
			meshes.Add(id, instance);
			AddMeshInstance(instance);

			return new MeshInstanceReference()
			{
				id = id,
			};
		}

        /// <summary>
        /// Works like AddMesh but takes ready-made visual data, which may hold several geometries.
        /// </summary>
        public MeshInstanceReference AddObject(MeshBaking.MeshAndUnityRefsValueType visualData, Vector3 position, Quaternion orientation, Vector3 scale, MeshBaking.MeshInstanceData.Options options)
        {
            MeshInstance instance;
            instance.visualData = visualData;

            instance.bucketIndex = bucketSystem.GetBucketIndexForPos(position.ToPos());
            instance.options = options;

            var bucketOrigin = bucketSystem.GetBucketOrigin(instance.bucketIndex);
            position -= bucketOrigin;

            instance.transform = new Matrix4x4();
            instance.transform.SetTRS(position, orientation, scale);

            var id = idCounter++;
            meshes.Add(id, instance);
            AddMeshInstance(instance);

            return new MeshInstanceReference()
            {
                id = id,
            };
        }

		public void RemoveMesh(MeshInstanceReference reference)
		{
			MeshInstance instance;
			// An unknown or already removed id only logs a warning.
			if(!meshes.TryGetValue(reference.id, out instance))
			{
				Debug.LogWarning("StaticGeometryManager::RemoveMesh called with invalid mesh reference");
				return;
			}

			meshes.Remove(reference.id);
			// Marking the former bucket dirty makes its next bake leave this mesh out.
			RemoveMeshInstance(instance);
		}

		void AddMeshInstance(MeshInstance instance)
		{
			MarkMeshInstanceBucketDirty(instance);
		}

		void RemoveMeshInstance(MeshInstance instance)
		{
			MarkMeshInstanceBucketDirty(instance);
		}

		void MarkMeshInstanceBucketDirty(MeshInstance instance)
		{
			MarkBucketDirty(instance.bucketIndex);
		}

		MeshBaking.AsyncMesh GetAsyncMesh(UnityEngine.Mesh mesh)
		{
			return BucketBaker.Instance.GetAsyncMesh(mesh);
		}

		int[] GetAsyncMaterials(Material[] materials)
		{
			return BucketBaker.Instance.GetMaterialIds(materials);
		}
	}
}
