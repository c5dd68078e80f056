/*
 * Text input dialog with yes and no buttons whose callbacks receive the entered text. The yes
 * button is enabled only while the field is non-empty, which is checked every update. Yes does
 * nothing while the button is disabled; otherwise it calls OnYesClicked and destroys the dialog.
 * No always calls OnNoClicked and destroys it. Return and keypad Enter trigger Yes, Escape
 * triggers No, and the label properties read and write the wrapped text objects.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class InputDialog : MenuDialog, IEvilUpdate
	{
		public InputField inputField;
		public Button yesButton;
		public Action<string> OnYesClicked;
		public Action<string> OnNoClicked;

		[SerializeField]
		private UnityEngine.Object descriptionLabel;
		[SerializeField]
		private UnityEngine.Object yesButtonLabel;
		[SerializeField]
		private UnityEngine.Object noButtonLabel;
		[SerializeField]
		private UnityEngine.Object placeholder;

		void IEvilUpdate.EvilUpdate ()
		{
			yesButton.interactable = !string.IsNullOrEmpty (inputField.text);
		}

		private UpgradeToTMPro _descriptionLabel {
			get {
				return new UpgradeToTMPro (descriptionLabel);
			}
		}

		private UpgradeToTMPro _yesButtonLabel {
			get {
				return new UpgradeToTMPro (yesButtonLabel);
			}
		}

		private UpgradeToTMPro _noButtonLabel {
			get {
				return new UpgradeToTMPro (noButtonLabel);
			}
		}

		private UpgradeToTMPro _placeholder {
			get {
				return new UpgradeToTMPro (placeholder);
			}
		}

		public string DescriptionLabel {
			get {
				return _descriptionLabel.text;
			}
			set {
				_descriptionLabel.s_text (value);
			}
		}

		public string YesButtonLabel {
			get {
				return _yesButtonLabel.text;
			}
			set {
				_yesButtonLabel.s_text (value);
			}
		}

		public string NoButtonLabel {
			get {
				return _noButtonLabel.text;
			}
			set {
				_noButtonLabel.s_text (value);
			}
		}

		public string Placeholder {
			get {
				return _placeholder.text;
			}
			set {
				_placeholder.s_text (value);
			}
		}

		protected override void EvilStart ()
		{
			base.EvilStart ();
			// Focuses the field at start so the user can type without clicking it first.
			inputField.ActivateInputField ();
			inputField.Select ();
		}

		public void Yes ()
		{
			// An empty field leaves the dialog open.
			if (yesButton.interactable) {
				if (OnYesClicked != null) {
					OnYesClicked (inputField.text);
				}

				Destroy (gameObject);
			}
		}

		public void No ()
		{
			if (OnNoClicked != null) {
				OnNoClicked (inputField.text);
			}

			Destroy (gameObject);
		}

		public override InputResult HandleKeyDown (KeyCode key)
		{
			switch (key) {
			case KeyCode.Return:
			case KeyCode.KeypadEnter:
				Yes ();
				// Reported as handled even when Yes did nothing because the field was empty.
				return InputResult.Completed;
			case KeyCode.Escape:
				No ();
				return InputResult.Completed;
			}
			// Other keys go to the base dialog.
			return base.HandleKeyDown (key);
		}
	}
}
