using System;
using System.Collections.Generic;
using UnityEngine;

using UnityEditor;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class CheapObjectMaterialData : ScriptableObject
    {
        [Serializable]
        struct MaterialEntry
        {
            public Material baseMaterial;
            public Material material;
        }

        [SerializeField]
        List<MaterialEntry> cache = new List<MaterialEntry>();

        public void Clear()
        {
            for (int i = 0; i < cache.Count; i++)
            {
                MaterialEntry entry = cache[i];
#if UNITY_EDITOR
                if (!EditorUtility.IsPersistent(entry.material))
#endif
                {
                    entry.material.DestroyCorrectly();
                }
            }
            cache.Clear();
        }

        public Material[] GetOrCreateMaterials(Material[] materials)
        {
            return GetOrCreateKeywordMaterials (materials, emptyKeywords, 0);
        }

        public Material GetOrCreateMaterial(Material material)
        {
            return GetOrCreateKeywordMaterial (material, emptyKeywords, 0);
        }

        public Material[] GetOrCreateKeywordMaterials(Material[] materials, string[] keywordSet, int index)
        {
            if (materials == null || materials.Length == 0)
            {
                return null;
            }

            Material[] result = new Material[materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                result[i] = GetOrCreateKeywordMaterial(materials[i], keywordSet, index);
            }

            return result;
        }

        public Material GetOrCreateKeywordMaterial(Material material, string[] keywordSet, int index)
        {
            if (material == null)
            {
                return null;
            }

            Material result;
            if (GetKeywordMaterial(material, keywordSet, index, out result))
            {
                return result;
            }

            return CreateKeywordMaterial(material, keywordSet, index);
        }

        private Material CreateKeywordMaterial(Material material, string[] keywordSet, int index)
        {
            Material newMaterial = new Material(material);
            for (int i = 0; i < keywordSet.Length; i++)
            {
                newMaterial.DisableKeyword(keywordSet[i]);
            }

            if (index > 0)
            {
                newMaterial.EnableKeyword(keywordSet[index]);
            }

            cache.Add(new MaterialEntry {baseMaterial = material, material = newMaterial});
            return newMaterial;
        }

        static string[] emptyKeywords = new string[0];

        public bool GetKeywordMaterial(Material material, string[] keywordSet, int index, out Material outMaterial)
        {
            if (material == null)
            {
                outMaterial = null;
                return false;
            }

            for (int i = 0; i < cache.Count; i++)
            {
                MaterialEntry entry = cache[i];
                if(entry.baseMaterial != material)
                {
                    continue;
                }

                if(CheckKeywords(entry.material, keywordSet, index))
                {
                    outMaterial = entry.material;
                    return true;
                }
            }

            outMaterial = null;
            return false;
        }

        public static bool CheckKeywords(Material material, string[] keywordSet, int index)
        {
            if (keywordSet == null || keywordSet.Length == 0)
            {
                return true;
            }

            for (int j = 1; j < keywordSet.Length; j++)
            {
                string keyword = keywordSet[j];
                bool keyWordEnabled = material.IsKeywordEnabled(keyword);
                if (keyWordEnabled != (j == index))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
