/*
 * Keeps a hint object at relativePosition from its control on every update. It hides itself while
 * the control is inactive, and TryActivate shows it again once the control is active.
 */
using TeamUtility.IO;
using UnityEngine;

namespace Seltalia.Client
{
	public class GamepadInputHint : EvilBehaviour, IEvilUpdate
	{
		[Tooltip("The input element for which we act as hint (buttons, usually).")]
		public GameObject control;
		[Tooltip("The position relative to the input element.")]
		public Vector2 relativePosition;

		public void EvilUpdate()
		{
			if(control == null)
			{
				// With no control, only this component stops; the object stays visible where it
				// last was.
				this.enabled = false;
				return;
			}

			if(!control.activeSelf)
			{
				this.gameObject.SetActive(false);
				return;
			}

			transform.position = control.transform.position + new Vector3(relativePosition.x, relativePosition.y, 0);
		}

		internal void TryActivate()
		{
			if(control != null && control.activeSelf)
			{
				gameObject.SetActive(true);
			}
		}
	}
}
