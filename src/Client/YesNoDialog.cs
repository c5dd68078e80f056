/*
 * Shows a confirmation dialog whose description and button captions are read and written through
 * string properties. Yes and No destroy the dialog, then invoke their optional callback. Return or
 * keypad Enter acts as Yes, Escape as No, and other keys fall through to the base handler.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class YesNoDialog : MenuDialog
	{
		[SerializeField] private UnityEngine.Object descriptionLabel;
		[SerializeField] private UnityEngine.Object yesButtonLabel;
        [SerializeField] private UnityEngine.Object noButtonLabel;

        public Action OnYesClicked;
		public Action OnNoClicked;

		/// <summary>
		/// Each access wraps the serialized object in a new UpgradeToTMPro, so no wrapper is kept
		/// between reads and writes.
		/// </summary>
		private UpgradeToTMPro _descriptionLabel { get { return new UpgradeToTMPro(descriptionLabel); } }
        private UpgradeToTMPro _yesButtonLabel { get { return new UpgradeToTMPro(yesButtonLabel); } }
        private UpgradeToTMPro _noButtonLabel { get { return new UpgradeToTMPro(noButtonLabel); } }

		public string DescriptionLabel
		{
            get { return _descriptionLabel.text; }
			set { 
				_descriptionLabel.s_text(value);
			}
		}
		
		public string YesButtonLabel
		{
			get { return _yesButtonLabel.text; }
			set {
				_yesButtonLabel.s_text(value);
			}
		}
		
		public string NoButtonLabel
		{
			get { return _noButtonLabel.text; }
			set {
				_noButtonLabel.s_text(value);
			}
		}
		
		public void Yes()
		{
			// Unity defers Destroy until the end of the frame, so the callback below still runs.
			Destroy(gameObject);
			if (OnYesClicked != null)
				OnYesClicked();
		}
		
		public void No()
		{
			Destroy(gameObject);
			if (OnNoClicked != null)
				OnNoClicked();
		}
		
		public override InputResult HandleKeyDown(KeyCode key)
		{
			switch (key)
            {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
					Yes();
					return InputResult.Completed;
				case KeyCode.Escape:
					No();
					return InputResult.Completed;
			}
			
			return base.HandleKeyDown(key);
		}
	}
}
