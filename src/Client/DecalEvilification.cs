/*
 * Swaps a decal set's material for a per-instance clone that is bound to the outside terrain's
 * meta texture and has either the evil or the good layer keyword enabled. On enable, it registers
 * with the dependency initializer, which runs DependencyCheck each frame. Once that check passes,
 * OnDepEnabled clones the material and adjusts the renderer and projector settings. Each update
 * re-clones when the decals' current material is no longer the clone. Dependency disable destroys
 * the clone and, outside play mode, puts the original material back.
 */
using UnityEngine;
using System;
using Biped;
using Edelweiss.DecalSystem;
using Bounds=UnityEngine.Bounds;
using SeltaliaAsync.Evil;
using Vector2 = UnityEngine.Vector2;
using UnityEditor;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class DecalEvilification : EvilBehaviour, IDepInitialized, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		/// <summary>
		/// Holds the material from before cloning, so it can be restored or cloned again. It is
		/// serialized but hidden in the inspector.
		/// </summary>
		[HideInInspector]
		[SerializeField]
		private Material original;
		
		/// <summary>
		/// Exists only at runtime, is not serialized, and is marked DontSave when created.
		/// </summary>
		private Material cloned;
		
		void IDepInitialized.OnDepEnabled()
		{
			var decals = GetComponent<DS_Decals>();
			if(decals != null)
			{
				SetDecalMaterialEvilification(decals);
				ImproveDecals(decals);
			}
		}

		void IDepInitialized.OnDepDisabled()
		{
			if ( cloned != null)
			{
				cloned.DestroyCorrectly();
				cloned = null;

				var decals = GetComponent<DS_Decals>();
				if (decals != null)
				{
					if (!Application.isPlaying)
					{
						decals.CurrentMaterial = original;
					}
				}
			}
		}
		
		public Material OriginalMaterial
		{
			get{return original;}
			// Without a DS_Decals component the value is only stored. Otherwise it becomes the
			// current material and is cloned at once. That cloning also writes the value back into
			// original, provided an outside terrain exists.
			set
			{
				if(original == value)
				{
					return;
				}
				var decals = GetComponent<DS_Decals>();
				if(decals == null)
				{
					original = value;
				}
				else
				{
					decals.CurrentMaterial = value;
					SetDecalMaterialEvilification(decals);
				}
			}
		}
	
		/// <summary>
		/// Returns false while this instance's prefab source is among the objects being dragged.
		/// Otherwise it returns true only when an outside terrain with a meta texture exists.
		/// </summary>
		private bool DependencyCheck ()
		{
			// Properly displaying the texture on the prefab for preview in the editor requires databinding the prefab after stamping on the terrain.
			var prefabRoot = PrefabUtility.FindRootGameObjectWithSameParentPrefab(gameObject);
			var prefab = (GameObject)PrefabUtility.GetPrefabParent(prefabRoot);
			foreach(var o in DragAndDrop.objectReferences)
			{
				if(o == prefab)
				{
					return false;
				}
			}
			var outsideTerrain = EvilTerrain.GetOutsideTerrain();
			return outsideTerrain != null && outsideTerrain.GetMetaTexture() != null;
		}

		/// <summary>
		/// Takes the prefab parent's stored original first, then that parent's current material. If
		/// still none, it uses a child MeshRenderer's shared material, but only when that material
		/// is a saved asset. Returns whether a material ended up set.
		/// </summary>
		[InspectorButton]
		public bool RecoverMaterial ()
		{
			var decals = GetComponent<DS_Decals>();
			var prefabDecals = (DS_Decals)PrefabUtility.GetPrefabParent(decals);
			if(prefabDecals != null)
			{
				var evilification = prefabDecals.GetComponent<DecalEvilification>();
				if (evilification != null && evilification.original != null)
				{
					decals.CurrentMaterial = evilification.original;
				}
				else
				{
					decals.CurrentMaterial = prefabDecals.CurrentMaterial;
				}
			}
			if(decals.CurrentMaterial == null)
			{
				var renderer = decals.GetComponentInChildren<MeshRenderer>();
				if(renderer != null)
				{
					var material = renderer.sharedMaterial;
					if(EditorUtility.IsPersistent(material))
					{
						decals.CurrentMaterial = material;
					}
				}
			}
			return decals.CurrentMaterial != null;
		}
		
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.EachFrame);
		}
		
		protected override void OnEvilDisable ()
		{			
			Globals.OnDepInitUnityDisable(this);
			
			base.OnEvilDisable();
		}

		void IEvilUpdate.EvilUpdate()
		{
			var decals = GetComponent<DS_Decals>();
			// A current material that differs from the clone was set from outside, so it gets
			// cloned afresh.
			if (decals == null || decals.CurrentMaterial == cloned)
			{
				return;
			}
			
			SetDecalMaterialEvilification(decals);
		}
		
		private void ImproveDecals (DS_Decals decals)
		{
			foreach(var renderer in decals.GetComponentsInChildren<MeshRenderer>(true))
			{
				renderer.enabled = true;
			}
			decals.CastShadows = false;
			decals.ReceiveShadows = false;
			decals.CurrentMeshMinimizerMode = MeshMinimizerMode.RemoveDependentChildren;
			foreach(var projector in decals.GetComponentsInChildren<DS_DecalProjector>())
			{
				// Zero or negative offsets are replaced by 0.025, and positive ones are kept.
				if(projector.meshOffset <= 0)
				{
					projector.meshOffset = 0.025f;
				}
				projector.affectMeshes = false;
				projector.affectTerrains = true;
				projector.useTerrainDensity = true;
			}
			PrefabUtility.DisconnectPrefabInstance(gameObject);
		}
		
		private void SetDecalMaterialEvilification (DS_Decals decals)
		{
			// Order matters: the stored original is tried first, then RecoverMaterial. A null or
			// already-cloned material ends the call, as does a missing terrain; in those cases
			// original is left unchanged.
			if(decals.CurrentMaterial == null && original != null)
			{
				decals.CurrentMaterial = original;
			}
			if(decals.CurrentMaterial == null)
			{
				RecoverMaterial();
			}			
			var material = decals.CurrentMaterial;
			if(material == cloned || material == null)
			{
				return;
			}
			var terrain = EvilTerrain.GetOutsideTerrain();
			if(terrain == null)
			{
				return;
			}
			original = material;
			cloned = CreateEvilificatableMaterial(material, terrain);
			cloned.SetHideFlags(GoodHideFlags.DontSave);
			decals.CurrentMaterial = cloned;
		}
		
		private Material CreateEvilificatableMaterial (Material material, OutsideTerrain terrain)
		{
			var instance = material.Clone();
			// A clone name ending in _evil, in any letter case, enables LAYER_EVIL. Every other
			// name enables LAYER_GOOD.
			if(instance.name.EndsWith("_evil", StringComparison.InvariantCultureIgnoreCase))
			{
				instance.EnableKeyword("LAYER_EVIL");
			}
			else
			{
				instance.EnableKeyword("LAYER_GOOD");
			}
			terrain.BindMetaTexture(instance);
			return instance;
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	
	}
}
