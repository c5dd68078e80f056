/*
 * Fills a scrolling list with one button per available DLC from GlobalDlcManager. It shows the
 * selected entry's title, description, price and large image, and handles purchase, restore and
 * play. Enabling subscribes ReloadDlcList to the manager's list-updated event and rebuilds the
 * list; disabling removes that handler and cancels the connector. ReloadDlcList destroys and
 * recreates every button, then calls SelectDlc, which fills the info panel and sets whether the
 * purchase button can be clicked. Playing a DLC opens its configured menu inside a connector
 * callback and, for a sandbox menu, tries to preselect the DLC's first map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class DlcStore : FullScreenMenu
    {
        [SerializeField]
        private EvilScrollRect listScrollRect;
        [SerializeField]
        private UnityEngine.UI.Scrollbar listScrollbar;
        [SerializeField]
        private DlcSelectButton dlcSelectButtonPrototype;
        /// <summary>
        /// Name, description and price are held as plain objects and wrapped in UpgradeToTMPro by
        /// the properties below; a new wrapper is built on every access.
        /// </summary>
        [SerializeField]
        private UnityEngine.Object dlcName;
        [SerializeField]
        private UnityEngine.Object dlcDescription;
        [SerializeField]
        private EvilScrollRect infoScrollRect;
        [SerializeField]
        private UnityEngine.UI.Scrollbar infoScrollbar;
        [SerializeField]
        private UnityEngine.Object dlcPrice;
        [SerializeField]
        private UnityEngine.UI.Image dlcImage;
        [SerializeField]
        private GameObject purchaseButton;
        [SerializeField]
        private LocaLabel purchaseLabel;
        [SerializeField]
        private GameObject restoreButton;

        /// <summary>
        /// Button whose DLC fills the info panel, or null when nothing is selected; PurchaseDlc
        /// buys this entry.
        /// </summary>
        private DlcSelectButton selectedDlc;
        /// <summary>
        /// Stays false until ReloadDlcList has auto-selected the first entry, and is reset on every
        /// enable and by RestorePurchases so the next reload selects the first DLC again.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// Keeps the 90-unit button shift below from being applied again on later enables, which
        /// would otherwise move the buttons further each time.
        /// </summary>
        private bool buttonsShifted = false;
        [SerializeField]
        private DlcPlayActions actions;

        [NonSerialized]
        private EvilUI.ServerConnector connector;
        private List<DlcSelectButton> dlcList = new List<DlcSelectButton>();

        private UpgradeToTMPro _dlcName
        {
			get { return new UpgradeToTMPro(dlcName); }
        }

        private UpgradeToTMPro _dlcDescription
        {
			get { return new UpgradeToTMPro(dlcDescription); }
        }

        private UpgradeToTMPro _dlcPrice
        {
			get { return new UpgradeToTMPro(dlcPrice); }
        }

        public List<DlcSelectButton> DlcList
        {
            get { return dlcList; }
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            GlobalDlcManager.OnDlcListUpdated += ReloadDlcList;

            initialized = false;
            if (this.dlcSelectButtonPrototype != null)
            {
                this.dlcSelectButtonPrototype.gameObject.SetActive(false);
            }

            // When the platform cannot restore transactions, the restore button is hidden, the
            // purchase button moves +90 on x and the cancel button moves -90 on x.
            if (GlobalPlatformManager.CanRestoreTransactions == false && !buttonsShifted)
            {
                buttonsShifted = true;
                if (purchaseButton != null)
                {
                    purchaseButton.transform.position += new Vector3(90, 0, 0);
                }
                if (restoreButton != null)
                {
                    restoreButton.SetActive(false);
                }
                if (cancelButton != null)
                {
                    cancelButton.transform.position -= new Vector3(90, 0, 0);
                }
            }

            if (purchaseLabel != null)
            {
                // The label id depends on whether the platform purchase is immediate, and Reload
                // is called so the new id is shown.
                purchaseLabel.text.id = GlobalPlatformManager.IsPurchaseImmediate ? Loca.ui_menu_purchase_immediately.id : Loca.ui_menu_purchase.id;
                purchaseLabel.Reload();
            }

            ReloadDlcList();
        }

        protected override void OnEvilDisable()
        {
            // Mirrors the subscription in OnEvilEnable so the static event stops calling
            // ReloadDlcList on this disabled menu.
            GlobalDlcManager.OnDlcListUpdated -= ReloadDlcList;
            this.connector.CancelConnect();
            base.OnEvilDisable();
        }

        public override void EvilUpdate()
        {
            base.EvilUpdate();
            this.connector.EndConnect();
        }

        private void ReloadDlcList()
        {
            // Every rebuild starts from an empty list, so the previous buttons are destroyed
            // first.
            ClearDlcList();
            List<GlobalDlcManager.Dlc> dlcs = GlobalDlcManager.Dlcs;
            for (int i = 0; i < dlcs.Count; i++)
            {
                if (!dlcs[i].IsAvailable)
                {
                    continue;
                }
                DlcSelectButton button = Instantiate(dlcSelectButtonPrototype);
                button.transform.SetParent(this.listScrollRect.Content.transform, false);
                // Slot counts only the buttons added so far, so it starts at 1 and skips
                // unavailable DLCs: with A unavailable followed by B and C, B gets slot 1 and C
                // gets slot 2.
                button.Slot = dlcList.Count + 1;
                button.SetDlc(dlcs[i]);
                button.IsSelected = false;
                button.Owned = dlcs[i].IsOwned;
                if (dlcList.Count > 0)
                {
                    // Stacks each button one height of the previous button below it; the first
                    // button keeps the position it got from the prototype.
                    button.transform.localPosition = dlcList.Last().transform.localPosition - dlcList.Last().GetComponent<RectTransform>().sizeDelta.y * Vector3.up;
                }

                // The Play child stays visible only for an owned DLC that has an entry in actions
                // with the same Dlc and a non-null Menu.
                if (!button.Dlc.IsOwned || this.actions == null ||
                    !this.actions.Actions.Exists(action => action.Dlc == button.Dlc && action.Menu != null))
                {
                    button.gameObject.GetChild("Play").SetActive(false);
                }
                button.gameObject.SetActive(true);
                dlcList.Add(button);
            }

            // Only the first reload after an enable or a restore selects the top entry; later
            // reloads clear the selection, which empties the info panel and disables purchase.
            if (initialized == false && dlcList.Count > 0)
            {
                SelectDlc(dlcList[0]);
                initialized = true;
            }
            else
            {
                SelectDlc(null);
            }

            // Content height is the DLC count times the prototype height, e.g. 5 DLCs of height 60
            // give 300.
            this.listScrollRect.Content.sizeDelta = new Vector2(this.listScrollRect.Content.sizeDelta.x, dlcs.Count * dlcSelectButtonPrototype.GetComponent<RectTransform>().sizeDelta.y);
            if (this.listScrollbar != null)
            {
                // Steps are the overflowing rows plus one: with content 300, view height 180 and
                // row height 60, (300 - 180) / 60 + 1 = 3 steps, and the int cast drops any
                // fractional row.
                this.listScrollbar.numberOfSteps = (int)((this.listScrollRect.Content.sizeDelta.y - this.listScrollRect.Height) / dlcSelectButtonPrototype.GetComponent<RectTransform>().sizeDelta.y + 1f);
            }
        }

		public void	SelectDlc(DlcSelectButton dlcButton)
		{
			// The old button is deselected before switching, so at most one button shows as
			// selected.
			if (null != selectedDlc)
				selectedDlc.IsSelected = false;

			selectedDlc = dlcButton;

			GlobalDlcManager.Dlc dlc = null;
			if (null != selectedDlc)
			{
				selectedDlc.IsSelected = true;
				dlc = selectedDlc.Dlc;
			}

			// With no DLC every info field is blanked and the image made fully transparent, so no
			// earlier sprite stays visible.
			if (dlc == null)
			{
				if (dlcName != null)
				{
					this._dlcName.s_text(string.Empty);
				}
				if (dlcDescription != null)
				{
					this._dlcDescription.s_text(string.Empty);
				}
				if (dlcPrice != null)
				{
					this._dlcPrice.s_text(string.Empty);
				}
				if (dlcImage != null)
				{
                    dlcImage.color = new Color(0,0,0,0);
					dlcImage.sprite = null;
				}
			}
			else
			{
				if (dlcName != null)
				{
                    this._dlcName.s_text(dlc.Title);
				}
				if (dlcDescription != null)
				{
                    this._dlcDescription.s_text(dlc.Description);
				}
				if (dlcPrice != null)
				{
                    this._dlcPrice.s_text(dlc.Price);
				}
				if (dlcImage != null)
				{
                    dlcImage.color = new Color(1, 1, 1, 1);
                    dlcImage.sprite = EvilUI.LoadSprite(dlc.ImageLarge);
				}
			}

			// The info text scrolls back to the top for each new selection.
			infoScrollRect.SetScrollbarValue(0f);

			if (purchaseButton)
			{
				// A null DLC makes the button non-interactable; e.g. an owned, purchasable DLC on
				// an immediate-purchase platform also gives false.
				var purchaseButtonComponent = purchaseButton.GetComponent<UnityEngine.UI.Button>();
				// an owned dlc can only be bought again if the platform has no immediate purchase flow
				purchaseButtonComponent.interactable = dlc != null && dlc.IsPurchasable && (!dlc.IsOwned || !GlobalPlatformManager.IsPurchaseImmediate);
			}
        }

        private void ClearDlcList()
        {
            for (int i = 0; i < dlcList.Count; i++)
            {
                if (dlcList[i] != null)
                {
                    Destroy(dlcList[i].gameObject);
                }
            }
            dlcList.Clear();
        }


        public void PurchaseDlc()
        {
            if (selectedDlc == null || selectedDlc.Dlc == null)
            {
                return;
            }

            GlobalPlatformManager.Purchase(selectedDlc.Dlc);
        }

        public void RestorePurchases()
        {
            initialized = false;
            GlobalPlatformManager.RestoreTransactions();
            ReloadDlcList();
        }

        public void PlayDlc(DlcSelectButton button)
        {
            if (button.Dlc == null)
            {
                return;
            }

            if (this.actions == null)
            {
                return;
            }

            // Takes the first action whose Dlc matches; if there is none, nothing happens.
            var action = this.actions.Actions.Find(a => a.Dlc == button.Dlc);
            if (action == null)
            {
                return;
            }

            // The menu opens inside the connector callback, and map preselection runs only when
            // the opened menu carries a SandboxMenu and the DLC lists at least one map.
            this.connector.BeginConnect(() =>
            {
                GameObject menu = EvilUI.OpenFullscreenMenu(this, action.Menu, true);
                if (menu != null && menu.GetComponent<SandboxMenu>())
                {
                    MapSelectionPanel mapSelection = menu.GetComponentInChildren<MapSelectionPanel>();
                    var maps = action.Dlc.Maps;
                    if (mapSelection && maps != null && maps.Length > 0)
                    {
                        mapSelection.StartCoroutine(TryPreselectMap(mapSelection, maps[0]));
                    }
                }
            });
        }

        private System.Collections.IEnumerator TryPreselectMap(MapSelectionPanel mapSelection, string mapName)
        {
            // Waits at most 10 × 0.5 s = 5 s for the panel to list any maps, because its list can
            // still be empty right after the menu opens.
            for (int i = 0; i < 10 && mapSelection.maps.Count() == 0; i++)
                yield return new WaitForSeconds(0.5f);

            // Compares the lowercased scene name with mapName as given; if nothing matches or the
            // list stayed empty, no map is selected.
            var mapButton = mapSelection.maps.Find(map => map.Scene.SceneName.ToLowerInvariant() == mapName);
            if (mapButton)
            {
                mapSelection.SelectMap(mapButton);
            }
        }
    }
}
