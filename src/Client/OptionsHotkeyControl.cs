/*
 * Forwards hotkey rebinds to the enclosing OptionsTabControls found in Start. Calls made before
 * Start, or with no such parent, are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class OptionsHotkeyControl : MonoBehaviour
	{
		[SerializeField]
		private Object label;

		/// <summary>
		/// Every read wraps the serialized label in a new UpgradeToTMPro.
		/// </summary>
		public UpgradeToTMPro _label
		{
			get { return new UpgradeToTMPro(label); }
		}

		public EvilRebindInput rebind;

		OptionsTabControls tab;

		void Start ()
		{
			tab = GetComponentInParent<OptionsTabControls>();
		}

		public void SetKeycode(string hotkeyId, KeyCode code) {
			if (tab != null)
			{
				tab.SetKeycode (hotkeyId, code);
			}
		}
	}
}
