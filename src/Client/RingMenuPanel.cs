/*
 * Builds and owns at most one open ring menu at a time. It is either a copy of the prototype
 * filled with action items from a provider (a single selected unit, a multi-unit aggregate, or a
 * submenu), or the serialized UI-mode menu, which is switched on and off rather than created.
 * CloseMenu runs before every build; it clears the provider, submenu and items, destroys or hides
 * the menu, and unblocks camera scrolling. Axis input is stored in handleDirection, which
 * EvilUpdate hands to the open menu and then zeroes, so input must arrive every update. It also
 * supplies button background and overlay sprites by category.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class RingMenuPanel : ActionsProvider, IActionButtonSpriteProvider
	{
		/// <summary>
		/// Raised from OnDepEnabled with this panel as the argument, so listeners can get hold of
		/// the panel.
		/// </summary>
		public static event Action<RingMenuPanel> OnRingMenuActivated;

		[SerializeField]
		private RingMenu ringMenuPrototype;

		[SerializeField]
		private Sprite defaultBackground;

		[SerializeField]
		private Sprite researchBackground;

		[SerializeField]
		private Sprite researchedBackground;

		[SerializeField]
		private Sprite skillBackground;

		[SerializeField]
		private Sprite efficiencyOverlay;

		[SerializeField]
		private Sprite moreLifeOverlay;

		[SerializeField]
		private Sprite researchOverlay;

		private RingMenu currentRingMenu;

		public bool IsMenuOpen
		{
			get { return currentRingMenu != null; }
		}

		public bool IsUIMenuOpen
		{
			get { return IsMenuOpen && currentRingMenu == uiModeMenu; }
		}

		private Vector3 handleDirection;

		[SerializeField]
		private RingMenu uiModeMenu;

		public override void OnDepEnabled()
		{
			base.OnDepEnabled();
			// The prototype is only a template for Instantiate and stays hidden; the UI-mode menu
			// stays hidden until OpenUIModeMenu shows it.
			ringMenuPrototype.gameObject.SetActive(false);
			uiModeMenu.gameObject.SetActive(false);
			if (OnRingMenuActivated != null)
			{
				OnRingMenuActivated.Invoke(this);
			}
		}

		protected override void RegisterToProvider(RingMenuProviderClient provider)
		{
			base.RegisterToProvider(provider);
			RoomWithWorkstationsClient roomWithWorkstations = provider.GetComponent<RoomWithWorkstationsClient>();
			if (roomWithWorkstations != null)
			{
				// Moves the camera when the room's selected workstation changes;
				// UnregisterFromProvider removes the same handler before base unregistration.
				roomWithWorkstations.OnSelectedWorkstationChanged += JumpToSelectedWorkstation;
			}
		}

		protected override void UnregisterFromProvider(RingMenuProviderClient provider)
		{
			RoomWithWorkstationsClient roomWithWorkstations = provider.GetComponent<RoomWithWorkstationsClient>();
			if (roomWithWorkstations != null)
			{
				roomWithWorkstations.OnSelectedWorkstationChanged -= JumpToSelectedWorkstation;
			}
			base.UnregisterFromProvider(provider);
		}

		/// <summary>
		/// With exactly one selection, a menu opens only if the local player owns it and it has a
		/// UnitActionProviderClient. With several, unowned or provider-less ones are skipped and
		/// the rest are merged. If none qualify, or nothing is selected, no menu is opened and an
		/// already open one is left as it is.
		/// </summary>
		public void SelectUnits()
		{
			if (RTSControl.Instance != null)
			{
				if (RTSControl.Instance.Selection.Count == 1)
				{
					UnitActionProviderClient actionProvider = RTSControl.Instance.Selection[0].GetComponent<UnitActionProviderClient>();
					if (RTSControl.Instance.Selection[0].Owner == OwnerClient.Myself && actionProvider != null)
					{
						BuildRingMenu(actionProvider);
					}
				}
				else if (RTSControl.Instance.Selection.Count > 1)
				{
					// Pooled list; it is returned to the pool on both the early-exit path and
					// after building.
					var providers = ListPool<RingMenuProviderClient>.Get();
					for (int i = 0; i < RTSControl.Instance.Selection.Count; i++)
					{
						Selectable s = RTSControl.Instance.Selection[i];
						if (s.Owner != OwnerClient.Myself)
						{
							continue;
						}
						UnitActionProviderClient actionProvider = s.GetComponent<UnitActionProviderClient>();
						if (actionProvider == null)
						{
							continue;
						}
						providers.Add(actionProvider);
					}
					if (providers.Count == 0)
					{
						ListPool<RingMenuProviderClient>.Free(ref providers);
						return;
					}
					// GetOrAddComponent reuses one MultiSkillProvider on this object across calls,
					// and SetProviders gives it the current group.
					MultiSkillProvider provider = this.GetOrAddComponent<MultiSkillProvider>();
					provider.SetProviders(providers);
					BuildRingMenu(provider);
					ListPool<RingMenuProviderClient>.Free(ref providers);
				}
			}
		}

		protected override void Recreate()
		{
			if (CurrentProvider != null)
			{
				// Both values are read before BuildRingMenu's CloseMenu resets the fields, and
				// BuildRingMenu assigns them back.
				BuildRingMenu(CurrentProvider, currentSubMenu);
			}
			else
			{
				ClearActionItems();
			}
			ItemsChanged();
		}

		/// <summary>
		/// Calls CloseMenu first, so any previous menu is gone and actionItems starts empty; a null
		/// provider leaves everything closed. Items come from the submenu if one is given,
		/// otherwise from the provider. Every submenu item gets CreateSubMenu attached to
		/// SubMenuOpened, so opening it rebuilds this panel with that submenu.
		/// </summary>
		public void BuildRingMenu(RingMenuProviderClient provider, SubMenuItemClient subMenu = null)
		{
			CloseMenu();
			if (provider != null)
			{
				this.CurrentProvider = provider;
				this.currentSubMenu = subMenu;
				RingMenu ringMenu = Instantiate(ringMenuPrototype);
				ringMenu.name = provider.name + "_RingMenu";
				ringMenu.transform.SetParent(transform, false);
				ringMenu.gameObject.SetActive(true);
				currentRingMenu = ringMenu;
				if (subMenu != null)
				{
					actionItems.AddRange(subMenu.CreateSubMenuActionItems(this.CurrentProvider, MenuItemAvailable.RingMenu, true));
				}
				else if (provider != null)
				{
					actionItems.AddRange(provider.CreateActionItems(this.CurrentProvider, MenuItemAvailable.RingMenu));
				}
				for (int i = 0; i < actionItems.Count; i++)
				{
					SubMenuItemClient submenu = actionItems[i].ringItem as SubMenuItemClient;
					if (submenu != null)
					{
						submenu.SubMenuOpened += CreateSubMenu;
					}
				}
				ringMenu.Build(actionItems);
				// Camera scrolling stays blocked while a menu is open; CloseMenu clears this
				// again.
				CameraInputMode.BlockScroll = true;
			}
		}

		/// <summary>
		/// Uses the persistent uiModeMenu instead of an instance, and hides the hand and hotkey
		/// cursors; CloseMenu restores them.
		/// </summary>
		public void OpenUIModeMenu()
		{
			CloseMenu();
			this.currentRingMenu = uiModeMenu;
			currentRingMenu.gameObject.SetActive(true);
			CameraInputMode.BlockScroll = true;
			SetCursorsVisibleState(false);
		}

		private void SetCursorsVisibleState(bool visible)
		{
			if (EvilHand.MyHand != null)
			{
				// Inverted: hiding the cursors turns the hand's UI-mode panel state on.
				EvilHand.MyHand.SetUIModePanelState(!visible);
			}
			GlobalHotkeyItem.SetViewInscene(!visible);
		}

		protected override void CreateSubMenu(SubMenuItemClient subMenu, RingMenuProviderClient provider)
		{
			// Captured before BuildRingMenu, because its CloseMenu nulls CurrentProvider; the new
			// menu keeps it so Back can return to the parent.
			RingMenuProviderClient parentProvider = this.CurrentProvider;
			BuildRingMenu(this.CurrentProvider, subMenu);
			if (this.currentRingMenu != null)
			{
				this.currentRingMenu.ParentProvider = parentProvider;
			}
		}

		/// <summary>
		/// Rebuilds the parent provider's top-level menu; if the menu has no parent, this only
		/// closes it.
		/// </summary>
		public void Back()
		{
			var provider = currentRingMenu.ParentProvider;
			CloseMenu();
			if (provider != null)
			{
				BuildRingMenu(provider);
			}
		}

		public void CloseMenu()
		{
			CurrentProvider = null;
			// Must run before currentRingMenu changes below, since IsUIMenuOpen reads it.
			if (IsUIMenuOpen)
			{
				SetCursorsVisibleState(true);
			}
			currentSubMenu = null;
			if (currentRingMenu != null)
			{
				currentRingMenu.Close();
				// The UI-mode menu is a reused scene object, so it is deactivated; prototype
				// copies are destroyed.
				if (currentRingMenu == uiModeMenu)
				{
					currentRingMenu = null;
					uiModeMenu.gameObject.SetActive(false);
				}
				else
				{
					Destroy(currentRingMenu.gameObject);
				}
			}
			CameraInputMode.BlockScroll = false;
			ClearActionItems();
		}

		private void JumpToSelectedWorkstation()
		{
			if (CurrentProvider == null)
			{
				return;
			}
			RoomWithWorkstationsClient roomWithWorkstations = CurrentProvider.GetComponent<RoomWithWorkstationsClient>();
			if (roomWithWorkstations != null && roomWithWorkstations.SelectedWorkstation != null)
			{
				GodsCamera.instance.MoveCameraTo(roomWithWorkstations.SelectedWorkstation.transform.position);
			}
		}

		public Sprite GetBackground(ActionButtonCategory category, bool researched = false)
		{
			// researched wins over category, e.g. Skill with researched true gives
			// researchedBackground; unlisted categories give null.
			if (researched)
			{
				return researchedBackground;
			}
			switch (category)
			{
				case ActionButtonCategory.Default:
					return defaultBackground;
				case ActionButtonCategory.Research:
					return researchBackground;
				case ActionButtonCategory.Skill:
					return skillBackground;
				default:
					return null;
			}
		}

		public Sprite GetOverlay(ActionButtonOverlay overlay)
		{
			switch (overlay)
			{
				case ActionButtonOverlay.Efficiency:
					return efficiencyOverlay;
				case ActionButtonOverlay.MoreLifeEnergy:
					return moreLifeOverlay;
				case ActionButtonOverlay.Research:
					return researchOverlay;
				default:
					return null;
			}
		}

		/// <summary>
		/// Normal menus take the cursor-move axes and the UI-mode menu takes the look axes; any
		/// other axis name is ignored. Each value overwrites its component rather than adding to
		/// it.
		/// </summary>
		public void Axis(string axis, float value)
		{
			if (currentRingMenu != uiModeMenu)
			{
				switch (axis)
				{
					case "MoveCursorHorizontal":
						handleDirection.x = value;
						break;
					case "MoveCursorVertical":
						handleDirection.y = value;
						break;
				}
			}
			else
			{
				switch (axis)
				{
					case "LookHorizontal":
						handleDirection.x = value;
						break;
					case "LookVertical":
						handleDirection.y = value;
						break;
				}
			}
		}

		public void ShowConfirmButton()
		{
			currentRingMenu.ShowConfirmButton();
		}

		public void Click()
		{
			// A true result from the menu's Click closes it.
			if (currentRingMenu != null && currentRingMenu.Click())
			{
				CloseMenu();
			}
		}

		public override void EvilUpdate()
		{
			base.EvilUpdate();
			if (currentRingMenu != null)
			{
				currentRingMenu.SetHandle(handleDirection);
			}
			// Reset every update, so a direction only lasts while Axis keeps being called.
			handleDirection = Vector3.zero;
		}
	}

}
