/*
 * Builds a hotkey-driven action bar from the local player's ring menu skills. After the
 * post-scene-init dependency event, each skill ring item is matched to the SkillClient with the
 * same template. The match is wrapped in an ActionItem whose callbacks cast the skill, report
 * cooldown and compute state, and the item is bound to the slot with the same index. A key press
 * fires the first item with a matching hotkey, and a hotkey remap rebinds every filled slot.
 * Disabling unhooks the events, deinitializes the slots and destroys the items, so enable and
 * disable must stay paired.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Client {

    public class SpellBar : EvilBehaviour, IDepInitialized
    {
        Seltalia.Client.RingMenuProviderClient provider;

        #region IDepInitialized implementation

        void IDepInitialized.OnDepEnabled ()
        {
            EvilInputManager inputManager = EvilInputManager.instance;
            if(inputManager != null) {
                HotkeyInputMode hotkeyMode = inputManager.Get<HotkeyInputMode>();
                if(hotkeyMode != null) {
                    hotkeyMode.OnKeyDown += OnKeyDown;
                }
            }
            HotkeyManager.OnHotkeyChanged += HotkeyChanged;

            SkillMasterClient skillMaster = null;
            provider = null;
            PlayerStatsClient playerStatsClient = PlayerStatsClient.Instance;
            if (playerStatsClient != null)
            {
                skillMaster = playerStatsClient.GetComponent<SkillMasterClient>();
                provider = playerStatsClient.GetComponent<UnitActionProviderClient>();
            }

            // If the player stats object lacks either the skill master or the action provider, the
            // bar disables itself and builds nothing.
            if(skillMaster == null || provider == null) {
                enabled = false;
                return;
            }

            RingMenuItemClient[] items = provider.GetRingMenu();
            // The ring menu index becomes the slot index, so a skipped entry leaves its matching
            // slot empty.
            for(int i = 0; i < items.Length; i++) {
                RtsSkillItemClient ringItem = items[i] as RtsSkillItemClient;
                if(ringItem == null || ringItem.SkillTemplate == null) continue;

                SkillClient skill = null;
                // Linear search by template: the first skill with the same template wins, and ring
                // items with no matching skill are skipped.
                for(int j = 0; j < skillMaster.Skills.Length; j++) {
                    if(EntityReference.GetTemplate(skillMaster.Skills[j]) == ringItem.SkillTemplate) {
                        skill = skillMaster.Skills[j];
                        break;
                    }
                }
                if(skill == null) continue;
                
                ActionItem item = new ActionItem();
                item.Icon = ringItem.Icon(null);
                item.IsSquaredIcon = true;
                item.ringItem = ringItem;
                item.Slot = i;
                item.Hotkey = HotkeyManager.instance.GetHotkeyMapping(ringItem.hotkeyId);
                item.OnLeftClick = () =>
                {
                    // The custom cursor is passed only when the ring item asks for one; otherwise
                    // the cursor argument is null.
                    skill.StartExecute(skillMaster.gameObject, ringItem.UseCustomCursor ? ringItem.CustomCursor : (CursorEn?)null);
                };
                // Progress is the elapsed share of the cooldown: a 10 s total with 4 s remaining
                // gives 1 - 0.4 = 0.6. A zero total counts as ready (1). The argument is ignored.
                item.GetCooldownProgress = p => skill.CooldownTotal > 0.0f ? (1.0f - skill.CooldownRemaining / skill.CooldownTotal) : 1.0f;
                // The hooks close over this iteration's item and skill, so each item registers
                // against, updates from and unregisters from its own skill.
                item.OnCreate = () => { RegisterSkill(item, skillMaster, skill); };
                item.OnUpdate = () => { UpdateActionItem(item, skillMaster, skill); };
                item.OnDestroy = () => { UnregisterSkill(item, skillMaster, skill); };
                EvilUI.RegisterTooltip(item, ringItem);

                item.Create();
                // The item is tracked here so OnDepDisabled can destroy it later.
                actionItems.Add(item);

                ActionButton actionButton = item.Slot >= 0 ? Slots[item.Slot] : Slots.Last();
                actionButton.Init(item);
            }
        }
	
        void IDepInitialized.OnDepDisabled ()
        {
            EvilInputManager inputManager = EvilInputManager.instance;
            if(inputManager != null) {
                HotkeyInputMode hotkeyMode = inputManager.Get<HotkeyInputMode>();
                if(hotkeyMode != null) {
                    hotkeyMode.OnKeyDown -= OnKeyDown;
                }
            }
            HotkeyManager.OnHotkeyChanged -= HotkeyChanged;

            // Slots are deinitialized before the items are destroyed; null slots and items are
            // skipped.
            for(int i = 0; i < Slots.Length; ++i) {
                if(Slots[i] != null) Slots[i].DeInit();
            }
            for(int i = 0; i < actionItems.Count; ++i) {
                if(actionItems[i] != null) actionItems[i].Destroy();
            }
            actionItems.Clear();
        }

        public ActionButton[] Slots = new ActionButton[0];
        List<ActionItem> actionItems = new List<ActionItem>();

        #endregion

        /// <summary>
        /// Calls Update on every tracked item so each one recomputes from its skill's current
        /// state.
        /// </summary>
        public void SetItemsDirty()
        {
            for(int i = 0; i < actionItems.Count; i++) {
                if(actionItems[i] != null) actionItems[i].Update();
            }
        }

        override protected void OnEvilEnable()
        {
            base.OnEvilEnable();
            // The condition always returns true, so initialization waits only for the
            // post-scene-init event.
            Globals.DepInitializer.InitOnDependency(this, () => true, DepInitializer.DepEvent.PostSceneInit);
        }

        override protected void OnEvilDisable()
        {
            // Unregistering is skipped when no Globals instance exists.
            if(Globals.HasInstance()) Globals.DepInitializer.OnDepInitUnityDisable(this);
            
            base.OnEvilDisable();
        }

        /// <summary>
        /// Each filled slot is deinitialized, its item's hotkey is looked up again and the slot is
        /// reinitialized with the same item; empty slots are left alone.
        /// </summary>
        void HotkeyChanged()
        {
            //recreate all items
            for (int i = 0; i < Slots.Length; i++) {
                ActionItem item = Slots[i].Item;
                if (item != null) {
                    Slots[i].DeInit();
                    item.Hotkey = HotkeyManager.instance.GetHotkeyMapping(item.ringItem.hotkeyId);
                    Slots[i].Init(item);
                }
            }
        }

        void OnKeyDown(KeyCode key, InputResultEvent result)
        {
            // Keys already consumed by another handler are ignored.
            if(result.result == InputResult.Completed) return;

            // Only the first item with a matching hotkey fires. The key is marked consumed even if
            // that item has no click handler.
            for (int i = 0; i < actionItems.Count; ++i) {
                if(actionItems[i].Hotkey == key) {
                    if(actionItems[i].OnLeftClick != null) actionItems[i].OnLeftClick();
                    result.result = InputResult.Completed;
                    return;
                }
            }
        }

        void RegisterSkill(ActionItem item, SkillMasterClient skillMaster, SkillClient skill)
        {
            // Once subscribed, every skill state change reruns the item's update without polling.
            skill.OnStateChanged += item.Update;
        }

        void UnregisterSkill(ActionItem item, SkillMasterClient skillMaster, SkillClient skill)
        {
            // Guards against a null skill so teardown cannot throw here.
            if (skill != null) { 
                skill.OnStateChanged -= item.Update;
            }
        }

        /// <summary>
        /// Unresearched and castable skills map to Nothing, and a skill whose cooldown progress is
        /// below 1 maps to Cooldown. A researched, ready skill that cannot be cast maps to Enabled.
        /// </summary>
        void UpdateActionItem(ActionItem item, SkillMasterClient skillMaster, SkillClient skill)
        {
            ActionItemState itemState;
            if (!skill.IsResearched()) {
                itemState = ActionItemState.Nothing;
            }
            else if (item.GetCooldownProgress(provider) < 1.0f) {
                itemState = ActionItemState.Cooldown;
            }
            else if(skill.CanBeCast(skillMaster.gameObject).Valid) {
                itemState = ActionItemState.Nothing;
            }
            else {
                itemState = ActionItemState.Enabled;
            }

            item.States = itemState;
        }
    }
}
