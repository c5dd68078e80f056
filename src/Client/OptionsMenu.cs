/*
 * Hosts one options tab at a time under tabTransform: it instantiates the tab from one of four
 * prefabs and destroys the previous tab when switching. Apply, Reload and Reset forward to the
 * current tab. Each frame, the apply button is enabled only while that tab reports changes.
 * Switching away from a tab that has unapplied changes, and that asks for it, first shows a
 * three-button dialog; its apply and discard callbacks then finish the switch. NextTab and
 * PreviousTab cycle through the four tabs in declaration order and wrap at both ends.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class OptionsMenu : FullScreenMenu
    {
        /// <summary>
        /// The declaration order matches the cycle that NextTab and PreviousTab walk.
        /// </summary>
        enum Tab
        {
            Graphics,
            Gameplay,
            Sound,
            Controls
        }

        [SerializeField]
        private RectTransform tabTransform;

        /// <summary>
        /// The single live tab instance, parented to tabTransform. It is null right after the old
        /// tab is destroyed, and it stays null if the chosen prefab is unset.
        /// </summary>
        private OptionsTab currentTab;
        [SerializeField]
        private Button graphicsButton;
        [SerializeField]
        private Button gameplayButton;
        [SerializeField]
        private Button soundButton;
        [SerializeField]
        private Button controlsButton;
        [SerializeField]
        private Button applyButton;

        [SerializeField]
        private OptionsTabGraphics graphicsOptionsPrefab;
        [SerializeField]
        private OptionsTabGameplay gameplayOptionsPrefab;
        [SerializeField]
        private OptionsTabSound soundOptionsPrefab;
        [SerializeField]
        private OptionsTabControls controlsOptionsPrefab;

        /// <summary>
        /// Prefab that is instantiated fresh for every apply prompt.
        /// </summary>
        [SerializeField]
        private ThreeButtonDialog threeButtonDialog;

        #region EvilBehaviour

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            // A tab left under tabTransform from an earlier enable is adopted as it is rather than
            // replaced, so its pending edits survive. Only an empty container opens the graphics
            // tab.
            if (tabTransform.childCount > 0)
            {
                currentTab = tabTransform.GetChild(0).GetComponent<OptionsTab>();
            }
            else
            {
                OpenGraphicsOptions();
            }
        }

        #endregion // EvilBehaviour

        #region API

        public void Apply()
        {
            if (currentTab != null)
            {
                currentTab.Apply();
            }
        }

        public void Reload()
        {
            if (currentTab != null)
            {
                currentTab.Reload();
            }
        }

        public void Reset()
        {
            if (currentTab != null)
            {
                currentTab.Reset();
            }
        }

        public void OpenGraphicsOptions()
        {
            OpenOptionsTab(Tab.Graphics);
        }

        public void OpenGameplayOptions()
        {
            OpenOptionsTab(Tab.Gameplay);
        }

        public void OpenSoundOptions()
        {
            OpenOptionsTab(Tab.Sound);
        }

        public void OpenControlsOptions()
        {
            OpenOptionsTab(Tab.Controls);
        }

        public void OpenApplyDialog(Action onApply, Action onDiscard)
        {
            // The dialog is parented to this menu. Button 1 runs onApply and button 2 runs
            // onDiscard. Button 3 gets no callback here, so choosing it leaves the current tab and
            // its edits untouched.
            ThreeButtonDialog dialog = UnityEngine.Object.Instantiate(threeButtonDialog);
            dialog.transform.SetParent(transform, false);
            dialog.DescriptionLabel = LocaManager.Get(Loca.ui_menu_options_unapplied_changes);
            dialog.Button1Label = LocaManager.Get(Loca.ui_menu_apply);
            dialog.Button2Label = LocaManager.Get(Loca.ui_menu_discard);
            dialog.Button3Label = LocaManager.Get(Loca.ui_menu_cancel);
            dialog.OnButton1Clicked = onApply;
            dialog.OnButton2Clicked = onDiscard;
        }

        #endregion // API

        #region EvilUpdate

        public override void EvilUpdate()
        {
            base.EvilUpdate();

            // Re-evaluated every frame because a tab's HasChanges can change at any time, for
            // example when a toggle is flipped.
            applyButton.interactable = currentTab != null && currentTab.HasChanges;
        }

        #endregion // EvilUpdate

        /// <summary>
        /// Finds the current tab by the concrete tab component it or its children carry, then opens
        /// the next one: Graphics, Gameplay, Sound, Controls, then back to Graphics.
        /// </summary>
        public void NextTab()
        {
            if (currentTab.GetComponentInChildren<OptionsTabGraphics>() != null)
            {
                OpenGameplayOptions();
            }
            else if (currentTab.GetComponentInChildren<OptionsTabGameplay>() != null)
            {
                OpenSoundOptions();
            }
            else if (currentTab.GetComponentInChildren<OptionsTabSound>() != null)
            {
                OpenControlsOptions();
            }
            else if (currentTab.GetComponentInChildren<OptionsTabControls>() != null)
            {
                OpenGraphicsOptions();
            }
        }

        /// <summary>
        /// The reverse of NextTab, so Graphics wraps around to Controls.
        /// </summary>
        public void PreviousTab()
        {
            if (currentTab.GetComponentInChildren<OptionsTabGraphics>() != null)
            {
                OpenControlsOptions();
            }
            else if (currentTab.GetComponentInChildren<OptionsTabGameplay>() != null)
            {
                OpenGraphicsOptions();
            }
            else if (currentTab.GetComponentInChildren<OptionsTabSound>() != null)
            {
                OpenGameplayOptions();
            }
            else if (currentTab.GetComponentInChildren<OptionsTabControls>() != null)
            {
                OpenSoundOptions();
            }
        }

        private void OpenOptionsTab(Tab tab)
        {
            // The switch is deferred while the tab has pending changes and requests a prompt. Each
            // dialog callback first applies or reloads the tab, then calls this method again with
            // the same tab to finish the switch. Cancelling keeps the current tab open.
            if (currentTab != null && currentTab.HasChanges && currentTab.RequestApplyOnChange)
            {
                OpenApplyDialog(
                            () => { Apply(); OpenOptionsTab(tab); },
                            () => { Reload(); OpenOptionsTab(tab); }
                            );
                return;
            }
            else if (currentTab != null)
            {
                UnityEngine.Object.Destroy(currentTab.gameObject);
                currentTab = null;
            }

            OptionsTab prefab = null;
            switch (tab) {
                case Tab.Graphics:
                    prefab = graphicsOptionsPrefab;
                    break;

                case Tab.Gameplay:
                    prefab = gameplayOptionsPrefab;
                    break;

                case Tab.Sound:
                    prefab = soundOptionsPrefab;
                    break;

                case Tab.Controls:
                    prefab = controlsOptionsPrefab;
                    break;
            }
            // An unset prefab leaves currentTab null. Apply, Reload, Reset and EvilUpdate all
            // tolerate that.
            if (prefab != null)
            {
                currentTab = Instantiate(prefab);
                currentTab.transform.SetParent(tabTransform, false);
            }

            // Only the open tab's button is disabled, so it can't be reopened while showing.
            // Buttons that aren't assigned are skipped.
            if (graphicsButton != null)
            {
                graphicsButton.interactable = (tab != Tab.Graphics);
            }
            if (gameplayButton != null)
            {
                gameplayButton.interactable = (tab != Tab.Gameplay);
            }
            if (soundButton != null)
            {
                soundButton.interactable = (tab != Tab.Sound);
            }
            if (controlsButton != null)
            {
                controlsButton.interactable = (tab != Tab.Controls);
            }
        }
    }
}
