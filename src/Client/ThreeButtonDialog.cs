/*
 * Runs a dialog with a description and three buttons. Each button runs its optional callback and
 * then destroys the dialog. Escape acts as the third button. The label properties wrap the
 * serialized objects in a new UpgradeToTMPro on every access.
 */
using System;
using UnityEngine;

namespace Seltalia.Client {


	public class ThreeButtonDialog : MenuDialog {
		[SerializeField]
		private UnityEngine.Object descriptionLabel;
		[SerializeField]
		private UnityEngine.Object button1Label;
		[SerializeField]
		private UnityEngine.Object button2Label;
		[SerializeField]
		private UnityEngine.Object button3Label;

		public System.Action OnButton1Clicked;
		public System.Action OnButton2Clicked;
		public System.Action OnButton3Clicked;


		private UpgradeToTMPro _descriptionLabel { get { return new UpgradeToTMPro(descriptionLabel); } }
		private UpgradeToTMPro _button1Label { get { return new UpgradeToTMPro(button1Label); } }
		private UpgradeToTMPro _button2Label { get { return new UpgradeToTMPro(button2Label); } }
		private UpgradeToTMPro _button3Label { get { return new UpgradeToTMPro(button3Label); } }


		public string DescriptionLabel { get { return _descriptionLabel.text; } set { _descriptionLabel.s_text(value); } }
		public string Button1Label { get { return _button1Label.text; } set { _button1Label.s_text(value); } }
		public string Button2Label { get { return _button2Label.text; } set { _button2Label.s_text(value); } }
		public string Button3Label { get { return _button3Label.text; } set { _button3Label.s_text(value); } }


		public void Button1() {
			if(OnButton1Clicked != null) {
				OnButton1Clicked();
			}
			// The callback runs before the dialog is destroyed, so it can still read the labels.
			Destroy(gameObject);
		}

		public void Button2() {
			if (OnButton2Clicked != null) {
				OnButton2Clicked();
			}
			Destroy(gameObject);
		}

		public void Button3() {
			if (OnButton3Clicked != null) {
				OnButton3Clicked();
			}
			Destroy(gameObject);
		}

		public override InputResult HandleKeyDown(KeyCode key) {
			switch (key) {
				case KeyCode.Escape:
					// Escape is treated as the third button: its callback runs, the dialog closes,
					// and the key is reported as handled.
					Button3();
					return InputResult.Completed;
			}
			return base.HandleKeyDown(key);
		}
	}
}
