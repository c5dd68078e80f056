/*
 * Chooses which ring menu provider supplies the dungeon's action items, switching when the local
 * hand's carried objects, the RTS unit selection or the selected room change. OnDepEnabled
 * attaches these handlers and at once applies the current room, or null, so the items start
 * filled; OnDepDisabled detaches them and clears the items. Each handler resets currentSubMenu and
 * rebuilds actionItems from the chosen provider through RecreateFromProvider, then calls
 * ItemsChanged and SetItemsDirty. A back item that returns to RingMenuManagerClient.Instance is
 * appended after room rebuilds, and Recreate keeps it at the end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class DungeonActionsProvider : ActionsProvider
    {
		public override void OnDepEnabled()
        {
			base.OnDepEnabled();

			if (EvilHand.MyHand != null)
				EvilHand.MyHand.OnCarriedObjectsChanged += CarriedObjectsChanged;

			if (RTSControl.Instance != null)
				RTSControl.Instance.OnSelectionChanged += SelectionChanged;

            EvilInputManager inputManager = EvilInputManager.instance;
            if (inputManager != null)
            {
                DungeonInputMode dungeonInputMode = inputManager.Get<DungeonInputMode>();
                if (dungeonInputMode != null)
                {
                    dungeonInputMode.OnSelectedRoomChanged += SelectedRoomChanged;
                    // Applying the current room right away builds the menu before any room-change
                    // event arrives; without an input manager or a dungeon input mode, null falls
                    // back to the global provider.
                    SelectedRoomChanged(dungeonInputMode.SelectedRoom);
                }
                else
                {
                    SelectedRoomChanged(null);
                }
            }
            else
            {
                SelectedRoomChanged(null);
            }
        }

        public override void OnDepDisabled()
        {
			base.OnDepDisabled();

            var manager = ImpersonateManagerClient.GetInstance(OwnerClient.Myself, false);
            if (manager != null)
            {
                manager.OnFocusPointsChanged -= this.SetItemsDirty;
            }

			if (EvilHand.MyHand != null)
				EvilHand.MyHand.OnCarriedObjectsChanged -= CarriedObjectsChanged;

			if (RTSControl.Instance != null)
				RTSControl.Instance.OnSelectionChanged -= SelectionChanged;

			EvilInputManager inputManager = EvilInputManager.instance;
			if (inputManager != null)
			{
				DungeonInputMode dungeonInputMode = inputManager.Get<DungeonInputMode>();
				if (dungeonInputMode != null)
				{
					dungeonInputMode.OnSelectedRoomChanged -= SelectedRoomChanged;
				}
			}

			// Clearing here leaves none of this provider's items behind once it is disabled.
			ClearActionItems();
		}

        private void SelectionChanged()
        {
            ClearActionItems();

            // An empty selection shows the items of the global ring menu provider.
            if (RTSControl.Instance.Selection.Count == 0)
            {
                this.RecreateFromProvider(RingMenuManagerClient.Instance);

                this.SetItemsDirty();
                this.ItemsChanged();
                return;
            }

            if (RTSControl.Instance != null)
            {
                if (RTSControl.Instance.Selection.Count == 1)
                {
                    var actionProvider = RTSControl.Instance.Selection[0].GetComponent<UnitActionProviderClient>();
                    // A single unit is used only when the local player owns it and it has a
                    // UnitActionProviderClient; otherwise the items stay cleared.
                    if (RTSControl.Instance.Selection[0].Owner == OwnerClient.Myself && actionProvider != null)
                    {
                        SingleUnit(actionProvider);
                    }
                }
                else if (RTSControl.Instance.Selection.Count > 1)
                {
                    MultipleUnits();
                }
            }

            this.SetItemsDirty();
            this.ItemsChanged();
        }

        private void SingleUnit(UnitActionProviderClient provider)
        {
            if (provider == null || UtilsClient.IsServerShuttingDown)
                return;

            currentSubMenu = null;
            RecreateFromProvider(provider);
        }


        private void MultipleUnits()
        {
            ClearActionItems();

            // The list comes from a pool, and the finally block returns it on every path,
            // including the early return when no owned unit has a provider.
            List<RingMenuProviderClient> unitActionProviders = ListPool<RingMenuProviderClient>.Get();
            try
            {
                for (int i = 0; i < RTSControl.Instance.Selection.Count; i++)
                {
                    Selectable selectable = RTSControl.Instance.Selection[i];
                    if (selectable.Owner != OwnerClient.Myself)
                    {
                        continue;
                    }
                    UnitActionProviderClient actionProvider = selectable.GetComponent<UnitActionProviderClient>();
                    if (actionProvider == null)
                    {
                        continue;
                    }

                    unitActionProviders.Add(actionProvider);
                }

                if (unitActionProviders.Count == 0)
                {
                    return;
                }

                // One MultiSkillProvider on this object is reused across selections and given the
                // providers of the owned units only; e.g. three selected units of which two are
                // owned give it two providers.
                var multiSkillActionProvider = UtilsClient.GetOrAddComponent<MultiSkillProvider>(this);
                multiSkillActionProvider.SetProviders(unitActionProviders);
                currentSubMenu = null;
                RecreateFromProvider(multiSkillActionProvider);
            }
            finally
            {
                ListPool<RingMenuProviderClient>.Free(ref unitActionProviders);
            }
        }

        private void SelectedRoomChanged(RoomClient room)
        {
            ActionItem action = null;
            RingMenuProviderClient provider = null;
            // A back item is created only for a real room and appended only when that room has its
            // own provider; a room without one falls back to the global provider and gets no back
            // item.
            if (room != null)
            {
                action = CreateBackActionItem(RingMenuManagerClient.Instance);
                provider = room.GetComponent<RingMenuProviderClient>();
            }

            if (provider == null)
            {
                provider = RingMenuManagerClient.Instance;
            }

            currentSubMenu = null;
            RecreateFromProvider(provider);

            if (room != null && provider != RingMenuManagerClient.Instance)
            {
                // Appended after RecreateFromProvider so it ends up last among the rebuilt items,
                // where Recreate expects it.
                actionItems.Add(action);
            }

            this.ItemsChanged();
            this.SetItemsDirty();
        }

        protected override void Recreate()
        {
            if (this.CurrentProvider != null)
            {
                // RecreateFromProvider replaces actionItems, so the trailing back item is saved
                // first and appended again afterwards: the existing last item while a submenu is
                // open, or a new one when the provider is a RoomClient.
                ActionItem lastButton = null;
                if (currentSubMenu != null)
                {
                    lastButton = actionItems.Last();
                }
                else if (this.CurrentProvider is RoomClient)
                {
                    lastButton = CreateBackActionItem(RingMenuManagerClient.Instance);

                }

                RecreateFromProvider(this.CurrentProvider);

                if (lastButton != null)
                {
                    actionItems.Add(lastButton);
                }
            }

            this.ItemsChanged();
        }

        private void CarriedObjectsChanged(GameObject[] carriedObjects)
        {
            currentSubMenu = null;
            RingMenuProviderClient provider = null;
            // With nothing carried or no visualized carry, the global provider is used; otherwise
            // the carried object's unit provider is used.
            if (carriedObjects.Length == 0 || EvilHand.MyHand.visualizedCarry == null)
            {
                provider = RingMenuManagerClient.Instance;
            }
            else
            {
                provider = EvilHand.MyHand.visualizedCarry.GetComponent<UnitActionProviderClient>();
            }

            this.RecreateFromProvider(provider);

            this.ItemsChanged();
            this.SetItemsDirty();
        }

        private ActionItem CreateBackActionItem(RingMenuProviderClient provider)
        {
            ActionItem action = new ActionItem();
            action.Icon               = EvilUI.LoadSprite("ui_cancel");
            action.Slot               = -1;
            action.Hotkey             = KeyCode.Escape;
            // Clicking clears the selected room and stops the gimmick and room building modes when
            // an input manager exists, then always rebuilds the items from the given provider.
            action.OnLeftClick        = delegate()
            {
                SoundManager.PlaySound(null, "menu_cancel", false);

                EvilInputManager inputManager = EvilInputManager.instance;
                if (inputManager != null)
                {
                    DungeonInputMode dungeonInputMode = inputManager.Get<DungeonInputMode>();
                    if (dungeonInputMode != null)
                    {
                        dungeonInputMode.SelectedRoom = null;
                    }

                    GameInputMode.DisableRunningMode<BuildGimmickInputMode>();
                    GameInputMode.DisableRunningMode<BuildRoomMode>();
                }

                currentSubMenu = null;
                RecreateFromProvider(provider);
                this.ItemsChanged();
            };
            action.States             = ActionItemState.Enabled;
            EvilUI.RegisterTooltip(action, new StaticMouseOverProvider(Loca.menu_back_to_parent_title));
            return action;
        }
    }
}
