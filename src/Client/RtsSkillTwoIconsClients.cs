/*
 * Two skill entries swap their icon for a second sprite when a boolean read from NOMClient for the
 * provider's game object is true. Without that sprite or a provider, they show the base icon.
 */
namespace Seltalia.Client
{
	using Seltalia.Shared;
	using SeltaliaCommon;
	using UnityEngine;

	internal class RtsRockthrowerTwoIconsClient : RtsSkillItemClient, IRtsSkillTwoIconsClient
	{
		public Sprite siegedIcon;

		public override Sprite Icon(RingMenuProviderClient provider = null)
		{
			if (this.siegedIcon != null && provider != null && this.UseAlternativeIcon(provider))
			{
				return this.siegedIcon;
			}
			return base.Icon(provider);
		}

		public bool UseAlternativeIcon(RingMenuProviderClient provider)
		{
			// Each class reads its own key from NOMClient for the provider's game object; a null
			// provider never reaches here because Icon checks it first.
			return NOMClient.Instance.GetValue<bool>(provider.gameObject, 30428);
		}
	}

	internal class RtsSkeletonTwoIconsClient : RtsSkillItemClient, IRtsSkillTwoIconsClient
	{
		public Sprite bowIcon;

		public override Sprite Icon(RingMenuProviderClient provider = null)
		{
			if (this.bowIcon != null && provider != null && this.UseAlternativeIcon(provider))
			{
				return this.bowIcon;
			}
			return base.Icon(provider);
		}

		public bool UseAlternativeIcon(RingMenuProviderClient provider)
		{
			return NOMClient.Instance.GetValue<bool>(provider.gameObject, 43918);
		}
	}
}
