/*
 * Keeps an editor-only cache of asset preview textures keyed by asset path, reached through a
 * lazily created singleton component. GetAssetPreview loads the asset, asks Unity's AssetPreview
 * for a thumbnail and stores a bordered, colour-coded copy. GetAssetPreviewFromRelated instead
 * uses the preview of a prefab's single mesh, or of a material generated for a shader. Uncached
 * loads are capped per tick by maxRequests, which OnUpdate refills on each UpdateAlwaysCaller
 * tick. The cache holds up to 2048 entries and evicts the least recently used one, destroying its
 * texture copy.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

using UnityEngine.Events;
using System;

using UnityEditor;
using Seltalia.Shared;
using Seltalia.Evil;


namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class CachedAssetPreview_Storage : MonoBehaviour
    {
        /// <summary>
        /// Upper bound on cache entries; going one over it triggers a single least-recently-used
        /// eviction.
        /// </summary>
        private const int MAX_PREVIEWS = 2048;
        /// <summary>
        /// Budget of uncached load attempts per update tick; cache hits return before spending it.
        /// </summary>
        private const int MAX_REQUESTS_PER_FRAME = 15;
        /// <summary>
        /// One cached result per asset path. An entry marked done with a null preview means lookup
        /// was abandoned, and tryCount counts failed attempts.
        /// </summary>
        class CacheEntry
        {
            public bool done = false;
            public int tryCount;
            public Texture2D preview;
            public float lastUsage; // for LRU
        };

        static CachedAssetPreview_Storage instance = null;

        /// <summary>
        /// Decremented by each uncached request and reset in OnUpdate, so a value below the maximum
        /// means requests were made since the last tick.
        /// </summary>
        private int maxRequests = MAX_REQUESTS_PER_FRAME;
        private Dictionary<string, CacheEntry> cache = new Dictionary<string, CacheEntry>();


        /// <summary>
        /// Returns the stored component if there is one. Otherwise it finds or creates the
        /// temporary CachedAssetPreview GameObject and gets or adds the component on it, so callers
        /// share one storage.
        /// </summary>
        public static CachedAssetPreview_Storage Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }

                GameObject inst = GameObjectUtil.FindTemp("CachedAssetPreview");
                if (inst == null)
                {
                    inst = GameObjectUtil.CreateTemp("CachedAssetPreview");
                }

                instance = inst.GetOrAddComponent<CachedAssetPreview_Storage>();
                return instance;
            }
        }

        private void OnEnable()
        {
            // The budget refill only runs while the component is enabled; OnDisable unsubscribes
            // and empties the cache.
            UpdateAlwaysCaller.Update += OnUpdate;
        }

        private void OnDisable()
        {
            UpdateAlwaysCaller.Update -= OnUpdate;
            Clear();
        }

        private void OnDestroy()
        {
            Clear();
        }

        private void OnUpdate()
        {
            UnityEngine.Profiler.BeginSample("CachedAssetPreview_Storage.OnUpdate");
            // Refilling here means at most 15 uncached loads happen between two ticks.
            maxRequests = MAX_REQUESTS_PER_FRAME;
            if (UnityEditor.AssetPreview.IsLoadingAssetPreviews())
            {
                UnityEditor.AssetPreview.GetAssetPreview(this);
            }
            UnityEngine.Profiler.EndSample();
        }

        public bool IsLoadingAssetPreviews()
        {
            // Also reports loading while this tick's budget has been touched, which covers
            // requests that were refused or are still pending in Unity.
            return UnityEditor.AssetPreview.IsLoadingAssetPreviews() || maxRequests < MAX_REQUESTS_PER_FRAME;
        }

        public void Clear()
        {
            // Each pass evicts one entry and destroys its preview copy, so the loop ends with the
            // dictionary empty.
            while (cache.Count > 0)
            {
                RemoveLeastImportant();
            }
        }

        /// <summary>
        /// Picks the border colour by asset type: GameObjects blue, shaders cyan, materials yellow,
        /// textures red, anything else white.
        /// </summary>
        private Color GetObjectColor(UnityEngine.Object o)
        {
            if (o is GameObject)
            {
                return Color.blue;
            }
            else if (o is Shader)
            {
                return Color.cyan;
            }
            else if (o is Material)
            {
                return Color.yellow;
            }
            else if (o is Texture)
            {
                return Color.red;
            }

            return Color.white;
        }

        public bool GetAssetPreview(string assetPath, out Texture2D result)
        {
            CacheEntry entry;
            // A new key is stamped with the current time, so it is the newest entry when the
            // eviction below runs.
            if (!cache.TryGetValue(assetPath, out entry))
            {
                entry = new CacheEntry();
                entry.done = false;
                entry.lastUsage = Time.realtimeSinceStartup;
                cache[assetPath] = entry;

                if (cache.Count > MAX_PREVIEWS)
                {
                    RemoveLeastImportant();
                }
            }

            // After 21 failed attempts the entry is marked done with whatever preview it holds,
            // normally null, so callers stop retrying that path.
            if (entry.done || entry.tryCount > 20)
            {
                entry.done = true;
                entry.lastUsage = Time.realtimeSinceStartup;

                result = entry.preview;
                return true;
            }

            // Post-decrement: with 15 left, the first 15 calls proceed and later ones return false
            // until OnUpdate refills; the count may go negative.
            if (maxRequests-- <= 0)
            {
                result = null;
                return false;
            }
   
            var obj = AssetDatabase.LoadAssetAtPath(assetPath, typeof(UnityEngine.Object));
            var preview = AssetPreview.GetAssetPreview(obj);
            // Unity can return null while the thumbnail is still being generated, so a null result
            // only counts as one more try.
            if (preview != null)
            {
                entry.done = true;
                entry.preview = CreateCacheCopy(preview, obj, true, GetObjectColor(obj));
                result = entry.preview;
                return true;
            }
            else
            {
                if (obj is Shader)
                {
                    // Shaders jump past the 20-try limit, so the next call returns done with a
                    // null preview; GetAssetPreviewFromRelated handles them instead.
                    entry.tryCount = 1000;
                }
                else
                {
                    entry.tryCount += 1;
                }
            }

            result = null;
            return false;
        }

        public bool GetAssetPreviewFromRelated(string assetPath, out Texture2D result)
        {
            result = null;

            CacheEntry entry;
            // An entry created here keeps lastUsage 0 until a success stamps it, which makes it
            // the first candidate for eviction.
            if (!cache.TryGetValue(assetPath, out entry))
            {
                entry = new CacheEntry();
                cache[assetPath] = entry;
            }

            var obj = AssetDatabase.LoadAssetAtPath(assetPath, typeof(UnityEngine.Object));

            // Stays true for assets that are neither GameObjects nor shaders; result is then null
            // and the entry is stored as done with no preview.
            var foundViaRelated = true;
            if (obj is GameObject)
            {
                foundViaRelated = GetAssetPreviewFromChildren(obj as GameObject, out result);
            }
            else if (obj is Shader)
            {
                foundViaRelated = GetAssetPreviewForShader(obj as Shader, out result);
            }

            if (foundViaRelated)
            {
                entry.done = true;
                entry.lastUsage = Time.realtimeSinceStartup;
                // The related preview is already a bordered copy from GetAssetPreview; it is
                // copied again and tinted with this asset's own colour.
                result = CreateCacheCopy(result, obj, true, GetObjectColor(obj));
                entry.preview = result;

                if (cache.Count > MAX_PREVIEWS)
                {
                    RemoveLeastImportant();
                }

                return true;
            }
            
            return false;
        }

        private bool GetAssetPreviewFromChildren(GameObject go, out Texture2D result)
        {
            result = null;

            MeshFilter[] children = go.GetComponentsInChildren<MeshFilter>(true);
            // Only a prefab with exactly one MeshFilter borrows a mesh preview. Zero or several
            // MeshFilters, or a missing mesh, return true with a null result.
            if (children.Length == 0 || children.Length > 1)
            {
                return true;
            }

            MeshFilter first = children[0];
            Mesh firstMesh = first.sharedMesh;
            if (firstMesh == null)
            {
                return true;
            }

            string assetPathOfMesh = AssetDatabase.GetAssetPath(firstMesh);

            // Uses the mesh's own cache entry and the shared per-tick budget; false means the mesh
            // preview is not ready yet.
            if (GetAssetPreview(assetPathOfMesh, out result))
            {
                return true;
            }
            return false;
        }

        private bool GetAssetPreviewForShader(Shader s, out Texture2D result)
        {
            result = null;

            // Normalises separators and keeps the directory with its trailing slash. For
            // Assets/Fx/Glow.shader named Glow, the path becomes
            // Assets/ShaderPreviews/Assets/Fx/Glow.mat.
            string shaderAssetPath = AssetDatabase.GetAssetPath(s).Replace('\\', '/');
            string shaderAssetDir = shaderAssetPath.Substring(0, shaderAssetPath.LastIndexOf('/') + 1);

            string assetPath = "Assets/ShaderPreviews/" + shaderAssetDir + s.name + ".mat";
            assetPath = assetPath.Replace("/Library/", "/xLibrary");
            string assetDir = assetPath.Substring(0, assetPath.LastIndexOf('/') + 1);

            // A material using the shader is written as an asset only once; later calls reuse the
            // file already on disk.
            if (!File.Exists(assetPath))
            {
                Material mat = new Material(s);

                AssetDatabase_Internal.CreateAssetFolderRecursive(assetDir);
                AssetDatabase.CreateAsset(mat, assetPath);
            }

            if (GetAssetPreview(assetPath, out result))
            {
                return true;
            }
            
            return false;
        }

        private Texture2D CreateCacheCopy(Texture2D preview, UnityEngine.Object source, bool border, Color borderColor)
        {
            if (preview == null)
            {
                return null;
            }

            // The copy has the same size and format as the preview, with a mip chain and linear
            // colour space.
            var result = new Texture2D(preview.width, preview.height, preview.format, true, true);  //should be mipmapped for best quality downscaling
            result.name = "CachedAssetPreview";
            ObjectExtensions.SetHideFlags(result, GoodHideFlags.HideAndDontSave);

            // Only mip level 0 is read and written back; Apply then uploads it and regenerates the
            // mip levels.
            var data = preview.GetPixels(0);
            if (source is Texture2D)
            {
                GetAlphaFrom((Texture2D)source, preview.width, preview.height, data);
            }

            // tint with border color
            if (border)
            {
                // top row + color
                int i;
                // The frame is one pixel wide; indices 0 to width-1 form the first row in
                // GetPixels order.
                for (i = 0; i < result.width; ++i)
                {
                    data[i] = borderColor;
                }

                // bottom row
                i = result.width * (result.height - 1);
                // For a 128x128 preview the last row starts at 128*127 = 16256.
                for (var x = 0; x < result.width; ++x)
                {
                    data[x + i] = borderColor;
                }

                // left col
                for (var y = 0; y < result.height; ++y)
                {
                    // Index y*width is the first pixel of row y, and y*width + width-1 is its
                    // last.
                    data[y * result.width] = borderColor;
                }

                // right col
                i = result.width - 1;
                for (var y = 0; y < result.height; ++y)
                {
                    data[i + (y * result.width)] = borderColor;
                }
            }

            result.SetPixels(data, 0);
            result.Apply();

            return result;
        }

        private void GetAlphaFrom(Texture2D source, int width, int height, Color[] data)
        {
        }

        private void RemoveLeastImportant()
        {
            // Linear scan for the smallest lastUsage, so each eviction visits every entry, up to
            // 2049 of them.
            string keyToRemove = null;
            float minUsage = float.MaxValue;

            foreach (var kv in cache)
            {
                var v = kv.Value;
                if (v.lastUsage < minUsage)
                {
                    keyToRemove = kv.Key;
                    minUsage = v.lastUsage;
                }
            }

            if (keyToRemove != null)
            {
                var entry = cache[keyToRemove];
                cache.Remove(keyToRemove);

                // The cache owns its hidden, unsaved texture copies, so an evicted copy is
                // destroyed immediately.
                DestroyImmediate(entry.preview);
            }
        }
    }
}
