/*
 * Drives the multiplayer map and mode selection screen from a gamepad. In the Maps area, up and
 * down step the map selection panel. In the Mode area, the selection wraps around the entries of
 * the mode selection panel, and pointer enter and exit events are sent to them so they show hover
 * highlighting. Confirm moves from maps to modes, and in modes it clicks the pressed mode and goes
 * back to maps. OK clicks the create button, and the Y button clicks the load button.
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
    public class GamepadMenuControlMPMaps : GamepadMenuControl
    {
        [SerializeField]
        private MapSelectionPanel mapSelectionPanel = null;
        [SerializeField]
        private ModeSelectionPanel modeSelectionPanel = null;
        [SerializeField]
        private GameObject createButton = null;
        [SerializeField]
        private GameObject loadButton = null;
        private Area area = Area.Maps;
        /// <summary>
        /// Number of GameMode enum values, read on enable. Select and the wrap-around arithmetic
        /// use it as the number of entries in modeSelectionPanel.Modes.
        /// </summary>
        private int maxModes;
        protected override void OnEvilEnable()
        {
            // The count is set before base.OnEvilEnable runs, so anything reached from the base
            // enable logic already sees it.
            maxModes = Enum<GameMode>.GetValues().Length;
            base.OnEvilEnable();
        }
        protected override System.Collections.Generic.List<GameObject> Controls
        {
            get
            {
                // A new list of the mode entries' GameObjects is built on every read.
                return modeSelectionPanel.Modes.ConvertAll<GameObject>(m=>m.gameObject);
            }
        }
        protected override void SelectNext(bool vertical)
        {
            switch (area)
            {
                case Area.Maps:
                    mapSelectionPanel.SelectNextMap();
                    break;
                case Area.Mode:
                    // Wraps forward through the modes. With 3 modes, index 2 goes to 0, and from
                    // -1 the first step lands on 0.
                    Select((selectedIndex + 1) % maxModes);
                    break;
            }
        }
        protected override void SelectPrevious(bool vertical)
        {
            switch (area)
            {
                case Area.Maps:
                    mapSelectionPanel.SelectPreviousMap();
                    break;
                case Area.Mode:
                    // Adding maxModes before subtracting keeps the dividend non-negative. With 3
                    // modes, index 0 goes to 2.
                    Select((selectedIndex + maxModes - 1) % maxModes);
                    break;
            }
        }
        protected override void Select(int index)
        {
            base.Select(index);
            Unpress();
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            // The pointer exit goes to the entry that selectedIndex points at after the base call
            // and Unpress have run.
            if (selectedIndex >= 0 && selectedIndex < maxModes)
                ExecuteEvents.Execute<IPointerExitHandler>(modeSelectionPanel.Modes[selectedIndex].gameObject, eventData, ExecuteEvents.pointerExitHandler);
            // With no modes, any request becomes -1, so no entry is indexed.
            if (maxModes == 0)
                index = -1;
            selectedIndex = index;
            if (selectedIndex < 0)
                return;
            // An index past the end falls back to the first mode, and that mode then receives a
            // pointer enter to highlight it.
            if (selectedIndex >= maxModes)
                selectedIndex = 0;
            ExecuteEvents.Execute<IPointerEnterHandler>(modeSelectionPanel.Modes[selectedIndex].gameObject, eventData, ExecuteEvents.pointerEnterHandler);
        }
        protected override void Confirm()
        {
            switch (area)
            {
                case Area.Maps:
                    NextMenu();
                    break;
                case Area.Mode:
                    // Acts on pressedIndex, not selectedIndex. When it is out of range, confirm
                    // does nothing and focus stays in the mode list.
                    if (pressedIndex >= 0 && pressedIndex < maxModes)
                    {
                        PointerEventData eventData = new PointerEventData(EventSystem.current);
                        ExecuteEvents.Execute<IPointerClickHandler>(modeSelectionPanel.Modes[pressedIndex].gameObject, eventData, ExecuteEvents.pointerClickHandler);
                        NextMenu();
                    }
                    break;
            }
        }
        protected override void OK()
        {
            if (createButton != null)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(createButton, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        /// <summary>
        /// Entering Mode selects nothing yet. Leaving calls Select(-1) while still in Mode, which
        /// sets selectedIndex to -1 before the area changes.
        /// </summary>
        protected override void NextMenu()
        {
            switch (area)
            {
                case Area.Maps:
                    area = Area.Mode;
                    break;
                case Area.Mode:
                    Select(-1);
                    area = Area.Maps;
                    break;
            }
        }
        protected override void PreviousMenu()
        {
            switch (area)
            {
                case Area.Maps:
                    area = Area.Mode;
                    break;
                case Area.Mode:
                    Select(-1);
                    area = Area.Maps;
                    break;
            }
        }
        private void LoadGame()
        {
            if(loadButton != null)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(loadButton.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        protected override void OnUpdate()
        {
            // Y clicks the load button when one is assigned.
            if (InputManager.GetButtonDown("XBox_Y"))
                LoadGame();
        }
        private enum Area
        {
            Maps, Mode
        };
    }
}
