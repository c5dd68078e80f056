/*
 * Holds the synced list of buff objects on an entity and raises events when that list changes.
 * BuffsChanged is per instance, while the static AppliedBuffsChanged carries the owning GameObject
 * and also fires once at start. GetBuffsOfType filters the list by BuffType and skips null
 * entries.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	[RPCTarget]
	class BuffManagerClient : EvilBehaviour
	{
		[SynchFrom]
		public GameObject[] Buffs;
		
		public event Action BuffsChanged;
		public static event Action<GameObject> AppliedBuffsChanged;
		
		
		protected override void EvilStart()
		{
			base.EvilStart();
			// Fires at start so listeners see the entity's initial buffs without waiting for a
			// collection change.
			if (AppliedBuffsChanged != null)
				AppliedBuffsChanged(this.gameObject);
		}
		
		public static IEnumerable<BuffClient> GetBuffsOfType(GameObject go, BuffType buffType)
		{
			if (go == null)
				yield break;
			BuffManagerClient buffManager = go.GetComponent<BuffManagerClient>();
			if (buffManager == null)
				yield break;
			for (int i = 0; i < buffManager.Buffs.Length; i++)
			{
				BuffClient b = buffManager.Buffs[i] == null ? null : buffManager.Buffs[i].GetComponent<BuffClient>();
				
				if (b != null && b.BuffType == buffType)
					yield return b;
				
			}
		}

		[SynchFrom(SynchFromFlags.Collections)]
		void OnAppliedBuffsChanged(GameObject buff, CollectionChanged change)
		{
			if (AppliedBuffsChanged != null)
				AppliedBuffsChanged(this.gameObject);
			if (BuffsChanged != null)
				BuffsChanged();
		}
	}
}
