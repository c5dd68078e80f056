/*
 * Opens a full-screen menu on click. It uses the in-game prefab when EvilUI.InGame is true and the
 * other prefab otherwise, and passes destroyCurrentMenu to EvilUI.OpenFullscreenMenu.
 */
using UnityEngine;
using Seltalia.Shared;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class OpenMenuButton : EvilBehaviour, IPointerClickHandler
	{
		public FullScreenMenu menuPrefabToOpen;
		public FullScreenMenu inGameMenuPrefabToOpen;
		public bool destroyCurrentMenu = true;

		private FullScreenMenu MenuPrefab
		{
			get { return EvilUI.InGame ? inGameMenuPrefabToOpen : menuPrefabToOpen; }
		}

		public FullScreenMenu CurrentMenu
		{
			get { return GetComponentInParent<FullScreenMenu>(); }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			var button = GetComponent<Button>();
			// A missing Button counts as clickable, and a non-interactable Button blocks the
			// click. Any mouse button opens the menu.
			if (button == null || button.interactable)
			{
				OpenMenu();
			}
		}

		public void OpenMenu()
		{
			EvilUI.OpenFullscreenMenu(this, MenuPrefab, destroyCurrentMenu);
		}
	}
}
