/*
 * Radial menu that creates one button per visible ActionItem from a hidden prototype and spaces
 * the buttons evenly on a circle. SetHandle maps an input direction to the button lying within 18
 * degrees of it. The SelectedButton setter sends pointer enter and exit events, and Click forwards
 * a pointer click and reports whether the menu should submit. Build subscribes to item state
 * changes, and a change into or out of Hidden sets a flag so the next EvilUpdate tears the buttons
 * down and builds them again. Menus with fixedButtons keep their serialized buttons and refuse
 * both rebuilding and teardown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Seltalia.Client
{

	public class RingMenu : EvilBehaviour, IEvilUpdate
	{
		[SerializeField]
		private float radius = 150;
		[SerializeField]
		private ActionButton ringMenuButtonPrototype;
		[SerializeField]
		private List<ActionButton> buttons = new List<ActionButton>();
		/// <summary>
		/// Parallel to buttons: entry i is the unit direction of buttons[i], so both lists must be
		/// added to and cleared together.
		/// </summary>
		[SerializeField]
		private List<Vector3> buttonRotations = new List<Vector3>();
		[SerializeField]
		private Image handle;
		[SerializeField]
		private Image confirmButton;
		private List<ActionItem> actionItems = new List<ActionItem>();

		public static bool InScene = false;
		public BoxCollider DeadZone;
		public RingMenuProviderClient ParentProvider;

		[SerializeField]
		private bool fixedButtons;
		private bool rebuild;
		private bool showConfirmButton;
		/// <summary>
		/// When set, Close clicks the last button chosen by SetHandle, even if the selection was
		/// cleared since.
		/// </summary>
		public bool alwaysSubmitWhenChoosen;
		[SerializeField]
		private UnityEvent onCloseWithoutButton;

		/// <summary>
		/// Keeps the latest SetHandle result, including null, and survives the selection being
		/// cleared by a zero direction.
		/// </summary>
		private ActionButton lastSelectedButton;
		private ActionButton selectedButton;
		public ActionButton SelectedButton
		{
			get { return selectedButton; }
			private set
			{
				// Events fire only on a real change: exit on the old button first, then enter on
				// the new one. The confirm image shows only while something is selected after
				// ShowConfirmButton was called.
				if (selectedButton != value)
				{
					if (selectedButton != null)
					{
						var exitData = new PointerEventData(EventSystem.current);
						ExecuteEvents.Execute<IPointerExitHandler>(SelectedButton.gameObject, exitData, ExecuteEvents.pointerExitHandler);
					}

					selectedButton = value;

					if (selectedButton != null)
					{
						var enterData = new PointerEventData(EventSystem.current);
						ExecuteEvents.Execute<IPointerEnterHandler>(SelectedButton.gameObject, enterData, ExecuteEvents.pointerEnterHandler);
					}
					
					if (confirmButton != null)
						confirmButton.enabled = selectedButton != null && showConfirmButton;
				}
			}
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			if (confirmButton != null)
				confirmButton.enabled = false;
			showConfirmButton = false;
			
			if (ringMenuButtonPrototype != null)
			{
				// The prototype stays inactive so that only its instantiated copies are visible.
				ringMenuButtonPrototype.gameObject.SetActive(false);
			}
		}

		protected override void OnEvilDisable()
		{
			base.OnEvilDisable();
			if (ringMenuButtonPrototype != null)
			{
				ringMenuButtonPrototype.gameObject.SetActive(false);
			}
		}

		public void Build(List<ActionItem> actionItems)
		{
			if (fixedButtons)
			{
				Fail("Cannot rebuild a fixed RingMenu");
				return;
			}

			this.actionItems = actionItems;
			// The lambda subscribes each item it receives to state changes and keeps only items
			// that are not Hidden.
			var realActionItems = actionItems.Peek(x =>
			{
				x.OnStateChanged += ItemStateChanged;
				return !x.States.Has(ActionItemState.Hidden);
			});
			if (realActionItems.Count == 0)
				return;
			// Example: four items give 90 degrees. The first button sits straight up at (0,
			// radius), and rotating by -90 degrees about the forward axis moves the next one
			// clockwise, to (150, 0) with radius 150.
			var angle = 360f / realActionItems.Count;
			var direction = new Vector3(0, 1, 0);
			var rotation = Quaternion.AngleAxis(-angle, Vector3.forward);
			
			for (int i = 0; i < realActionItems.Count; ++i)
			{
				var actionItem = realActionItems[i];
				var button = Instantiate(ringMenuButtonPrototype);
				button.name = actionItem.ringItem.name;
				button.transform.SetParent(this.transform, false);
				button.GetComponent<RectTransform>().anchoredPosition = new Vector3(direction.x * radius, direction.y * radius, 0);
				button.Init(actionItem);
				// Turns the button so its up axis points outward along its direction.
				button.Rotate(Quaternion.FromToRotation(Vector3.up, direction));
				button.gameObject.SetActive(true);
				buttons.Add(button);
				buttonRotations.Add(direction);
				direction = rotation * direction;
			}
		}

		private void ItemStateChanged(ActionItem item, ActionItemState oldState, ActionItemState newState)
		{
			// Only a change into or out of Hidden alters the layout, so other state changes are
			// ignored.
			if (oldState.Has(ActionItemState.Hidden) || newState.Has(ActionItemState.Hidden))
			{
				rebuild = true;
			}
		}

		void IEvilUpdate.EvilUpdate()
		{
			// The rebuild is deferred to the update loop rather than done inside the state-change
			// callback.
			if (rebuild)
				Rebuild();
		}

		public void SetHandle(Vector3 direction)
		{
			if (handle != null)
			{
				// A zero direction clears the selection only when a handle image is assigned.
				if (direction == Vector3.zero)
				{
					handle.enabled = false;
					SelectedButton = null;
					return;
				}

				handle.enabled = true;
				handle.transform.localRotation = Quaternion.FromToRotation(Vector3.up, direction);
			}

			ActionButton selected = null;
			for (int i = 0; i < buttonRotations.Count; ++i)
			{
				// Each button accepts directions within 18 degrees on either side. With more than
				// ten buttons the zones overlap, and the lowest index wins because of the break.
				if (Vector3.Angle(direction, buttonRotations[i]) <= 18)
				{
					selected = buttons[i];
					break;
				}
			}

			lastSelectedButton = selected;
			SelectedButton = selected;
		}

		public bool Click()
		{
			if (SelectedButton == null)
				return false;
			
			var doSubmit = true;
			
			if (SelectedButton.Item != null)
			{
				if (!SelectedButton.Item.States.Has(ActionItemState.Enabled))
					return false;
				// Sub-menu items are still clicked but return false so the caller does not submit.
				// Buttons without an item always submit.
				doSubmit = !SelectedButton.Item.IsSubMenuItem();
			}
			
			var clickData = new PointerEventData(EventSystem.current);
			ExecuteEvents.Execute<IPointerClickHandler>(SelectedButton.gameObject, clickData, ExecuteEvents.pointerClickHandler);
			return doSubmit;
		}

		private void Rebuild()
		{
			// The flag is cleared before rebuilding so the next update does not repeat the work.
			rebuild = false;
			CloseNoSubmit();
			Build(actionItems);
		}

		public void Close()
		{
			if (alwaysSubmitWhenChoosen)
			{
				if (lastSelectedButton != null)
				{
					// Temporarily restores the remembered button so Click acts on it, then clears
					// it, which fires its exit event.
					SelectedButton = lastSelectedButton;
					Click();
					SelectedButton = null;
				}
				else if (onCloseWithoutButton != null)
				{
					onCloseWithoutButton.Invoke();
				}
			}

			CloseNoSubmit();
		}

		public void CloseNoSubmit()
		{
			// Fixed buttons are never destroyed.
			if (fixedButtons)
				return;
			for (int i = 0; i < buttons.Count; ++i)
			{
				if (buttons[i] != null)
				{
					if (buttons[i].Item != null)
						buttons[i].Item.OnStateChanged -= ItemStateChanged;
					buttons[i].DeInit();
					UnityEngine.Object.Destroy(buttons[i].gameObject);
				}
			}
			buttons.Clear();
			buttonRotations.Clear();
		}

		public void ShowConfirmButton()
		{
			showConfirmButton = true;
			if (SelectedButton != null && confirmButton != null)
				confirmButton.enabled = true;
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
