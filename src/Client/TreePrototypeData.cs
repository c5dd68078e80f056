using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    public class TreePrototypeData : ScriptableObject
    {
        public enum TreeType { Good, Evil };
        public static int TreeTypeCount = Enum<TreeType>.GetNumberOfValues();

        [SerializeField]
        public GameObject missingTree;

        [NonSerialized]
        private bool initialized;

        [SerializeField]
        private int uniqueIdCounter = 1;

        [SerializeField]
        private TreePrototypeEx[] prototypes = new TreePrototypeEx[0];

        public IEnumerable<int> PersistentIds
        {
            get
            {
                TreePrototypeEx[] copy = (TreePrototypeEx[])prototypes.Clone();
                foreach (TreePrototypeEx p in copy)
                    yield return p.persistentId;
            }
        }

#if UNITY_EDITOR
        private void OnEnable()
        {
            Init();
        }
#endif

        public void Init()
        {
            if (initialized)
                return;

            initialized = true;

            if (missingTree == null)
            {
                missingTree = Resources.Load<GameObject>("MissingTree");
            }

            for (int i = 0; i < prototypes.Length; i++)
            {
                FillPrototype(prototypes[i]);
            }
        }

        private void FillPrototype(TreePrototypeEx prototype)
        {
            if (prototype.prefab == null)
            {
                LoggingBase<UnityEngine.Object>.Warn(this, "Tree prefab missing!");
                prototype.prefab = missingTree;
            }

            prototype.bounds = prototype.prefab.GetBounds();
            float3 p1 = UnityToRf.Convert(prototype.prefab.transform.position);
            prototype.bounds.min -= p1;
            prototype.bounds.max -= p1;
        }

        private int CreateUniqueId()
        {
            return uniqueIdCounter++;
        }

		public void RemovePrototype(int persistentId)
		{
			for (int i = 0; i < prototypes.Length; i++)
			{
				if (prototypes[i].persistentId == persistentId)
				{
					prototypes[i] = prototypes[prototypes.Length - 1];
					Array.Resize<TreePrototypeEx>(ref prototypes, prototypes.Length - 1);
					UtilsClient.SetEvilDirty(this);
					return;
				}
			}
		}

        public TreePrototypeEx UpdateOrAddTerrainPrototype(TreePrototypeEx terrainPrototype)
        {
            var prototype = GetPrototype(terrainPrototype.persistentId);

            TreePrototypeEx result = prototype;
            if (result == null)
            {
                result = new TreePrototypeEx();
                result.persistentId = CreateUniqueId();
            }
            result.prefab = terrainPrototype.prefab;

            if ((object)prototype != result)
            {
                int l = prototypes.Length;
                Array.Resize<TreePrototypeEx>(ref prototypes, l + 1);
                prototypes[l] = result;
            }

            FillPrototype(result);
            UtilsClient.SetEvilDirty(this);
            return result;
        }

        public TreePrototypeEx GetPrototype(int persistentId)
        {
            for (int i = 0; i < prototypes.Length; i++)
            {
                if (prototypes[i].persistentId == persistentId)
                    return prototypes[i];
            }

            return null;
        }
    }
}
