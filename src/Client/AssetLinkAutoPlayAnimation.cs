/*
 * Marks the new instance's Animation to play automatically. An instance root without an Animation
 * component throws, and AssetLink logs that exception.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class AssetLinkAutoPlayAnimation : EvilBehaviour, IAssetLinkCallbacks {

		#region IAssetLinkCallbacks implementation

		public void OnAssetLinkCreated (AssetLink owner, GameObject instance)
		{
			instance.GetComponent<Animation>().playAutomatically = true;
		}
		#endregion
	}
}
