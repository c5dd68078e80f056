/*
 * On start, instantiates effectPrefab at this object's position and rotation and parents the copy
 * to it. A missing prefab spawns nothing.
 */
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Spawns a GameObject instance
	/// </summary>
	public class SpawnEffect : EvilBehaviour
	{
		[SerializeField]
		public GameObject effectPrefab;

		protected override void EvilStart()
		{
			base.EvilStart();

			if(effectPrefab)
			{
				GameObject inst = (GameObject)Object.Instantiate(effectPrefab, transform.position, transform.rotation);
				inst.transform.parent = transform;
			}
		}
	}
}
