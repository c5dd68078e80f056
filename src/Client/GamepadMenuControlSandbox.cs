/*
 * Drives the sandbox setup screen from a gamepad across three areas: map list, faction box and
 * setting rows. A private Area value routes directional input to the map selection panel, the
 * faction box, or the base list plus slider steps on the selected row. Confirm advances through
 * the areas or flips a pressed row's toggle, and menu switching cycles through the areas in either
 * direction. OK starts the game through LoadingManager, and the X button cycles the player colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using TeamUtility.IO;
using UnityEngine.UI;

namespace Seltalia.Client
{
    public class GamepadMenuControlSandbox : GamepadMenuControl
    {
        [SerializeField]
        private MapSelectionPanel mapSelectionPanel = null;
        [SerializeField]
        private FactionSelectionBox factionSelection = null;
        [SerializeField]
        private List<GameObject> settingControls = new List<GameObject>();
        /// <summary>
        /// Current input target. It starts on the map list, and the navigation, confirm and menu
        /// overrides switch on it.
        /// </summary>
        private Area area = Area.Maps;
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
            // A device change while active sends focus back to the map list, and -1 is passed to
            // Select.
            if (active)
            {
                area = Area.Maps;
                Select(-1);
            }
        }
        protected override void SelectNext(bool vertical)
        {
            switch (area)
            {
                // In the map area, only vertical input moves between maps. Horizontal input is
                // ignored.
                case Area.Maps:
                    if (vertical)
                        mapSelectionPanel.SelectNextMap();
                    break;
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
                        if (selectedIndex >= 0 && selectedIndex < Controls.Count)
                        {
                            // Slider step is 1 for whole-number sliders and 0.05 otherwise, so
                            // 0.50 becomes 0.55.
                            Slider slider = Controls[selectedIndex].GetComponentInChildren<Slider>();
                            if (slider != null && slider.interactable)
                                slider.value += (float)(slider.wholeNumbers ? 1 : 0.05);
                        }
                    }
                    break;
            }
        }
        protected override void SelectPrevious(bool vertical)
        {
            switch (area)
            {
                // Mirror of SelectNext. Up moves to the previous map, and left and up drive the
                // faction box.
                case Area.Maps:
                    if (vertical)
                        mapSelectionPanel.SelectPreviousMap();
                    break;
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
                            // Lowers the slider by the same step that SelectNext adds.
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
                case Area.Maps:
                    NextMenu();
                    break;
                case Area.Faction:
                    NextMenu();
                    break;
                case Area.Settings:
                    // In the settings area, confirm flips the toggle at pressedIndex when that
                    // index is in range and the toggle is interactable.
                    if (pressedIndex >= 0 && pressedIndex < Controls.Count)
                    {
                        Toggle toggle = Controls[pressedIndex].GetComponentInChildren<Toggle>();
                        if (toggle != null && toggle.interactable)
                            toggle.isOn = !toggle.isOn;
                    }
                    break;
            }
        }
        protected override void OK()
        {
            // Starts the game directly instead of clicking a button.
            LoadingManager.StartGame();
        }
        /// <summary>
        /// Cycles Maps, Faction, Settings, then back to Maps. Only Settings gets row 0 selected,
        /// and the other two areas pass -1.
        /// </summary>
        protected override void NextMenu()
        {
            switch (area)
            {
                case Area.Maps:
                    area = Area.Faction;
                    Select(-1);
                    break;
                case Area.Faction:
                    area = Area.Settings;
                    Select(0);
                    break;
                case Area.Settings:
                    area = Area.Maps;
                    Select(-1);
                    break;
            }
        }
        /// <summary>
        /// Reverse of NextMenu: Maps goes to Settings with row 0, and the other two step back with
        /// -1.
        /// </summary>
        protected override void PreviousMenu()
        {
            switch (area)
            {
                case Area.Maps:
                    area = Area.Settings;
                    Select(0);
                    break;
                case Area.Faction:
                    area = Area.Maps;
                    Select(-1);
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
                    // Moves the local player to the next of four colour slots, wrapping so 3
                    // becomes 0. This needs both a client instance and a local player.
                    RNetworkServer.SetColorIndex(pl.UniqueID, (pl.ColorIndex+1)%4);
                }
            }
        }
        protected override void OnUpdate()
        {
            // X is the only extra button on this screen.
            if (InputManager.GetButtonDown("XBox_X"))
                ChangeColor();
        }
        private enum Area
        {
            Maps, Faction, Settings
        };
    }
}
