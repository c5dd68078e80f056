using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Marks an instance of EffectPool: which prefab it belongs to, the template it is reset to,
	/// its state in the pool, and when a released instance is hidden and reused. Its
	/// IPoolLifetime components are told when it is claimed and released.
	/// </summary>
	public class PooledObject : MonoBehaviour
	{
		public enum PooledState
		{
			Available,
			Claimed,
		}

		/// <summary>Seconds a released effect keeps playing before it is hidden, unless a component asks for longer.</summary>
		public const float DefaultFadeOutTime = 2f;

		public PooledState state = PooledState.Available;
		/// <summary>The prefab the pool keys the instance by.</summary>
		public GameObject rootPrefab;
		/// <summary>The pool's inactive copy of the prefab the instance is reset to.</summary>
		public GameObject template;
		public float deactivationTime;
		public float availableTime;

		/// <summary>On the pool's template: remembers the prefab it was made from.</summary>
		public void AnalyzeComponents(GameObject prefab)
		{
			rootPrefab = prefab;
			template = gameObject;
		}

		/// <summary>On a new instance: links it to the template it was made from.</summary>
		public void LinkToTemplate(GameObject poolablePrefab)
		{
			template = poolablePrefab;
			var templatePooled = poolablePrefab.GetComponent<PooledObject>();
			rootPrefab = templatePooled != null ? templatePooled.rootPrefab : poolablePrefab;
		}

		/// <summary>False when the instance cannot be used (it is claimed already or parts of it were destroyed).</summary>
		public bool OnPoolClaim()
		{
			if (state != PooledState.Available || template == null)
				return false;
			state = PooledState.Claimed;
			var lifetimes = GetComponentsInChildren<IPoolLifetime>(true);
			var templates = template.GetComponentsInChildren<IPoolLifetime>(true);
			for (int i = 0; i < lifetimes.Length; i++)
				lifetimes[i].OnPoolClaim(i < templates.Length ? templates[i] as Component : null);
			return true;
		}

		/// <summary>
		/// Gives the seconds until the released instance is hidden and until it can be claimed
		/// again; false when it was not claimed.
		/// </summary>
		public bool OnPoolRelease(EffectPool.ReleaseOptions options, out float deactivationTime, out float availableTime)
		{
			deactivationTime = availableTime = 0f;
			if (state != PooledState.Claimed)
				return false;
			state = PooledState.Available;
			float destroyTime = (options & EffectPool.ReleaseOptions.NoFadeout) != 0 ? 0f : DefaultFadeOutTime;
			foreach (var lifetime in GetComponentsInChildren<IPoolLifetime>(true))
				lifetime.OnPoolRelease(ref destroyTime);
			deactivationTime = destroyTime;
			availableTime = destroyTime;
			return true;
		}
	}
}
