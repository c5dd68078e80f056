/*
 * Quits the application when the button is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	public class QuitButton : EvilBehaviour, IPointerClickHandler
	{
		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			Application.Quit();
		}
	}
}
