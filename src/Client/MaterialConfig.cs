/*
 * Applies per-object shader keywords and a material property block to a target Renderer by
 * swapping its materials for keyword variants from Globals.MaterialCache. Setup waits for that
 * cache: OnEvilEnable registers with the dependency initializer, and OnDepEnabled then fills
 * missing lists, links the serialized property lists into the block, assigns materials and pushes
 * the block. assignedMaterials holds the source materials and ownedMaterials the parallel cache
 * variants, which go back to the cache whenever materials are reassigned. Inspector edits go
 * through OnValidate, keyword edits through AssignMaterials, and block changes through
 * ReassignProperties.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEditor;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class MaterialConfig : EvilBehaviour, IDepInitialized
	{
		/// <summary>
		/// Guards against repeated setup and teardown; most paths that touch the renderer check it
		/// first.
		/// </summary>
		public bool WasDepEnabled { get; private set; }

		// Assets and Renderers
		public string Name;
		[SerializeField] private AssetLink targetAssetLink;
		[SerializeField] private Renderer targetRenderer;
		/// <summary>
		/// When true, the renderer's sharedMaterials are the source; when false, assignedMaterials
		/// is the source, with a fallback to the renderer when it is empty.
		/// </summary>
		[SerializeField] private bool useRendererMaterials = true;
		[SerializeField] private string[] keywords;

		// MaterialPropertyBlock
		[NonSerialized] private MyMaterialPropertyBlock properties;

		[SerializeField] private List<MyMaterialPropertyBlock.ColorProperty>   	propColors;
		[SerializeField] private List<MyMaterialPropertyBlock.FloatProperty>   	propFloats;
		[SerializeField] private List<MyMaterialPropertyBlock.Matrix4x4Property> propMatrices;
		[SerializeField] private List<MyMaterialPropertyBlock.Vector4Property> 	propVectors;
		[SerializeField] private List<MyMaterialPropertyBlock.TextureProperty> 	propTextures;

		[SerializeField] private Material[] assignedMaterials;

		/// <summary>
		/// Has the same length as assignedMaterials after AssignMaterials. A null entry means the
		/// assigned material already has the wanted keywords and is used unchanged.
		/// </summary>
		[NonSerialized] private Material[] ownedMaterials;

		/// <summary>
		/// Last values that OnValidate acted on, used to detect which fields the inspector changed.
		/// </summary>
		[NonSerialized] private Renderer previousTargetRenderer;
		[NonSerialized] private bool previousUseRendererMaterials;

		/// <summary>
		/// Static, so every instance shares it; it limits AssignMaterials to one retry when no
		/// materials are found.
		/// </summary>
		private static bool assignMaterialsRecursion;

		#region Initialization

		/// <summary>
		/// The block and the fallback renderer are set up even on repeat calls, while everything
		/// after the WasDepEnabled check runs once per enable. OnValidate runs last, after
		/// WasDepEnabled is true, so its checks take effect immediately.
		/// </summary>
		void IDepInitialized.OnDepEnabled ()
		{
			if (properties == null) {
				properties = MyMaterialPropertyBlock.Create ();
			}
			if (targetRenderer == null) {
				targetRenderer = GetComponentInChildren<Renderer> ();
			}
			if (WasDepEnabled) {
				return;
			}

			// OnEnable #1
			WasDepEnabled = true;
			properties.onPropertyBlockChanged += ReassignProperties;
			if (keywords == null) {
				keywords = new string[0];
			}

			if (propColors == null) {
				propColors = new List<MyMaterialPropertyBlock.ColorProperty> ();
			}
			if (propFloats == null) {
				propFloats = new List<MyMaterialPropertyBlock.FloatProperty> ();
			}
			if (propMatrices == null) {
				propMatrices = new List<MyMaterialPropertyBlock.Matrix4x4Property> ();
			}
			if (propVectors == null) {
				propVectors = new List<MyMaterialPropertyBlock.Vector4Property> ();
			}
			if (propTextures == null) {
				propTextures = new List<MyMaterialPropertyBlock.TextureProperty> ();
			}
			LinkProperties ();

			// OnEnable #2
			AssignMaterials ();
			ReassignProperties ();

			OnValidate ();
		}

		/// <summary>
		/// Stops listening to the block and clears the renderer's property overrides with an empty
		/// block.
		/// </summary>
		void IDepInitialized.OnDepDisabled ()
		{
			if (!WasDepEnabled) {
				return;
			}
			WasDepEnabled = false;
			properties.onPropertyBlockChanged -= ReassignProperties;
			DeassignProperties ();
		}

		#endregion
		#region Properties

		/// <summary>
		/// Clones in both directions so outside code cannot alter the stored array. With
		/// useRendererMaterials true and an untagged renderer, AssignMaterials replaces the new
		/// value with the renderer's sharedMaterials.
		/// </summary>
		public Material[] AssignedMaterials {
			get { return (Material[])assignedMaterials.Clone (); }
			set {
				assignedMaterials = (Material[])value.Clone ();
				AssignMaterials ();
			}
		}

		public AssetLink TargetAssetLink { get { return targetAssetLink; } }
		public Renderer TargetRenderer { get { return targetRenderer; } }

		/// <summary>
		/// Moves the change subscription from the old block to the new one and passes the
		/// serialized lists by ref to GetInternal. The renderer is updated only when the component
		/// is already enabled.
		/// </summary>
		public MyMaterialPropertyBlock MyMaterialPropertyBlock {
			get { return properties; }
			set { 
				if (WasDepEnabled) {
					properties.onPropertyBlockChanged -= ReassignProperties;
				}
				properties = value;
				properties.GetInternal (ref propColors, ref propFloats, ref propMatrices, ref propVectors, ref propTextures);
				if (WasDepEnabled) {
					properties.onPropertyBlockChanged += ReassignProperties;
					ReassignProperties ();
				}
			}
		}

		public bool UseRendererMaterials {
			get { return useRendererMaterials; }
			set {
				if (useRendererMaterials == value) {
					return;
				}
				useRendererMaterials = value;
				// Synced here so OnValidate does not treat this change as a new inspector edit and
				// reset the materials a second time.
				previousUseRendererMaterials = useRendererMaterials;

				if (useRendererMaterials) {
					ResetRendererMaterials (targetRenderer);
				}
				if (WasDepEnabled) {
					AssignMaterials ();
				}
			}
		}

		/// <summary>
		/// An asset link takes precedence: with a live instance, the target becomes that instance's
		/// first renderer. Otherwise a changed targetRenderer field is put back to its old value
		/// and routed through SetTargetRenderer. That call would return early if the field already
		/// held the new renderer, and the old one would then not be restored.
		/// </summary>
		private void OnValidate () // Inspector event
		{
			if (!WasDepEnabled) {
				return;
			}

			if (properties == null) {
				properties = MyMaterialPropertyBlock.Create ();
			}

			// This OnValidate must reset this.targetRenderer to null in some cases.
			if (targetAssetLink != null && targetAssetLink.GetAssetInstance() != null) {
				OnAssetLinkCreated (targetAssetLink, targetAssetLink.GetAssetInstance());
			}
			else if (targetRenderer != previousTargetRenderer) {
				// Revert to previous reference
				var newTargetRenderer = targetRenderer;
				targetRenderer = previousTargetRenderer;
				SetTargetRenderer (newTargetRenderer);
			}
			previousTargetRenderer = targetRenderer;

			if (useRendererMaterials != previousUseRendererMaterials) {
				// Restore Renderer.sharedMaterials (it was overwritten by AssignMaterials
				// if useRendererMaterials = true).
				previousUseRendererMaterials = useRendererMaterials;
				if (useRendererMaterials) {
					ResetRendererMaterials (targetRenderer);
				}
			}
			LinkProperties ();
			if (WasDepEnabled) {
				AssignMaterials ();
			}
		}

		#endregion
		#region Module Dependency

		/// <summary>
		/// Ready once the material cache exists and has been enabled.
		/// </summary>
		private bool DependencyCheck ()
		{
			return Globals.MaterialCache != null && Globals.MaterialCache.WasEnabled;
		}

		protected override void OnEvilEnable ()
		{
			base.OnEvilEnable ();
			Globals.DepInitializer.InitOnDependency (this, DependencyCheck, DepInitializer.DepEvent.MaterialCache);
		}

		protected override void OnEvilDisable ()
		{
			Globals.OnDepInitUnityDisable(this);
			base.OnEvilDisable ();
		}

		#endregion
		#region MaterialPropertyBlock

		/// <summary>
		/// Hands the serialized lists to the block and initializes it; it runs again after
		/// inspector edits so the block follows the lists.
		/// </summary>
		private void LinkProperties ()
		{
			properties.AssignExternal (propColors, propFloats, propMatrices, propVectors, propTextures);
			properties.Init ();
		}

		/// <summary>
		/// The parameter hides the keywords field, but RemoveKeyword works on the field. Materials
		/// are reassigned once, and only if at least one of the keywords was present.
		/// </summary>
		public void RemoveKeywordGroup (string[] keywords)
		{
			bool modified = false;
			for (int i = 0, c = keywords.Length; i < c; ++i) {
				modified |= RemoveKeyword (keywords [i]);
			}
			if (modified) {
				OnKeywordsChanged ();
			}
		}

		/// <summary>
		/// If the active keyword is already present, nothing else happens and the other group
		/// members stay. Otherwise AddKeyword reassigns materials once, the rest of the group is
		/// removed, and materials are reassigned again. For example, group [A, B] with active 1 on
		/// keywords [A] adds B, removes A and leaves [B].
		/// </summary>
		public void SetKeywordGroup (string[] keywords, int active)
		{
			if (!AddKeyword (keywords [active])) {
				return;
			}
			for (int i = 0, c = keywords.Length; i < c; ++i) {
				if (i == active) {
					continue;
				}
				RemoveKeyword (keywords [i]);
			}
			OnKeywordsChanged ();
		}

		private bool AddKeyword (string keyword)
		{
			int index;
			if (GetKeywordIndex (keyword, out index)) {
				return false;
			}
			int size = keywords.Length + 1;
			Array.Resize (ref keywords, size);
			keywords [size - 1] = keyword;
			OnKeywordsChanged ();
			return true;
		}

		/// <summary>
		/// Swaps the last entry into the hole and shrinks the array, so order is not kept: removing
		/// A from [A, B, C] gives [C, B].
		/// </summary>
		private bool RemoveKeyword (string keyword)
		{
			int index;
			if (!GetKeywordIndex (keyword, out index)) {
				return false;
			}
			keywords [index] = keywords [keywords.Length - 1];
			Array.Resize (ref keywords, keywords.Length - 1);
			return true;
		}

		/// <summary>
		/// On a miss, index ends up equal to keywords.Length.
		/// </summary>
		private bool GetKeywordIndex (string keyword, out int index)
		{
			for (index = 0; index < keywords.Length; ++index) {
				if (keywords [index] == keyword) {
					return true;
				}
			}
			return false;
		}

		private void OnKeywordsChanged ()
		{
			AssignMaterials ();
		}

		#region Rendering Materials

		// MaterialConfig renderer might be a prefab instance.
		// Since we want to avoid overwriting the prefab's settings (materials in this case)
		// we reset the renderer to the prefab reference.
		private void ResetRendererMaterials (Renderer renderer)
		{
			if (renderer == null) {
				return;
			}

			// PrefabUtility is editor API. A renderer with no prefab parent, or whose parent's
			// first material is null, is left unchanged.
			var prefab = PrefabUtility.GetPrefabParent (renderer) as Renderer;
			if (prefab == null || prefab.sharedMaterial == null) {
				return;
			}
			renderer.sharedMaterials = prefab.sharedMaterials;
		}

		/// <summary>
		/// Requires a Globals instance and a target renderer. It picks the sources, compacts out
		/// nulls, then gives each source a cache variant whose keywords are this component's
		/// keywords plus the source's own, sorted. For example, keywords [B] with a source carrying
		/// [A] give [A, B], which differs from [A], so a variant is fetched. With no keywords on
		/// either side, [] equals [] and the source is used directly.
		/// </summary>
		private void AssignMaterials ()
		{
			if (!Globals.HasInstance()) {
				return;
			}

			var r = targetRenderer;
			if (r == null) {
				return;
			}
			// The MaterialConfig tag marks renderers whose sharedMaterials this method already
			// wrote; reading them back would take the cache variants as sources.
			if (useRendererMaterials) {
				// Change assignedMaterials only if r is not a clone
				if (!r.CompareTag ("MaterialConfig")) {
					assignedMaterials = r.sharedMaterials;
				}
			} else {
				RemoveNullMaterials (ref assignedMaterials);
				// There wasn't any materials to be overwritten, so synchronize with r.materials.
				if (assignedMaterials == null || assignedMaterials.Length == 0) {
					assignedMaterials = r.sharedMaterials;
				}
			}
			RemoveNullMaterials (ref assignedMaterials);

			if (assignedMaterials == null) {
				assignedMaterials = new Material[0];
			}
			// If no sources are left, a second empty attempt logs a warning (two named objects
			// excepted) and stops. Otherwise, when the renderer has no first material, its
			// materials are reset from the prefab and the method retries once with the static flag
			// set. When it does have one, its sharedMaterials are taken.
			if (assignedMaterials.Length == 0) {
				if (assignMaterialsRecursion) {
					if (name != "prop_hero_DamTerrain_Visual" && name != "prop_hero_DamTerrain_destroyable") {
						LoggingBase<UnityEngine.Object>.Warn (
							this,
							"Reentrency, aborting '" + name + "'. Probably some outdated asset links.",
							this
						);
					}
					return;
				}
				// this.assignedMaterials.Length == 0, right now we have non-null assignedMaterials because of cloning
				else if (r.sharedMaterial == null) {
					// We will retry once after preparing the prefab to receive the cloned/updated sharedMaterials.
					// prefabParent == null can happen when the MaterialConfig is the resulting clone object (e.g. after collapsing an asset link)
					assignMaterialsRecursion = true;
					try {
						ResetRendererMaterials (targetRenderer);
						AssignMaterials ();
					} finally {
						assignMaterialsRecursion = false;
					}
					return;
				}
				assignedMaterials = r.sharedMaterials;
				RemoveNullMaterials (ref assignedMaterials);
			}
			// Surplus variants past the new length go back to the cache before the array shrinks.
			// Every remaining variant is also returned and fetched again below, so no variant
			// survives between calls.
			if (ownedMaterials == null || ownedMaterials.Length == 0) {
				ownedMaterials = new Material[assignedMaterials.Length];
			}
			for (int i = ownedMaterials.Length - 1; i >= assignedMaterials.Length; --i) {
				Globals.MaterialCache.Return (ownedMaterials [i]);
				ownedMaterials [i] = null;
			}
			Array.Resize (ref ownedMaterials, assignedMaterials.Length);
			for (int i = 0; i < ownedMaterials.Length; ++i) {
				if (ownedMaterials [i] != null) {
					Globals.MaterialCache.Return (ownedMaterials [i]);
					ownedMaterials [i] = null;
				}
				// When the source has no keywords, this variable is the field itself, so the sort
				// below reorders keywords in place.
				var mergedKeywordGroup = keywords;
				if (assignedMaterials [i].shaderKeywords.Length > 0) {
					mergedKeywordGroup = (string[])keywords.Clone();
					AddKeywordsUnique (ref mergedKeywordGroup, assignedMaterials[i].shaderKeywords);
				}
				Array.Sort (mergedKeywordGroup);
				// CheckKeywords compares in order, so the source's keywords must already be sorted
				// to count as a match.
				if (CheckKeywords (assignedMaterials[i].shaderKeywords, mergedKeywordGroup)) {
					continue;
				}
				ownedMaterials[i] = Globals.MaterialCache.GetNonSaved (assignedMaterials[i], mergedKeywordGroup, false);
			}
			var materials = new Material[assignedMaterials.Length];
			for (int i = 0; i < materials.Length; ++i) {
				if (ownedMaterials [i] != null) {
					materials [i] = ownedMaterials [i];
				} else {
					materials [i] = assignedMaterials [i];
				}
			}
			// The tag must exist in the project's tag list for this assignment to succeed.
			r.sharedMaterials = materials; // Leave the sharedMaterial intact (so we don't loose the asset-link!)
			r.tag = "MaterialConfig";
		}

		/// <summary>
		/// Appends every element of other after the existing entries and returns how many were
		/// appended: [B] plus [A, C] gives [B, A, C] and returns 2. An empty other leaves keywords
		/// untouched.
		/// </summary>
		private int AddKeywordsUnique (ref string[] keywords, string[] other)
		{
			int count = 0;
			for (int i = 0; i < other.Length; ++i) {
				count++;
			}
			if (count == 0) {
				return 0;
			}
			int offset = keywords.Length;
			Array.Resize (ref keywords, offset + count);
			int index = offset;
			for (int i = 0; i < other.Length; ++i) {
				keywords [index++] = other [i];
			}
			return count;
		}

		/// <summary>
		/// Compacts in place by moving the last non-null entry into each hole, then trims the
		/// array: [A, null, B, null, C] becomes [A, C, B]. Order is not kept, and a null list stays
		/// null.
		/// </summary>
		private void RemoveNullMaterials (ref Material[] list)
		{
			if (list == null) {
				return;
			}
			int count = 0;
			for (int i = 0; i < list.Length; ++i) {
				if (list [i] != null) {
					++count;
					continue;
				}
				for (int j = list.Length - 1; j > i; --j) {
					if (list [j] != null) {
						list [i] = list [j];
						list [j] = null;
						++count;
						break;
					}
				}
			}
			Array.Resize (ref list, count);
		}

		// We could use `String.Join(",", productOne) == String.Join(",", productTwo)`
		public static bool CheckKeywords (string[] keywordsOne, string[] keywordsTwo)
		{
			// Ordered comparison: [A, B] and [B, A] are unequal.
			if (keywordsOne.Length != keywordsTwo.Length) {
				return false;
			}
			for (int i = 0; i < keywordsOne.Length; ++i) {
				if (keywordsOne [i] != keywordsTwo [i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True when every entry of the first array appears somewhere in the second, regardless of
		/// order or repeats; an empty first array always returns true.
		/// </summary>
		public static bool ListIncludedIn (string[] keywordsOne, string[] keywordsTwo)
		{
			for (int i = 0; i < keywordsOne.Length; ++i) {
				bool found = false;
				for (int j = 0; j < keywordsTwo.Length; ++j) {
					if (keywordsTwo [j] == keywordsOne [i]) {
						found = true;
						break;
					}
				}
				if (!found) {
					return false;
				}
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Writes go to the block. The renderer sees them when the block raises
		/// onPropertyBlockChanged, which is hooked to ReassignProperties while the component is
		/// enabled.
		/// </summary>
		public void SetColor (MaterialProperty property, Color value)
		{
			properties.SetColor (property, value);
		}

		public void SetFloat (MaterialProperty property, float value)
		{
			properties.SetFloat (property, value);
		}

		public void SetMatrix (MaterialProperty property, Matrix4x4 value)
		{
			properties.SetMatrix (property, value);
		}

		public void SetVector (MaterialProperty property, Vector4 value)
		{
			properties.SetVector (property, value);
		}

		public void SetTexture (MaterialProperty property, Texture value)
		{
			properties.SetTexture (property, value);
		}

		public void Remove (MaterialProperty property)
		{
			properties.Remove (property);
		}

		/// <summary>
		/// Pushes the block's current values onto the renderer; with no renderer it does nothing.
		/// </summary>
		private void ReassignProperties ()
		{
			if (targetRenderer != null) {
				targetRenderer.SetPropertyBlock (properties.propertyBlock);
			}
		}

		/// <summary>
		/// An empty block removes every per-renderer override, so the materials' own values show
		/// again.
		/// </summary>
		private void DeassignProperties ()
		{
			if (targetRenderer != null) {
				targetRenderer.SetPropertyBlock (new MaterialPropertyBlock ());
			}
		}

		#endregion
		#region AssetLink

		/// <summary>
		/// Ignores callbacks for other links. Inactive children are searched too; the first
		/// renderer found becomes the target, or the target is cleared when there is none.
		/// </summary>
		public void OnAssetLinkCreated (AssetLink owner, GameObject instance)
		{
			if (owner != targetAssetLink) {
				return;
			}
			var renderers = instance.GetComponentsInChildren<Renderer> (true);
			if (renderers.Length == 0) {
				SetTargetRenderer (null);
			}
			else {
				SetTargetRenderer (renderers [0]);
			}
		}

		/// <summary>
		/// When switching while enabled, the old renderer gets its prefab materials back and its
		/// overrides cleared first; the new renderer then receives the materials and the block.
		/// </summary>
		private void SetTargetRenderer (Renderer renderer)
		{
			if (targetRenderer == renderer) {
				return;
			}
			if (WasDepEnabled && targetRenderer != null) {
				ResetRendererMaterials (targetRenderer);
				DeassignProperties ();
			}
			targetRenderer = renderer;

			if (WasDepEnabled) {
				AssignMaterials ();
				ReassignProperties ();
			}
		}

		#endregion
	}
}
