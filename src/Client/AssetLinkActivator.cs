/*
 * Drives an AssetLink from this component's enabled state. Enabling assigns the serialized asset
 * and instantiates it; disabling destroys the instance and clears the asset but leaves the
 * AssetLink component in place.
 */
using UnityEngine;
using Seltalia.Client;

namespace Seltalia.Client
{
    public class AssetLinkActivator : EvilBehaviour
    {
		[SerializeField] private GameObject asset;
		
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();


			var link = this.GetOrAddComponent<AssetLink>();
			link.Asset = asset;
			link.InitAssetLinkInThis();
		}
		
		protected override void OnEvilDisable()
		{
			base.OnEvilDisable();
			
			var link = GetComponent<AssetLink>();
			if (link != null)
			{
				link.DestroyAssetInstance();
				link.Asset = null;
			}
		}
	}
}
