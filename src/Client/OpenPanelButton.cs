/*
 * On a left click, places a new instance of panelPrefab under this button's grandparent. If
 * destroyParent is set it also destroys the button's parent, so the new panel takes the old one's
 * place.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class OpenPanelButton : EvilBehaviour, IPointerClickHandler
	{
		public GameObject panelPrefab;
		public bool destroyParent = true;

		#region IPointerClickHandler implementation

		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left)
			{
				if (panelPrefab != null)
				{
					GameObject menuInstance = Instantiate(panelPrefab);
					// The button must have both a parent and a grandparent. Passing false keeps
					// the prefab's local layout.
					menuInstance.transform.SetParent(transform.parent.parent, false);
				}
				if (destroyParent)
				{
					Destroy(transform.parent.gameObject);
				}
			}
		}

		#endregion
	}
}
