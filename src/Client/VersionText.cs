/*
 * Writes Utils.GitHashHead into this object's text component each time it is enabled, if such a
 * component is found.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class VersionText : EvilBehaviour
	{
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			UpgradeToTMPro t = UpgradeToTMPro.FromGameObject(gameObject);
			if (t.IsSet)
			{
				t.s_text(global::Utils.GitHashHead);
			}
		}
	}
}
