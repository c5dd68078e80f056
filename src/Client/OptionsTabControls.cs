/*
 * Edits keyboard bindings for a layout chosen by suffix, and the suffix names the bindings file.
 * ReloadMapping refills the mapping dictionary from that file and then from a same-named file
 * under Utils.GetDungeons2Path. It also updates the layout checkmarks and raises onReloadMapping
 * so listeners can redraw. SetKeycode records individual edits. Apply stores the scheme and the
 * mapping before the base apply rewrites config and calls Reload. Filter hides hotkey entries
 * whose labels don't begin with the typed text.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class OptionsTabControls : OptionsTab
    {
        [SerializeField]
        private Object keyboardSchemeText;
        UpgradeToTMPro _keyboardSchemeText { get { return new UpgradeToTMPro(keyboardSchemeText); } }
        [SerializeField]
        private LocaLabel keyboardSchemeDesc;
        [SerializeField]
        private LocaSerializable keyboardSchemeLoca;
        [SerializeField]
        private OptionsTabControls.LayoutSuffixCheckEntry[] layoutSuffixCheckmarks;

        public Dictionary<string, KeyCode> mapping = new Dictionary<string, KeyCode>();

        public string layoutSuffix;

        public UnityEvent onReloadMapping;
        public Scrollbar scrollBar;

        private OptionsMenu optionsMenu;
        /// <summary>
        /// Set only by SetKeycode and cleared by ReloadMapping, so it tracks unsaved key edits.
        /// HasChanges is separate because it also becomes true on a layout change.
        /// </summary>
        private bool mappingHasChanges;

        #region EvilBehaviour

        protected override void EvilStart()
        {
            base.EvilStart();

            // Stays null when the tab isn't under an OptionsMenu; SetLayoutSuffix then switches
            // layouts without prompting.
            optionsMenu = GetComponentInParent<OptionsMenu>();
        }

        #endregion // EvilBehaviour

        #region API

        public void Filter(string value)
        {
            var filler = GetComponentInChildren<ChooseKeyboardEntryFiller>();
            if (filler == null)
            {
                return;
            }

            if (value != null)
            {
                value = value.Trim();
            }

            var entries = filler.GetHotkeyEntries();
            foreach (var e in entries)
            {
                // A null, empty or all-whitespace filter trims to nothing and shows every entry.
                // Otherwise the match is a case-insensitive prefix test, so "ju" keeps "Jump" but
                // not "Double Jump".
                e.gameObject.SetActive(string.IsNullOrEmpty(value) || e._label.text.StartsWith(value, System.StringComparison.InvariantCultureIgnoreCase));
            }

            // With a scrollbar, LateScrollbarUpdate sets it to 1 at the end of the frame. Without
            // one, the filler schedules its own deferred update.
            if (scrollBar != null)
            {
                StartCoroutine("LateScrollbarUpdate");
            }
            else
            {
                StartCoroutine(filler.OnScrollBarChangedLater());
            }

        }
        IEnumerator LateScrollbarUpdate()
        {
            // Waiting for the end of the frame lets the entry visibility changes made by Filter
            // take effect before the scrollbar position is set and passed to the filler.
            yield return new WaitForEndOfFrame();
            var filler = GetComponentInChildren<ChooseKeyboardEntryFiller>();
            float value = 1f;
            scrollBar.value = value;
            filler.OnScrollBarChanged(value);
        }

        public void SetLayoutSuffix(string suffix)
        {
            // Switching layout reloads and so replaces the mapping, which means unsaved key edits
            // prompt first. Apply saves them before switching, while discard just switches. Either
            // way HasChanges ends up true, because the new suffix isn't in Config until the next
            // Apply.
            if (mappingHasChanges && optionsMenu != null)
            {
                optionsMenu.OpenApplyDialog(
                            delegate
                            {
                                Apply();
                                layoutSuffix = suffix;
                                ReloadMapping();
                                HasChanges = true;
                            },
                            delegate
                            {
                                layoutSuffix = suffix;
                                ReloadMapping();
                                HasChanges = true;
                            }
                            );
            }
            else
            {
                layoutSuffix = suffix;
                ReloadMapping();
                HasChanges = true;
            }
        }

        public override void Apply()
        {
            // Scheme and mapping are stored before base.Apply, because its Reload reads
            // Config.KeyboardScheme back into layoutSuffix and rebuilds the mapping.
            Config.KeyboardScheme = layoutSuffix;
            HotkeyManager.SaveKeyMapping(Utils.GetUserKeyBindingPath(), mapping);
            HotkeyManager.instance.ReloadKeyMapping();

            base.Apply();

            // Input is reinitialized last, after the config and key files have been written.
            TeamUtility.IO.InputManager.Reinitialize();
        }

        private void ReloadMapping()
        {
            Profiler.BeginSample("OptionsTabControls.ReloadMapping");

            mappingHasChanges = false;
            // Each checkmark is enabled only when its suffix matches, and a matching entry also
            // supplies the description. If nothing matches, all checkmarks are off and the
            // description keeps its previous text.
            for (int i = 0; i < layoutSuffixCheckmarks.Length; ++i)
            {
                bool check = layoutSuffixCheckmarks[i].layoutSuffix == layoutSuffix;
                layoutSuffixCheckmarks[i].checkmark.enabled = check;
                if (check)
                {
                    keyboardSchemeDesc.text = layoutSuffixCheckmarks[i].desc;
                    keyboardSchemeDesc.Reload();
                }
            }

            // Cleared first so keys from the previous layout don't linger. A failed read is logged
            // and keeps whatever was loaded before the failure.
            mapping.Clear();
            try
            {
                HotkeyManager.LoadKeyMapping(GetBaseFileName(), mapping);
            }
            catch (System.IO.IOException e)
            {
                Log.Error(e);
            }

            try
            {
                // The file under the Dungeons2 path is read second, into the same dictionary, and
                // only when it exists.
                var dungeonKeybindingsPath = Path.Combine(Utils.GetDungeons2Path(), GetBaseFileName());
                if (File.Exists(dungeonKeybindingsPath))
                {
                    HotkeyManager.LoadKeyMapping(dungeonKeybindingsPath, mapping);
                }
            }
            catch (IOException e)
            {
                Log.Error(e);
            }

            onReloadMapping.Invoke();

            Profiler.EndSample();
        }

        /// <summary>
        /// Takes the scheme from Config, so a pending layout change and any key edits are
        /// discarded. HasChanges is cleared only after ReloadMapping.
        /// </summary>
        public override void Reload()
        {
            _keyboardSchemeText.s_text(LocaManager.Get(keyboardSchemeLoca));
            layoutSuffix = Config.KeyboardScheme;
            ReloadMapping();
            HasChanges = false;
        }

        /// <summary>
        /// Only the file under the Dungeons2 path is removed. A failed delete is logged, and both
        /// reloads still run.
        /// </summary>
        public override void Reset()
        {
            // Deletes the filename in the dungeons directory
            var path = Path.Combine(Utils.GetDungeons2Path(), GetBaseFileName());
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (IOException e)
                {
                    Log.Error(e);
                }
            }
            HotkeyManager.instance.ReloadKeyMapping();
            Reload();
        }

        /// <summary>
        /// For example, suffix "A" gives "keybindings-A.txt", and an empty suffix gives
        /// "keybindings-.txt".
        /// </summary>
        public string GetBaseFileName()
        {
            return "keybindings-" + layoutSuffix + ".txt";
        }

        /// <summary>
        /// Adds or overwrites the binding for hotkeyId. Nothing is written to disk until Apply.
        /// </summary>
        public void SetKeycode(string hotkeyId, KeyCode code)
        {
            mapping[hotkeyId] = code;
            mappingHasChanges = true;
            HasChanges = true;
        }

        #endregion // API

        /// <summary>
        /// One inspector entry per selectable layout: its suffix, its checkmark image and its
        /// description text.
        /// </summary>
        [System.Serializable]
        private struct LayoutSuffixCheckEntry
        {
            public string layoutSuffix;
            public Image checkmark;
            public LocaSerializable desc;
        }
    }
}
