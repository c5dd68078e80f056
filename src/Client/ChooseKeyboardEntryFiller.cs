/*
 * Builds the hotkey list on an options tab: one header per hotkey group and one rebinding row per
 * configurable hotkey, prefilled from the tab's current key mapping. Rows are kept in two
 * index-aligned lists, the row transforms and their label texts, which may be null; on scrolling,
 * only labels whose row overlaps the viewport are shown. Rebuild destroys and recreates
 * everything, then defers the visibility pass to the end of the frame using the last scroll value.
 */
using Seltalia.Internal.Client;
using Seltalia.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Seltalia.Client
{
    public class ChooseKeyboardEntryFiller : MonoBehaviour
    {
        public OptionsTabControls tab;
        [SerializeField]
        private UnityEngine.Object headerPrefab;
        public OptionsHotkeyControl hotkeyPrefab;

        private List<RectTransform> currentLines = new List<RectTransform>();
        private List<HideableText> currentEntries = new List<HideableText>();
        /// <summary>
        /// Last scrollbar value, where 1 is the top; Rebuild reapplies it.
        /// </summary>
        private float scrollValue = 1f;

        private UpgradeToTMPro _headerPrefab
        {
            get
            {
                return new UpgradeToTMPro(this.headerPrefab);
            }
        }

        public IEnumerable<OptionsHotkeyControl> GetHotkeyEntries()
        {
            // Nulls are filtered twice: missing rows, and header rows that carry no
            // OptionsHotkeyControl.
            return this.currentLines.Where(entry => entry != null).Select(entry => entry.gameObject.GetComponent<OptionsHotkeyControl>()).Where(entry => entry != null);
        }

        void Start()
        {
            if (this.tab == null)
            {
                this.tab = this.GetComponentInParent<OptionsTabControls>();
            }
            this.Rebuild();
        }

        public void Rebuild()
        {
            if (this.tab == null)
            {
                return;
            }
            Profiler.BeginSample("ChooseKeyboardEntryFiller.Rebuild");

            while (this.transform.childCount > 0)
            {
                // DestroyImmediate is needed here: a deferred Destroy would leave childCount
                // unchanged and this loop would never end.
                UnityEngine.Object.DestroyImmediate(this.transform.GetChild(0).gameObject);
            }
            this.currentLines.Clear();
            this.currentEntries.Clear();
           
            // Sorting by a key such as "003 someId" orders hotkeys by group number and then by id,
            // so each group's rows follow one header.
            var allGroups = HotkeyManager.instance.keyGroupMapping.OrderBy(OrderByGroupAndId).ToArray();
            // Starting value compared against each group; a header is added whenever the group
            // changes.
            HotkeyGroups currentGroup = (HotkeyGroups)255;
            for (int i = 0; i < allGroups.Length; i++)
            {
                var group = allGroups[i];
                if (!this.IsAvailable(group.hotkeyGroup))
                {
                    continue;
                }
                if (!group.configurable)
                {
                    continue;
                }
                if (group.hotkeyGroup != currentGroup)
                {

                    currentGroup = group.hotkeyGroup;
                    this.AddHeader(group.hotkeyGroup);

                }
                KeyCode code;
                // Hotkeys missing from the tab's mapping are shown as unbound with KeyCode.None.
                if (!this.tab.mapping.TryGetValue(group.hotkeyId, out code))
                {
                    code = KeyCode.None;
                }
                this.AddHotkey(group, code);
            }
            
            this.StartCoroutine(this.OnScrollBarChangedLater());

            Profiler.EndSample();
        }

        private bool IsAvailable(HotkeyGroups hotkeyGroups)
        {
            if (hotkeyGroups == HotkeyGroups.UndeadBuild ||
                hotkeyGroups == HotkeyGroups.UndeadSkills)
            {
                // Undead build and skill groups appear only when the Undead faction is available
                // through DLC.
                return GlobalDlcManager.IsFactionAvailable(PlayerFaction.Undead);

            }
            return true;
        }

        private void AddHotkey(HotkeyManager.KeyGroupMapping group, KeyCode code)
        {
            if (this.hotkeyPrefab == null)
            {
                return;
            }

            var line = UnityEngine.Object.Instantiate(this.hotkeyPrefab);
            // The title is looked up by the mapping's menuTitle id through a level-parameterised
            // entry, with an empty string as the level.
            var title = LocaManager.GetDirect(new Loca.EntryP<Loca.ResearchLevel> { id = group.menuTitle.id }, Loca.ResearchLevel.Level, string.Empty);
            line._label.s_text(title);
            line.rebind.m_inputConfigName = group.hotkeyId;
            line.rebind.keyCode = code;

            line.transform.SetParent(this.transform, false);
            this.currentLines.Add(line.transform as RectTransform);
            var text = line._label.textObject as HideableText;
            if (text != null)
            {
                // Labels start hidden; the deferred OnScrollBarChanged pass reveals the ones in
                // view.
                text.Visible = false;
            }
            // Added even when null, so currentEntries stays index-aligned with currentLines.
            this.currentEntries.Add(text);
        }

        private void AddHeader(HotkeyGroups g)
        {
            if (this.headerPrefab == null)
            {
                return;
            }

            var line = UnityEngine.Object.Instantiate(this.headerPrefab);
            var header = new UpgradeToTMPro(line);
            header.s_text(LocaManager.Get(LocaManagerConstants.GetHotkeyGroup(g)));
            header.s_fontSize(header.fontSize + 10);
            
            header.rectTransform.SetParent(this.transform, false);
            this.currentLines.Add(header.rectTransform);
            var text = line as HideableText;
            if (text != null)
            {
                text.Visible = false;
            }
            this.currentEntries.Add(text);
        }

        private HotkeyManager.KeyGroupMapping FindGroup(string id)
        {
            var keys = HotkeyManager.instance.keyGroupMapping;
            for (int i = 0; i < keys.Length; i++)
            {
                if (id == keys[i].hotkeyId)
                {
                    return keys[i];
                }
            }
            return null;
        }

        private string OrderByGroupAndId(HotkeyManager.KeyGroupMapping g)
        {
            return string.Format("{0:000} {1}", g == null ? 0 : (byte)g.hotkeyGroup, g.hotkeyId);
        }

        public IEnumerator OnScrollBarChangedLater()
        {
            // Runs the visibility pass at the end of the frame rather than inside Rebuild, reusing
            // the stored scroll value.
            yield return new WaitForEndOfFrame();
            this.OnScrollBarChanged(this.scrollValue);
        }

        public void OnScrollBarChanged(float value)
        {
            this.scrollValue = value;
            RectTransform rectTrans = (RectTransform)this.transform;
            RectTransform viewportTrans = (RectTransform)this.transform.parent;
            // Distance of the viewport's top below the content's top: content 1000 high in a 400
            // viewport at value 0.25 gives 0.75 * 600 = 450, with the bottom at 850.
            float currentOffset = (1 - value) * (rectTrans.rect.height - viewportTrans.rect.height);
            float currentBottom = currentOffset + viewportTrans.rect.height;

            for (int i = 0; i < this.currentLines.Count; i++)
            {
                var line = this.currentLines[i];
                if (line == null || this.currentEntries[i] == null)
                {
                    continue;
                }

                var lineOffset = -line.anchoredPosition.y;
                // A row is shown if any part of it lies between those bounds; a row at 430 with
                // height 40 ends at 470 and is visible in the 450 to 850 window.
                this.currentEntries[i].Visible = lineOffset + line.rect.height >= currentOffset && lineOffset <= currentBottom;
            }

        }
    }
}
