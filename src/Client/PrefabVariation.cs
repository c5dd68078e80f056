/*
 * Stores a prefab and a list of property modifications, each with a property path, a target, an
 * object reference and a string value.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[DisallowMultipleComponent]
	public class PrefabVariation : MonoBehaviour
	{
		public GameObject prefab;

		public Modification[] modifications;

		[System.Serializable]
		public class Modification
		{
			public string propertyPath;
			public Object objectReference;
			public Object target;
			public string value;
		}
	}
}
