using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UnityEditor;

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    public class CheapObjectPrefabData : ScriptableObject
    {
        [Serializable]
        class PrefabInstanceData
        {
            public PersistentId instanceId;
            public string path;
            public GameObject prefab;
            public int sectorId;
            public string category;
            public OutsideTerrain.PaintLayer paintLayer;
            public string[] goPath;
            public string[] component;
            public string[] propPath;
            public string[] value;
            public UnityEngine.Object[] refValue;
            public int treePrototypeId = -1;

            public class InstanceIdComparer : IComparer<PrefabInstanceData>
            {
                public int Compare(PrefabInstanceData x, PrefabInstanceData y)
                {
                    return x.instanceId.value.CompareTo(y.instanceId.value);
                }
            }
        }

        [SerializeField]
        int persistentIdCounter = 1;

        [SerializeField]
        List<PrefabInstanceData> instances = new List<PrefabInstanceData> ();

        public int InstanceCount
        {
            get 
            { 
                return instances.Count; 
            }
        }

        public bool IsInstanceInSector(int index, ClientSector sector)
        {
            return instances[index].sectorId == (sector != null ? sector.uniqueId : -1);
        }

        public bool IsInstanceCategory(int index, string category)
        {
            return instances[index].category == category;
        }

        public PersistentId GetInstanceId(int index)
        {
            return instances[index].instanceId;
        }

        public int GetTreePrototypeId(int index)
        {
            return instances[index].treePrototypeId;
        }

        public GameObject GetPrefab(int index)
        {
            return instances[index].prefab;
        }

        public void OverwritePrefab(int index, GameObject prefab)
        {
            instances[index].prefab = prefab;
        }

        public int GetInstanceIndex(PersistentId id)
        {
            var dummy = new PrefabInstanceData {instanceId = id};
            return instances.BinarySearch(dummy, new PrefabInstanceData.InstanceIdComparer ());
        }

#if UNITY_EDITOR
        public bool IsPrefabInstanceParent(GameObject go)
        {
            PrefabType type = PrefabUtility.GetPrefabType(go);
            if (type != PrefabType.PrefabInstance && type != PrefabType.ModelPrefabInstance)
            {
                return false;
            }

            if (PrefabUtility.FindRootGameObjectWithSameParentPrefab(go) != go)
            {
                return false;
            }

            return true;
        }
#endif

        public bool IsSerializable(GameObject go)
        {
            #if UNITY_EDITOR
            var compEnum = go.CmpAll<Component>();
            try
            {
                while (compEnum.MoveNext())
                {
                    if (PrefabUtility.IsComponentAddedToPrefabInstance(compEnum.current))
                    {
                        return false;
                    }
                }
            }
            finally
            {
                compEnum.Dispose();
            }
            #endif

            return true;
        }

        #if UNITY_EDITOR
        public PersistentId AddInstance(GameObject go, ClientSector sector, EvilTerrain terrain, OutsideTerrain.PaintLayer paintLayer, string category)
        {
            if(!IsPrefabInstanceParent(go))
            {
                return PersistentId.Invalid;
            }

            GameObject layerContainer = EvilTerrain.GetLayerContainer (terrain, paintLayer, category);
            var parent = PrefabUtility.GetPrefabParent(go) as GameObject;
            var instance = new PrefabInstanceData
            {
                instanceId = new PersistentId { value = persistentIdCounter++ },
                path = layerContainer.GetPath(go.transform.parent.gameObject),
                prefab = parent,
                sectorId = sector != null ? sector.uniqueId : -1,
                category = category,
                paintLayer = paintLayer,
            };
            GetRfPropertyModificationsWorldSpace(ref instance, parent, go);
            AdditionalUnoptimizedToOptimized (instance, go);

            instances.Add(instance);

            return instance.instanceId;
        }

        public PersistentId AddInstance(TreePrototypeEx prototype, PropertyModification[] props, string path, ClientSector sector, EvilTerrain terrain, OutsideTerrain.PaintLayer paintLayer)
        {
            var instance = new PrefabInstanceData
                {
                    instanceId = new PersistentId { value = persistentIdCounter++ },
                    path = path,
                    prefab = prototype.prefab,
                    treePrototypeId = prototype.persistentId,
                    sectorId = sector != null ? sector.uniqueId : -1,
                    category = "Trees",
                    paintLayer = paintLayer,
                };

            ToRfPropertyModifications (ref instance, prototype.prefab, props);

            instances.Add(instance);

            return instance.instanceId;
        }

        public void SetInstancePosition(PersistentId id, Vector3 position)
        {
            int index = GetInstanceIndex(id);
            if (index < 0)
            {
                return;
            }

            var instance = instances[index];
            GetOrAddPropertyModification(ref instance, string.Empty, "Transform", "m_LocalPosition.x", position.x.ToString(), null);
            GetOrAddPropertyModification(ref instance, string.Empty, "Transform", "m_LocalPosition.y", position.y.ToString(), null);
            GetOrAddPropertyModification(ref instance, string.Empty, "Transform", "m_LocalPosition.z", position.z.ToString(), null);
            instances[index] = instance;
        }
        #endif

        public GameObject SpawnInstance(PersistentId id, EvilTerrain terrain, bool delete)
        {
            int index = GetInstanceIndex(id);
            if (index < 0)
            {
                return null;
            }

            var instance = instances[index];
            GameObject layerContainer = EvilTerrain.GetLayerContainer (terrain, instance.paintLayer, instance.category);

            #if UNITY_EDITOR
            GameObject go = PrefabUtility.InstantiatePrefab(instance.prefab) as GameObject;
            Transform parent = layerContainer.transform.GetOrAddChild(instance.path);
            PrefabUtility.SetPropertyModifications(go, ToUnityPropModifications(go, instance));
            go.transform.parent = parent;
            AdditionalOptimizedToUnoptimized(go, instance);
            #else
            GameObject go = null;
            #endif

            if (delete)
            {
                instances.RemoveAt(index);
            }

            return go;
        }

        void AdditionalUnoptimizedToOptimized(PrefabInstanceData instance, GameObject go)
        {
            var storage = go.GetComponent<CheapObjectUnoptimizedStorage>();
            if (storage == null)
            {
                instance.treePrototypeId = -1;
                return;
            }

            instance.treePrototypeId = storage.treePrototypeId;
        }

        void AdditionalOptimizedToUnoptimized(GameObject go, PrefabInstanceData instance)
        {
            if(instance.treePrototypeId < 0)
            {
                return;
            }

            var storage = go.GetOrAddComponent<CheapObjectUnoptimizedStorage>();
            storage.treePrototypeId = instance.treePrototypeId;
        }

        public bool RemoveInstance(PersistentId id)
        {
            int index = GetInstanceIndex(id);
            if (index < 0)
            {
                return false;
            }

            instances.RemoveAt(index);
            return true;
        }

        #if UNITY_EDITOR
        void GetOrAddPropertyModification(ref PropertyModification[] mods, PropertyModification mod)
        {
            for(int i=0; i < mods.Length; i++)
            {
                if(mods[i].target != mod.target || mods[i].propertyPath != mod.propertyPath)
                {
                    continue;
                }

                mods[i].value = mod.value;
                mods[i].objectReference = mod.objectReference;
                return;
            }

            int index = mods.Length;
            Array.Resize(ref mods, mods.Length + 1);
            mods[index] = mod;
        }

        void GetOrAddPropertyModification(ref PrefabInstanceData data, string goPath, string componentName, string propPath, string value, UnityEngine.Object refValue)
        {
            for(int i=0; i < data.goPath.Length; i++)
            {
                if(data.goPath[i] != goPath || data.component[i] != componentName || data.propPath[i] != propPath)
                {
                    continue;
                }

                data.value[i] = value;
                data.refValue[i] = refValue;
                return;
            }

            int index = data.goPath.Length;
            int newSize = index + 1;
            Array.Resize(ref data.goPath, newSize);
            Array.Resize(ref data.component, newSize);
            Array.Resize(ref data.propPath, newSize);
            Array.Resize(ref data.value, newSize);
            Array.Resize(ref data.refValue, newSize);
            data.goPath[index] = goPath;
            data.component[index] = componentName;
            data.propPath[index] = propPath;
            data.value[index] = value;
            data.refValue[index] = refValue;
        }

        void GetRfPropertyModificationsWorldSpace(ref PrefabInstanceData target, GameObject goPrefab, GameObject go)
        {
            var mods = PrefabUtility.GetPropertyModifications(go);
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalPosition.x", value = go.transform.position.x.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalPosition.y", value = go.transform.position.y.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalPosition.z", value = go.transform.position.z.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalRotation.x", value = go.transform.rotation.x.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalRotation.y", value = go.transform.rotation.y.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalRotation.z", value = go.transform.rotation.z.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalRotation.w", value = go.transform.rotation.w.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalScale.x", value = go.transform.lossyScale.x.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalScale.y", value = go.transform.lossyScale.y.ToString() });
            GetOrAddPropertyModification(ref mods, new PropertyModification { target = goPrefab.transform, propertyPath = "m_LocalScale.z", value = go.transform.lossyScale.z.ToString() });

            ToRfPropertyModifications (ref target, goPrefab, mods);
        }

        void ToRfPropertyModifications(ref PrefabInstanceData target, GameObject goPrefab, PropertyModification[] mods)
        {
            Array.Resize(ref target.goPath, mods.Length);
            Array.Resize(ref target.component, mods.Length);
            Array.Resize(ref target.propPath, mods.Length);
            Array.Resize(ref target.value, mods.Length);
            Array.Resize(ref target.refValue, mods.Length);

            for(int i=0; i < mods.Length; i++)
            {
                PropertyModification mod = mods[i];
                Component comp = mod.target as Component;

                GameObject modGo = comp != null ? comp.gameObject : mod.target as GameObject;
                string goPath = modGo != null ? goPrefab.GetPath(modGo) : "/";
                string componentName = comp != null ? mod.target.GetType().Name : string.Empty;

                target.goPath[i] = goPath;
                target.component[i] = componentName;
                target.propPath[i] = mod.propertyPath;
                target.value[i] = mod.value;
                target.refValue[i] = mod.objectReference;
            }
        }

        PropertyModification[] ToUnityPropModifications(GameObject go, PrefabInstanceData source)
        {
            int count = source.goPath != null ? source.goPath.Length : 0;
            var result = new PropertyModification[count];
            var prefab = (GameObject)PrefabUtility.GetPrefabParent(go);

            bool containsNullTarget = false;
            for(int i=0; i < count; i++)
            {
                bool isSelfPath = string.IsNullOrEmpty(source.goPath[i]) || source.goPath[i] == "/";
                var targetGo = !isSelfPath ? prefab.GetChild(source.goPath[i]) : prefab;
                if(targetGo == null)
                {
                    containsNullTarget = true;
                    continue;
                }

                UnityEngine.Object target = !string.IsNullOrEmpty(source.component[i]) ? (UnityEngine.Object)targetGo.GetComponent(source.component[i]) : targetGo;
                if(target == null)
                {
                    containsNullTarget = true;
                    continue;
                }

                result[i] = new PropertyModification
                {
                    target = target,
                    propertyPath = source.propPath[i],
                    value = source.value[i],
                    objectReference = source.refValue[i]
                };
            }

            if(containsNullTarget)
            {
                result = result.Where(mod => mod != null).ToArray();
            }

            return result;
        }
        #endif
    }
}
