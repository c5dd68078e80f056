/*
 * Tracks in a static set every game object whose FogOfWarMine is enabled, so IsFogOfWarMine
 * answers with a single set lookup.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client {
	public class FogOfWarMine : EvilBehaviour
	{
		static HashSet<GameObject> fowMineCache = new HashSet<GameObject>();
		public static bool IsFogOfWarMine(GameObject go)
		{
			return fowMineCache.Contains(go);
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			fowMineCache.Add(gameObject);
		}

		protected override void OnEvilDisable()
		{
			fowMineCache.Remove(gameObject);

			base.OnEvilDisable();
		}
	}
}
