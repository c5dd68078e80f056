/*
 * Single-button message dialog whose description and button texts are read and written through
 * wrapper properties. Clicking, or pressing Return, Escape or keypad Enter, destroys the dialog
 * and then invokes OnButtonClicked if it is assigned. Other keys fall through to the base handler.
 */
using System;

using UnityEngine;

namespace Seltalia.Client
{
    public class MessageDialog : MenuDialog
    {
        [SerializeField] private UnityEngine.Object descriptionLabel;
        [SerializeField] private UnityEngine.Object buttonLabel;

        public Action OnButtonClicked;

        private UpgradeToTMPro _descriptionLabel { get { return new UpgradeToTMPro(descriptionLabel); } }
        private UpgradeToTMPro _buttonLabel { get { return new UpgradeToTMPro(buttonLabel); } }

        public string DescriptionLabel { get { return _descriptionLabel.text; } set { _descriptionLabel.s_text(value); } }
        public string ButtonLabel { get { return _buttonLabel.text; } set { _buttonLabel.s_text(value); } }

        public void Click()
        {
            // Unity defers Destroy to the end of the frame, so the callback still runs on a live
            // object.
            Destroy(gameObject);
            if (OnButtonClicked != null)
                OnButtonClicked();
        }

        public override InputResult HandleKeyDown(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Return:
                case KeyCode.Escape:
                case KeyCode.KeypadEnter:
                    Click();
                    return InputResult.Completed;
            }
            return base.HandleKeyDown(key);
        }
    }
}
