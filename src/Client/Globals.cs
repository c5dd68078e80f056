using System;
using System.Collections.Generic;
using System.Diagnostics;
using Seltalia.Client;
using Seltalia.Shared;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class Globals : EvilBehaviour, IInitFinalizer
	{
		[NonSerialized]
		private OutsideTerrain.PaintLayer currentPaintLayer;
		/// <summary>
		/// Without an instance, reads return Neutral and writes are dropped.
		/// </summary>
		public static OutsideTerrain.PaintLayer CurrentPaintLayer
		{
			get
			{
				return Instance != null ? Instance.currentPaintLayer : OutsideTerrain.PaintLayer.Neutral;
			}
			set
			{
				if (Instance != null)
				{
					Instance.currentPaintLayer = value;
				}
			}
		}

		private List<TerrainSectors> allTerrainSectors = new List<TerrainSectors>();
		/// <summary>
		/// These accessors dereference Instance directly and throw if no Globals exists; check
		/// HasInstance first where that can happen.
		/// </summary>
		public static List<TerrainSectors> AllTerrainSectors { get { return Instance.allTerrainSectors; } }

		private ClientUpdater updater;
		public static ClientUpdater Updater { get { return Instance.updater; } }

		private MaterialCache materialCache;
		public static MaterialCache MaterialCache { get { return Instance.materialCache; } }

		private CustomInitializer initializer;
		public static CustomInitializer Initializer { get { return Instance.initializer; } }

		private DepInitializer depInitializer;
		public static DepInitializer DepInitializer { get { return Instance.depInitializer; } }

		private GoreManager goreManager;
		public static GoreManager GoreManager { get { return Instance.goreManager; } }

		private EffectPool effectPool;
		public static EffectPool EffectPool	{ get { return Instance.effectPool; } }

		private VisualSceneSettings visualSceneSettings;
		public static VisualSceneSettings VisualSceneSettings { get { return Instance.visualSceneSettings; } }

		private CullingGroupManager cullingGroupManager;
		public static CullingGroupManager CullingGroups { get { return Instance.cullingGroupManager; } }

		private global::SageUpdater sageUpdater;

		[NonSerialized]
		private List<EvilTerrain> evilTerrains = new List<EvilTerrain>();
		public static List<EvilTerrain> EvilTerrains { get { return Instance.evilTerrains; } }

		#region Methods

		void IInitFinalizer.FinalInit()
		{
			initializer.Init();
		}

		public static Globals GetInstance()
		{
			return Instance;
		}

		public static bool HasInstance()
		{
			return Instance != null;
		}

		public static void ReleaseEffect(ref GameObject instance, EffectPool.ReleaseOptions options = EffectPool.ReleaseOptions.Detach)
		{
			if (HasInstance())
			{
				Instance.effectPool._Release(ref instance, options);
			}
			else
			{
				// Without an instance there is no pool, so the effect is destroyed instead of
				// being returned.
				instance.DestroyCorrectly();	
			}
		}

		public static void ReleaseEffect(GameObject instance, EffectPool.ReleaseOptions options = EffectPool.ReleaseOptions.Default)
		{
			if (HasInstance())
			{
				Instance.effectPool._Release(instance, options);
			}
			else
			{
				instance.DestroyCorrectly();	
			}
		}

		public static void OnDepInitUnityDisable(IDepInitialized target)
		{
			// With no hub, the target gets its disable callback at once instead of going through
			// DepInitializer.
			if (!HasInstance())
			{
				target.OnDepDisabled();
			}
			else
			{
				DepInitializer.OnDepInitUnityDisable(target);
			}
		}

		#endregion

		#region Properties

		private Stack<GameObject> popupCache = new Stack<GameObject>();
		public static Stack<GameObject> PopUpCache { get { return Instance.popupCache; } }

		#endregion

		#region Unity Callbacks

		static bool triedGetOnce;
		static Globals _instance;
		/// <summary>
		/// After one failed scene search, later reads return null without searching again, until
		/// EvilAwake sets the instance or EvilDestroy clears the flag.
		/// </summary>
		private static Globals Instance
		{
			get
			{
				if(_instance)
				{
					return _instance;
				}

				if(triedGetOnce)
				{
					return _instance;
				}

				triedGetOnce = true;
				_instance = FindObjectOfType<Globals>();
				return _instance;
			}
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();
			_instance    = this;
			triedGetOnce = true;
		}

		protected override void EvilDestroy()
		{
			// Resetting the flag lets the next lookup search the scene again rather than keep
			// returning a destroyed instance.
			triedGetOnce = false;
			base.EvilDestroy();
		}

		#endregion

		#region Platform Specific

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			UnityEngine.Shader.globalMaximumLOD = 100000;
			// Set again on enable, because in edit mode the component can be enabled without Awake
			// running first.
			_instance = this;

			// GetOrAddComponent keeps this idempotent across repeated enables in edit mode.
			initializer = gameObject.GetOrAddComponent<CustomInitializer>();
			depInitializer = gameObject.GetOrAddComponent<DepInitializer>();
			updater = gameObject.GetOrAddComponent<ClientUpdater>();
			goreManager = gameObject.GetOrAddComponent<GoreManager>();
			effectPool = gameObject.GetOrAddComponent<EffectPool>();
			sageUpdater = gameObject.GetOrAddComponent<global::SageUpdater>();

			DestroyComponent(gameObject.GetComponent<EvilBehaviourUpdater>());
			DestroyComponent(gameObject.GetComponent<EvilBehaviourUpdaterEditMode>());
			// A MaterialCache on this object is removed because the cache is expected as a child
			// feature object, which InitFeature finds or creates below.
			DestroyComponent(gameObject.GetComponent<MaterialCache>());
			gameObject.GetOrAddComponent<CustomInitializerFinalizer>();

			materialCache = InitFeature<MaterialCache>();
			visualSceneSettings = InitFeature<VisualSceneSettings>();
			cullingGroupManager = InitFeature<CullingGroupManager>();
		}

		private void DestroyComponent(UnityEngine.Object o)
		{
			if (o == null)
			{
				return;
			}

			o.DestroyCorrectly();
		}

		private T InitFeature<T>() where T : MonoBehaviour
		{
			var type = typeof(T);
			// An existing child with the type's name is reused. Otherwise one comes from the
			// Resources prefab at "Globals/<TypeName>", or, failing that, an unsaved dummy.
			var globalTransform = transform.FindChild(type.Name);
			// Strays with the same name at the scene root are removed first, so only the child
			// under Globals stays.
			RemoveTopLevelGameObjects(type.Name);
			if (globalTransform == null)
			{
				var path       = string.Format("Globals/{0}", type.Name);
				var globalPref = UnityEngine.Resources.Load<GameObject>(path);

				if (globalPref != null)
				{
#if UNITY_EDITOR
					globalTransform = (PrefabUtility.InstantiatePrefab(globalPref) as GameObject).transform;
#else
					globalTransform = (Instantiate(globalPref) as GameObject).transform;
#endif
				}
				else
				{
					UnityEngine.Debug.LogWarningFormat("Globals: No prefab found at {0} for feature {1}. Creating dummy, changes will not get saved.", path, type.Name);
					globalTransform = new GameObject(type.Name, type).transform;
					globalTransform.gameObject.SetHideFlagsRecursive(GoodHideFlags.DontSave);
				}

				globalTransform.name = type.Name;
				globalTransform.SetParent(transform);

				// Recording the modifications keeps the new parent and name on the prefab instance
				// when the scene is saved.
#if UNITY_EDITOR
				if (PrefabUtility.GetPrefabType(globalTransform.gameObject) == PrefabType.PrefabInstance)
				{
					PrefabUtility.RecordPrefabInstancePropertyModifications(globalTransform.gameObject);
				}
#endif
			}

			// Returns null if the found or loaded object lacks a T component.
			return globalTransform.GetComponent<T>();
		}

		/// <summary>
		/// The call is compiled out of non-editor builds, and it also does nothing in play mode.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void RemoveTopLevelGameObjects(string name)
		{
			if (Application.isPlaying)
			{
				return;
			}

			// Repeats the search from the root after each destroy until no object with this name
			// is left at top level.
			for (var topLevel = GameObject.Find("/" + name); topLevel != null; topLevel = GameObject.Find("/" + name))
			{
				topLevel.DestroyCorrectly();
			}
		}
		#endregion
	}
}
