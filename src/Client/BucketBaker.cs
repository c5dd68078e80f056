/*
 * Connects Unity's main thread to an AsyncBucketBaker. Materials, meshes and GameObjects are
 * registered as integer ids or AsyncMesh wrappers that the background work can refer to, and
 * heightmaps and the camera ray are passed in as they change. Each update resumes pending
 * unity-link jobs, collects finished work, points the baker at the camera and triggers the next
 * run. A finished bucket is converted to Unity meshes at once but queued as a StoredResult. The
 * queue is applied to its TileBucket when the baker reports the frame finished, or early once it
 * grows past 30. A static instance is set on enable, and Init must have run before the baker calls
 * are used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SeltaliaAsync.Evil;
using SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Profiler = UnityEngine.Profiler;


namespace Seltalia.Client
{
	[UpdatePriority(-1000)]
	[ExecuteInEditMode]
	public class BucketBaker : EvilBehaviour, IRequester, IEvilUpdate, IUpdateAlwaysEditor
	{
		[NonSerialized]
		private AsyncBucketBaker asyncBaker;

		/// <summary>
		/// First material id of this baker: a material's id is its index in materialMapping plus
		/// this offset, so ids from different bakers do not overlap.
		/// </summary>
		[NonSerialized]
		private int materialIdOffset;
		/// <summary>
		/// Shared across instances and raised once per newly registered material, so a baker
		/// enabled later starts past every id already issued. Example: the first baker registers 3
		/// materials (ids 0–2), the counter becomes 3, and the next baker's first material gets id
		/// 3.
		/// </summary>
		private static int materialIdOffsetCounter;

		/// <summary>
		/// One AsyncMesh wrapper per Unity Mesh, so repeated lookups return the same wrapper until
		/// ClearCache.
		/// </summary>
		[NonSerialized]
		private readonly Dictionary<Mesh, AsyncMesh> meshMapping = new Dictionary<Mesh, AsyncMesh>();
		/// <summary>
		/// Slots are never removed, only set to null by RemoveMaterial, so every issued id keeps
		/// pointing at the same index.
		/// </summary>
		[NonSerialized]
		private readonly List<Material> materialMapping = new List<Material>();
        [NonSerialized] private Material[] emptyMaterialList = new Material[0];

		/// <summary>
		/// Reset by CollectResult and raised only in ApplyBucketResult.
		/// </summary>
		[NonSerialized]
		private int changeCount;

		/// <summary>
		/// Set in OnFrameFinished; IsFrameDone compares against it.
		/// </summary>
		[NonSerialized]
		private uint lastFinishedFrame = 0;

		/// <summary>
		/// Starts at 1 and only grows, so unity ref ids are never reused.
		/// </summary>
		[NonSerialized]
		private int unityRefIdCounter = 1;
		[NonSerialized]
		private readonly Dictionary<int, GameObject> unityRefs = new Dictionary<int, GameObject>();

		protected override void EvilAwake()
		{
			base.EvilAwake();
		}

		bool IRequester.Active
		{
			// Unity's Object-to-bool conversion makes this false once the component is destroyed.
			get { return this; }
		}

		void IEvilUpdate.EvilUpdate()
		{
			// In play mode this forwards to UpdateAlways with updateView already true.
			if (Application.isPlaying)
			{
				bool updateView = true;
				UpdateAlways(ref updateView);
			}
		}

        [NonSerialized]
        private bool isInitialized;

        [NonSerialized]
        private int deInitFrame = -1;

		/// <summary>
		/// Static and indexed by global material id: each registration appends one entry alongside
		/// the counter increment. It is read only for error messages.
		/// </summary>
		private static List<string> _Debug_MaterialIdMappings = new List<string>();
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			// The single-instance assertion is enforced only in play mode.
			Assert(!Application.isPlaying || instance == null);
			instance = this;

			// Ids handed out before enable were computed against a stale offset, so those
			// registrations are discarded.
			if (materialMapping.Count > 0)
			{
				Debug.LogError("BucketBaker used before initialization. Materials returned so far are invalid.");
				materialMapping.Clear();
			}
				
			materialIdOffset = materialIdOffsetCounter;
			// Each enable takes a new version number, so holders of Version can tell a re-enabled
			// baker apart.
			myVersion = versionCounter++;

			Init();

			// Raised after Init, when the async baker is already started.
			Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.BucketBaker);
		}

        public TileMeshCache TileMeshCache { get { return tileMeshCache; } }

        public AsyncBucketBaker GetAsyncBaker() { return asyncBaker; }

        protected override void OnEvilDisable()
		{
            // The finally makes base.OnEvilDisable run even if the teardown throws.
            try
            {
                Assert(!Application.isPlaying || instance == this);
                instance = null;
                deInitFrame = Time.frameCount;
                // Cleared so the next enable runs Init again.
                isInitialized = false;
                TerrainHeightmapExport.OnAnyHeightChanged -= OnHeightChanged;
                UpdateAlwaysCaller.UnRegister(this);
                if (asyncBaker != null)
                {
                    // The baker is stopped before its handlers are detached and the reference is
                    // dropped; Init creates a fresh one next time.
                    asyncBaker.Stop();
                    asyncBaker.onBucketFinished -= OnBucketFinished;
                    asyncBaker.onFrameFinished -= OnFrameFinished;
                    asyncBaker = null;
                }

                // After destruction, Unity's null check in Init treats the field as null and
                // creates a new cache.
                GameObject.DestroyImmediate(tileMeshCache);
            }
            finally
            {
			    base.OnEvilDisable();
            }
		}

		private TileMeshCache tileMeshCache = null;

		private int myVersion;
		public int Version { get { return myVersion; } }
        private static int versionCounter;

		private void Init()
		{
			// Returns at once while initialized. Handlers are attached before Start so that bucket
			// and frame completions reach this component. Existing heightmaps are loaded last
			// because the height event reports only later changes.
			if (isInitialized)
				return;
			isInitialized = true;

			if (tileMeshCache == null)
				tileMeshCache = ScriptableObject.CreateInstance<TileMeshCache>();

            asyncBaker = new AsyncBucketBaker(ThreadPool.Instance);
			asyncBaker.onFrameFinished += OnFrameFinished;
			asyncBaker.onBucketFinished += OnBucketFinished;

			asyncBaker.Start();

			TerrainHeightmapExport.OnAnyHeightChanged += OnHeightChanged;

			UpdateAlwaysCaller.Register(this);

			LoadAllDisplacements();
		}

        public void Start_Baker()
        {
            // If already initialized, Init returns immediately and only Start is called again on
            // the existing baker.
            Init();
            asyncBaker.Start();
        }

        public void Stop_Baker()
        {
            // Requires Init to have run: asyncBaker is null before that and after disable.
            asyncBaker.Stop();
        }

        private void LoadAllDisplacements()
		{
			TerrainHeightmapExport[] tfiles = FindObjectsOfType<TerrainHeightmapExport>();
			foreach (var file in tfiles)
			{
				// Only exports already flagged WasDepEnabled are pushed.
				if (file.WasDepEnabled)
					SetDisplacement(file);
			}
		}

		public void TriggerRun(IRequester requester)
		{
			asyncBaker.TriggerRun(requester, CurrentBakingFrame);
		}

		/// <summary>
		/// Uses UpdateAlwaysCaller's update counter, while RequestBucket tags requests with
		/// Time.frameCount.
		/// </summary>
		public static uint CurrentBakingFrame { get { return UpdateAlwaysCaller.CurrentUpdate; } }

		public void RequestBucket(BucketRequest request)
		{
			// Validation only logs errors; the request is forwarded either way.
			ValidateMaterialsInRequest(request);

			asyncBaker.RequestBucket(request, (uint) Time.frameCount);
		}

		private void ValidateMaterialsInRequest(BucketRequest request)
		{
            for (int i = 0; i < request.dataInput.meshList.Length; i++)
			{
                AsyncMeshAndMaterialValueType[] meshes = request.dataInput.meshList[i];

                if (!meshes.AnyContent())
					continue;

                for (var j = 0; j < meshes.Length; j++)
				{
                    var meshAndMaterial = meshes[j];
                    for (int materialIndex = 0; materialIndex < meshAndMaterial.materials.Length; materialIndex++)
					{
                        var materialId = meshAndMaterial.materials[materialIndex];
						if (MeshMerger.IsSpecialMaterialId(materialId))
							continue;
						// The valid range is [offset, offset + count). Example: offset 3 with 2
						// materials accepts ids 3 and 4, and id 5 logs an error.
						if (materialId < materialIdOffset || materialId >= materialIdOffset + materialMapping.Count)
						{
							var error = $"Requesting unregistered MaterialId {materialId}.";
							var materialName = "[Unknown]";
							// The static debug list is indexed by global id, so it can also name
							// materials registered by other bakers.
							if (materialId >= 0 && materialId < _Debug_MaterialIdMappings.Count)
								materialName = _Debug_MaterialIdMappings[materialId];
							error += $" Material that was assigned to this id: {materialName}";
							Debug.LogError(error);
						}
					}
				}
			}
		}

		public bool IsAtWork()
		{
			return asyncBaker.IsAtWork();
        }

		[ContextMenu("Clear Mesh Cache")]
		public void ClearCache()
		{
			meshMapping.Clear();
		}

        public void UpdateAlways(ref bool updateView)
		{
			// Each update resumes pending unity links, collects results, sets the camera ray and
			// triggers the next run, in that order. It returns early before Init or after disable.
			// updateView is forced true while links remain pending and also set when any result
			// was applied.
			if (asyncBaker == null)
				return;

            if(!DoPostponedUnityLinks())
                updateView = true;

			// The non-short-circuit | makes CollectResult run even when updateView is already
			// true.
			updateView = updateView | CollectResult(updateView);

            UpdateCamera();

			Profiler.BeginSample("TriggerRun");
			TriggerRun(this);

			Profiler.EndSample();
		}

		private void UpdateCamera()
		{
			Profiler.BeginSample("UpdateCamera");
			try
			{
				Camera cam = GodsCamera.CurrentRenderCamera;
				// The ray starts at the camera position and points along its forward axis.
				Ray ray = new Ray(cam.transform.position, cam.transform.rotation * Vector3.forward);
				asyncBaker.SetCameraRay(ray);
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		private bool CollectResult(bool updateView)
		{
			Profiler.BeginSample("CollectResult");
			try
			{
				// Reset before the sync so that only results applied during Sync_CollectResult are
				// counted.
				changeCount = 0;
				asyncBaker.Sync_CollectResult();

				return changeCount != 0;
			}
			finally
			{
				Profiler.EndSample();
			}
		}

	    public void SetDisplacement(TerrainHeightmapExport heightmapExport)
		{
			var heightSamples = heightmapExport.Heights;
			var worldToUvTransform = heightmapExport.worldToUvTransform;
			SetDisplacement(heightSamples, worldToUvTransform);
		}

		private void OnHeightChanged(object sender, TerrainHeightmapExport.HeightmapChangedEventArgs e)
		{
			// The sender is cast directly; any sender other than a TerrainHeightmapExport throws
			// InvalidCastException.
			TerrainHeightmapExport heightmapExport = (TerrainHeightmapExport) sender;
			SetDisplacement(heightmapExport);
		}

		public void SetDisplacement(float[,] heightSamples, Vector4 worldToUvTransform)
		{
			asyncBaker.SetDisplacement(heightSamples, worldToUvTransform);
		}

		public AsyncMesh GetAsyncMesh(Mesh mesh)
		{
			AsyncMesh asyncMesh;
			if (!meshMapping.TryGetValue(mesh, out asyncMesh))
			{
				asyncMesh = new AsyncMesh(mesh);
				meshMapping.Add(mesh, asyncMesh);
			}

			return asyncMesh;
		}

		public void RemoveMaterial(Material material)
		{
			// The slot is set to null instead of being removed, so later materials keep their ids.
			// List.IndexOf means a later GetMaterialId(null) matches the first cleared slot.
			int index = materialMapping.IndexOf(material);
			if (index < 0)
				return;

			materialMapping[index] = null;
		}

		public int GetMaterialId(Material material)
		{
			// Linear search; an unknown material is appended and the global counter advanced.
			// Example: with offset 3 and list [A, B], GetMaterialId(B) returns 4, while a new C
			// goes to index 2 and returns 5.
			int materialIndex = materialMapping.IndexOf(material);
			if (materialIndex < 0)
			{
				materialIndex = materialMapping.Count;
				materialMapping.Add(material);
				materialIdOffsetCounter++;
				_Debug_MaterialIdMappings.Add(material == null ? null : material.name);
			}
			return materialIndex + materialIdOffset;
		}

		public Material GetMaterial(int materialId)
		{
			int materialIndex = materialId - materialIdOffset;
			if (materialIndex < 0 || materialIndex >= materialMapping.Count)
			{
				// An id of -1 is treated as no material and returns null without logging.
				if (materialId == -1)
					return null;

				var error = "Unregistered MaterialId " + materialId + ". Materials where not cleaned up correctly. Material was created ";
				// A negative index means the id lies below this baker's offset; otherwise it lies
				// past its range. Example: with offset 10 and 3 materials, id 4 reports "before"
				// and id 15 reports "after".
				if (materialIndex >= 0)
					error += "after";
				else
					error += "before";
				error += " this BucketBaker.";
				
				var materialName = "[Unknown]";
				if (materialId >= 0 && materialId < _Debug_MaterialIdMappings.Count)
					materialName = _Debug_MaterialIdMappings[materialId];
				error += $" Material that was assigned to this id: {materialName}";

				Debug.LogError(error);
				return null;
			}
			return materialMapping[materialIndex];
		}

		public int[] GetMaterialIds(Material[] materials)
		{
			// Null input gives null output, and the ids keep the order of the input materials.
			if (materials == null)
				return null;

			int[] materialIds = new int[materials.Length];
			for (int i = 0; i < materials.Length; i++)
				materialIds[i] = GetMaterialId(materials[i]);
			return materialIds;
		}

		public Material[] GetMaterials(int[] materialIds)
		{
			// Mirror of GetMaterialIds; ids that cannot be resolved become null entries.
			if (materialIds == null)
				return null;

			Material[] materials = new Material[materialIds.Length];
			for (int i = 0; i < materials.Length; i++)
				materials[i] = GetMaterial(materialIds[i]);

			return materials;
		}

		public GameObject GetUnityRef(int unityId)
		{
			GameObject go;
			// TryGetValue leaves go null for an unknown id.
			unityRefs.TryGetValue(unityId, out go);
			return go;
		}

		public int RegisterUnityRef(GameObject go)
		{
			int id = unityRefIdCounter++;
			unityRefs.Add(id, go);
			return id;
		}

		public void UnregisterUnityRef(GameObject go)
		{
			// Linear scan. Only the first entry holding go is removed, and the break stops
			// enumeration of the dictionary right after it is modified.
			foreach (var entry in unityRefs)
			{
				if (entry.Value == go)
				{
					unityRefs.Remove(entry.Key);
					break;
				}
			}
		}



		public void ToggleLodApplying()
		{
			// When off, finished buckets still count as changes but their meshes are not applied.
			applyMeshes = !applyMeshes;
		}

		public bool IsFrameDone(uint frame)
		{
			return frame <= lastFinishedFrame;
		}

		private bool applyMeshes = true;

		/// <summary>
		/// Unity meshes and materials converted from one bucket result, held until the frame
		/// finishes.
		/// </summary>
		struct StoredResult
		{
			public TileBucketInfo bucket;

			public Mesh[] meshes;
			public Material[][] materials;
		}

		List<StoredResult> storedResults = new List<StoredResult>();

		private void OnFrameFinished(uint frame)
		{
			Profiler.BeginSample("OnFrameFinished");
			try
			{
				// Buckets finished during a frame are applied together once the baker reports that
				// frame done.
				lastFinishedFrame = frame;

				ApplyAllStoredResults();
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		private void ApplyAllStoredResults()
		{
			Profiler.BeginSample("ApplyAllStoredResults");
			try
			{
				for (int i = 0; i < storedResults.Count; i++)
					ApplyBucketResult(storedResults[i]);
				// Cleared only after the loop, so an exception in ApplyBucketResult leaves the
				// whole list in place.
				storedResults.Clear();
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		private void ApplyBucketResult(StoredResult storedResult)
		{
			TileBucketInfo bucketInfo = storedResult.bucket;
			StoredResult result = storedResult;
			Profiler.BeginSample("ApplyBucketResult");
			try
			{
				// Counted before the applyMeshes check so that UpdateAlways still reports a
				// change.
				changeCount++;
				if (!applyMeshes)
					return;

				TileBucket bucket = GetBucket(bucketInfo);
				if (bucket == null)
					return;

				Profiler.BeginSample("ApplyMeshResult");
				ApplyMeshResult(result, bucket);
				Profiler.EndSample();
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		private void OnBucketFinished(AsyncBucketInfo untypedBucket, BakingResult result)
		{
			Profiler.BeginSample("OnBucketFinished");
			try
			{
				try
				{
					var bucket = untypedBucket as TileBucketInfo;
					// Only TileBucketInfo is handled; any other bucket info type throws.
					if (bucket == null)
						throw new NotImplementedException("Unknown bucket info type in OnBucketFinished");

					TileBucket tileBucket = GetBucket(bucket);
					if (tileBucket == null)
					{
						// tile does not exist
						return;
					}

					StoreBakingResult(result, tileBucket);
				}
				finally
				{
					// Disposed on every path, including the early return and exceptions.
					result.Dispose();
				}

				// When more than 30 results are pending, they are applied now instead of waiting
				// for the frame to finish.
				if (storedResults.Count > 30)
					ApplyAllStoredResults();
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		private void StoreBakingResult(BakingResult result, TileBucket bucket)
		{
			Profiler.BeginSample("StoreBakingResult");
			try
			{
				// With neither geometry nor unity refs, the bucket holder is destroyed and nothing
				// is stored.
				if (result.geometries == null && result.unityRefs == null)
				{
					Profiler.BeginSample("ClearBucket");
					DestroyBucketHolder(bucket.BucketInfo);
					Profiler.EndSample();
					return;
				}

				var geometries = result.geometries;

                TileMeshCache meshCache = Instance.TileMeshCache;

				int meshCount = geometries != null ? geometries.Length : 0;

				Material[][] materials = null;
				Mesh[] meshes = null;
				if (meshCount > 0)
				{
					Profiler.BeginSample("Alloc 0");
					materials = new Material[meshCount][];
					meshes = new Mesh[meshCount];
					Profiler.EndSample();
					for (int i = 0; i < meshCount; i++)
					{
                        var baked = geometries[i];
                        Profiler.BeginSample("Alloc 1");
                        // A free mesh is taken from the cache only for entries that carry a
                        // baked mesh.
                        if (baked.mesh != null)
                            meshes[i] = meshCache.GetFree(baked.mesh.Attributes);
                        Profiler.EndSample();
                        try
						{
							if (baked.mesh != null)
							{
								var name = "TB";
								if (bucket.useDynamicMeshes)
								{
									Profiler.BeginSample("MoveToUnity Dynamic");
									baked.mesh.UpdateDynamicUnityMesh(name, false, ref meshes[i]);
									Profiler.EndSample();
								}
								else
								{
									Profiler.BeginSample("MoveToUnity NonDynamic");
									baked.mesh.MoveToUnityMesh(ref meshes[i], name);
									Profiler.EndSample();
								}
							}
						}
						catch
						{
						    // When conversion fails, the geometry's indices are checked against
						    // its vertex count and logged, and then the exception is rethrown.
						    Debug_DGS2_1927(baked);
							throw;
						}

						Profiler.BeginSample("Alloc 2");
						// Collision buckets share one empty material array instead of resolving
						// material ids.
						if (bucket.BucketSystem is TileCollisionBucketSystem)
							materials[i] = emptyMaterialList;
						else
							materials[i] = GetMaterials(baked.materials);
						Profiler.EndSample();
					}
				}

				
				// Stored even when meshes and materials are null (a result with refs only). Unity
				// refs are applied now rather than at frame end.
				storedResults.Add(new StoredResult() { bucket = bucket.BucketInfo, meshes = meshes, materials = materials });

				ApplyUnityRefsResult(result, bucket);
			}
			finally
			{
				Profiler.EndSample();
            }
		}

		private void ApplyUnityRefsResult(BakingResult result, TileBucket bucket)
		{
			Profiler.BeginSample("ApplyUnityRefsResult");
			// PrepareUnityLinks receives the refs even when they are null. A null set also drops
			// any pending link job for this bucket.
			bucket.PrepareUnityLinks(result.unityRefs);
			if (result.unityRefs != null)
				NewUnityLinkCreation(bucket.BucketInfo, result.unityRefs);
			else
				postponedUnityLinks.Remove(bucket.BucketInfo);
			Profiler.EndSample();
		}

		private void ApplyMeshResult(StoredResult storedResult, TileBucket bucket)
		{
			TileMeshCache meshCache = Instance.TileMeshCache;
			Profiler.BeginSample("Bucket Update");

            // This path passes null metadata, unlike the public ApplyMeshResult.
            bucket.ResultAvailable(null,storedResult.meshes, storedResult.materials);

			Profiler.EndSample();

            // Each stored mesh's usage count is decremented once the bucket has received it.
            if (storedResult.meshes != null)
            for (int i = 0; i < storedResult.meshes.Length; i++)
            {
                meshCache.DecrementMeshUsage(storedResult.meshes[i]);
            }

            RepaintGameViews();
        }

		/// <summary>
		/// Conditional removes calls outside editor builds, and the editor-only GameView type is
		/// reached through reflection.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private static void RepaintGameViews()
		{
			var gameViewType = Type.GetType("UnityEditor.GameView, UnityEditor");
			gameViewType.GetMethod("RepaintAll").Invoke(null, null);
		}

		private static void Debug_DGS2_1927(AsyncMeshAndMaterialValueType geometry)
		{
			// Collects each submesh index outside [0, VertexCount) without duplicates per submesh
			// and value, while count includes the repeats.
			HashSet<string> debug = new HashSet<string>();
			int count = 0;
			for (int submeshIndex = 0; submeshIndex < geometry.mesh.SubMeshCount; submeshIndex++)
			{
				int indexCount = geometry.mesh.GetIndexCount(submeshIndex);
				for (int i = 0; i < indexCount; i++)
				{
					int index = geometry.mesh.GetIndex(submeshIndex, i);
					if (index < 0 || index >= geometry.mesh.VertexCount)
					{
						count++;
						debug.Add("submesh " + submeshIndex + " - " + index);
					}
				}
			}

			if (count == 0)
				Debug.LogError("DGS2-1927: no indices found that are out of bound");
			else
			{
				Debug.LogError("DGS2-1927: found " + count + " indices out of bound:");
				foreach (var entry in debug)
					Debug.LogError(entry);
			}
		}

		private Mesh FetchPreviousMesh(AsyncMesh[] previousMetaData, Mesh[] previousMeshes, AsyncMesh instance)
		{
			// Returns the mesh paired with instance and clears both slots, so repeated calls with
			// the same instance yield successive matches. It returns null when none are left.
			for (int i = 0; i < previousMetaData.Length; i++)
			{
				if (previousMetaData[i] == instance)
				{
					Mesh previousMesh = previousMeshes[i];
					previousMetaData[i] = null;
					previousMeshes[i] = null;
					return previousMesh;
				}
			}

			return null;
		}

		public void ApplyMeshResult(InstancesMeshAndMaterial[] geometries, TileBucket bucket)
		{
			TileMeshCache meshCache = Instance.TileMeshCache;

			// Two passes: the first sums GetMeshCount to size the arrays, and the second fills
			// them at running offsets. Example: geometries with 2, null and 3 meshes give length
			// 5, written at offsets 0 and 2.
			int length = 0;
			for (int i = 0; i < geometries.Length; i++)
			{
				var geometry = geometries[i];
				if (geometry.mesh != null)
					length += geometries[i].mesh.GetMeshCount();
			}

			Material[][] materials = new Material[length][];
			AsyncMesh[] oldMetaData = null;
			Mesh[] myMeshes = null;
			// Dynamic buckets reuse their current meshes, each found by its AsyncMesh and handed
			// back to UpdateDynamicUnityMesh.
			if (bucket.useDynamicMeshes)
			{
				oldMetaData = bucket.GetCurrentMetaData();
				myMeshes = bucket.GetCurrentMeshes();
			}
			AsyncMesh[] newMetaData = new AsyncMesh[length];
			Mesh[] meshes = new Mesh[length];

			int offset = 0;

		    for (int i = 0; i < geometries.Length; i++)
		    {
		        var geometry = geometries[i];
		        var instancesMesh = geometry.mesh;
		        if (instancesMesh == null)
		            continue;

		        var currentMaterials = GetMaterials(geometry.materials);
		        int meshCount = instancesMesh.GetMeshCount();

		        Mesh[] currentMeshes = new Mesh[meshCount];
		        // Every mesh of one geometry is stored with SingleInstance as its metadata, so the
		        // j-th call picks up the j-th earlier mesh stored for it.
		        for (int j = 0; j < meshCount; j++)
		        {
		            var single = instancesMesh.SingleInstance;
		            var previousMesh = FetchPreviousMesh(oldMetaData, myMeshes, single);
		            currentMeshes[j] = previousMesh;
		        }

		        var name = "TB";
				var retain = true;

				Profiler.BeginSample("Update Unity Mesh");
		        instancesMesh.UpdateDynamicUnityMesh(name, VertexData.Attribute.Uv, retain, ref currentMeshes);
				Profiler.EndSample();

		        for (int j = 0; j < meshCount; j++)
		        {
		            newMetaData[offset + j] = instancesMesh.SingleInstance;
		            meshes[offset + j] = currentMeshes[j];
		            // All meshes from one geometry share the same material array.
		            materials[offset + j] = currentMaterials;
		        }

		        offset += meshCount;
		    }

			Profiler.BeginSample("Bucket Apply");
			// Usage is raised before ResultAvailable and lowered after it, so each mesh holds an
			// extra count in the cache during the call.
			for (int i = 0; i < meshes.Length; i++)
			{
				meshCache.IncrementMeshUsage(meshes[i]);
			}

			bucket.ResultAvailable(newMetaData, meshes, materials);
			for (int i = 0; i < meshes.Length; i++)
			{
				meshCache.DecrementMeshUsage(meshes[i]);
			}
			Profiler.EndSample();
		}

		void NewUnityLinkCreation(TileBucketInfo bucketInfo, UnityRef[] unityRefs)
		{
			Profiler.BeginSample("NewUnityLinkCreation");
			try
			{
				// Starts at progress 0. If not every ref is created, the job is stored for
				// DoPostponedUnityLinks and replaces any earlier job for the bucket.
				var progress = ExecuteUnityLinkCreation(bucketInfo, unityRefs, 0);
				if (progress >= unityRefs.Length)
					postponedUnityLinks.Remove(bucketInfo);
				else
					postponedUnityLinks[bucketInfo] = new UnityLinkJob()
					{
						bucketInfo = bucketInfo,
						refs = unityRefs,
						progress = progress
					};
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		bool DoPostponedUnityLinks()
		{
			Profiler.BeginSample("DoPostponedUnityLinks");
			try
			{
				// Resets the per-update budget and resumes pending jobs; returns true once none
				// remain.
				allowedUnityLinkCreations = MAX_UNITYLINKS_PER_FRAME;

				var enumerator = postponedUnityLinks.GetEnumerator();

				while (enumerator.MoveNext())
				{
					var current = enumerator.Current;

					var bucketInfo = current.Value.bucketInfo;
					var progress = ExecuteUnityLinkCreation(enumerator.Current.Value.bucketInfo, enumerator.Current.Value.refs, enumerator.Current.Value.progress);

					if (progress >= enumerator.Current.Value.refs.Length)
					{
						postponedUnityLinks.Remove(bucketInfo);
						// Removing an entry invalidates the enumerator, so iteration restarts from
						// the beginning.
						enumerator = postponedUnityLinks.GetEnumerator();
					}
					else
					{
						postponedUnityLinks[bucketInfo] = new UnityLinkJob()
						{
							bucketInfo = bucketInfo,
                            refs = enumerator.Current.Value.refs,
							progress = progress
						};

						// Stops at the first unfinished job, so the enumerator is not advanced
						// after the dictionary write above.
						return false;
					}
				}
				return true;
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		int ExecuteUnityLinkCreation(TileBucketInfo bucketInfo, UnityRef[] unityRefs, int progress)
		{
			Profiler.BeginSample("ExecuteUnityLinkCreation");
			try
			{
				TileBucket bucket = GetBucket(bucketInfo);
				// A missing bucket reports every ref as done, so its job is dropped.
				if (bucket == null)
					return unityRefs.Length;

				int createdLinks = bucket.CreateUnityLinks(unityRefs, progress, allowedUnityLinkCreations);
				// Deducted so that later jobs in the same update share what remains of the budget.
				allowedUnityLinkCreations -= createdLinks;
				progress = progress + createdLinks;
				return progress;
			}
			finally
			{
				Profiler.EndSample();
			}
		}

		private TileBucket GetBucket(TileBucketInfo bucketInfo)
		{
			var bucketSystem = bucketInfo.Owner as TileBucketSystem;
			// Only TileBucketSystem owners are handled; any other owner throws.
			if (bucketSystem == null)
				throw new NotImplementedException();

			return bucketSystem.GetOrCreateBucket(bucketInfo.BucketIndex);
		}

		private void DestroyBucketHolder(TileBucketInfo bucketInfo)
		{
			var bucketSystem = bucketInfo.Owner as TileBucketSystem;
			if (bucketSystem == null)
				throw new NotImplementedException();

			// Checked first so that an absent bucket is left untouched.
			if (!bucketSystem.BucketExists(bucketInfo.BucketIndex))
				return;

			bucketSystem.DestroyBucket(bucketInfo.BucketIndex);
		}

		struct UnityLinkJob
		{
			public TileBucketInfo bucketInfo;
			public UnityRef[] refs;
			public int progress;
		}

        /// <summary>
        /// Pending link jobs keyed by bucket, at most one per bucket.
        /// </summary>
        private Dictionary<TileBucketInfo, UnityLinkJob> postponedUnityLinks = new Dictionary<TileBucketInfo, UnityLinkJob>();
        /// <summary>
        /// Set to int.MaxValue, so the budget halts creation only after that many links in one
        /// update.
        /// </summary>
        const int MAX_UNITYLINKS_PER_FRAME = int.MaxValue;
		private int allowedUnityLinkCreations = MAX_UNITYLINKS_PER_FRAME;

        private static BucketBaker instance;

		public static BucketBaker Instance
		{
			get
			{
				// instance is assigned only in OnEvilEnable, so this returns non-null only once
				// that has run.
				if(!Application.isPlaying && instance == null) {
					// in edit mode, someone might want to get a material before its dungeon was initialized
					DungeonInitializer dungeonInit = FindObjectOfType<DungeonInitializer>();
					if( dungeonInit != null ) {
						dungeonInit.GetOrAddComponent<BucketBaker>();
					}
				}
				return instance;
			}
		}
	}
}
