/*
 * Editor-dependent helpers that test whether a transform holds nothing but its Transform
 * component, and delete such empty descendants depth first.
 */
namespace Seltalia.Client
{
	using UnityEditor;
	using UnityEngine;

	public static class TransformUtils
	{
		public static bool IsEmpty(Transform t)
		{
			if (t.childCount > 0)
			{
				return false;
			}

			foreach (var c in t.GetComponents<Component>())
			{
				if (c is Transform)
				{
					continue;
				}

				return false;
			}

			return true;
		}

		public static void DestroyEmptyChildren(Transform t, bool excludePrefabs)
		{
			for (var i = t.childCount - 1; i >= 0; i--)
			{
				var c = t.GetChild(i);
				// Recursing first lets a parent whose children were all removed count as empty in
				// the same pass, because DestroyImmediate removes them at once.
				DestroyEmptyChildren(c, excludePrefabs);
				if (c.childCount > 0)
				{
					continue;
				}

				var empty = true;

				if (excludePrefabs)
				{
					if (PrefabUtility.GetPrefabType(t) != PrefabType.None)
					{
						empty = false;
					}
				}

				foreach (var component in c.gameObject.GetComponents<Component>())
				{
					if (component is Transform)
					{
						continue;
					}

					empty = false;
				}

				if (empty)
				{
					Object.DestroyImmediate(c.gameObject);
				}
			}
		}
	}
}
