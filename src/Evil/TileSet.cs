/*
 * Turns designer-edited tile and decoration definitions into the baked AsyncTileSet that tile
 * managers consume, and keeps per-tag and per-object weight tables used while baking. Clients
 * register through Aquire and Release; the first registration cleans and sorts the definition
 * pools and then bakes them, and the last release drops the baked data and destroys the Unity
 * objects created during baking. Baking groups every complete definition by the sub-tile pattern
 * it can fill and bakes one mesh per LOD. Empty LOD slots are then filled from neighbouring LODs
 * or, for the editor LOD, by merging single-tile meshes. Weights come from explicit assignments or
 * defaults, multiplied by tag modifiers.
 */
using UnityEngine;
using UnityEditor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using SeltaliaAsync.Evil.MeshBaking;
using Seltalia.Client;
using System;

namespace Seltalia.Evil
{
	public class TileSet : ScriptableObject
	{
		// those two arrays are pools that will feed the tilings, the tilings don't use the resources directly but copies of them
		public TilingVariation[] variations; // these are meshes that will be tiled via a SubTilePattern
		public TilingVariation[] decorations;

		/// <summary>
		/// Passed only to the decoration options as nullChance; tiles always get 0.
		/// </summary>
		[Range(0, 1)]
		public float decoNullChance = 0.1f;
		[Range(0, 40)]
		public float maxDepLengthTiles = 15.99f;
		[Range(0, 40)]
		public float maxDepLengthDeco = 15.99f;

		/// <summary>
		/// Width and depth share sizeScale while heightScale drives Y; Scaling builds the base
		/// matrix every baked mesh is multiplied by.
		/// </summary>
		public float sizeScale = 1;
		public float heightScale = 1;

		/// <summary>
		/// Tags are stored cleaned (trimmed, lower case); CollectTags adds an entry with weight 1
		/// for every tag found in any definition.
		/// </summary>
		[SerializeField]
		TagWeightAssignment[] tagWeightAssignments;
		
		/// <summary>
		/// Keyed by object reference; an entry here overrides the defaultWeight of a pattern asset
		/// or a variation.
		/// </summary>
		[SerializeField]
		WeightAssignment[] weightAssignments;
		
		/// <summary>
		/// Null until TryInit succeeds and again after DestroyData; rebuilt as a whole, never
		/// edited in place.
		/// </summary>
		[NonSerialized]
		public AsyncTileSet dataAsync;
		
		/// <summary>
		/// Set when initialisation throws or a missing LOD slot cannot be filled; DestroyData
		/// clears it, so a fresh first Aquire retries the bake.
		/// </summary>
		[NonSerialized]
		bool hasError = false;
		
		/// <summary>
		/// Unity objects referenced by baked visual data; each is registered with BucketBaker
		/// during baking and unregistered and destroyed in DestroyData.
		/// </summary>
		[NonSerialized]
		public List<GameObject> nonMeshUnityObjects = new List<GameObject>();
		
		/// <summary>
		/// Reference list of clients; the first Aquire triggers the bake and the Release that
		/// empties it frees the data.
		/// </summary>
		[NonSerialized]
		List<Seltalia.Client.TileManagerClient> users = new List<Seltalia.Client.TileManagerClient>();

		[NonSerialized]
		RandomMono rnd = new RandomMono();
		
		Vector3 Scaling {
			get { 
				return new Vector3(sizeScale, heightScale, sizeScale);
			}
		}

		public bool HasError() {
			return hasError;
		}

		/// <summary>
		/// Cleaning on load means the pools are deduplicated, sorted and their tags collected
		/// before any editor code reads them.
		/// </summary>
		void OnEnable() {
			CleanupDefinitions();
		}
		
		public void OnDefinitionChanged() {
			CleanupDefinitions();
			// Rebake does nothing while no client holds the set, so edits to an unused set only
			// clean the definitions.
			Rebake();
		}
		
		void Rebake() {
			if (users.Count == 0) {
				return;
			}
			
			// The old data is torn down before baking so its registered Unity objects are
			// destroyed rather than leaked into the new data.
			DestroyData();
			TryInit();
			
			// Every holder is told about the new data; unlike Aquire, exceptions from TryInit are
			// not caught here.
			foreach (var user in users) {
				user.OnTileSetChanged(this);
			}
		}

		void CleanupDefinitions() {
			// MakeUnique drops nulls and duplicates but loses order, which is why both pools are
			// sorted by name afterwards.
			variations = MakeUnique(variations ?? new TilingVariation[0]);
			
			decorations = MakeUnique(decorations ?? new TilingVariation[0]);
			
			SortByName(variations);
			SortByName(decorations);

			CollectTags();
		}
		
		void CollectTags() {
			foreach (var v in variations) {
				CollectTags(v);
			}

			foreach (var d in decorations) {
				CollectTags(d);
			}
		}
		
		void CollectTags(TilingVariation variation) {
			if (string.IsNullOrEmpty(variation.csvTags)) {
				return;
			}

			foreach (var tag in GetTags(variation.csvTags)) {
				int dummy;
				// Tags that already exist keep their weight; only new ones are added with the
				// neutral weight 1.
				if (GetTagIndex(tag, out dummy)) {
					continue;
				}

				SetTagWeightModifier(tag, 1);
			}
		}

		// Prepares all tiling pools for use.
		void PrepareDefinitions() {
			foreach (var variation in variations) {
				if (variation != null) {
					variation.Prepare();
				}
			}
			
			foreach (var deco in decorations) {
				if (deco != null) {
					deco.Prepare();
				}
			}
		}
		
		/// <summary>
		/// Removing a client that was never added leaves the list unchanged, but an empty list
		/// still triggers DestroyData.
		/// </summary>
		public void Release(Seltalia.Client.TileManagerClient user) {
			users.Remove(user);
			if (users.Count == 0) {
				DestroyData();
			}
		}
		
		public void Aquire(Seltalia.Client.TileManagerClient user) {
			users.Add(user);
			
			// Only the client that makes the count one starts a bake; later ones share the
			// existing data. A set already marked as failed is not rebaked until all clients
			// release it.
			if (users.Count > 1 || hasError) {
				return;
			}
			
			hasError = false;
			try {
				TryInit();
			} catch (Exception e) {
				UnityEngine.Debug.LogException(e);
				hasError = true;
			}
		}

		void OnDestroy() {
			DestroyData();
		}
		
		void DestroyData() {
			dataAsync = null;
			hasError = false;

			var baker = Seltalia.Client.BucketBaker.Instance;
			
			foreach (var d in nonMeshUnityObjects) {
				if (baker) {
					baker.UnregisterUnityRef(d);
				}
				d.DestroyCorrectly();
			}
			
			nonMeshUnityObjects.Clear();
		}
		
		/// <summary>
		/// Pairs a LOD level with the GameObject that defines its mesh; the LOD value is later cast
		/// to int as the row index of the baked variation table.
		/// </summary>
		struct LodTile
		{
			public TileBucketLod lod;
			public GameObject meshDefinition;
		}
		
		/// <summary>
		/// Yields only the LODs that are set, so a definition with just a high LOD yields one entry
		/// and the other rows stay empty until FillMissingVariations.
		/// </summary>
		IEnumerable<LodTile> GetLodData(TilingVariation variation) {
			if (variation.LodHigh != null) {
				yield return new LodTile() {
					lod = TileBucketLod.High,
					meshDefinition = variation.LodHigh,
				};
			}
			
			if (variation.LodLow != null) {
				yield return new LodTile() {
					lod = TileBucketLod.Low,
					meshDefinition = variation.LodLow,
				};
			}
			
			if (variation.LodEditor != null) {
				yield return new LodTile() {
					lod = TileBucketLod.Editor,
					meshDefinition = variation.LodEditor,
				};
			}
		}
		
		void TryInit() {
			if (dataAsync != null) {
				DestroyData();
			}

			CleanupDefinitions();
			// Prepare is called on every pool entry before baking.
			PrepareDefinitions();
			
			// Tiles copy whole variations from other LODs and may build the editor LOD by merging
			// single-tile meshes.
			var variationVariations = BakeVariations(variations, 
				new MissingLodHandling() {
					mode = MissingLodMode.FillFromOtherLod,
					buildEditorFromSingleTileVersion = true,
				});
			
			// Decorations use Empty: a missing LOD still gets a copied entry with weight, tags and
			// lights, but with no geometries and no Unity refs, so nothing is drawn there.
			var decoVariations = BakeVariations(decorations,
			                                    new MissingLodHandling() {
				mode = MissingLodMode.Empty,
				buildEditorFromSingleTileVersion = false
			});
			
			dataAsync = new AsyncTileSet();
			dataAsync.tileVariations.variations = variationVariations.ToArray();
			dataAsync.tileDecorations.variations = decoVariations.ToArray();
			dataAsync.tileVariations.options = new TileSetOptions() {
				nullChance = 0,
				maxDepLength = maxDepLengthTiles,
			};
			
			dataAsync.tileDecorations.options = new TileSetOptions() {
				nullChance = this.decoNullChance,
				maxDepLength = this.maxDepLengthDeco,
			};
		}
		
		
		// THIS METHOD IS CALLED IN THE EDITOR SOMETIMES, LOOKING UP UNITY TYPES IS NOT ALLOWED!
		string CleanTag(string tag) {
			// Every lookup and stored tag passes through here, so " Stone" and "stone" are the
			// same tag.
			return tag.Trim().ToLowerInvariant();
		}
		
		bool GetTagIndex(string tag, out int index) {
			tag = CleanTag(tag);
			
			if (tagWeightAssignments == null) {
				index = -1;
				return false;
			}
			
			// Linear search; the stored tag is cleaned again so entries saved with other casing
			// still match.
			for (index = 0; index < tagWeightAssignments.Length; ++index) {
				if (CleanTag(tagWeightAssignments[index].tag) ==  tag) {
					return true;
				}
			}
			
			index = -1;
			return false;
		}

		public float GetTagWeightModifier(string tag) {
			tag = CleanTag(tag);

			if (tagWeightAssignments == null) {
				return 1;
			}

			int index;
			if (!GetTagIndex(tag, out index)) {
				return 1;
			}

			// Unknown tags and a missing table both give 1, which leaves a product of modifiers
			// unchanged.
			return tagWeightAssignments[index].weight;
		}

		public void SetTagWeightModifier(string tag, float weight) {
			// this method is called in the editor all the time :(
			EditorUtility.SetDirty(this);
			
			tag = CleanTag(tag);
			
			if (tagWeightAssignments == null) {
				tagWeightAssignments = new TagWeightAssignment[0];
			}
			
			int index;
			if (GetTagIndex(tag, out index)) {
				tagWeightAssignments[index].weight = weight;
				return;
			}
			
			var lastLen = tagWeightAssignments.Length;
			var newLen = lastLen + 1;
			
			// Appending by resizing keeps the serialized array as the only storage; each new tag
			// costs one copy of the array.
			Array.Resize(ref tagWeightAssignments, newLen);
			tagWeightAssignments[lastLen] = new TagWeightAssignment() {
				tag = tag,
				weight = weight,
			};			
		}
		
		string[] GetTags(string csvTags) {
			// Empty entries are removed, so "a,,b" gives two tags; entries of only spaces survive
			// the split and become empty strings after cleaning.
			var tags = csvTags.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
			
			for (int i = 0; i < tags.Length; ++i) {
				tags[i] = CleanTag(tags[i]);
			}
			
			return tags;
		}

		/// <summary>
		/// Multiplies the modifiers of all tags; for example tags "stone, moss" with weights 0.5
		/// and 2 give 1.0, and an unknown tag contributes 1.
		/// </summary>
		public float GetCsvTagsWeightModifier(string csvTags) {
			float modifier = 1;
			
			if (string.IsNullOrEmpty(csvTags)) {
				return modifier;
			}

			var tags = GetTags(csvTags);
			foreach (var tag in tags) {
				modifier *= GetTagWeightModifier(tag);
			}

			return modifier;
		}

		[Serializable]
		class TagWeightAssignment
		{
			public string tag;
			public float weight;
		}
		
		[Serializable]
		class WeightAssignment
		{
			public UnityEngine.Object target;
			public float weight;
		}
		
		public void SetWeightAssignment(UnityEngine.Object target, float weight) {
			EditorUtility.SetDirty(this);
			
			if (weightAssignments == null) {
				weightAssignments = new WeightAssignment[0];
			}

			// WeightAssignment is a class, so changing the fetched element updates the stored
			// entry directly.
			for (int i = 0; i < weightAssignments.Length; ++i) {
				var assigment = weightAssignments[i];
				if (assigment.target == target) {
					assigment.weight = weight;
					return;
				}
			}
			
			var lastLen = weightAssignments.Length;
			var newLen = lastLen + 1;

			Array.Resize(ref weightAssignments, newLen);
			weightAssignments[lastLen] = new WeightAssignment() {
				target = target,
				weight = weight,
			};
		}
				
		/// <summary>
		/// Writes the weight twice: into this set's table and into the asset's own defaultWeight,
		/// marking both dirty for saving.
		/// </summary>
		void SetPatternWeight(SubTilePatternAsset pattern, float weight) {
			SetWeightAssignment(pattern, weight);
			pattern.defaultWeight = weight;
			EditorUtility.SetDirty(pattern);
		}
		
		void SetVariationWeight(TilingVariation variation, float weight) {
			SetWeightAssignment(variation, weight);
			variation.defaultWeight = weight;
			EditorUtility.SetDirty(variation.gameObject);
		}
		
		/// <summary>
		/// weight is set to 1 before the search, so a failed lookup still leaves callers a neutral
		/// value.
		/// </summary>
		public bool GetWeightAssignment(UnityEngine.Object target, out float weight) {
			// this is called in the editor, so don't do silly stuff.. like releasing a game.
			weight = 1;
			
			if (weightAssignments == null) {
				return false;
			}

			for (int i = 0; i < weightAssignments.Length; ++i) {
				var assigment = weightAssignments[i];
				if (assigment.target == target) {
					weight = assigment.weight;
					return true;
				}
			}
			
			return false;
		}
		
		float GetPatternWeight(SubTilePatternAsset pattern) {
			float weight;
			if (GetWeightAssignment(pattern, out weight)) {
				return weight;
			}
			
			return pattern.defaultWeight;
		}
		
		/// <summary>
		/// An explicit assignment of 2 on a variation tagged "moss" with moss at 0.5 gives 1;
		/// without an assignment defaultWeight is used the same way.
		/// </summary>
		float GetVariationWeight(TilingVariation variation) {
			float weight;
			if (GetWeightAssignment(variation, out weight)) {
				return weight * GetCsvTagsWeightModifier(variation.csvTags);
			}
			
			return variation.defaultWeight * GetCsvTagsWeightModifier(variation.csvTags);
		}
		
		/// <summary>
		/// Two passes: the first groups every complete definition under the pattern it can fill,
		/// the second bakes each group into a table with one row per LOD and one column per
		/// definition of that group.
		/// </summary>
		List<PatternVariations> BakeVariations(
			TilingVariation[] definitions,
			MissingLodHandling missingLodHandling
		) {
			var lodCount = TileBucketInfo.LOD_COUNT;
			
			var allPatternVariations = new List<PatternVariations>();
			
			// the variations for each pattern
			var allVariationData = new List<List<TilingVariation>>();
			var allPatternDefinitions = new List<SubTilePatternAsset>();
			
			// fill those arrays
			{
				foreach (var definition in definitions) {
					if (!definition.IsComplete()) {
						continue;
					}
					
					// A definition listing several patterns joins several groups and is baked once
					// per group.
					for (int patternIndex = 0; patternIndex < definition.tilePatterns.Length; ++patternIndex) {
						// sadly C# doesn't support 'out int foreach(.. in ..)'
						definition.workingPattern = definition.tilePatterns[patternIndex];
						
						// check if we want to use this this pattern at all
						if (GetPatternWeight(definition.workingPattern) <= 0) {
							continue;
						}
						
						// check if we want to use this definition at all
						if (GetVariationWeight(definition) <= 0) {
							continue;
						}
						
						int variationDataIndex = 0;
						// Groups are matched by Equals on the async pattern, not by asset
						// reference, so two assets with equal patterns share one group.
						for (; variationDataIndex < allPatternVariations.Count; ++variationDataIndex) {
							if (allPatternVariations[variationDataIndex].pattern.Equals(definition.workingPattern.asyncPattern)) {
								break;
							}
						}
						
						// A new group adds one entry to each of the three parallel lists, keeping
						// their indices in step.
						if (variationDataIndex >= allPatternVariations.Count) {
							// not found
							allPatternVariations.Add(new PatternVariations() {
								pattern = definition.workingPattern.asyncPattern,
							});
							
							allPatternDefinitions.Add(definition.workingPattern);
							allVariationData.Add(new List<TilingVariation>());
						}
						
						// get variation data
						var variationData = allVariationData[variationDataIndex];
						variationData.Add(definition);
						
						definition.workingPattern = null;
					}
				}
			}
			
			// bake those arrays
			for (int patternDataIndex = 0; patternDataIndex  < allPatternVariations.Count; ++patternDataIndex) {
				var patternVariations = allPatternVariations[patternDataIndex];
				var variationData = allVariationData[patternDataIndex];
				var patternDefinition = allPatternDefinitions[patternDataIndex];
				
				patternVariations.patternWeight = GetPatternWeight(patternDefinition);
				
				// Cells for LODs a definition does not supply stay default here and are found
				// later by their IsNull check.
				patternVariations.variations = new PredefinedVariation[lodCount, variationData.Count];
				for (int variationIndex = 0; variationIndex < variationData.Count; ++variationIndex) {
					var variationDefinition = variationData[variationIndex];
					
					foreach (var lodVersion in GetLodData(variationDefinition)) {
						GameObject meshDefinition = lodVersion.meshDefinition;
						
						// The scale matrix is on the left, so the wall correction below is applied
						// to the mesh first and scaling last.
						Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Scaling);
						if (variationDefinition.AutoTransformFromWall) {
							matrix *= GetAutoTransformFromWallTransform(variationDefinition, patternDefinition);
						}
						
						PredefinedVariation variation;
						if (BakeAsyncVariation(
							meshDefinition, 
							matrix,
							out variation
						)) {
							variation.sizeVariation = variationDefinition.sizeVariation;
							variation.variationWeight = GetVariationWeight(variationDefinition);
							variation.csvTags = variationDefinition.csvTags;
							patternVariations.variations[(int)lodVersion.lod, variationIndex] = variation;
						}
					}
				}
			}
			
			// Runs after all groups are baked because building an editor LOD looks up single-tile
			// meshes across every group.
			FillMissingVariations(allPatternVariations, allVariationData, missingLodHandling);
				
			return allPatternVariations;
		}
		
		/// <summary>
		/// Builds the correction that turns a wall mesh into a corner piece from the type of the
		/// pattern's first slot only; straight walls and empty type lists return identity.
		/// </summary>
		Matrix4x4 GetAutoTransformFromWallTransform(TilingVariation variation, SubTilePatternAsset tilePattern) {
			
			if (tilePattern.multiTypes == null || tilePattern.multiTypes.Count == 0) {
				return Matrix4x4.identity;
			}
			
			// only the first types as determiner for transformation
			float xLeft = 0;
			float angleUp = 0;
			switch (tilePattern.multiTypes[0].type) {
			case SubTileTypes.WallSouth:
			case SubTileTypes.WallNorth:
			case SubTileTypes.WallEast:
			case SubTileTypes.WallWest:
			case SubTileTypes.WallOut:
				// nothing to do
				return Matrix4x4.identity;
				
			// A north-west corner gets angleUp -45 and xLeft 0.25, giving a 45 degree turn about Y
			// and an offset of (-0.25, 0, 0) rotated by the same turn.
			case SubTileTypes.WallCornerNorthWest:
				angleUp = -45;
				xLeft = +0.25f;
				break;
				
			case SubTileTypes.WallCornerNorthEast:
				angleUp = -45;
				xLeft = -0.25f;
				break;
			}
			
			// Types not listed in the switch keep angle 0 and offset 0, so this TRS is the
			// identity.
			var rotUp = Quaternion.AngleAxis(angleUp, Vector3.up);
			return Matrix4x4.TRS(rotUp * new Vector3(-xLeft, 0, 0), 
				rotUp, Vector3.one);
		}
		
		/// <summary>
		/// Set semantics remove duplicate references and the single null; the returned order is not
		/// defined.
		/// </summary>
		T[] MakeUnique<T>(T[] list) where T : class
		{
			// listen HashSet, I don't need no order set and stuff, just remove the nulls
			var set = new HashSet<T>(list);
			set.Remove(null);
			
			return set.ToArray();
		}
		
		void SortByName<T>(T[] list) where T : UnityEngine.Object {
			Array.Sort(list, delegate(T one, T two) {
				return one.name.CompareTo(two.name);
			});
		}
		
		enum MissingLodMode
		{
			/// <summary>
			/// Fills the missing variations using data from another LOD.
			/// </summary>
			FillFromOtherLod = 0,
			
			/// <summary>
			/// Fills the missing variations using data from another LOD. BUT doesn't copy mesh.
			/// </summary>
			FillFromOtherLod_NoMesh = 1,
			
			/// <summary>
			/// Fills the missing variations using data from another LOD. BUT doesn't copy Unity objects.
			/// </summary>
			FillFromOtherLod_NoUnity = 2,

			/// <summary>
			/// Keeps the copied entry but strips both geometries and Unity refs; see
			/// FillVariationWith.
			/// </summary>
			Empty = 3,
		}

		/// <summary>
		/// Chosen per pool in TryInit: the mode says what a copied LOD entry keeps, and the flag
		/// allows the editor LOD to be built by merging.
		/// </summary>
		struct MissingLodHandling
		{
			public MissingLodMode mode;
			public bool buildEditorFromSingleTileVersion;
		}
		
		void FillMissingVariations(
			List<PatternVariations> allPatternVariations, 
			List<List<TilingVariation>> allVariationData,
			TileSet.MissingLodHandling missingLodHandling
		) {
			var lodCount = TileBucketInfo.LOD_COUNT;
			
			for (int patternDataIndex = 0; patternDataIndex  < allPatternVariations.Count; ++patternDataIndex) {
				var patternVariations = allPatternVariations[patternDataIndex];
				var variationData = allVariationData[patternDataIndex];
				var variationCount = variationData.Count;
				
				// missing scenarios:
				// - we don't have a editor lod?
				//     - -> replace with low lod
				//     - -> replace with high lod
				// - we miss a variation? 
				//     - -> replace with variation of other lod
				
				for (var lodIndex = 0; lodIndex < lodCount; ++lodIndex) {
					for (int variationIndex = 0; variationIndex < variationCount; ++variationIndex) {
						// Every empty cell must be filled; a single failure marks the whole set as
						// failed but the remaining cells are still processed.
						if (patternVariations.variations[lodIndex, variationIndex].IsNull()) {
							if (!FillMissingVariation(allPatternVariations, patternVariations, variationData, lodIndex, variationIndex, missingLodHandling)) {
								hasError = true;
							}
						} else {
							// this variation is defined
						}
					}
				}
			}
		}
		
		static bool FillMissingVariation(
			List<PatternVariations> allPatternVariations, 
			PatternVariations patternVariations,
			List<TilingVariation> variationData,
			int lod, 
			int variation,
			TileSet.MissingLodHandling missingLodHandling
		) {
			// The merged editor version is tried first; CreateSimpleLod declines single-tile
			// patterns, which then fall back to copying.
			if (missingLodHandling.buildEditorFromSingleTileVersion) {
				// do we want to generate a editor lod by merging pattern tiles?
				if (lod == (int)TileBucketLod.Editor && CreateSimpleLod(allPatternVariations, patternVariations, lod, variation)) {
					return true;
				}
			}
			
			// first try from lower lod
			if (FillVariation(patternVariations, variationData, lod, variation, -1, missingLodHandling)) {
				return true;
			}

			// the fill from higher lod
			if (FillVariation(patternVariations, variationData, lod, variation, +1, missingLodHandling)) {
				return true;
			}
			
			Debug.Log("Missing variation could not be filled!!");
			
			return false;
		}

		/// <summary>
		/// Builds an editor mesh for a multi-tile pattern by placing, for each sub-tile slot, the
		/// first single-tile editor mesh of the slot's type at the slot offset, rotated by the slot
		/// rotation times 90 degrees.
		/// </summary>
		static bool CreateSimpleLod(
			List<PatternVariations> allPatternVariations, 
			PatternVariations patternVariation,
			int l, 
			int v
		) {

			var pattern = patternVariation.pattern;
			var subTileCount = pattern.SubTileCount;
			
			if (subTileCount == 1) {
				// no, we have an actual editor variation here
				return false;
			}
			
			var materialAndMeshes = new AsyncMeshAndMaterialValueType[subTileCount][];
			var transforms = new Matrix4x4[subTileCount];
			
			for (int i = 0; i < subTileCount; ++i) {
				materialAndMeshes[i] = new AsyncMeshAndMaterialValueType[1];
				
				var subTileSlot = pattern.GetSubTileSlot(i);
				// A null random source makes GetSimpleAsyncMesh take the first matching result, so
				// the merged editor mesh does not change between bakes.
				GetSimpleAsyncMesh(allPatternVariations, subTileSlot.state.type, TileBucketLod.Editor, null, out materialAndMeshes[i][0]);
				
				var translation = new Vector3(subTileSlot.offsetX, 0, subTileSlot.offsetY);
				
				var rotation = new Matrix4x4();
				rotation.SetTRS(translation, Quaternion.Euler(0, subTileSlot.state.rotation * 90, 0), Vector3.one);
				transforms[i] = rotation;
			}
			
			var simplePatternMerger = new MeshMerger(AsyncMesh.Builder.Options.NONE);
			simplePatternMerger.SetMeshes(materialAndMeshes, transforms, 0, materialAndMeshes.Length);
			
			var result = simplePatternMerger.ClaimResult("slod");
			// Anything other than one merged geometry is rejected, leaving the cell to the copy
			// fallbacks.
			if (result.Length > 1) {
				Debug.LogError("CreateSimpleLod returned multiple meshes (>65k vertices). Why?");
				return false;
			}
			
			patternVariation.variations[l, v] = new PredefinedVariation() {
				visualData = new MeshAndUnityRefsValueType() {
					geometries = result
				}.AsRefType(true),
			};
			
			return true;
		}
		
		static bool FillVariation(
			PatternVariations patternVariations,
			List<TilingVariation> variationData,
			int lod,
			int variation,
			int lodDir,
			TileSet.MissingLodHandling missingLodHandling
		) {
			var lodCount = TileBucketInfo.LOD_COUNT;
			
			// Steps from the neighbour of lod in direction lodDir, stopping at either end of the
			// LOD range; the first non-empty cell in the same column wins.
			for (int lodSwitch = lod + lodDir; lodSwitch >= 0 && lodSwitch < lodCount; lodSwitch += lodDir) {
				if (FillVariationWith(patternVariations, variationData, lod, variation, lodSwitch, missingLodHandling)) {
					return true;
				}
			}
			
			return false;
		}

		static bool FillVariationWith(
			PatternVariations patternVariations,
			List<TilingVariation> variationData,
			int lod,
			int variation,
			int sourceLod,
			TileSet.MissingLodHandling missingLodHandling
		) {
			var lodCount = TileBucketInfo.LOD_COUNT;
			
			if (sourceLod < 0 || sourceLod >= lodCount) {
				return false;
			}
			
			// The column stays the same: a cell is only ever filled from the same definition at
			// another LOD.
			var variationDefinition = variation;
			if (variationDefinition < 0) {
				return false;
			}
			
			if (patternVariations.variations[sourceLod, variationDefinition].IsNull()) {
				return false;
			}
			
			// The clone is changed rather than the source, so stripping geometries or refs never
			// touches the source cell.
			var toFill = patternVariations.variations[sourceLod, variationDefinition].Clone();
			
			if (missingLodHandling.mode == MissingLodMode.FillFromOtherLod_NoMesh || missingLodHandling.mode == MissingLodMode.Empty) {
				toFill.visualData.geometries = null;
			}
			
			if (missingLodHandling.mode == MissingLodMode.FillFromOtherLod_NoUnity || missingLodHandling.mode == MissingLodMode.Empty) {
				toFill.visualData.unityRefs = null;
			}
			
			patternVariations.variations[lod, variation] = toFill;
			return true;
		}
		
		/// <summary>
		/// Picks uniformly among the non-empty cells of row l: with cells [A, empty, B] and a draw
		/// of 1 it skips A, passes the empty cell and returns index 2; -1 means the row is empty.
		/// </summary>
		int GetRandomVariation(PatternVariations patternVariations, int l) {
			var numVariations = patternVariations.variations.GetLength(1);
			var numAvailableVariations = numVariations;
			for (int i = 0; i < numVariations; ++i) {
				if (patternVariations.variations[l, i].IsNull()) {
					numAvailableVariations--;
				}
			}
			
			// no variation for this lod
			if (numAvailableVariations == 0) {
				return -1;
			}
			
			var variationToTake = rnd.Next(0, numAvailableVariations);

			for (int i = 0; i < numVariations; ++i) {
				if (patternVariations.variations[l, i].IsNull()) {
					continue;
				}
				
				if (variationToTake-- > 0) {
					continue;
				}
				
				return i;
			}
			
			return -1;
		}
		
		
		/// <summary>
		/// Fails only when BakeGameObject does, and BakeGameObject as written returns true or
		/// throws.
		/// </summary>
		bool BakeAsyncVariation(GameObject tileDefinition, Matrix4x4 transform, out PredefinedVariation variation) {
			variation = default(PredefinedVariation);
			
			MeshAndUnityRefs visualData;
			TilingPointLight[] lights;
			if (!BakeGameObject(tileDefinition, transform, out visualData, out lights)) {
				return false;
			}
			
			variation.visualData = visualData;
			variation.lights = lights;
			return true;
		}
		
		bool BakeGameObject(
			GameObject go, 
			Matrix4x4 transform,
			out MeshAndUnityRefs visualData,
			out TilingPointLight[] lights
		) {
			// remove world coordinates, since there are none for the tiles
			
			Matrix4x4 toLocalTransform = transform 
				* Matrix4x4.TRS(-go.transform.position, Quaternion.identity, Vector3.one); 
			
			visualData = go.BakeAsync(toLocalTransform);
			// Only the first Unity reference is fetched and tracked, so DestroyData destroys that
			// one object per bake.
			if (visualData.unityRefs != null) {
				var unityId = visualData.unityRefs[0].unityId;
				nonMeshUnityObjects.Add(Seltalia.Client.BucketBaker.Instance.GetUnityRef(unityId));
			}
			
			lights = BakeAsyncLightingData(go, toLocalTransform);
			return true;
		}
		
		TilingPointLight[] BakeAsyncLightingData(GameObject tileDefinition, Matrix4x4 toLocalTransform) {
			// Passing true includes lights on inactive children as well.
			var lightComps = tileDefinition.GetComponentsInChildren<Light>(true);
			if (lightComps.Length == 0) {
				return null;
			}
			
			var lights = new TilingPointLight[lightComps.Length];
			var index = 0;
			foreach (var comp in lightComps) {	
				
				// Positions are put in the same tile-local space as the mesh, and intensity is
				// scaled by the colour's linear luminosity so colour dims the light.
				lights[index] = new TilingPointLight() {
					position = toLocalTransform.MultiplyPoint3x4(comp.transform.position)
						.ToPos(),
					range = comp.range,
					intensity = comp.intensity * comp.color.GetLuminosityLin(),
				};
				
				++index;
			}
			
			return lights;
		}

		/// <summary>
		/// Yields the base LOD entry of single-slot patterns that have a filled slot of the given
		/// type and a baked entry at that LOD; multi-slot patterns are never sources.
		/// </summary>
		static IEnumerable<PredefinedVariation> GetSingleSubTileVariations(
			List<PatternVariations> allPatternVariations,
			SubTileTypes type,
			TileBucketLod lod) {
			
			foreach (var patternVariations in allPatternVariations) {
				// don't try to find singles from multi pattern definitions
				if (patternVariations.pattern.SubTileCount != 1) {
					continue;
				}
				
				if (!patternVariations.pattern.HasFilledSlotsOfType(type)) {
					continue;
				}
				
				var variation = patternVariations.variations[(int)lod, 0];
				if (variation.IsNull()) {
					continue;
				}
				
				yield return variation;
			}
		}
		
		static bool GetSimpleAsyncMesh(
			List<PatternVariations> allPatternVariations,
			SubTileTypes type, 
			TileBucketLod lod,
			System.Random rnd,
			out AsyncMeshAndMaterialValueType output
		) {
			output.mesh = null;
			output.materials = null;
			
			// SubTileTypes.None and a type with no single-tile source both leave mesh and
			// materials null and return false.
			if (type == SubTileTypes.None) {
				return false;
			}
			
			var allResults = new List<PredefinedVariation>(GetSingleSubTileVariations(allPatternVariations, type, lod));
			if (allResults.Count == 0) {
				return false;
			}
	
			var resultIndex = rnd != null ? rnd.Next(allResults.Count) : 0;
			// Only the first geometry and its materials are used, so a source split into several
			// geometries contributes part of its mesh.
			output.mesh = allResults[resultIndex].visualData.geometries[0].mesh;
			output.materials = allResults[resultIndex].visualData.geometries[0].materials;
			return true;
		}
	}
}
