/*
 * Hands out keyword variants of materials and counts their users. GetMaterial copies a source
 * material or reuses a matching shared copy, and each material it returns must go back through
 * Return once per call, which destroys the copy when its count reaches zero. cache groups copies
 * by their source material; originals maps each copy back to its source so Return can find its
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Reference-counts keyword variants of materials for the running scene; unlike
	/// MaterialCachePersisted, the variants are not saved and are destroyed when their last user
	/// returns them.
	/// </summary>
	[ExecuteInEditMode]
	public class MaterialCacheScene : MonoBehaviour
	{
		class MaterialInstance
		{
			public Material material;
			public int useCount;
			public bool nonShared;
		}

		readonly Dictionary<Material, List<MaterialInstance>> cache = new Dictionary<Material, List<MaterialInstance>>();
		readonly Dictionary<Material, Material> originals = new Dictionary<Material, Material>();

		public Material GetMaterial(Material assigned, string[] keywords, bool nonShared)
		{
			List<MaterialInstance> instances;
			if (!cache.TryGetValue(assigned, out instances))
			{
				instances = new List<MaterialInstance>();
				cache.Add(assigned, instances);
			}
			if (!nonShared)
			{
				foreach (var instance in instances)
				{
					if (!instance.nonShared && MaterialConfig.CheckKeywords(instance.material.shaderKeywords, keywords))
					{
						instance.useCount++;
						return instance.material;
					}
				}
			}
			// A non-shared request always gets a fresh copy with count 1; the loop above skips
			// such copies, so it is destroyed at its first Return.
			var mat = new Material(assigned);
			mat.shaderKeywords = keywords;
			mat.SetHideFlags(GoodHideFlags.DontSave);
			instances.Add(new MaterialInstance { material = mat, useCount = 1, nonShared = nonShared });
			originals.Add(mat, assigned);
			return mat;
		}

		public bool Return(Material material)
		{
			Material original;
			// False for null or for any material this cache did not create, such as a source
			// material itself.
			if (material == null || !originals.TryGetValue(material, out original))
				return false;
			var instances = cache[original];
			var instance = instances.Find(i => i.material == material);
			if (--instance.useCount == 0)
			{
				instances.Remove(instance);
				originals.Remove(material);
				DestroyImmediate(material);
			}
			return true;
		}
	}
}
