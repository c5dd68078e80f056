/*
 * Right-clicking the attached input field empties its text, gives it focus and uses up the event;
 * the field is looked up on enable, so clicks before enabling do nothing.
 */
using Seltalia.Shared;
using Seltalia.Client;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.uGUI
{
    [EvilRequireComponent(typeof(InputField))]
    [EvilRequireComponent(typeof(EventTrigger))]
    class ClearOnRightClick : EvilBehaviour, IPointerClickHandler
    {
        private InputField _input;

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            this._input = this.GetComponent<InputField>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (this._input != null && eventData.button == PointerEventData.InputButton.Right)
            {
                this._input.text = string.Empty;
                this._input.Select();
                // Marks the event as used so other handlers that check it can skip this
                // right-click.
                eventData.Use();
            }
        }
    }
}
