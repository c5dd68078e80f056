using Seltalia;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Seltalia.Client
{
    [ExecuteInEditMode]
    [AddComponentMenu("Cheap Object/Unoptimized Storage")]
    public class CheapObjectUnoptimizedStorage : MonoBehaviour
    {
        public int treePrototypeId;
    }
}
