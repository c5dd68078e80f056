/*
 * Relays both asset link creation callbacks to the components on the GameObjects in forwardTo,
 * optionally only for one AssetLink. Entries that are null or are this GameObject are skipped,
 * which keeps this object's own handlers, already called by AssetLink, from running twice. Each
 * forwarded call is wrapped so an exception is logged and the rest still run.
 */
using UnityEngine;
using System.Linq;

namespace Seltalia.Client
{
	public class AssetLinkCallbackForwarder : EvilBehaviour, IAssetLinkCallbacks, IAssetLinkCallbackLate {

		public AssetLink optionalAssetLink;

		public GameObject[] forwardTo = new GameObject[0];
		
		#region IAssetLinkCallbacks implementation
		
		void IAssetLinkCallbacks.OnAssetLinkCreated (AssetLink owner, GameObject instance)
		{
			if (optionalAssetLink != null && optionalAssetLink != owner)
				return;

			for (int i = 0; i < forwardTo.Length; ++i){
				var forward = forwardTo[i];
				if (forward == null || forward == gameObject) continue;

				foreach (IAssetLinkCallbacks callback in forward.GetComponents(typeof(IAssetLinkCallbacks)))
				{
					try
					{
						callback.OnAssetLinkCreated(owner, instance);
					}
					catch (System.Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		
		void IAssetLinkCallbackLate.OnAssetLinkCreatedLate(AssetLink owner, UnityEngine.GameObject instance)
		{
			if (optionalAssetLink != null && optionalAssetLink != owner)
				return;

			for (int i = 0; i < forwardTo.Length; ++i){
				var forward = forwardTo[i];
				if (forward == null || forward == gameObject) continue;

				foreach (IAssetLinkCallbackLate callback in forward.GetComponents(typeof(IAssetLinkCallbackLate)))
				{
					try
					{
						callback.OnAssetLinkCreatedLate(owner, instance);
					}
					catch (System.Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		/// <summary>
		/// Grows forwardTo by one element for each new object; an object already in the array is
		/// ignored.
		/// </summary>
		public void AddUnique(GameObject go){
			if (forwardTo.Contains(go)) return;

			System.Array.Resize(ref forwardTo, forwardTo.Length + 1);
			forwardTo[forwardTo.Length - 1] = go;
		}
		
		#endregion
	}
}
