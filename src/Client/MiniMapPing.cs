/*
 * Shows a ping marker on the minimap and creates ping providers on scene objects. A MiniMapPing
 * follows its MiniMapPingProvider's world position every update. CreatePing keeps at most one
 * provider per ping type on a GameObject, and PingAt builds a temporary object for a ping received
 * by RPC.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MiniMapPing : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		private static MiniMapPing lastActivePing;

		private MiniMapPingProvider provider;
		
		void IEvilUpdate.EvilUpdate()
		{
			if(provider != null)
				transform.localPosition = MiniMap.GetPositionOnMiniMap(provider.transform.position);
		}
		
		public void Init(MiniMapPingProvider provider)
		{
			this.provider = provider;
		
			if(provider != null)
				transform.localPosition = MiniMap.GetPositionOnMiniMap(provider.transform.position);
		}
		
		public void FadeOut()
		{
			// Uses Unity's overloaded null check so a ping that is already destroyed is skipped.
			if(this != null && gameObject != null)
			{
				DestroyObject(gameObject);
			}
		}
		
		[RPCTarget(true)]
		static void PingAt(Pos pos, PingType pingType, float lifeTime)
		{
			var go = new GameObject("Ping at " + pos);
			go.transform.position = pos.ToVector3Zero();
			
			CreatePing(go, pingType, false);
			
			// The object, and with it the provider, is destroyed after lifeTime seconds.
			Destroy(go, lifeTime);
		}
		
		public static void CreatePing(GameObject go, PingType pingType, bool silent = false)
		{
			var providers = ListPool<MiniMapPingProvider>.Get();
			try
			{
				go.GetComponents<MiniMapPingProvider>(providers);
				for(int i = 0; i < providers.Count; i++)
				{
					// An older provider of the same type is removed before the new one is added,
					// so pinging an object again replaces its ping.
					if(providers[i].PingType == pingType)
						Destroy(providers[i]);
				}
				
				var provider = go.AddComponent<MiniMapPingProvider>();
				// Type and silence are set right after AddComponent; the provider registers and
				// chooses its sound only once EvilStart has run.
				provider.Init(pingType, silent);
			}
			finally
			{
				ListPool<MiniMapPingProvider>.Free(ref providers);
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
