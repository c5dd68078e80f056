/*
 * Lets a gamepad operate an options tab. Vertical input moves through the inspector-assigned
 * control list through the base class. Horizontal input adjusts the selected row's slider, and
 * confirm flips the toggle of the pressed row. The OK, Cancel and Apply buttons are looked up by
 * name under the enclosing OptionsMenu and clicked with synthetic pointer events. Menu switching
 * changes OptionsMenu tabs.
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
    public class GamepadMenuControlOptions : GamepadMenuControl
    {
        [SerializeField]
        private GameObject defaultButton = null;
        [SerializeField]
        private List<GameObject> controls = new List<GameObject>();
        protected override System.Collections.Generic.List<GameObject> Controls
        {
            get
            {
                return this.controls;
            }
        }
        protected override void SelectNext(bool vertical)
        {
            if (vertical)
                base.SelectNext(vertical);
            else
            {
                // Horizontal input changes the selected row's slider by 1 for whole-number sliders
                // and by 0.05 otherwise. Rows without an interactable slider ignore it.
                if (selectedIndex >= 0 && selectedIndex < Controls.Count)
                {
                    Slider slider = Controls[selectedIndex].GetComponentInChildren<Slider>();
                    if (slider != null && slider.interactable)
                        slider.value += (float)(slider.wholeNumbers ? 1 : 0.05);
                }
            }
        }
        protected override void SelectPrevious(bool vertical)
        {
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
        }
        protected override void Confirm()
        {
            // Confirm works on pressedIndex, while slider steps use selectedIndex. An out-of-range
            // pressedIndex does nothing.
            if (pressedIndex >= 0 && pressedIndex < Controls.Count)
            {
                Toggle toggle = Controls[pressedIndex].GetComponentInChildren<Toggle>();
                if(toggle != null && toggle.interactable)
                    toggle.isOn = !toggle.isOn;
            }
        }
        protected override void OK()
        {
            // FindChildRecursive is asked for the transform named OKButton under the nearest
            // OptionsMenu; GetComponentInParent also checks this object itself. When nothing is
            // found, no click is sent.
            Transform t = GetComponentInParent<OptionsMenu>().transform.FindChildRecursive("OKButton");
            if (t)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(t.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        protected override void Cancel()
        {
            // Same lookup as OK, using the name CancelButton.
            Transform t = GetComponentInParent<OptionsMenu>().transform.FindChildRecursive("CancelButton");
            if (t != null)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(t.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        private void Apply()
        {
            // Reached only from the Y button in OnUpdate, and it clicks whatever ApplyButton the
            // lookup returns.
            Transform t = GetComponentInParent<OptionsMenu>().transform.FindChildRecursive("ApplyButton");
            if (t != null)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(t.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        private void Default()
        {
            // Unlike the named buttons, the defaults button is wired in the inspector.
            if(defaultButton != null)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                ExecuteEvents.Execute<IPointerClickHandler>(defaultButton.gameObject, eventData, ExecuteEvents.pointerClickHandler);
            }
        }
        protected override void NextMenu()
        {
            // Menu switching moves between OptionsMenu tabs rather than between areas of this
            // control.
            GetComponentInParent<OptionsMenu>().NextTab();
        }
        protected override void PreviousMenu()
        {
            GetComponentInParent<OptionsMenu>().PreviousTab();
        }
        protected override void OnUpdate()
        {
            // Y applies the settings, and Back clicks the defaults button.
            if (InputManager.GetButtonDown("XBox_Y"))
                Apply();
            if (InputManager.GetButtonDown("Back"))
                Default();
        }
    }
}
