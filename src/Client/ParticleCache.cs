using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A pool of copies of one particle effect prefab, kept as children of this object: a spawned
	/// copy plays once and is reused after its particle systems have stopped.
	/// </summary>
	public class ParticleCache : MonoBehaviour
	{
		GameObject prefab;
		readonly List<GameObject> instances = new List<GameObject>();

		/// <summary>The effect the cache makes copies of.</summary>
		public GameObject Prefab { get { return prefab; } }

		public void SetPrefab(GameObject prefab)
		{
			this.prefab = prefab;
		}

		/// <summary>Creates count copies ahead of their first use.</summary>
		public void Precreate(int count)
		{
			for (int i = 0; i < count; i++)
				Create();
		}

		GameObject Create()
		{
			var go = (GameObject)Instantiate(prefab, transform.position, Quaternion.identity);
			go.transform.SetParent(transform, true);
			go.SetActive(false);
			instances.Add(go);
			return go;
		}

		static bool IsPlaying(GameObject go)
		{
			foreach (var ps in go.GetComponentsInChildren<ParticleSystem>())
				if (ps.IsAlive(true))
					return true;
			return false;
		}

		/// <summary>Plays a copy once at the position; a copy that still plays is not taken.</summary>
		public void SpawnNonLooped(Vector3 position, Quaternion rotation)
		{
			if (prefab == null)
				return;
			GameObject free = null;
			foreach (var go in instances)
			{
				if (go != null && (!go.activeSelf || !IsPlaying(go)))
				{
					free = go;
					break;
				}
			}
			if (free == null)
				free = Create();
			free.transform.position = position;
			free.transform.rotation = rotation;
			free.SetActive(true);
			foreach (var ps in free.GetComponentsInChildren<ParticleSystem>())
			{
				ps.Clear(true);
				ps.Play(true);
			}
		}
	}
}
