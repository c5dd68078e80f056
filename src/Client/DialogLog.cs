/*
 * Shows a scrollable log of past dialog lines and tutorial links while the game is paused.
 * OnEvilEnable collects lines, drops suppressed tags, and clones a template for each line into the
 * template's parent. The two lists keep each clone's text and RectTransform at matching indices.
 * OnScrollBarChanged uses them to show only the lines inside the viewport. A coroutine runs the
 * first pass one frame later, after layout has sized the content. Close unpauses and destroys the
 * log after its close animation.
 */
namespace Seltalia.Client
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Seltalia.Shared;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using Seltalia.Internal.Client;

    public class DialogLog : EvilBehaviour
    {
        public Color voiceColor = new Color(1F, 0.84F, 0F);

        public GameObject textPrefab;
        public HideableText textPanel;
        public GameObject tutorialPrefab;

        public RectTransform scrollTransform;
        public Scrollbar scrollBar;

        public bool debugFillWithAllDialog;

        private List<HideableText> currentEntries;
        private List<RectTransform> currentLines;
        private RectTransform scrollPane;
        private bool closing;

        protected override void OnEvilEnable()
        {
            // Pauses without opening the pause menu by switching DontShowPauseMenu on around the
            // call, then restoring its previous value.
            bool oldN = EvilUI.DontShowPauseMenu;
            EvilUI.DontShowPauseMenu = true;
            UtilsClient.PauseGame(true, false);
            EvilUI.DontShowPauseMenu = oldN;

            this.scrollPane = this.scrollTransform.GetComponent<EvilScrollRect>().Content;

            DialogManagerEntry[] lines = ManagerBehaviour<PlayerStatsClient>.Instance.DialogLines;
            // SuppressDialogTags is a space-separated list; a line is dropped if its text id
            // carries any of those tags.
            if (!string.IsNullOrEmpty(Seltalia.Shared.Config.SuppressDialogTags))
            {
                var suppress = Seltalia.Shared.Config.SuppressDialogTags.Split(' ');
                lines = lines
                    .Where(l => !suppress.Any(tag => LocaManager.HasTag(l.text.id, tag)))
                    .ToArray();
            }

            // Debug only: replaces the log with every id starting with "dlg_", plus tutorial
            // entries built from "tut_screen_..._title" ids with "_title" removed, in random
            // order.
            if (this.debugFillWithAllDialog)
            {
                lines = LocaManager._Editor_AllIds()
                    .Where(f => f.StartsWith("dlg_"))
                    .Select(f => new DialogManagerEntry { text = new Seltalia.Shared.Loca.Entry { id = f } })
                    .Concat(
                        LocaManager._Editor_AllIds()
                        .Where(f => f.StartsWith("tut_screen_") && f.EndsWith("_title"))
                        .Select(f => new DialogManagerEntry
                        {
                            text = new Seltalia.Shared.Loca.Entry { id = f.StripEnd("_title") },
                            isTutorial = true
                        }))
                    .ToArray();
                RandomUtil.RandomizeList(lines);
            }

            // With no lines, the text template shows an italic no-entries message and both lists
            // are set to null, which makes OnScrollBarChanged return early.
            if (lines == null || lines.Length == 0)
            {
                this.textPrefab.gameObject.SetActive(true);
                this.tutorialPrefab.gameObject.SetActive(false);

                this.textPanel.text = "<i>" + LocaManager.Get(Seltalia.Shared.Loca.ui_menu_log_no_entries) + "</i>";
                this.scrollBar.gameObject.SetActive(false);

                this.currentEntries = null;
                this.currentLines = null;
            }
            else
            {
                // The templates are activated so the clones start active, then deactivated again
                // after the loop so only the clones show.
                this.textPrefab.gameObject.SetActive(true);
                this.tutorialPrefab.gameObject.SetActive(true);
                this.scrollBar.gameObject.SetActive(true);

                this.currentEntries = new List<HideableText>();
                this.currentLines = new List<RectTransform>();
                var tutorialsDone = new HashSet<string>();

                for (var i = 0; i < lines.Length; i++)
                {
                    var line = lines[i];
                    // HashSet.Add returns false for an id already seen, so each tutorial appears
                    // once.
                    if (line.isTutorial && !tutorialsDone.Add(line.text.id))
                    {
                        continue;
                    }

                    var go = Object.Instantiate(line.isTutorial ? this.tutorialPrefab : this.textPrefab);
                    var txt = go.GetComponentInChildren<HideableText>();

                    var voice = line.isTutorial ? null : EvilUIConstants.Instance.GetVoiceName(line.text);
                    if (voice != null && !string.IsNullOrEmpty(voice.id))
                    {
                        txt.text = LocaManager.GetDirect<Seltalia.Shared.Loca.DialogLogEntry>(
                            Seltalia.Shared.Loca.ui_menu_log_entry,
                            "Voice", UtilsClient.ToUIColor(this.voiceColor) + LocaManager.Get(voice) + "</color>",
                            "Text", LocaManager.Get(line.text));
                    }
                    else
                    {
                        txt.text = LocaManager.Get(line.text);
                    }

                    if (line.isTutorial)
                    {
                        // line is declared inside the loop, so each listener captures its own
                        // entry.
                        go.GetComponent<Button>().onClick.AddListener(() => this.OpenTutorial(line.text.id.StripEnd("_title")));
                    }

                    // Hidden until the deferred scroll pass computes which lines are in view.
                    txt.Visible = false;
                    go.transform.SetParent(this.textPanel.transform.parent, false);
                    this.currentEntries.Add(txt);
                    this.currentLines.Add(go.transform as RectTransform);
                }

                this.textPrefab.gameObject.SetActive(false);
                this.tutorialPrefab.gameObject.SetActive(false);
            }

            this.StartCoroutine(this.OnScrollBarChangedLater());
        }

        private void OpenTutorial(string tutorial)
        {
            this.Close();
            TutorialScreen.ShowScreen(tutorial);
        }

        /// <summary>
        /// Waits one frame so layout has set the content height. The scrollbar is shown only when
        /// the content is taller than the viewport. Visibility is then evaluated at value 0 and,
        /// one frame later, at value 1.
        /// </summary>
        private IEnumerator OnScrollBarChangedLater()
        {
            yield return null;
            var bb = this.scrollTransform.rect;
            var showScrollbar = bb.height < this.scrollPane.rect.height;
            this.scrollBar.gameObject.SetActive(showScrollbar);
            if (showScrollbar)
            {
                this.scrollBar.value = 0f;
                this.OnScrollBarChanged(this.scrollBar.value);
                yield return null;
                this.scrollBar.value = 1f;
                this.OnScrollBarChanged(this.scrollBar.value);
            }
            else
            {
                this.OnScrollBarChanged(this.scrollBar.value);
            }
        }

        /// <summary>
        /// Example: content 1000 high, viewport 300, amount 0.5 give a window from 350 to 650. A
        /// line at y -600 and 80 high spans 600-680, overlaps the window and is shown; one at y
        /// -200 and 100 high ends at 300 and is hidden.
        /// </summary>
        public void OnScrollBarChanged(float amount)
        {
            if (this.currentEntries == null || this.closing)
            {
                return;
            }

            var topY = amount * (this.scrollPane.rect.height - this.scrollTransform.rect.height);
            var bottomY = topY + this.scrollTransform.rect.height;
            for (var i = 0; i < this.currentEntries.Count; i++)
            {
                var line = this.currentLines[i];
                if (line == null)
                {
                    continue;
                }

                var p = -line.anchoredPosition.y;
                this.currentEntries[i].Visible =
                    (p + line.rect.height) >= topY &&
                    p <= bottomY;
            }
        }

        public void Close()
        {
            // The flag makes repeated calls no-ops and stops visibility updates while the close
            // animation plays.
            if (this.closing)
            {
                return;
            }

            this.closing = true;

            // Removing the key trigger at once stops further key input; the one-second delay on
            // Destroy leaves time for the close animation.
            Object.DestroyImmediate(this.GetComponent<KeyboardEventTrigger>());
            this.GetComponent<Animator>().SetTrigger("close");
            UtilsClient.PauseGame(false, false);
            SoundManager.PlaySound(null, "menu_cancel", false);
            Destroy(this.gameObject, 1f);
        }
    }
}
