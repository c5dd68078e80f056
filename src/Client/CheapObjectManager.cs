/*
 * Holds the object layers of one terrain, together with shared prefab and material data, and finds
 * that terrain through the parent transform. Replacing the layers through SetLayers cleans each
 * new layer by removing invalid instances, sorting by mesh and rebuilding bounds, then sends
 * OnLayersChanged. Sector lookups go through the terrain's TerrainSectors. A sector's layers are
 * those under the child evilificator whose Sector matches.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    [AddComponentMenu("Cheap Object/Manager")]
    [ExecuteInEditMode]
    public class CheapObjectManager : EvilBehaviour
    {
        public CheapObjectLayer[] objectLayers;
        public CheapObjectPrefabData prefabData;
        public CheapObjectMaterialData materialData;

        /// <summary>
        /// The parent's own EvilTerrain is preferred, then the terrain of a TerrainLink on the
        /// parent; with no parent or neither component the result is null.
        /// </summary>
        public EvilTerrain Terrain
        {
            get
            {
                Transform parentTransform = transform.parent;
                if (parentTransform == null)
                {
                    return null;
                }

                EvilTerrain evil = parentTransform.GetComponent<EvilTerrain>();
                if (evil != null)
                {
                    return evil;
                }

                TerrainLink link = parentTransform.GetComponent<TerrainLink>();
                return link != null
                    ? link.Terrain
                    : null;
            }
        }

        public TerrainSectors Sectors { get { return Terrain.GetComponent<TerrainSectors>(); } }

        /// <summary>
        /// Fills missing references with new empty instances so the other methods can use them
        /// without null checks.
        /// </summary>
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            if (prefabData == null)
            {
                prefabData = ScriptableObject.CreateInstance<CheapObjectPrefabData>();
            }
            if (materialData == null)
            {
                materialData = ScriptableObject.CreateInstance<CheapObjectMaterialData>();
            }
            if (objectLayers == null)
            {
                objectLayers = new CheapObjectLayer[0];
            }

        }

        public ClientSector GetSectorForPoint(Vector3 refPoint)
        {
            return GetSectorForPoint(refPoint.ToPos());
        }

        /// <summary>
        /// Returns null when the terrain has no TerrainSectors component.
        /// </summary>
        public ClientSector GetSectorForPoint(Pos refPoint)
        {
            TerrainSectors sectors = Sectors;
            if (sectors == null)
            {
                return null;
            }
            return sectors.FindSectorContaining(refPoint);
        }

        /// <summary>
        /// Unloads the current layers before the array is replaced, then cleans each new one. The
        /// array is cloned so later changes to the caller's array don't alter the manager's list.
        /// </summary>
        public void SetLayers(CheapObjectLayer[] layers)
        {
            UnloadLayers();
            objectLayers = (CheapObjectLayer[])layers.Clone();
            LoadLayers();
            RaiseOnLayersChanged();
        }

        /// <summary>
        /// With DontRequireReceiver, objects lacking an OnLayersChanged method cause no error.
        /// </summary>
        void RaiseOnLayersChanged()
        {
            gameObject.SendMessageDownwards("OnLayersChanged", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Returns the first child evilificator whose Sector equals sector, or null. The pooled
        /// list goes back to the pool in finally, including on the early return.
        /// </summary>
        public CheapObjectEvilificator GetSectorEvilificator(ClientSector sector)
        {
            List<CheapObjectEvilificator> temp = ListPool<CheapObjectEvilificator>.Get();
            try
            {
                GetComponentsInChildren(temp);
                for (int i = 0; i < temp.Count; ++i)
                {
                    CheapObjectEvilificator evilificator = temp[i];
                    if (evilificator.Sector == sector)
                    {
                        return evilificator;
                    }
                }
                return null;
            }
            finally
            {
                ListPool<CheapObjectEvilificator>.Free(ref temp);
            }
        }

        /// <summary>
        /// Fills output with the layers under the sector's evilificator; when the sector has none,
        /// output is not touched.
        /// </summary>
        public void GetSectorLayers(ClientSector sector, List<CheapObjectLayer> output)
        {
            CheapObjectEvilificator evilificator = GetSectorEvilificator(sector);
            if (evilificator != null)
            {
                evilificator.GetComponentsInChildren(output);
            }
        }

        void LoadLayers()
        {
            for (int i = 0; i < objectLayers.Length; ++i)
            {
                LoadLayer(objectLayers[i]);
            }
        }

        void UnloadLayers()
        {
            for (int i = 0; i < objectLayers.Length; ++i)
            {
                UnloadLayer(objectLayers[i]);
            }
        }

        void LoadLayer(CheapObjectLayer layer)
        {
            CleanupLayer(layer);
        }

        void UnloadLayer(CheapObjectLayer layer)
        {
        }

        /// <summary>
        /// RemoveInvalid runs first so the sort and the bounds cover only surviving instances;
        /// UpdateBounds reads objectCount as it stands after compaction.
        /// </summary>
        void CleanupLayer(CheapObjectLayer layer)
        {
            layer.RemoveInvalid();
            layer.SortByMesh();
            layer.UpdateBounds();
        }
    }
}
