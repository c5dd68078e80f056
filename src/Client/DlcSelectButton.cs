/*
 * Shows one DLC entry in a selection list: its preview image, title and slot number, plus selected
 * and owned markers. SetDlc stores the DLC and fills the title and image. The write-only
 * properties toggle markers or set text, and each skips a reference left unassigned.
 */
namespace Seltalia.Client
{
    using Seltalia.Internal.Client;
    using Seltalia.Shared;
    using UnityEngine;
    using UnityEngine.UI;

    public class DlcSelectButton : EvilBehaviour
    {
        [SerializeField]
        private Object slot;

        [SerializeField]
        private Image preview;

        [SerializeField]
        private Object title;

        [SerializeField]
        private Image selected;

        [SerializeField]
        private Image owned;

        public GlobalDlcManager.Dlc Dlc { get; private set; }

        public bool IsSelected
        {
            set
            {
                if (this.selected != null)
                {
                    this.selected.gameObject.SetActive(value);
                }
            }
        }

        public bool Owned
        {
            set
            {
                if (this.owned != null)
                {
                    this.owned.gameObject.SetActive(value);
                }
            }
        }

        public int Slot
        {
            set
            {
                if (this.slot != null)
                {
                    // Slot 3 shows as "3.".
                    this._slot.s_text(value + ".");
                }
            }
        }

        /// <summary>
        /// Each access builds a new wrapper around the serialized text object.
        /// </summary>
        private UpgradeToTMPro _slot => new UpgradeToTMPro(this.slot);

        private UpgradeToTMPro _title => new UpgradeToTMPro(this.title);

        public void SetDlc(GlobalDlcManager.Dlc dlc)
        {
            this.Dlc = dlc;
            this._title.s_text(dlc.Title);
            this.preview.sprite = EvilUI.LoadSprite(dlc.ImageSmall);
        }
    }
}
