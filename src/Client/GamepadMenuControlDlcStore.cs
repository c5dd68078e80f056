/*
 * Drives DLC store navigation with a gamepad: only vertical input moves through the DLC list, and
 * selecting an entry also clicks it. Start clicks the purchase button through OK, and the XBox_Y
 * button clicks the restore button.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Internal.Client;
using UnityEngine;
using UnityEngine.SceneManagement;
using TeamUtility.IO;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	public class GamepadMenuControlDlcStore : GamepadMenuControl
	{
		[SerializeField]
		private DlcStore dlcStore;
		
		[SerializeField]
		private GameObject purchaseButton;

		[SerializeField]
		private GameObject restoreButton;

		public int DlcCount{ get{ return dlcStore.DlcList.Count; } }

		protected override List<GameObject> Controls
		{
			// A new list is built from DlcList on every access, so it always mirrors the current
			// store entries.
			get{ return dlcStore.DlcList.ConvertAll(dlc => dlc.gameObject); }
		}

		protected override void SelectNext(bool vertical)
		{
			// Horizontal input is ignored. Wrapping skips no entries: with 3 DLCs, next from 2
			// gives 0 and previous from 0 gives 2.
			if(vertical)
			{
				Select (DlcCount == 0 ? -1 : (selectedIndex + 1) % DlcCount);
			}
		}

		protected override void SelectPrevious(bool vertical)
		{
			if(vertical)
			{
				Select (DlcCount == 0 ? -1 : (selectedIndex + DlcCount - 1) % DlcCount);
			}
		}

		protected override void Select(int index)
		{
			base.Select(index);
			Unpress();

			var eventData = new PointerEventData(EventSystem.current);
			// After base.Select has moved selectedIndex, this repeats the exit and bounds handling
			// against DlcList and ends with a pointer click on the chosen entry instead of an
			// enter event.
			if (0 <= selectedIndex && selectedIndex < DlcCount)
			{
				ExecuteEvents.Execute(dlcStore.DlcList[selectedIndex].gameObject, eventData, ExecuteEvents.pointerExitHandler);
			}

			if (DlcCount == 0)
			{
				index = -1;
			}
			selectedIndex = index;

			if (selectedIndex < 0)
			{
				return;
			}

			if (selectedIndex >= DlcCount)
			{
				selectedIndex = 0;
			}

			ExecuteEvents.Execute(dlcStore.DlcList[selectedIndex].gameObject, eventData, ExecuteEvents.pointerClickHandler);
		}

		protected override void OK()
		{
			if (purchaseButton != null)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(purchaseButton, eventData, ExecuteEvents.pointerClickHandler);
			}
		}

		private void Restore()
		{
			if (restoreButton != null)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(restoreButton, eventData, ExecuteEvents.pointerClickHandler);
			}
		}

		protected override void OnUpdate()
		{
			if(InputManager.GetButtonDown("XBox_Y"))
			{
				Restore();
			}
		}
	}
}
