/*
 * Writes the localized text of a serialized entry into the object's text component when it is
 * enabled. Reload repeats the same write, so callers can refresh the label without toggling the
 * object.
 */
using UnityEngine;
using UnityEngine.Networking;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class LocaLabel : EvilBehaviour
	{
		public LocaSerializable text;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			var upgradeToText = UpgradeToTMPro.FromGameObject(gameObject);
			if (upgradeToText.IsSet)
			{
				upgradeToText.s_text(LocaManager.Get(text));
			}
		}

		public void Reload()
		{
			var upgradeToText = UpgradeToTMPro.FromGameObject(gameObject);
			if (upgradeToText.IsSet)
			{
				upgradeToText.s_text(LocaManager.Get(text));
			}
		}
	}

}
