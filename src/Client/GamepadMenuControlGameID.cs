/*
 * Turns the gamepad into a digit-code entry. Left and right move a handle between the digit
 * fields, and up and down roll the selected digit. Confirming passes the joined digits to
 * OnSubmit, clicks the submit button, and destroys this object. Cancelling clicks the cancel
 * button and also destroys it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using TextMeshPro = UnityEngine.UI.Text;

namespace Seltalia.Client
{
	public class GamepadMenuControlGameID : GamepadMenuControl
	{
		[SerializeField]
		private List<UnityEngine.Object> digits = new List<UnityEngine.Object>();
		[SerializeField]
		private RectTransform handle;
		[SerializeField]
		private GameObject submitButton;

		public Action<string> OnSubmit;

		private List<GameObject> controls = new List<GameObject>();

		private UpgradeToTMPro _Digit(int index){ return new UpgradeToTMPro(digits[index]); }
		protected override List<GameObject> Controls
		{
			get{ return controls; }
		}

		/// <summary>
		/// Joins the digit texts in list order; digits showing 4, 0 and 7 give "407".
		/// </summary>
		private string GetCode(){ var code = new StringBuilder(); for(int i = 0; i < digits.Count; i++){ code.Append(_Digit(i).text); } return code.ToString(); }

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			// With no digit fields the control switches itself off; otherwise every digit starts
			// at "0" with the first one selected.
			if(digits.Count == 0)
			{
				this.enabled = false;
			}
			else
			{
				for(int i = 0; i < digits.Count; i++)
				{
					_Digit(i).s_text("0");
				}
				Select(0);
			}
		}

		protected override void Select(int index)
		{
			// Negative indices clamp to 0, and the handle jumps to the anchored position of the
			// chosen digit.
			if(index < 0)
			{
				index = 0;
			}
			this.selectedIndex = index;
			handle.anchoredPosition = _Digit(index).rectTransform.anchoredPosition;
		}

		protected override void SelectPrevious(bool vertical)
		{
			if(vertical)
			{
				// Reached by MenuUp, this raises the digit and wraps 9 to 0.
				var i = int.Parse(_Digit(selectedIndex).text);
				_Digit(selectedIndex).s_text(((i + 1) % 10).ToString());
			}
			else
			{
				Select((selectedIndex + digits.Count - 1) % digits.Count);
			}
		}

		protected override void SelectNext(bool vertical)
		{
			if(vertical)
			{
				var i = int.Parse(_Digit(selectedIndex).text);
				// Reached by MenuDown, adding 9 modulo 10 lowers the digit and wraps 0 to 9.
				_Digit(selectedIndex).s_text(((i + 9) % 10).ToString());
			}
			else
			{
				Select((selectedIndex + 1) % digits.Count);
			}
		}

		/// <summary>
		/// Runs on Submit release and on Start through OK, with no press needed first.
		/// </summary>
		protected override void Confirm()
		{
			if(OnSubmit != null)
			{
				OnSubmit(GetCode());
			}

			if(submitButton != null)
			{
				var eventData = new PointerEventData(EventSystem.current);
				ExecuteEvents.Execute(submitButton, eventData, ExecuteEvents.pointerClickHandler);
			}
			
			Destroy(this.gameObject);
		}

		protected override void OK()
		{
			Confirm();
		}

		protected override void Cancel()
		{
			base.Cancel();
			Destroy(this.gameObject);
		}
	}
}
