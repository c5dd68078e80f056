using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SeltaliaAsync.Evil;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Evil
{
	public class TilingVariation : MonoBehaviour
	{
		[Obsolete]
		[SerializeField]
		private SubTilePatternAsset tilePattern;
		public SubTilePatternAsset[] tilePatterns;
		public SubTilePatternAsset workingPattern;
		public string csvTags;
		[Description("Automatically applies transform to the prefab based on the first multitile. Allows reusing prefabs from wall on corners and thus reducing prefab count.")]
		public bool AutoTransformFromWall = false;
		[Range(0, 0.95f)]
		public float sizeVariation;
		public float defaultWeight = 1;
		[SerializeField]
		private List<SubTileSlotEditable> multiTypes = new List<SubTileSlotEditable>();
		public GameObject LodHigh;
		public GameObject LodLow;
		public GameObject LodEditor;

		public bool IsLit()
		{
			return IsLit(LodHigh) || IsLit(LodLow) || IsLit(LodEditor);
		}

		private bool IsLit(GameObject go)
		{
			if (go == null)
			{
				return false;
			}
			return go.GetComponentsInChildren<Light>(true).Length > 0;
		}

		void ClearPatterns()
		{
			if (tilePatterns == null)
			{
				tilePatterns = new SubTilePatternAsset[0];
			}
			tilePatterns = tilePatterns.Where(o => o != null).ToArray();
		}

		public bool IsComplete()
		{
			Prepare();
			if (tilePatterns.Length == 0)
			{
				return false;
			}

			return LodHigh != null || LodLow != null || LodEditor != null;
		}

		public void Prepare()
		{
			UpdateToNewestVersion();
			ClearPatterns();

			for (int i = 0; i < tilePatterns.Length; ++i)
			{
				tilePatterns[i].Prepare();
			}
		}

		public void UpdateToNewestVersion()
		{
			UpdateToTilePattern();
			UpdateToTilePatternList();
		}

		void UpdateToTilePatternList()
		{
			if (tilePattern != null)
			{
				Array.Resize(ref tilePatterns, tilePatterns == null ? 1 : tilePatterns.Length + 1);
				tilePatterns[tilePatterns.Length - 1] = tilePattern;
				tilePattern = null;

				UnityEditor.EditorUtility.SetDirty(gameObject);
			}
		}
		
		public void OnDefinitionChanged()
		{
		}

		void UpdateToTilePattern()
		{
			if (multiTypes == null || multiTypes.Count == 0) return;
			Debug.Log("Update tile variation: " + name);
			var list = new List<SubTileSlot>();
			foreach (var entry in multiTypes)
			{
				list.Add(entry.AsValueType());
			}
			SubTilePatternAsset existing = null;
			var asyncPattern = new SubTilePattern(list, new List<SubTileDep>(), new List<SubTileOffer>());

			AssetDatabase_Internal.CreateAssetFolderRecursive("Assets/Terrain/Dungeon/Patterns/auto/");
			foreach (var pattern in AllTilePatterns())
			{
				pattern.Prepare();
				if (pattern.asyncPattern.Equals(asyncPattern))
				{
					existing = pattern;
					break;
				}
			}

			if (existing == null)
			{
				var newAsset = ScriptableObject.CreateInstance<SubTilePatternAsset>();
				newAsset.multiTypes = multiTypes;
				newAsset.Prepare();
				var name = GetPatternAutoName(asyncPattern);
				var path = "Assets/Terrain/Dungeon/Patterns/auto/" + name + ".asset";
				newAsset.patternName = name.Replace("_", " ");
				path = UnityEditor.AssetDatabase.GenerateUniqueAssetPath(path);
				UnityEditor.AssetDatabase.CreateAsset(newAsset, path);
				tilePattern = newAsset;
			}
			else
			{
				tilePattern = existing;
			}

			Debug.Log("Tile variation " + name + " linked to '" + tilePattern.patternName + "'");

			multiTypes = null;
			UnityEditor.EditorUtility.SetDirty(gameObject);
		}

		private string GetPatternAutoName(SubTilePattern asyncPattern)
		{
			if (asyncPattern.SubTileCount == 0)
			{
				return "auto_empty";
			}

			string result = "auto";
			var subtile = asyncPattern.GetSubTileSlot(0);
			result += "_" + subtile.state.type.ToString();
			if (subtile.state.wallType != WallType.Walkable.ToFlags())
			{
				result += "_" + subtile.state.wallType.ToString();
			}
			if (asyncPattern.SubTileCount > 1)
			{
				result += "_" + asyncPattern.SubTileCount + "x";
			}
			return result;
		}

		IEnumerable<SubTilePatternAsset> AllTilePatterns()
		{
			foreach (var path in UnityEditor.AssetDatabase.GetAllAssetPaths())
			{
				if (path.StartsWith("Assets/Terrain/Dungeon/Patterns/auto/"))
				{
					var pattern = (SubTilePatternAsset) UnityEditor.AssetDatabase.LoadAssetAtPath(path, typeof (SubTilePatternAsset));
					if (pattern != null)
					{
						yield return pattern;
					}
				}
			}
		}
	}

	[ExecuteInEditMode]
	public class Mountain : MonoBehaviour
	{
#if UNITY_EDITOR
		void OnEnable()
		{
			DestroyImmediate(this);
		}
#endif
	}
}
