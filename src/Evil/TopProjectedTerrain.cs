/*
 * Replaces a renderer's material with terrain-blending projection materials built from the scene's
 * OutsideTerrain, in edit mode as well as at runtime. Enabling registers with the dependency
 * initializer, which calls OnDepEnabled once an OutsideTerrain exists and any MaterialConfig is
 * dep-enabled. That call sets the terrain layer, finds the shaders and calls Activate, which
 * builds two materials from the original material and the terrain splats, assigns them through
 * MaterialConfig, and then has SetParams push direction, size and angles. Deactivate puts the
 * original material back, and a scene save deactivates and drops the generated materials before
 * saving, then reactivates afterwards. isActive and wasEnabled gate SetParams, OnValidate and the
 * gizmo check.
 */
namespace Seltalia.Evil {
using System;
using Client;
using UnityEngine;

[ExecuteInEditMode]
public class TopProjectedTerrain : EvilBehaviour, IDepInitialized
{
	public enum ProjectionMode
	{
		Top,
		Side
	}

	/// <summary>
	/// This holds the threeSidedProjection value used by the last Activate, so SetParams can detect
	/// an inspector change and rebuild.
	/// </summary>
	[SerializeField, HideInInspector]
	bool threeSidedProjectionApplied;

	public ProjectionMode mode;
	[Range(0f, 180f)]
	public float maxAngle = 30.0f;
	[Range(0f, 180f)]
	public float fadeAngle = 15.0f;
	public bool threeSidedProjection = true;

	/// <summary>
	/// SetParams stores the reciprocals of both sizes, so the range keeps them at 1/8 or more and
	/// never zero.
	/// </summary>
	[Range(1.0f/8f, 30f)]
	public float sizeHProjection = 4.0f;
	[Range(1.0f/8f, 30f)]
	public float sizeVProjection = 4.0f;

	/// <summary>
	/// The direction may have any length; SetParams normalizes it and falls back to up when it is
	/// near zero.
	/// </summary>
	[SerializeField] private Vector3 direction = new Vector3(0f, 1f, 0f);

	public Vector3 Direction
	{
		get { return direction; }
		set
		{
			// The setter pushes the new direction to the material immediately, but only while the
			// component is active and enabled.
			direction = value;
			SetParams();
		}
	}

	[HideInInspector][SerializeField] private bool isActive;
	[SerializeField, HideInInspector]
	private Material[] projectionMaterials;
	[SerializeField, HideInInspector] private Material originalMaterial;

	protected override void EvilDestroy()
	{
		DestroyMaterials(projectionMaterials);
		projectionMaterials = null;

		base.EvilDestroy();
	}
	
	private OutsideTerrain outsideTerrain = null;

	bool wasActive = false;
	/// <summary>
	/// Because it is not serialized, this stays false after a reload until OnDepEnabled runs again.
	/// </summary>
	[NonSerialized] bool wasEnabled;

	void IDepInitialized.OnDepEnabled()
	{
		materialConfig = gameObject.GetOrAddComponent<MaterialConfig>();
		var renderer = materialConfig.TargetRenderer;
		if (renderer != null)
		{
			// Renderers on layer 17 move to DeferredTerrain_Floor, and all others move to
			// DeferredTerrain.
			if (renderer.gameObject.layer == 17)
				renderer.gameObject.SetLayer(ConstantsClient.Layers.DeferredTerrain_Floor);
			else
				renderer.gameObject.SetLayer(ConstantsClient.Layers.DeferredTerrain);
		}

		wasEnabled = true;

		// The shaders are held in static fields and looked up only while they are still null.
		if (basePassShader == null)
			basePassShader = Shader.Find ("Seltalia/Engine/Outside/TopProjected/ThreeSidedEvilificatable");
		if (firstPassShader == null)
			firstPassShader = Shader.Find ("Seltalia/Engine/Outside/TopProjected/PrePropsFirst");

		if (projectionMaterials != null && (projectionMaterials.Length == 0 || projectionMaterials[0] == null))
		{
			// reset materials, they're probably corrupted
			projectionMaterials = null;
		}
		
		// Any previous materials are destroyed here, so Activate always generates fresh ones on
		// enable.
		DestroyMaterials(projectionMaterials);
		projectionMaterials = null;
		
		Activate();

		// These subscriptions are paired with the removals in OnDepDisabled, which prevents
		// duplicate handlers across enable cycles.
		EditorSaveEvents.OnBeforeSceneSave += OnBeforeSceneSave;
		EditorSaveEvents.OnAfterSceneSave += OnAfterSceneSave;
	}

	void IDepInitialized.OnDepDisabled()
	{
		wasEnabled = false;

		EditorSaveEvents.OnBeforeSceneSave -= OnBeforeSceneSave;
		EditorSaveEvents.OnAfterSceneSave -= OnAfterSceneSave;

		Deactivate();
	}

	/// <summary>
	/// The check passes only when some OutsideTerrain exists and this object's MaterialConfig is
	/// either absent or already dep-enabled.
	/// </summary>
	bool DependencyCheck()
	{
		bool hasOutsideTerrain = false;
		foreach (var terrain in EvilTerrain.EvilTerrains)
		{
			if (terrain is OutsideTerrain)
			{
				hasOutsideTerrain = true;
				break;
			}
		}

		if (!hasOutsideTerrain)
			return false;

		MaterialConfig materialConfig = GetComponent<MaterialConfig>();
		if (materialConfig == null)
			return true; // sure :3

		return materialConfig.WasDepEnabled;
	}

	protected override void OnEvilEnable()
	{
		base.OnEvilEnable();

		// Initialization is retried when a terrain is created and on every frame until
		// DependencyCheck passes.
		Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.TerrainCreated, DepInitializer.DepEvent.EachFrame);
	}

	protected override void OnEvilDisable()
	{
		Globals.OnDepInitUnityDisable(this);

		base.OnEvilDisable();
	}

	void OnValidate()
	{
		if (!this.isActive || !wasEnabled)
			return;
		
		SetParams();
	}
	
	void OnDrawGizmosSelected()
	{
		if (!this.isActive || !wasEnabled)
			return;
		
		// Assets that are not scene instances, such as prefabs on disk, are skipped.
		if (UnityEditor.EditorUtility.IsPersistent(this))
			return;

		var evilTerrain = EvilTerrain.GetOutsideTerrain();
		if (!(evilTerrain is OutsideTerrain))
			LoggingBase<UnityEngine.Object>.Warn(this, "You cannot place a TopProjectedTerrain prop " + (evilTerrain != null ? "in a " + evilTerrain.GetType() : "outside any OutsideTerrain") + " terrain");
		
		// update outside terrain incase user moved left or right
		if (evilTerrain != outsideTerrain)
		{
			// A FullReinit rebinds the materials to the newly found terrain.
			FullReinit();
		}
	}

	void OnBeforeSceneSave()
	{
		// The state is remembered so that OnAfterSceneSave can restore it, and the generated
		// materials are destroyed so they are not written into the scene.
		wasActive = this.isActive;
		if (this.isActive)
			Deactivate();

		DestroyMaterials(projectionMaterials);
		projectionMaterials = null;
	}
	
	void OnAfterSceneSave()
	{
		if (wasActive)
			Activate();
	}

	void SetParams()
	{
		if (!this.isActive || !wasEnabled)
			return;

		if (materialConfig == null)
			return;

		// Toggling threeSidedProjection changes which material sits in slot 0, so the materials
		// are rebuilt rather than just updated.
		if (threeSidedProjectionApplied != threeSidedProjection) 
		{
			// reconstruct render cmd (this check could happen
			// in OnValidate() to avoid this if(), but this is a
			// rare case (only needed when this flag has been
			// changed in editor mode) and avoids coding complexity
			Deactivate();
			Activate();
			return;
		}

		Vector3 p = direction;
		// A squared length below 0.0001 means a length below 0.01.
		if (p.sqrMagnitude < 0.0001f)
			p = Vector3.up;
		else
			p.Normalize();

		// The mode is packed into w, with 1 for Top and 0 for Side.
		float mode = this.mode == ProjectionMode.Top ? 1f : 0f;

		// Sizes are sent as reciprocals and angles as radians, since 0.0174532924 is π/180; the
		// defaults give (0.25, 0.25, 0.5236, 0.2618).
		materialConfig.SetVector (MaterialProperties.size_StartAngle_EndAngle, new Vector4(1f / sizeHProjection, 1f / sizeVProjection, maxAngle * 0.0174532924f, fadeAngle * 0.0174532924f));
		materialConfig.SetVector (MaterialProperties.direction, new Vector4 (p.x, p.y, p.z, mode));
	}

	[ContextMenu("FullReinit")]
	public void FullReinit()
	{
		// FullReinit does nothing unless the component is enabled and already active.
		if (!this.enabled || !isActive)
			return;

		Deactivate();
		DestroyMaterials(projectionMaterials);
		projectionMaterials = null;

		MaterialConfig materialConfig = GetComponent<MaterialConfig>();
		var r = materialConfig.TargetRenderer;
		if (r != null && r.sharedMaterial == null)
		{
			// This is important. Since we are changing the material of this
			// object just in editor, in prefab mode, this if() will prevent
			// editor returning the old material that was applied instead of
			// this prefab instance.
			
			UnityEditor.PrefabUtility.ResetToPrefabState(r);
		}

		Activate();
	}

	private MaterialConfig materialConfig;

	static Shader basePassShader;
	static Shader firstPassShader;

	void Activate()
	{
		// Never activate in a prefab
		if (UnityEditor.EditorUtility.IsPersistent(this))
			return;

		materialConfig = gameObject.GetOrAddComponent<MaterialConfig>();
		materialConfig.UseRendererMaterials = false;

		// Deactivate first restores the original material when active, so AssignedMaterials[0]
		// read below is the original and not a leftover projection material.
		Deactivate();
		
		EvilTerrain evilTerrain = EvilTerrain.GetOutsideTerrain();
		outsideTerrain = evilTerrain as OutsideTerrain;

		// Without an OutsideTerrain the component stays inactive and keeps its current materials.
		if (outsideTerrain == null)
		{
			Debug.Log("TopProjectedTerrain not found OutsideTerrain");
			return;
		}

		isActive = true;
		threeSidedProjectionApplied = threeSidedProjection;

		// The first assigned material is treated as the original, to be copied from and restored
		// later.
		if (materialConfig.AssignedMaterials != null && materialConfig.AssignedMaterials.Length > 0)
			originalMaterial = materialConfig.AssignedMaterials[0];

		if (projectionMaterials == null || projectionMaterials.Length == 0)
			projectionMaterials = GetObjectBlendMaterials (maxAngle, fadeAngle);

		FillObjectBlendParameters(projectionMaterials);
		materialConfig.AssignedMaterials = projectionMaterials;

		// Without three-sided projection, slot 0 goes back to the original material and only the
		// first-pass material remains from the projection set.
		if (!threeSidedProjection)
		{
			Material[] rendererMaterials = materialConfig.AssignedMaterials;
			rendererMaterials[0] = originalMaterial;
			materialConfig.AssignedMaterials = rendererMaterials;
		}

		SetParams();
	}

	void FillObjectBlendParameters(Material[] materials)
	{
		for (int i = 0; i < materials.Length; ++i)
		{
			// Pass is max(0, i-1), so materials 0 and 1 both get pass 0, meaning splats 0 to 3 and
			// alphamap 0.
			int indexMax = Math.Max (0, i - 1);
			FillObjectBlendMaterials(materials[i], outsideTerrain, indexMax);
		}
	}

	void Deactivate()
	{
		if (!this || UnityEditor.EditorUtility.IsPersistent(this))
			return;

		if (!isActive)
			return;

		isActive = false;

		if (originalMaterial != null && materialConfig != null)
			materialConfig.AssignedMaterials = new [] { originalMaterial };
	}
	
	public Material[] GetObjectBlendMaterials(float maxAngleDegree, float fadeAngleDegree)
	{
		Material[] materials = null;

		// Slot 0 is the base pass, with colours, shininess and textures copied from the original,
		// and slot 1 is the first pass with shader defaults.
		const int num = 2;
		materials = new Material[num];
		for (int i = 0; i < num; ++i)
		{
			int indexMax = Math.Max (0, i - 1);

			// create objects
			if (i == 0)
			{
				materials[i] = new Material (basePassShader);
				if (originalMaterial != null)
				{
					if (originalMaterial.HasProperty (MaterialProperties.color.nameId))
						materials[i].SetColor (MaterialProperties.color.nameId, originalMaterial.GetColor (MaterialProperties.color.nameId));
					if (originalMaterial.HasProperty (MaterialProperties.specColor.nameId))
						materials[i].SetColor (MaterialProperties.specColor.nameId, originalMaterial.GetColor (MaterialProperties.specColor.nameId));
					if (originalMaterial.HasProperty (MaterialProperties.shininess.nameId))
						materials[i].SetFloat (MaterialProperties.shininess.nameId, originalMaterial.GetFloat (MaterialProperties.shininess.nameId));

					if (originalMaterial.HasProperty (MaterialProperties.mainTex.nameId))
						CopyTextureInfo (originalMaterial, materials[i], MaterialProperties.mainTex, MaterialProperties.mainTex);
					if (originalMaterial.HasProperty (MaterialProperties.bumpMap.nameId))
						CopyTextureInfo (originalMaterial, materials[i], MaterialProperties.bumpMap, MaterialProperties.bumpMap);

					// Each blend texture is copied from the original's blend slot, or from its
					// main or bump texture if that slot is empty.
					if (originalMaterial.HasProperty (MaterialProperties.mainTex_Blend.nameId))
						CopyTextureInfo (originalMaterial, materials[i], MaterialProperties.mainTex_Blend, MaterialProperties.mainTex);
					if (originalMaterial.HasProperty (MaterialProperties.bumpMap_Blend.nameId))
						CopyTextureInfo (originalMaterial, materials[i], MaterialProperties.bumpMap_Blend, MaterialProperties.bumpMap);
				}
			}
			else if (i == 1)
			{
				materials[i] = new Material (firstPassShader);
			}

			// The generated materials are hidden and not saved, so they live only until
			// DestroyMaterials releases them.
			materials[i].SetHideFlags(GoodHideFlags.HideAndDontSave);
		}

		var pos = outsideTerrain.TerrainPosition;
		var size = outsideTerrain.TerrainSize;
		// The terrain origin XZ and the reciprocal size are set on MaterialConfig, not on the
		// materials. For example, a terrain at (100,0,200) with size 500×1000 gives (100, 200,
		// 0.002, 0.001).
		materialConfig.SetVector (MaterialProperties.terrainTransform, new Vector4 (pos.X, pos.Z, 1f / size.X, 1f / size.Z));

		return materials;
	}

	public void DestroyMaterials(Material[] materials)
	{
		if (materials == null)
			return;

		// DestroyImmediate is used because Destroy is not allowed in edit mode.
		for (int i = 0; i < materials.Length; ++i)
			DestroyImmediate (materials [i]);
	}

	void FillObjectBlendMaterials(Material m, OutsideTerrain outsideTerrain, int pass)
	{
		var size = outsideTerrain.TerrainSize.ToVector2();

		{
			outsideTerrain.BindMetaTexture(m, useTrue_toRemove_setOffset: false, alphaMaps: outsideTerrain.PropAlphaMapData);

			m.SetTexture(MaterialProperties.control.nameId, outsideTerrain.PropAlphaMapData.GetAlphamapTexture(pass));
			for (int i = 0; i < 4; ++i)
			{
				// Each pass covers four splat layers, so pass 0 takes layers 0 to 3 and pass 1
				// takes layers 4 to 7. Missing layers are skipped and leave their slots unchanged.
				int index = pass*4+i;
				if (index >= outsideTerrain.SplatPrototypes.Length)
					continue;

				var	texture = outsideTerrain.SplatPrototypes[index].texture;
				var offset = outsideTerrain.SplatPrototypes[index].tileOffset;
				var scale = outsideTerrain.SplatPrototypes[index].tileSize;

				// For example, a 500-unit terrain with a 10-unit tile gives a scale of 50 repeats
				// across the terrain.
				scale = Vector2Extensions.CmpDivide2(size, scale); // reversed

				var property = MaterialProperties.splats[i];
				m.SetTexture (property.nameId, texture);
				m.SetTextureOffset (property.name, offset);
				m.SetTextureScale (property.name, scale);
			}
		}
	}

	void CopyTextureInfo(Material from, Material to, MaterialProperty property, MaterialProperty fallback)
	{
		var tex = from.GetTexture (property.nameId);
		// The fallback is tried with itself as its own fallback, so the recursion goes at most one
		// level deep and may end up copying a null texture.
		if (tex == null && property.nameId != fallback.nameId)
		{
			CopyTextureInfo (from, to, fallback, fallback);
			return;
		}

		to.SetTexture (property.nameId, tex);
		to.SetTextureOffset (property.name, from.GetTextureOffset (property.name));
		to.SetTextureScale (property.name, from.GetTextureScale (property.name));
	}
}
}
