using System.Collections.Generic;
using SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// Pool of reusable tile meshes; a mesh lives in usedMeshes while any bucket uses it and moves
    /// to freeMeshes when the count reaches zero.
    /// </summary>
    public class TileMeshCache : ScriptableObject
    {
        public bool destroyUnused;

        struct MeshCacheEntry
        {
            public int useCount;
            public Mesh mesh;
            public VertexData.Attribute attributes;
        }

        ///<summary>
        /// A bunch of meshes that are forbidden to use; A side effect of caching is that we have to keep each mesh
        /// alive until the last bucket system gets rebuilt; new bucket systems may reference old bucket meshes.
        ///</summary>
        private Dictionary<Mesh, MeshCacheEntry> usedMeshes = new Dictionary<Mesh, MeshCacheEntry>();

        /// <summary>
        /// Free meshes keep their attributes so GetFree only hands out exact attribute matches.
        /// </summary>
        private List<MeshCacheEntry> freeMeshes = new List<MeshCacheEntry>();

        public int maxFreeCount = 100;

        public TileMeshCache()
        {
            this.SetHideFlags(GoodHideFlags.HideAndDontSave);
        }

        void OnEnable() { }

        void OnDestroy()
        {
            ClearCache();
        }

        public void ClearCache()
        {
            // DestroyCacheEntry removes from usedMeshes, so the enumeration restarts after each
            // removal instead of modifying the dictionary mid-loop.
            while (usedMeshes.Count > 0)
                foreach (MeshCacheEntry entry in usedMeshes.Values)
                {
                    DestroyCacheEntry(entry);
                    break;
                }
			
            for (int i = 0; i < freeMeshes.Count; ++i)
                DestroyImmediate(freeMeshes[i].mesh);
            freeMeshes.Clear();
        }

        void DestroyCacheEntry(MeshCacheEntry entry)
        {
            usedMeshes.Remove(entry.mesh);
            DestroyImmediate(entry.mesh);
        }

        // Call when no bucket uses this mesh anymore.
        void FreeCacheEntry(MeshCacheEntry entry)
        {
            // Entries with zero attributes are untracked meshes and are destroyed rather than
            // pooled; the pool is also capped at maxFreeCount.
            if (destroyUnused || freeMeshes.Count >= maxFreeCount || entry.attributes == 0)
                DestroyCacheEntry(entry);
            else
            {
                freeMeshes.Add(entry);
                usedMeshes.Remove(entry.mesh);
            }
        }

        // Query a mesh that may have the specified vertex data attributes.
        public Mesh GetFree(VertexData.Attribute attributes)
        {
            Mesh mesh = null;
			
            for (int i = 0; i < freeMeshes.Count; i++)
            {
                VertexData.Attribute entryAttributes = freeMeshes[i].attributes;

                bool match = entryAttributes == attributes;
				
                if (!match)
                    continue;

                mesh = freeMeshes[i].mesh;

                // Order of the free list does not matter, so an unsorted removal avoids shifting.
                freeMeshes.RemoveAtUnsorted(i);
                break;
            }

            if (mesh == null)
            {
                mesh = new Mesh();
                mesh.name = "cache";
                mesh.SetHideFlags(GoodHideFlags.DontSave);
            }

            RegisterMeshUsage(mesh, attributes);

            return mesh;
        }

        // Lost track of memory? Keep an eye on these.
        void RegisterMeshUsage(Mesh mesh, VertexData.Attribute attributes)
        {
            if (mesh == null)
                return;

            // Re-registering overwrites any existing entry and resets the count to 1.
            usedMeshes[mesh] = new MeshCacheEntry
            {
                useCount = 1,
                mesh = mesh,
                attributes = attributes
            };
        }

        ///<summary>
        /// When a bucket system using the specified mesh is built.
        ///</summary>
        public void IncrementMeshUsage(Mesh mesh)
        {
            if(mesh == null)
                return;

            MeshCacheEntry entry;

            if (!usedMeshes.TryGetValue(mesh, out entry))
            {
                // Note: It's OK that the mesh is not properly tracked; It can happen when the caller
                //       runs twice, without deinit in-between.
                RegisterMeshUsage(mesh, 0); // A lost track of mesh may not be reused therefore set attributes to 0.
                return;
            }

            entry.useCount++;

            usedMeshes[mesh] = entry;
        }

        ///<summary>
        /// On cleanup of any of the bucket systems
        ///</summary>
        public void DecrementMeshUsage(Mesh mesh)
        {
            if(mesh == null)
                return;

            MeshCacheEntry entry;
            
            if (!usedMeshes.TryGetValue(mesh, out entry))
            {
                DebugUtils.Assert(false, "Bookkeeping error; Tile bucket mesh not found");
                return;
            }
			
            // Stored back because MeshCacheEntry is a struct and TryGetValue returns a copy.
            entry.useCount--;

            usedMeshes[mesh] = entry;
			
            if (entry.useCount <= 0)
            {
                FreeCacheEntry(entry);
            }
        }
    }
}
