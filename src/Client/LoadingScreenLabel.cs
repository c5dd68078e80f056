/*
 * On each enable, writes the localized text of its entry, resolved with no arguments, into the
 * text component on the same object, if there is one.
 */
using UnityEngine;
using UnityEngine.Networking;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class LoadingScreenLabel : EvilBehaviour
	{
		public Loca.EntryV text;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			var upgradeToText = UpgradeToTMPro.FromGameObject(gameObject);
			if (upgradeToText.IsSet)
			{
				upgradeToText.s_text(LocaManager.Get(text.GetFixed(EvilEnumerable.Empty<Loca.EntryV>())));
			}
		}
	}

}
