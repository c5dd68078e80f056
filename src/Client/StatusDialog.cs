/*
 * Dialog with a single description text. Its label may be any text object, read and written
 * through a fresh UpgradeToTMPro wrapper on each access. It swallows every key press and closes by
 * destroying its own GameObject.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class StatusDialog : MenuDialog
    {
        [SerializeField]
        Object descriptionLabel;

        UpgradeToTMPro _descriptionLabel
        {
            get { return new UpgradeToTMPro(descriptionLabel); }
        }

        public string DescriptionLabel {
            get { return _descriptionLabel.text; }
            set { _descriptionLabel.s_text(value); }
        }

        public void Close()
        {
            Destroy(gameObject);
        }

		public override InputResult HandleKeyDown(KeyCode key)
		{
			return InputResult.Completed;
		}
    }
}
