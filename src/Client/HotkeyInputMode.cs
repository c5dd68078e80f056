/*
 * Routes key, button and axis input for the local player. Each handler first raises its event with
 * a fresh InputResultEvent and stops if a subscriber set Completed. Otherwise it falls back to
 * global hotkeys: templates with an RMenuHotkey, whose key codes come from HotkeyManager and whose
 * items come from the local ring menu. KeyDown also handles F1 and the number keys, which select
 * groups through RTSControl. The key and item arrays are rebuilt on start, on hotkey changes, and
 * lazily when a bound key has no item yet.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    /// <summary>
    /// A mutable holder handed to subscribers, so any one of them can mark the input as consumed.
    /// </summary>
    public class InputResultEvent
    {
        public InputResult result;
    }

    public class HotkeyInputMode : InputMode
    {
        public Template[] globalHotkeys;
        /// <summary>
        /// This array runs parallel to globalHotkeys. An entry stays at its default value when the
        /// template has no RMenuHotkey.
        /// </summary>
        private KeyCode[] globalKeyCodes;
        /// <summary>
        /// This is indexed like globalKeyCodes. An entry is null until the ring menu exists and
        /// returns an item for the template.
        /// </summary>
        private GlobalHotkeyItem[] globalKeyItems;

        public event Action<KeyCode, InputResultEvent> OnKeyDown;
        public event Action<KeyCode, InputResultEvent> OnKeyUp;
        public event Action<string, InputResultEvent> OnButtonDown;
        public event Action<string, InputResultEvent> OnButtonUp;
        public event Action<string, float, InputResultEvent> OnAxis;

        protected override void EvilStart()
        {
            base.EvilStart();
            HotkeyManager.OnHotkeyChanged += ScanHotkeys;
            ScanHotkeys();
        }

        protected override void EvilDestroy()
        {
            HotkeyManager.OnHotkeyChanged -= ScanHotkeys;
            base.EvilDestroy();
        }

        void ScanHotkeys()
        {
            // Both arrays are reallocated on every scan, so items found earlier are dropped and
            // looked up again.
            globalKeyCodes = new KeyCode[globalHotkeys.Length];
            globalKeyItems = new GlobalHotkeyItem[globalHotkeys.Length];
            var ringMenu = RingMenuManagerClient.GetInstance(OwnerClient.Myself, false);
            for (int i = 0; i < globalHotkeys.Length; i++)
            {
                var hotkey = globalHotkeys[i].Cmp<RMenuHotkey>();
                if (hotkey == null)
                    continue;
                globalKeyCodes[i] = HotkeyManager.instance.GetHotkeyMapping(hotkey.GetValue<string>("HotkeyId"));
                // The scan at start comes before the player's ring menu is there; KeyDown scans
                // again for a bound key whose item is not found yet.
                if (ringMenu == null)
                    continue;
                globalKeyItems[i] = (GlobalHotkeyItem) ringMenu.GetItem(globalHotkeys[i]);
                if (globalKeyItems[i] == null)
                    LoggingBase<UnityEngine.Object>.Error(this, "GlobalKeyItem {0} for hotkey {1} is null", globalHotkeys[i], globalKeyCodes[i]);
            }
        }

        public override InputResult KeyDown(KeyCode key)
        {
            if (OnKeyDown != null)
            {
                var result = new InputResultEvent();
                OnKeyDown(key, result);
                if (result.result == InputResult.Completed)
                    return InputResult.Completed;
            }
            for (int i = 0; i < globalHotkeys.Length; i++)
            {
                // When a bound key still has no item, the whole table is rescanned, which replaces
                // both arrays. The next check then uses the fresh entry for the same index.
                if (globalKeyItems[i] == null && globalKeyCodes[i] == key)
                    ScanHotkeys();
                // The first entry with a matching key wins, and later entries with the same key
                // are ignored.
                if (globalKeyItems[i] != null && globalKeyCodes[i] == key)
                {
                    globalKeyItems[i].OnClick(null);
                    return InputResult.Completed;
                }
            }
            switch (key)
            {
                case KeyCode.F1:
                    var initializer = FindObjectOfType<DungeonInitializer>();
                    // The console component is added only once. Later F1 presses find it, add
                    // nothing and still consume the key.
                    if (initializer != null && initializer.GetComponent<D2Console>() == null)
                        initializer.gameObject.AddComponent<D2Console>().Toggle();
                    return InputResult.Completed;
            }
            if (HandleSelectionGroups(key))
                return InputResult.Completed;
            return InputResult.Nothing;
        }

        private bool HandleSelectionGroups(KeyCode key)
        {
            var rts = RTSControl.Instance;
            if (rts == null)
                return false;
            // Alpha0 to Alpha9 are consecutive key codes, so Alpha3 gives 3. Any other key falls
            // outside 0 to 9 and is not handled.
            int gID = key - KeyCode.Alpha0;
            if (gID < 0 || gID > 9)
                return false;
            var rtsMode = EvilInputManager.instance.Get<RTSInputMode>();
            if (rtsMode == null)
                return false;
            if (rtsMode.IsDragging)
                return false;
            // The player counts as in RTS when the RTS mode is active or the camera is not in
            // DungeonMine.
            var inRts = rtsMode.isActive || GodsCamera.instance.CameraStatusCached != GodsCamera.CameraStatus.DungeonMine;

            var inspectionMode = EvilInputManager.instance.Get<DungeonInputMode>();
            var inDungeonInspect = inspectionMode != null && inspectionMode.DetailInfoInDungeonShown;

            // Ctrl stores the group with onlyAdd false, and Shift with onlyAdd true. With no
            // modifier the group is loaded, with !inRts passed on. Storing needs RTS, dungeon
            // inspection or carried objects, otherwise the key is left unconsumed. Outside RTS and
            // inspection, the carried objects are stored instead.
            if (GameInputMode.ControlPressed())
            {
                if (!inRts && EvilHand.MyHand.CarriedObjects.Count == 0 && !inDungeonInspect)
                    return false;
                if (inRts || inDungeonInspect)
                    rts.StoreGroup(gID, false);
                else
                    StoreGroup(rts, gID, false);
            }
            else
            {
                if (GameInputMode.ShiftPressed())
                {
                    if (!inRts && EvilHand.MyHand.CarriedObjects.Count == 0 && !inDungeonInspect)
                        return false;
                    if (inRts || inDungeonInspect)
                        rts.StoreGroup(gID, true);
                    else
                        StoreGroup(rts, gID, true);
                }
                else
                    rts.LoadGroup(gID, !inRts);
            }
            return true;
        }

        private static void StoreGroup(RTSControl rts, int slot, bool onlyAdd)
        {
            // A carried object without a Selectable adds a null entry. The pooled list is returned
            // in finally even if StoreGroup throws.
            var list = ListPool<Selectable>.Get();
            for (int i = 0; i < EvilHand.MyHand.CarriedObjects.Count; i++)
            {
                list.Add(EvilHand.MyHand.CarriedObjects[i].GetComponent<Selectable>());
            }
            try
            {
                rts.StoreGroup(slot, list, onlyAdd);
            }
            finally
            {
                ListPool<Selectable>.Free(ref list);
            }
        }

        public override InputResult KeyUp(KeyCode key)
        {
            if (OnKeyUp != null)
            {
                var result = new InputResultEvent();
                OnKeyUp(key, result);
                if (result.result == InputResult.Completed)
                    return InputResult.Completed;
            }
            // Unlike KeyDown, no rescan happens here, so only items already found receive the
            // release.
            for (int i = 0; i < globalHotkeys.Length; i++)
            {
                if (globalKeyItems[i] != null && globalKeyCodes[i] == key)
                {
                    globalKeyItems[i].KeyUp();
                    return InputResult.Completed;
                }
            }
            return InputResult.Nothing;
        }

        public override InputResult ButtonDown(string button)
        {
            if (OnButtonDown != null)
            {
                var result = new InputResultEvent();
                OnButtonDown(button, result);
                if (result.result == InputResult.Completed)
                    return InputResult.Completed;
            }
            // Buttons match on the item's hotkeyType string rather than on key codes.
            for (int i = 0; i < globalKeyItems.Length; i++)
            {
                if (globalKeyItems[i] != null && globalKeyItems[i].hotkeyType == button)
                {
                    globalKeyItems[i].OnClick(null);
                    return InputResult.Completed;
                }
            }
            return InputResult.Nothing;
        }

        public override InputResult ButtonUp(string button)
        {
            if (OnButtonUp != null)
            {
                var result = new InputResultEvent();
                OnButtonUp(button, result);
                if (result.result == InputResult.Completed)
                    return InputResult.Completed;
            }
            for (int i = 0; i < globalKeyItems.Length; i++)
            {
                if (globalKeyItems[i] != null && globalKeyItems[i].hotkeyType == button)
                {
                    globalKeyItems[i].KeyUp();
                    return InputResult.Completed;
                }
            }
            return InputResult.Nothing;
        }

        public override InputResult Axis(AxisEventArgs e)
        {
            // Axes only raise the event and have no hotkey fallback.
            if (OnAxis != null)
            {
                var result = new InputResultEvent();
                OnAxis(e.name, e.value, result);
                if (result.result == InputResult.Completed)
                    return InputResult.Completed;
            }
            return InputResult.Nothing;
        }
    }
}
