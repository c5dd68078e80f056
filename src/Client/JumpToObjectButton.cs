/*
 * Handles left clicks on a UI element that refers to a Target object. On a single click, when the
 * camera exists, an active skill-cast or move-to input mode receives the target. Otherwise the
 * optional sub-selection runs and the camera pans to the target. A double click, Shift, Control or
 * the selectWhenClicked flag also selects the target through RTSControl.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class JumpToObjectButton : EvilBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
	{
		public GameObject Target;

		public bool selectWhenClicked;
		public MultiDetails subSelectionDetails;

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				if (Target == null) return;
			
				if (eventData.clickCount == 1 && GodsCamera.instance != null)
				{
					var skillCastMode = EvilInputManager.instance != null ? EvilInputManager.instance.Get<SkillCastMode>() : null;
					if (skillCastMode != null && skillCastMode.isActive)
					{
						// Returning here lets an active input mode consume the click, so no camera
						// move or selection follows.
						skillCastMode.ExecuteDirectly(Target);
						return;
					}
					var moveToMode = EvilInputManager.instance != null ? EvilInputManager.instance.Get<MoveToMode>() : null;
					if (moveToMode != null && moveToMode.isActive)
					{
						moveToMode.MoveToDirectly(Target);
						return;
					}

					bool moveCamera = true;
					// A sub-selection that returns false keeps the camera in place, but the
					// selection check below still runs.
					if (subSelectionDetails != null && !subSelectionDetails.SubSelect(Target)) 
					{
						moveCamera = false;
					}

					if( moveCamera)
						GodsCamera.instance.MoveCameraSmoothThreshold(Target.transform.position, new Pos(), 30, -1, 0.25f);
				}

				if (selectWhenClicked || eventData.clickCount == 2 || InputMode.ShiftPressed() || InputMode.ControlPressed())
				{
					if (RTSControl.Instance != null && DetailsPanel.CanShowDetails(Target))
					{
						RTSControl.Instance.Select(Target.GetComponent<Selectable>(), InputMode.ControlPressed(), InputMode.ShiftPressed());
					}
				}
			}
		}

		void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
		{
		}

		void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
		{
		}
	}
}
