/*
 * Gives gamepad navigation to a menu whose subclass supplies the Controls list. Enabled instances
 * sit in a static priority queue, and only the one All.Peek returns reads input each update.
 * Directional buttons move selectedIndex, with skipping of unavailable controls and wrap-around.
 * Submit down and up become pointer down, click and up on the selected control through
 * ExecuteEvents. Input is processed only while the device is a joystick, as set by
 * InputDeviceChanged, which also toggles overlays and hint icons. Next and Previous hand focus to
 * linked menus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeamUtility.IO;
using Seltalia.Shared;
using Seltalia.Internal.Client;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public abstract class GamepadMenuControl : EvilBehaviour, IEvilUpdate
	{
		[SerializeField]
		private int priority;
		[SerializeField]
		private bool horizontal;
		[SerializeField]
		private bool vertical = true;
		[SerializeField]
		private GameObject cancelButton;
		[SerializeField]
		private Scrollbar scrollbar;
		[SerializeField]
		private GamepadMenuControl previousMenu;
		[SerializeField]
		private GamepadMenuControl nextMenu;
		[SerializeField]
		private List<GameObject> overlays = new List<GameObject>();
		[SerializeField]
		protected bool jumpToNextMenuOnConfirm = false;

		protected bool active = false;

		/// <summary>
		/// Menus register here on enable with their serialized priority and leave on disable; Peek
		/// decides which single menu reacts.
		/// </summary>
		private static PriorityQueue<GamepadMenuControl> All = new PriorityQueue<GamepadMenuControl>();

		protected int selectedIndex = -1;
		protected int pressedIndex = -1;

		protected abstract List<GameObject> Controls{ get; }

		/// <summary>
		/// These flags are static, so a held button fires once across all menus until it is
		/// released, even if another menu becomes the top one before the release.
		/// </summary>
		private static bool handledNextVertical = false;
		private static bool handledPreviousVertical = false;
		private static bool handledNextHorizontal = false;
		private static bool handledPreviousHorizontal = false;
		private static bool handledCancel = false;
		private static bool handledNextMenu = false;
		private static bool handledPreviousMenu = false;

		void IEvilUpdate.EvilUpdate()
		{
            // Only the top menu, and never while a video plays, handles input; the others return
            // before touching the shared flags.
            if(All.Peek() != this || EvilUI.IsVideoPlaying())
            {
                return;
            }

			if(vertical && !handledPreviousVertical)
			{
				if(InputManager.GetButtonDown("MenuUp") || InputManager.GetButtonDown("MenuUpDigital"))
				{
					SelectPrevious(true);
					handledPreviousVertical = true;
				}
			}

			if(vertical && handledPreviousVertical)
			{
				if(InputManager.GetButtonUp("MenuUp") || InputManager.GetButtonUp("MenuUpDigital"))
				{
					handledPreviousVertical = false;
				}
			}

			if(vertical && !handledNextVertical)
			{
				if(InputManager.GetButtonDown("MenuDown") || InputManager.GetButtonDown("MenuDownDigital"))
				{
					handledNextVertical = true;
					SelectNext(true);
				}
			}
			
			if(vertical && handledNextVertical)
			{
				if(InputManager.GetButtonUp("MenuDown") || InputManager.GetButtonUp("MenuDownDigital"))
				{
					handledNextVertical = false;
				}
			}

			if(horizontal && !handledPreviousHorizontal)
			{
				if(InputManager.GetButtonDown("MenuLeft") || InputManager.GetButtonDown("MenuLeftDigital"))
				{
					SelectPrevious(false);
					handledPreviousHorizontal = true;
				}
			}

			if(horizontal && handledPreviousHorizontal)
			{
				if(InputManager.GetButtonUp("MenuLeft") || InputManager.GetButtonUp("MenuLeftDigital"))
				{
					handledPreviousHorizontal = false;
				}
			}

			if(horizontal && !handledNextHorizontal)
			{
				if(InputManager.GetButtonDown("MenuRight") || InputManager.GetButtonDown("MenuRightDigital"))
				{
					SelectNext(false);
					handledNextHorizontal = true;
				}
			}
			
			if(horizontal && handledNextHorizontal)
			{
				if(InputManager.GetButtonUp("MenuRight") || InputManager.GetButtonUp("MenuRightDigital"))
				{
					handledNextHorizontal = false;
				}
			}

			if (active)
			{
				// Submit press and release are split so the control can show a pressed state
				// between Press and Confirm.
				if(InputManager.GetButtonDown("Submit"))
				{
					Press();
				}
				if(InputManager.GetButtonUp("Submit"))
				{
					Confirm();
				}
				if(InputManager.GetButtonDown("Start"))
				{
					OK();
				}
				if(!handledCancel && InputManager.GetButtonDown("Cancel"))
				{
					Cancel();
					handledCancel = true;
				}
				if(handledCancel && InputManager.GetButtonUp("Cancel"))
				{
					handledCancel = false;
				}
				if(!handledNextMenu && InputManager.GetButtonDown("Next"))
				{
					NextMenu();
					handledNextMenu = true;
				}
				if(handledNextMenu && InputManager.GetButtonUp("Next"))
				{
					handledNextMenu = false;
				}
				if(!handledPreviousMenu && InputManager.GetButtonDown("Previous"))
				{
					PreviousMenu();
					handledPreviousMenu = true;
				}
				if(handledPreviousMenu && InputManager.GetButtonUp("Previous"))
				{
					handledPreviousMenu = false;
				}
				
				// Right-stick scrolling: an axis value of 1 lowers scrollbar.value by 0.05 on each
				// update.
				float v_scroll = InputManager.GetAxis("LookVertical");
				if(v_scroll != 0 && scrollbar != null)
				{
					scrollbar.value -= v_scroll / 20;
				}

				OnUpdate();
			}
		}

		protected override void OnEvilEnable()
		{
            base.OnEvilEnable();
			All.Add(this, priority);

			if(InputAdapter.Instance != null)
			{				
				InputAdapter.Instance.InputDeviceChanged += InputDeviceChanged;
			}
		}

		protected override void EvilStart()
		{
            // Applies the current device once at start, so overlays and selection match it without
            // waiting for a change event.
            base.EvilStart();
			if(InputAdapter.Instance != null)
			{
				InputDeviceChanged(InputAdapter.inputDevice);
			}
		}

		protected override void OnEvilDisable()
		{
            base.OnEvilDisable();
			All.Remove(this);

			if(InputAdapter.Instance != null)
			{
				InputAdapter.Instance.InputDeviceChanged -= InputDeviceChanged;
			}
		}

		protected virtual void InputDeviceChanged(InputDevice device)
		{
			// Overlays follow the device; hint icons inside them, including inactive ones, are
			// given a chance to reappear through TryActivate.
			active = device == InputDevice.Joystick;

			for (int i=0; i<overlays.Count; ++i)
			{
				overlays[i].SetActive(active);
				if(active)
				{
					var childHints = ListPool<GamepadInputHint>.Get();
					try
					{
						overlays[i].GetComponentsInChildren(true, childHints);
						for (int j=0; j<childHints.Count; ++j)
						{
							childHints[j].TryActivate();
						}
					}
					finally
					{
						ListPool<GamepadInputHint>.Free(ref childHints);
					}
				}
			}

			// Only the top menu on a joystick selects its first control; every other case clears
			// the selection.
			Select (active && (All.Peek() == this) ? 0 : -1);
		}

		/// <summary>
		/// Available means active in the hierarchy and either without a Button in its children or
		/// with an interactable one.
		/// </summary>
		private bool IsButtonAvailable(int index)
		{
			var button = Controls[index].GetComponentInChildren<Button>();

			return Controls[index].activeInHierarchy && (button == null || button.interactable);
		}

		protected virtual void SelectNext(bool vertical)
		{
			if (Controls.Count == 0)
			{
				return;
			}

			// Steps forward with wrap until it finds an available control, comes back to the
			// start, or has tried Count times. For example, with 4 controls, from index 1 with
			// index 2 unavailable, it lands on 3. If none is available, the last index tried is
			// selected anyway.
			var index = selectedIndex;
			var tries = 0;
			do
			{
				index = (index + 1) % Controls.Count;
			} while (!IsButtonAvailable(index) && index != selectedIndex && ++tries < Controls.Count);
			Select (index);
		}

		protected virtual void SelectPrevious(bool vertical)
		{
			if (Controls.Count == 0)
			{
				return;
			}

			var index = selectedIndex;
			var tries = 0;
			do
			{
				index = (index + Controls.Count - 1) % Controls.Count;
			} while (!IsButtonAvailable(index) && index != selectedIndex && ++tries < Controls.Count);
			Select (index);
		}

		protected virtual void Select(int index)
		{
			// Any pending press is released first, so a press never carries over to another
			// control.
			Unpress();

			var eventData = new PointerEventData(EventSystem.current);
			if (0 <= selectedIndex && selectedIndex < Controls.Count)
			{
				ExecuteEvents.Execute(Controls[selectedIndex], eventData, ExecuteEvents.pointerExitHandler);
			}
			
			// Empty Controls forces -1. An index past the end wraps to 0, and a negative one just
			// leaves nothing selected after the old control got its exit event.
			if (Controls.Count == 0)
			{
				index = -1;
			}
			selectedIndex = index;
			
			if (selectedIndex < 0)
			{
				return;
			}
			
			if (selectedIndex >= Controls.Count)
			{
				selectedIndex = 0;
			}
			
			ExecuteEvents.Execute(Controls[selectedIndex], eventData, ExecuteEvents.pointerEnterHandler);
		}

		protected void Press()
		{
			if (0 <= selectedIndex && selectedIndex < Controls.Count)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(Controls[selectedIndex], eventData, ExecuteEvents.pointerDownHandler);
				pressedIndex = selectedIndex;
			}
		}

		protected void Unpress()
		{
			if (0 <= pressedIndex && pressedIndex < Controls.Count)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(Controls[pressedIndex], eventData, ExecuteEvents.pointerUpHandler);
				pressedIndex = -1;
			}
		}

		protected virtual void Confirm()
		{
			// Acts only on a pending press from Press, so a Submit release without a matching
			// press does nothing.
			if (0 <= pressedIndex && pressedIndex < Controls.Count)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(Controls[pressedIndex], eventData, ExecuteEvents.pointerClickHandler);
				ExecuteEvents.Execute(Controls[pressedIndex], eventData, ExecuteEvents.pointerUpHandler);
				pressedIndex = -1;

				if(jumpToNextMenuOnConfirm)
				{
					NextMenu();
				}
			}
		}

		protected virtual void OK()
		{
		}

		protected virtual void Cancel()
		{
			if (cancelButton != null)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(cancelButton, eventData, ExecuteEvents.pointerClickHandler);
			}
		}

		protected virtual void NextMenu()
		{
			// Focus moves only when All.Update accepts the change; this menu is then cleared, and
			// the target menu is reset and moved to its first available control.
			if(nextMenu != null && All.Update(nextMenu, 0))
			{
				Select(-1);
				nextMenu.Select(-1);
				nextMenu.SelectNext(true);
			}
		}

		protected virtual void PreviousMenu()
		{
			if(previousMenu != null && All.Update(previousMenu, 0))
			{
				Select(-1);
				previousMenu.Select(-1);
				previousMenu.SelectNext(true);
			}
		}

		protected virtual void OnUpdate()
		{
		}
	}
}
