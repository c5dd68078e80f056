/*
 * Invokes onTrigger on the frame keyCode goes down. When hotkeyId is set, keyCode is taken from
 * the hotkey manager at start and again whenever mappings change.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Seltalia.Client
{
	public class KeyboardEventTrigger : MonoBehaviour 
	{
		public Template hotkeyId;

		public KeyCode keyCode;

		public UnityEvent onTrigger;

		private void Start()
		{
			if (hotkeyId != null)
			{
				HotkeyManager.OnHotkeyChanged += UpdateHotkey;
				UpdateHotkey();
			}
		}

		private void OnDestroy()
		{
			HotkeyManager.OnHotkeyChanged -= UpdateHotkey;
		}

		private void UpdateHotkey()
		{
			var hotkey = hotkeyId.Cmp<RMenuHotkey>();
			if (hotkey != null)
			{
				var hotkeyName = hotkey.GetValue<string>("HotkeyId");
				keyCode = HotkeyManager.instance.GetHotkeyMapping(hotkeyName);
			}
			else
			{
				// A template without an RMenuHotkey component clears the bound key.
				keyCode = KeyCode.None;
			}
		}
		
		private void Update()
		{
			if (Input.GetKeyDown(keyCode))
			{
				onTrigger.Invoke();
			}
		}
	}
}
