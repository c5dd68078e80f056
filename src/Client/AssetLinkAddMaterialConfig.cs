/*
 * When an asset link is created, makes sure the new instance's root carries a MaterialConfig
 * component.
 */
using UnityEngine;

namespace Seltalia.Client{
	public class AssetLinkAddMaterialConfig : EvilBehaviour, IAssetLinkCallbacks {


		#region IAssetLinkCallbacks implementation

		public void OnAssetLinkCreated (AssetLink owner, GameObject instance)
		{
			instance.GetOrAddComponent<MaterialConfig>();
		}

		#endregion

	}
}
