/*
 * Applies baked results to one terrain bucket. A collision result becomes the bucket's
 * MeshCollider mesh. A mesh result is spread over the bucket's own GameObject plus extra child
 * containers, and the usage counts in the shared TileMeshCache are kept in step. The bucket also
 * places pooled copies of referenced scene objects under a "Links" container, and holds the older
 * links as "Links Previous" until the new batch reaches the end of its refs. TileBucketSystem
 * creates buckets lazily through its subclasses, swaps player-colored materials into incoming
 * results and destroys buckets and cloned materials in Cleanup. Init must run before any result
 * arrives, because ResultAvailable reads bucketInfo.Owner.
 */
using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil; using MeshBaking = SeltaliaAsync.Evil.MeshBaking;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;
using Seltalia.Evil;

#pragma warning disable 1591

namespace Seltalia.Client
{
	public class TileBucket : MonoBehaviour
	{
		TileBucketSystem bucketSystem;
		public TileBucketSystem BucketSystem { get { return bucketSystem; } }
		TileBucketInfo bucketInfo;
		public TileBucketInfo BucketInfo { get { return bucketInfo; } }
		/// <summary>
		/// Incremented on every ResultAvailable call, including the all-null call made by Clear.
		/// </summary>
		public int ResultAvailableCounter { get; private set; }
		[NonSerialized] //Revert of serialization can cause problems don't do for now. Can also drain a lot of performance for each compilation.
		bool initialized = false;

		/// <summary>
		/// Link objects from earlier results that are still shown; each PrepareUnityLinks merges
		/// the current container into this one.
		/// </summary>
		GameObject unityLinkContainerPrevious;
		GameObject unityLinkContainer;

		/// <summary>
		/// Index 0 is always this bucket's own GameObject; higher entries are "AdditionalMesh"
		/// children created on demand by GetEmptyMeshContainers.
		/// </summary>
		GameObject[] meshContainers;
		public bool useDynamicMeshes = false;

		MeshBaking.AsyncMesh[] currentMetaData;
		public MeshBaking.AsyncMesh[] GetCurrentMetaData() { return currentMetaData; }

		Mesh[] currentMeshes;
		public Mesh[] GetCurrentMeshes() { return currentMeshes; }

		/// <summary>
		/// DeInit runs first so the mesh result and links are cleared and the scene GUI handler is
		/// removed before the mesh array is shrunk.
		/// </summary>
		void OnDestroy()
		{
			DeInit();
			MeshExtensions.ResizeMeshArray(ref currentMeshes, 0);
		}
		/// <summary>
		/// A second call is ignored, so a bucket stays tied to the system and index of its first
		/// Init; the scene GUI subscription made here is removed in DeInit.
		/// </summary>
		public void Init(TileBucketSystem bucketSystem, int bucketIndex)
		{
			if (initialized) return;
			initialized = true;

			this.bucketSystem = bucketSystem;
			this.bucketInfo = bucketSystem.GetBucketInfo(bucketIndex);

			UpdateBucketBounds();

			UpdateAlwaysCaller.onSceneGUIDelegate += OnSceneGUI;
		}
		public void DeInit()
		{
			if (!initialized) return;
			initialized = false;

			Clear();

			UpdateAlwaysCaller.onSceneGUIDelegate -= OnSceneGUI;
		}
		/// <summary>
		/// Passing nulls empties the bucket. For collision data the collider gets a null mesh. For
		/// mesh data the nulls become one null mesh on the own GameObject, extra containers are
		/// destroyed, and PrepareUnityLinks(null) releases every link object.
		/// </summary>
		public void Clear()
		{
			ResultAvailable(null, null, null);
			PrepareUnityLinks(null);
		}

		/// <summary>
		/// Only for mesh data, and only when the bucket's own filter holds a mesh; the world-space
		/// bounds come from this GameObject's renderer alone, not from the additional containers.
		/// </summary>
		public void UpdateBucketBounds()
		{
			if (bucketInfo.Owner.DataType != AsyncTileBucketSystem.DataTypes.Mesh) return;

			MeshFilter mf = GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null)
			{
				MeshRenderer mr = (MeshRenderer)GetComponent<Renderer>();
				bucketInfo.RenderBounds = mr.bounds;
			}
		}
		/// <summary>
		/// Packs the type above two low bits that hold the quarter, e.g. type 3, quarter 1 gives (3
		/// &lt;&lt; 2) + 1 = 13; quarter must stay in 0..3 or it spills into the type bits.
		/// </summary>
		int CompressVisualInfo(int quarter, SubTileTypes type)
		{
			int compressedVisualInfo;
			compressedVisualInfo = ((int)type << 2) + quarter;
			return compressedVisualInfo;
		}

		/// <summary>
		/// Detaches each container's mesh and decrements its cache usage, balancing the increment
		/// in SetMeshes; without a BucketBaker instance meshes are detached with no count change.
		/// </summary>
		void FreeMeshObjects()
		{
			for (int containerIdx = 0; containerIdx < meshContainers.Length; containerIdx++)
			{
				MeshFilter mf = meshContainers[containerIdx].GetComponent<MeshFilter>();
				Mesh mesh = mf.sharedMesh;
				mf.sharedMesh = null;
				if (BucketBaker.Instance != null)
				{
					BucketBaker.Instance.TileMeshCache.DecrementMeshUsage(mesh);
				}
			}
		}

		/// <summary>
		/// Stores the caller's arrays as given, so currentMeshes stays null on Clear even though
		/// MeshResultAvailable replaces a null array; collision uses only the first mesh, and any
		/// other data type throws.
		/// </summary>
		public void ResultAvailable(MeshBaking.AsyncMesh[] metaData, Mesh[] allMeshes, Material[][] allMaterials)
		{
			ResultAvailableCounter++;

			currentMetaData = metaData;
			currentMeshes = allMeshes;

			switch (bucketInfo.Owner.DataType)
			{
				case AsyncTileBucketSystem.DataTypes.Collision:
				CollisionResultAvailable((allMeshes == null || allMeshes.Length <= 0) ? null : allMeshes[0]);
				break;
				case AsyncTileBucketSystem.DataTypes.Mesh:
				MeshResultAvailable(allMeshes, allMaterials);
				break;
				default:
				throw new NotImplementedException("Unknown bucket system data type " + bucketInfo.Owner.DataType.ToString());
			}

			UpdateBucketBounds();
		}

		/// <summary>
		/// The current container moves into the previous one. With no refs the merged links are
		/// released at once; otherwise a fresh empty container is made, and CreateUnityLinks fills
		/// it while removing matching old objects.
		/// </summary>
		public void PrepareUnityLinks(MeshBaking.UnityRef[] unityRefs)
		{
			PushPreviousUnityLinkContainer(unityLinkContainer);

			if (unityRefs == null || unityRefs.Length == 0)
			{
				DestroyPreviousUnityLinkContainer();
				return;
			}

			unityLinkContainer = new GameObject("Links");
			unityLinkContainer.SetHideFlags(GoodHideFlags.DontSave);
			unityLinkContainer.transform.position = transform.position;
			unityLinkContainer.transform.rotation = transform.rotation;
			unityLinkContainer.transform.parent = transform;
		}

		/// <summary>
		/// Children of two are moved into one and two is destroyed; the loop runs backwards because
		/// each reparent removes a child from two and shifts the remaining indices.
		/// </summary>
		GameObject MergeUnityLinkContainers(GameObject one, GameObject two)
		{
			if (one == null)
			{
				return two;
			}

			if (two == null)
			{
				return one;
			}

			for (int i = two.transform.childCount - 1; i >= 0; i--)
			{
				two.transform.GetChild(i).parent = one.transform;
			}

			two.DestroyCorrectly();
			return one;
		}

		/// <summary>
		/// The merge keeps go as the survivor, so the current container itself becomes "Links
		/// Previous" and absorbs the older links.
		/// </summary>
		void PushPreviousUnityLinkContainer(GameObject go)
		{
			unityLinkContainerPrevious = MergeUnityLinkContainers(go, unityLinkContainerPrevious);

			if (unityLinkContainerPrevious != null)
			{
				unityLinkContainerPrevious.name = "Links Previous";
			}
		}

		/// <summary>
		/// Children are released to the effect pool detached and without fadeout, walking backwards
		/// since detaching shortens the child list, then the container is destroyed.
		/// </summary>
		void DestroyPreviousUnityLinkContainer()
		{
			if (unityLinkContainerPrevious == null)
			{
				return;
			}
			var tr = unityLinkContainerPrevious.transform;
			var count = tr.childCount;
			for (int i = count - 1; i >= 0; i--)
			{
				var go = tr.GetChild(i).gameObject;
				Globals.ReleaseEffect(go, EffectPool.ReleaseOptions.NoFadeout | EffectPool.ReleaseOptions.Detach);
			}
			unityLinkContainerPrevious.DestroyCorrectly();
		}

		/// <summary>
		/// Handles the batch [start, start + count) clamped to the array, e.g. start 8, count 10,
		/// length 12 handles 4 refs, returns 4 and, having reached the end, destroys the previous
		/// links. Missing targets still count as processed. Without a container the whole count is
		/// reported as processed.
		/// </summary>
		public int CreateUnityLinks(MeshBaking.UnityRef[] unityRefs, int start, int count)
		{
			if (unityLinkContainer == null)
			{
				Debug.LogError("UnityRef postponing error. Probably an outdated job.");
				return count;
			}
			
			int max = Mathf.Min(start + count, unityRefs.Length);
			int processed = 0;
			for (int i = start; i < max; i++)
			{
				var r = unityRefs[i];
				GameObject target = BucketBaker.Instance.GetUnityRef(r.unityId);
				if (target == null)
				{
					processed++;
					continue;
				}
				// The target's own transform is rotated by the ref orientation and scaled through
				// CmpMultiply before the ref position is added, so the prefab's offset follows the
				// placement.
				Vector3 pos = r.position + r.scale.CmpMultiply(r.orientation * target.transform.position);
				Quaternion ori = r.orientation * target.transform.rotation;
				Vector3 scale = r.scale.CmpMultiply(target.transform.localScale);
				var go = Globals.EffectPool.Claim(target, EffectPool.Placement.AttachedLS(unityLinkContainer.transform, pos, ori));
				go.SetHideFlagsRecursive(GoodHideFlags.DontSave);
				go.transform.localScale = scale;
				// Uses the placed object's world pose to drop one old link at the same spot, so
				// old and new copies do not overlap.
				RemoveAtFromPrevious(go.transform.position, go.transform.rotation);
				processed++;
			}
			if (max == unityRefs.Length)
			{
				DestroyPreviousUnityLinkContainer();
			}
			return processed;
		}

		/// <summary>
		/// Releases only the first match; the break also avoids walking a child list that the
		/// detach has just shortened.
		/// </summary>
		void RemoveAtFromPrevious(Vector3 position, Quaternion orientation)
		{
			if (unityLinkContainerPrevious == null)
			{
				return;
			}
			for (int i = 0; i < unityLinkContainerPrevious.transform.childCount; i++)
			{
				var go = unityLinkContainerPrevious.transform.GetChild(i).gameObject;
				if (!go.transform.position.NearlyEqual(position))
				{
					continue;
				}
				if (!go.transform.rotation.NearlyEqual(orientation))
				{
					continue;
				}
				Globals.ReleaseEffect(go, EffectPool.ReleaseOptions.NoFadeout | EffectPool.ReleaseOptions.Detach);
				break;
			}
		}

		/// <summary>
		/// The Unity null check drops results that arrive after the bucket was destroyed. The
		/// system callback may replace both arrays by ref, and a false return discards the result.
		/// Array.Resize pads materials with nulls or trims them to the mesh count.
		/// </summary>
		void MeshResultAvailable(Mesh[] allMeshes, Material[][] allMaterials)
		{
			if (this == null)
			{
				return;
			}

			if (!((ITileBucketSystemBucketCallbacks)bucketSystem).OnBucketMeshResultAvailable(ref allMeshes, ref allMaterials))
			{
				return;
			}

			if (allMeshes == null)
			{
				allMeshes = new Mesh[1];
			}
			
			Array.Resize(ref allMaterials, allMeshes.Length);

			SetMeshes(allMeshes, allMaterials);
		}

		/// <summary>
		/// Detaches all current meshes first, then shrinks or grows the list. Index 0 is never
		/// destroyed, e.g. 3 containers with count 1 destroy indices 1 and 2, and 2 containers with
		/// count 4 add two children. With count 0 an empty array is returned and the list is left
		/// as is.
		/// </summary>
		GameObject[] GetEmptyMeshContainers(int count)
		{
			if (meshContainers == null)
			{
				meshContainers = new GameObject[1];
				meshContainers[0] = gameObject;
			}

			FreeMeshObjects();

			if (count == 0)
			{
				return new GameObject[0];
			}

			for (int i = Math.Max(1, count); i < meshContainers.Length; i++)
			{
				meshContainers[i].DestroyCorrectly();
			}

			int startCapacity = meshContainers.Length;
			Array.Resize(ref meshContainers, count);

			while (startCapacity < count)
			{
				GameObject go = new GameObject("AdditionalMesh", typeof(MeshFilter), typeof(MeshRenderer));
				go.transform.position = transform.position;
				go.transform.rotation = transform.rotation;
				go.transform.parent = transform;
				go.SetHideFlagsRecursive(GoodHideFlags.DontSave);
				meshContainers[startCapacity++] = go;
			}

			return meshContainers;
		}

		/// <summary>
		/// Unsubscribes itself once the bucket is destroyed; while the bucket is selected in the
		/// editor, selection moves to the Unity Terrain of the EvilTerrain containing the bucket's
		/// position.
		/// </summary>
		public void OnSceneGUI(SceneView sceneView)
		{
			if (!this)
			{
				// unregister in case the bucket has been destroyed
				UpdateAlwaysCaller.onSceneGUIDelegate -= OnSceneGUI;
				return;
			}

			if (Selection.activeGameObject == gameObject)
			{
				EvilTerrain terrain = EvilTerrain.GetTerrainContaining(transform.position.ToPos());
				if (terrain == null) return;

				Terrain unityTerrain = terrain.GetComponent<Terrain>();
				if (unityTerrain == null) return;

				Selection.activeGameObject = unityTerrain.gameObject;
			}
		}

		/// <summary>
		/// The local array shadows the field but is the same list when count is above zero; each
		/// mesh's usage is incremented before it is assigned, and a null material set becomes an
		/// empty one.
		/// </summary>
		void SetMeshes(Mesh[] allMeshes, Material[][] allMaterials)
		{
			TileMeshCache cache = BucketBaker.Instance != null ? BucketBaker.Instance.TileMeshCache : null;

			int count = allMeshes.Length;
			
			GameObject[] meshContainers = GetEmptyMeshContainers(count);
			for (int i = 0; i < count; i++)
			{
				GameObject go = meshContainers[i];
				MeshFilter mf = go.GetComponent<MeshFilter>();
				MeshRenderer mr = (MeshRenderer)go.GetComponent<Renderer>();

				if (cache != null)
				{
					cache.IncrementMeshUsage(allMeshes[i]);
				}
				mf.sharedMesh = allMeshes[i];
				mr.sharedMaterials = allMaterials[i] ?? new Material[0];
			}
		}

		/// <summary>
		/// Incrementing the new mesh before decrementing the old one means reapplying the same mesh
		/// never drops its count to zero in between.
		/// </summary>
		void CollisionResultAvailable(Mesh collisionMesh)
		{
			if (this == null)
			{
				return;
			}

			if (!((ITileBucketSystemBucketCallbacks)bucketSystem).OnBucketCollisionResultAvailable(ref collisionMesh))
			{
				return;
			}

			Profiler.BeginSample("Applying Collision Result");
			MeshCollider mc = (MeshCollider)GetComponent<Collider>();
			if (BucketBaker.Instance != null)
			{
				var oldMesh = mc.sharedMesh;
				var cache = BucketBaker.Instance.TileMeshCache;
				cache.IncrementMeshUsage(collisionMesh);
				cache.DecrementMeshUsage(oldMesh);
			}
			mc.sharedMesh = collisionMesh;
			Profiler.EndSample();
		}
	}

	/// <summary>
	/// The bucket array is sized once from GetBucketCount in the constructor, and its slots are
	/// filled lazily by GetOrCreateBucket.
	/// </summary>
	public abstract class TileBucketSystem : AsyncTileBucketSystem, ITileBucketSystemBucketCallbacks
	{
		[NonSerialized]
		TileBucket[] buckets;

		[NonSerialized]
		protected readonly GameObject bucketHolder;
		[NonSerialized]
		protected readonly EvilTerrain terrain;
		protected abstract TileBucket CreateBucket(int bucketIndex);

		/// <summary>
		/// Maps each source material to its player-colored clone; Cleanup destroys every clone.
		/// </summary>
		Dictionary<Material, Material> playerColorMaterials = new Dictionary<Material, Material>();
		Color playerColor = Color.magenta;

		public TileBucketSystem(ContentTypes type, DataTypes dataType, int bucketSize, EvilTerrain terrain, GameObject bucketHolder, Color playerColor)
			: base(type, dataType, bucketSize, terrain.GetPosition(), terrain.GetSize())
		{
			this.terrain = terrain;
			this.bucketHolder = bucketHolder;
			buckets = new TileBucket[GetBucketCount()];
			this.playerColor = playerColor;
		}

		bool ITileBucketSystemBucketCallbacks.OnBucketCollisionResultAvailable(ref Mesh collisionMesh)
		{
			return true;
		}

		/// <summary>
		/// Swaps materials in place inside the caller's inner arrays and always accepts the result.
		/// </summary>
		bool ITileBucketSystemBucketCallbacks.OnBucketMeshResultAvailable(ref Mesh[] allMeshes, ref Material[][] allMaterials)
		{
			if (allMaterials == null)
			{
				return true;
			}

			for (int i = 0; i < allMaterials.Length; i++)
			{
				var mat = allMaterials[i];
				for (int j = 0; j < mat.Length; j++)
				{
					mat[j] = FilterMaterial(mat[j]);
				}
			}

			return true;
		}

		/// <summary>
		/// Relies on Unity's null comparison, so destroyed terrain or holder objects count as gone.
		/// </summary>
		protected bool OwnerDestroyed()
		{
			return terrain == null || bucketHolder == null;
		}

		public IEnumerable<TileBucket> Buckets
		{
			get
			{
				foreach (TileBucket bucket in buckets)
				{
					if (bucket != null)
					{
						yield return bucket;
					}
				}
			}
		}
		/// <summary>
		/// The existence check means GetOrCreateBucket only fetches here; the bucket is unparented,
		/// deinitialized (returning its meshes to the cache) and destroyed immediately.
		/// </summary>
		public void DestroyBucket(int bucketIndex)
		{
			if (!BucketExists(bucketIndex)) return;

			TileBucket bucket = GetOrCreateBucket(bucketIndex);
			bucket.DeInit();
			bucket.gameObject.transform.parent = null;
			Object.DestroyImmediate(bucket.gameObject);
			
		}

		public bool BucketExists(int bucketIndex)
		{
			return buckets[bucketIndex] != null;
		}
		/// <summary>
		/// Returns null once the owner is destroyed; otherwise the subclass creates the bucket,
		/// which is cached in its slot.
		/// </summary>
		public TileBucket GetOrCreateBucket(int bucketIndex)
		{
			if (OwnerDestroyed())
			{
				return null;
			}

			TileBucket tb = buckets[bucketIndex];

			if (tb == null)
			{
				tb = CreateBucket(bucketIndex);
				buckets[bucketIndex] = tb;
			}

			return tb;
		}

		public void Cleanup()
		{
			if (buckets != null)
			{
				for (int i = 0; i < GetBucketCount(); i++)
				{
					DestroyBucket(i);
				}
			}
			foreach (Material mat in playerColorMaterials.Values)
			{
				Object.DestroyImmediate(mat);
			}
			playerColorMaterials.Clear();
		}

		/// <summary>
		/// Null materials and those without player color pass through; others get one cached clone
		/// per source with playerColor set, not saved with the scene.
		/// </summary>
		Material GetPlayerMaterial(Material material)
		{
			if (material == null || !material.HasPlayerColor())
			{
				return material;
			}

			Material result;
			if (!playerColorMaterials.TryGetValue(material, out result))
			{
				result = material.Clone();
				result.SetHideFlags(GoodHideFlags.DontSave);
				result.SetColor(MaterialProperties.playerColor.nameId, playerColor);
				playerColorMaterials.Add(material, result);
			}

			return result;
		}

		Material FilterMaterial(Material material)
		{
			return GetPlayerMaterial(material);
		}
	}

	public class TileCollisionBucketSystem : TileBucketSystem
	{
		public TileCollisionBucketSystem(int bucketSize, EvilTerrain terrain, GameObject bucketHolder)
			: base(ContentTypes.Tiles, DataTypes.Collision, bucketSize, terrain, bucketHolder, Color.black)
		{
		}
		/// <summary>
		/// Init runs on the clone before it is parented and placed at the bucket origin; collision
		/// buckets use layer 8 and the collision template.
		/// </summary>
		protected override TileBucket CreateBucket(int bucketIndex)
		{
			GameObject go = Object.Instantiate(terrain.collisionBucketTemplate);
			go.SetHideFlags(GoodHideFlags.DontSave);
			go.name = string.Intern("Bucket #" + bucketIndex);
			go.GetComponent<TileBucket>().Init(this, bucketIndex);
			go.layer = 8;
			go.transform.parent = bucketHolder.transform;
			go.transform.localPosition = GetBucketOrigin(bucketIndex);

			return go.GetComponent<TileBucket>();
		}
	}

	public class TileMeshBucketSystem : TileBucketSystem
	{
		public TileMeshBucketSystem(int bucketSize, EvilTerrain terrain, GameObject bucketHolder, Color playerColor)
			: base(ContentTypes.Tiles, DataTypes.Mesh, bucketSize, terrain, bucketHolder, playerColor)
		{
		}
		protected override TileBucket CreateBucket(int bucketIndex)
		{
			GameObject go = Object.Instantiate(terrain.meshBucketTemplate);
			go.SetHideFlags(GoodHideFlags.DontSave);
			go.name = string.Intern("Bucket #" + bucketIndex);
			go.GetComponent<TileBucket>().Init(this, bucketIndex);
			go.layer = 8;
			go.transform.parent = bucketHolder.transform;
			go.transform.localPosition = GetBucketOrigin(bucketIndex);

			return go.GetComponent<TileBucket>();
		}
	}

	public class StaticMeshesBucketSystem : TileBucketSystem
	{
		public StaticMeshesBucketSystem(int bucketSize, EvilTerrain terrain, GameObject bucketHolder, Color playerColor)
			: base(ContentTypes.StaticMeshes, DataTypes.Mesh, bucketSize, terrain, bucketHolder, playerColor)
		{
		}
		protected override TileBucket CreateBucket(int bucketIndex)
		{
			GameObject go = Object.Instantiate(terrain.meshBucketTemplate);
			go.SetHideFlags(GoodHideFlags.DontSave);
			go.name = string.Intern("Bucket #" + bucketIndex);
			go.GetComponent<TileBucket>().Init(this, bucketIndex);
			go.layer = 8;
			go.transform.parent = bucketHolder.transform;
			go.transform.localPosition = GetBucketOrigin(bucketIndex);

			return go.GetComponent<TileBucket>();
		}
	}

	public class TerrainDetailBucketSystem : TileBucketSystem
	{
		public TerrainDetailBucketSystem(int bucketSize, EvilTerrain terrain, GameObject bucketHolder, Color playerColor)
			: base(ContentTypes.TerrainDetail, DataTypes.Mesh, bucketSize, terrain, bucketHolder, playerColor)
		{
		}

		/// <summary>
		/// Unlike the other systems, detail buckets go on the IgnoreRaycast layer and are marked to
		/// use dynamic meshes.
		/// </summary>
		protected override TileBucket CreateBucket(int bucketIndex)
		{
			GameObject go = Object.Instantiate(terrain.meshBucketTemplate);
			go.SetHideFlags(GoodHideFlags.DontSave);
			go.name = string.Intern("Bucket #" + bucketIndex);
			go.GetComponent<TileBucket>().Init(this, bucketIndex);
			go.layer = (int)ConstantsClient.Layers.IgnoreRaycast;
			go.transform.parent = bucketHolder.transform;
			go.transform.localPosition = GetBucketOrigin(bucketIndex);

			TileBucket result = go.GetComponent<TileBucket>();
			result.useDynamicMeshes = true;
			return result;
		}
	}
}
