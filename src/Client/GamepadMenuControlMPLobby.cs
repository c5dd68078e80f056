/*
 * Drives the multiplayer lobby menu from a gamepad by overriding the shared GamepadMenuControl
 * hooks. A private Area value decides where input goes: the faction selection box, or a list of
 * setting rows whose sliders and toggles are adjusted directly. Confirm and menu switching move
 * focus between the two areas, and each switch resets the row selection. Extra face buttons,
 * checked in OnUpdate, cycle the player colour, flip the ready toggle and click the invite button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using TeamUtility.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class GamepadMenuControlMPLobby : GamepadMenuControl
    {
        [SerializeField]
        private FactionSelectionBox factionSelection = null;
        [SerializeField]
        private List<GameObject> settingControls = new List<GameObject>();
        [SerializeField]
        private GameObject inviteFriendButton = null;
        [SerializeField]
        private Toggle readyToggle = null;
        [SerializeField]
        private GameObject playButton = null;
        /// <summary>
        /// Which part of the lobby receives gamepad input. Every navigation and confirm override
        /// switches on it, and it starts on the faction box.
        /// </summary>
        private Area area = Area.Faction;
        protected override System.Collections.Generic.List<GameObject> Controls
        {
            get
            {
                return this.settingControls;
            }
        }
        protected override void InputDeviceChanged(InputDevice device)
        {
            base.InputDeviceChanged(device);
            // When the input device changes while this control is active, focus returns to the
            // faction box and -1 is passed to Select, so no setting row stays chosen.
            if (active)
            {
                area = Area.Faction;
                Select(-1);
            }
        }
        protected override void SelectNext(bool vertical)
        {
            switch (area)
            {
                case Area.Faction:
                    if (vertical)
                        factionSelection.SelectDown();
                    else
                        factionSelection.SelectRight();
                    break;
                case Area.Settings:
                    if (vertical)
                        base.SelectNext(vertical);
                    else
                    {
                        // On a settings row, horizontal input nudges the row's child slider
                        // instead of moving the selection. Whole-number sliders step by 1 and
                        // others by 0.05, so 0.50 becomes 0.55. Rows without an interactable
                        // slider ignore the input.
                        if (selectedIndex >= 0 && selectedIndex < Controls.Count)
                        {
                            Slider slider = Controls[selectedIndex].GetComponentInChildren<Slider>();
                            if (slider != null && slider.interactable)
                                slider.value += (float)(slider.wholeNumbers ? 1 : 0.05);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Mirrors SelectNext: up and left go to the faction box, and on a settings row left lowers
        /// the slider by the same step.
        /// </summary>
        protected override void SelectPrevious(bool vertical)
        {
            switch (area)
            {
                case Area.Faction:
                    if (vertical)
                        factionSelection.SelectUp();
                    else
                        factionSelection.SelectLeft();
                    break;
                case Area.Settings:
                    if (vertical)
                        base.SelectPrevious(vertical);
                    else
                    {
                        if (selectedIndex >= 0 && selectedIndex < Controls.Count)
                        {
                            Slider slider = Controls[selectedIndex].GetComponentInChildren<Slider>();
                            if (slider != null && slider.interactable)
                                slider.value -= (float)(slider.wholeNumbers ? 1 : 0.05);
                        }
                    }
                    break;
            }
        }
        protected override void Confirm()
        {
            switch (area)
            {
                case Area.Faction:
                    // Confirming in the faction box only hands focus over to the settings list.
                    NextMenu();
                    break;
                case Area.Settings:
                {
                    // Flips the toggle under the selected row when it is interactable. Rows
                    // without a toggle are left unchanged.
                    Toggle toggle = Controls[selectedIndex].GetComponentInChildren<Toggle>();
                    if (toggle != null && toggle.interactable)
                        toggle.isOn = !toggle.isOn;
                    break;
                }
            }
        }
        protected override void OK()
        {
            if (playButton != null)
            {
                // A fresh PointerEventData is sent as a click to the play button, so its own click
                // handlers run as if it were pressed. Nothing happens while the field is
                // unassigned.
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(playButton, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        /// <summary>
        /// With only two areas, next and previous behave the same and flip between them. Entering
        /// settings selects row 0, and returning to factions passes -1.
        /// </summary>
        protected override void NextMenu()
        {
            switch (area)
            {
                case Area.Faction:
                    area = Area.Settings;
                    Select(0);
                    break;
                case Area.Settings:
                    area = Area.Faction;
                    Select(-1);
                    break;
            }
        }
        protected override void PreviousMenu()
        {
            switch (area)
            {
                case Area.Faction:
                    area = Area.Settings;
                    Select(0);
                    break;
                case Area.Settings:
                    area = Area.Faction;
                    Select(-1);
                    break;
            }
        }
        private void ChangeColor()
        {
            if(NetworkClient.Instance != null)
            {
                Player pl = NetworkClient.Instance.LocalPlayer;
                if(pl != null)
                {
                    // Asks the server to move the local player to the next of four colour slots,
                    // wrapping around, so index 3 becomes 0. This is skipped when there is no
                    // client instance or no local player.
                    RNetworkServer.SetColorIndex(pl.UniqueID, (pl.ColorIndex+1)%4);
                }
            }
        }
        private void Ready()
        {
            // Flipping isOn goes through the Toggle itself, so any listeners on the ready toggle
            // run as they would for a click.
            if (readyToggle != null && readyToggle.interactable)
                readyToggle.isOn = !readyToggle.isOn;
        }
        private void InviteFriend()
        {
            // activeSelf checks only the button's own active flag, so a button switched off is not
            // clicked.
            if(inviteFriendButton != null && inviteFriendButton.activeSelf)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(inviteFriendButton, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        /// <summary>
        /// Each button is checked for a press that went down this frame. X cycles the colour, Back
        /// toggles ready and Y invites, and several can fire in the same frame.
        /// </summary>
        protected override void OnUpdate()
        {
            if (InputManager.GetButtonDown("XBox_X"))
                ChangeColor();
            if (InputManager.GetButtonDown("Back"))
                Ready();
            if (InputManager.GetButtonDown("XBox_Y"))
                InviteFriend();
        }
        private enum Area
        {
            Faction, Settings
        };
    }
}
