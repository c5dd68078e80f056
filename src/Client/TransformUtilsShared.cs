using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>Paths of transforms: "a/b/c" names the child c of b of a.</summary>
	public static class TransformUtilsShared
	{
		/// <summary>The child at the path below root; with no root the path starts at a scene root object. Null if there is none.</summary>
		public static Transform GetChild(Transform root, string path)
		{
			if (string.IsNullOrEmpty(path))
				return root;
			if (root == null)
			{
				var go = GameObject.Find("/" + path);
				return go == null ? null : go.transform;
			}
			return root.Find(path);
		}

		/// <summary>As GetChild, creating the missing objects of the path.</summary>
		public static Transform GetOrAddChild(Transform root, string path)
		{
			var current = root;
			foreach (var name in path.Split('/'))
			{
				if (name.Length == 0)
					continue;
				var next = GetChild(current, name);
				if (next == null)
				{
					next = new GameObject(name).transform;
					next.SetParent(current, false);
				}
				current = next;
			}
			return current;
		}

		/// <summary>The path from root down to child; with no root, from the scene root object.</summary>
		public static string GetPath(Transform root, Transform child)
		{
			var path = child.name;
			for (var t = child.parent; t != null && t != root; t = t.parent)
				path = t.name + "/" + path;
			return path;
		}
	}

	public static class TransformExtensionsShared
	{
		/// <summary>The child at the path below the transform, or null.</summary>
		public static Transform GetChild(this Transform root, string path)
		{
			return TransformUtilsShared.GetChild(root, path);
		}

		/// <summary>The path from the transform down to child.</summary>
		public static string GetPath(this Transform root, Transform child)
		{
			return TransformUtilsShared.GetPath(root, child);
		}

		public static string GetPath(this GameObject root, GameObject child)
		{
			return TransformUtilsShared.GetPath(root.transform, child.transform);
		}
	}
}
