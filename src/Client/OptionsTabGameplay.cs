/*
 * Keeps pending gameplay settings in fields that mirror the controls: language, hints, floating
 * names, hand mode, autosave interval, narrator chatter and the quickgame notification. Reload
 * copies the live values from Config and LocaManager into both the fields and the controls.
 * EvilUpdate runs every frame and at the end of Reload; it reads the controls back, refreshes the
 * value labels and recomputes HasChanges against the live settings. Apply writes the fields out
 * and then reloads every LocaLabel so a new language appears immediately.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class OptionsTabGameplay : OptionsTab, IEvilUpdate
    {
        /// <summary>
        /// The fields below hold values picked in the UI and reach Config or LocaManager only in
        /// Apply.
        /// </summary>
        private string language;
        [SerializeField]
        private GameObject languageDisableWhenSingleLanguage;
        [SerializeField]
        private Slider languageSlider;
        [SerializeField]
        private UnityEngine.Object languageValue;
        [SerializeField]
        private GameObject languageWarning;

        private bool showHints;
        [SerializeField]
        private Toggle showHintsToggle;

        private bool showFloatingNames;
        [SerializeField]
        private Toggle showFloatingNamesToggle;

        private bool simpleEvilHand;
        [SerializeField]
        private Toggle simpleEvilHandToggle;

        private float autoSaveInterval;
        [SerializeField]
        private Slider autoSaveSlider;
        [SerializeField]
        private UnityEngine.Object autoSaveValue;

        [SerializeField]
        private Slider chattyNarratorSlider;
        [SerializeField]
        private UnityEngine.Object chattyNarratorValue;
        /// <summary>
        /// Index-parallel with chattyNarratorLoca; each entry is the space-separated tag list to
        /// suppress. Index 0, the empty string, suppresses nothing and is labelled "all". Index 3
        /// suppresses both quip tags.
        /// </summary>
        static string[] chattyNarratorOptions = new string[] { string.Empty, "GeneralQuip", "ReprimandQuip", "GeneralQuip ReprimandQuip" };
        static Loca.Entry[] chattyNarratorLoca = new[] {
                Loca.ui_menu_options_gameplay_chatty_narrator_all,
                Loca.ui_menu_options_gameplay_chatty_narrator_no_general,
                Loca.ui_menu_options_gameplay_chatty_narrator_no_reprimand,
                Loca.ui_menu_options_gameplay_chatty_narrator_no_general_no_reprimand
            };

        private bool showQuickgameNotification;
        [SerializeField]
        private Toggle showQuickgameNotificationToggle;

        /// <summary>
        /// Must be assigned before base.OnEvilEnable, because that calls Reload, which looks up
        /// autosave intervals here.
        /// </summary>
        private MetaGameSettings metaSettings;
        #region EvilBehaviour

        protected override void OnEvilEnable()
        {
            metaSettings = MetaGameSettings.Instance;

            // The language control is hidden when there is at most one text language.
            if (languageDisableWhenSingleLanguage != null &&
                LocaManager.AvailableTextLanguages.Length <= 1)
            {
                languageDisableWhenSingleLanguage.SetActive(false);
            }

            if (languageSlider != null)
            {
                languageSlider.wholeNumbers = true;
                languageSlider.minValue = 0;
                // The slider value indexes AvailableTextLanguages, so with three languages it runs
                // from 0 to 2.
                languageSlider.maxValue = LocaManager.AvailableTextLanguages.Length - 1;
                languageSlider.interactable = !EvilUI.InGame;
                languageWarning.SetActive(EvilUI.InGame);

                // Language can't be changed in game. The slider is disabled, the warning is shown
                // and the value label is greyed. If FromGameObjectParent returns a set object, its
                // Button is disabled and it is greyed too.
                if (EvilUI.InGame)
                {
                    UpgradeToTMPro languageValueTMPro = _languageValue;
                    languageValueTMPro.s_color(new Color(0.5f, 0.5f, 0.5f));

                    UpgradeToTMPro buttonUpgrade = UpgradeToTMPro.FromGameObjectParent(gameObject);
                    if (buttonUpgrade.IsSet)
                    {
                        var buttonComponent = buttonUpgrade.gameObject.GetComponent<Button>();
                        if (buttonComponent != null)
                        {
                            buttonComponent.interactable = false;
                        }
                        buttonUpgrade.s_color(new Color(0.5f, 0.5f, 0.5f));
                    }
                }
            }

            if (autoSaveSlider != null)
            {
                autoSaveSlider.wholeNumbers = true;
                autoSaveSlider.minValue = 0;
                // The slider indexes AutoSaveIntervals in the same way the language slider indexes
                // languages.
                autoSaveSlider.maxValue = metaSettings.AutoSaveIntervals.Length - 1;
            }

            // Called last so the slider ranges set above exist before Reload assigns the slider
            // values.
            base.OnEvilEnable();
        }

        public override void Apply()
        {

            // Set first so the LocaLabel reload below already uses the new language.
            LocaManager.SetLanguage(language);

            Config.ShowHints = showHints;
            Config.AlwaysShowFloatingNames = showFloatingNames;
            Config.PointPickingHand = simpleEvilHand;
            Config.AutosaveInterval = autoSaveInterval;
            Config.ShowQuickgameNotification = showQuickgameNotification;

            if (NetworkClient.Instance != null)
            {
                NetworkClient.Instance.ResetAutosaveCounter();
            }

            // The range check keeps an out-of-range slider value from indexing past the options;
            // in that case the stored tags stay unchanged.
            if (chattyNarratorSlider.value >= 0 && chattyNarratorSlider.value < chattyNarratorOptions.Length)
            {
                Config.SuppressDialogTags = chattyNarratorOptions[(int)chattyNarratorSlider.value];
            }

            foreach (LocaLabel ll in FindObjectsOfType<LocaLabel>())
            {
                ll.Reload();
            }

            base.Apply();
        }

        public override void Reload()
        {
            language = LocaManager.Language;
            if (languageSlider != null)
            {
                // A language missing from the list gives -1, which the Unity slider clamps to its
                // minimum of 0.
                languageSlider.value = Array.IndexOf(LocaManager.AvailableTextLanguages, language);
            }

            showHints = Config.ShowHints;
            if (showHintsToggle != null)
            {
                showHintsToggle.isOn = showHints;
            }

            showFloatingNames = Config.AlwaysShowFloatingNames;
            if (showFloatingNamesToggle != null)
            {
                showFloatingNamesToggle.isOn = showFloatingNames;
            }

            simpleEvilHand = Config.PointPickingHand;
            if (simpleEvilHandToggle != null)
            {
                simpleEvilHandToggle.isOn = simpleEvilHand;
            }

            autoSaveInterval = Config.AutosaveInterval;
            if (autoSaveSlider != null)
            {
                autoSaveSlider.value = metaSettings.GetAutoSaveIntervalsIndex(autoSaveInterval);
            }

            // A stored tag string that isn't one of the four options falls back to index 0, which
            // suppresses nothing.
            var narratorIndex = Array.IndexOf(chattyNarratorOptions, Config.SuppressDialogTags);
            if (narratorIndex == -1)
            {
                narratorIndex = 0;
            }
            chattyNarratorSlider.value = narratorIndex;

            showQuickgameNotification = Config.ShowQuickgameNotification;
            if (showQuickgameNotificationToggle != null)
            {
                showQuickgameNotificationToggle.isOn = showQuickgameNotification;
            }

            HasChanges = false;

            // Updates the value labels from the controls just set and recomputes HasChanges
            // against the same values.
            EvilUpdate();
        }

        public override void Reset()
        {
        }

        #endregion // EvilBehaviour

        #region API
        
        /// <summary>
        /// HasChanges starts from false on every call and ORs in one comparison per setting. It
        /// therefore clears again if every control is moved back to its stored value.
        /// </summary>
        public void EvilUpdate()
        {
            HasChanges = false;

            if (languageSlider != null)
            {
                language = LocaManager.AvailableTextLanguages[(int)languageSlider.value];
            }
            if (languageValue != null)
            {
                UpgradeToTMPro languageValueTMPro = _languageValue;
                // The language name is looked up by an entry id made of "_languageName_" followed
                // by the language.
                languageValueTMPro.s_text(LocaManager.Get(new Loca.Entry { id = "_languageName_" + language }));
            }

            HasChanges |= (language != LocaManager.Language);


            if (showHintsToggle != null)
            {
                showHints = showHintsToggle.isOn;
            }
            HasChanges |= (showHints != Config.ShowHints);

            if (showFloatingNamesToggle != null)
            {
                showFloatingNames = showFloatingNamesToggle.isOn;
            }
            HasChanges |= (showFloatingNames != Config.AlwaysShowFloatingNames);

            if (simpleEvilHandToggle != null)
            {
                simpleEvilHand = simpleEvilHandToggle.isOn;
            }
            HasChanges |= (simpleEvilHand != Config.PointPickingHand);

            if (autoSaveSlider != null)
            {
                autoSaveInterval = metaSettings.AutoSaveIntervals[(int)autoSaveSlider.value];
            }

            if (autoSaveValue != null)
            {
                UpgradeToTMPro autoSaveValueTMPro = _autoSaveValue;
                // The interval is shown divided by 60, so 300 appears as 5 and 90 as 1.5; an
                // interval of 0 shows the "never" text instead.
                autoSaveValueTMPro.s_text(
                        autoSaveInterval != 0 ?
                            LocaManager.GetDirect<Loca.Number>(Loca.ui_menu_options_gameplay_autosave_value, "Amount", (autoSaveInterval / 60).ToString()) :
                            LocaManager.Get(Loca.ui_menu_options_gameplay_autosave_never)
                    );
            }

            HasChanges |= (autoSaveInterval != Config.AutosaveInterval);

            // The label array and the options array are range-checked separately, each before it
            // is indexed.
            var lastQuipIndex = (int)chattyNarratorSlider.value;
            if (lastQuipIndex >= 0 && lastQuipIndex < chattyNarratorLoca.Length)
            {
                UpgradeToTMPro chattyNarratorValueTMPro = _chattyNarratorValue;
                chattyNarratorValueTMPro.s_text(LocaManager.Get(chattyNarratorLoca[lastQuipIndex]));
            }
            if (lastQuipIndex >= 0 && lastQuipIndex < chattyNarratorOptions.Length)
            {
                HasChanges |= (chattyNarratorOptions[lastQuipIndex] != Config.SuppressDialogTags);
            }

            if (showQuickgameNotificationToggle != null)
            {
                showQuickgameNotification = showQuickgameNotificationToggle.isOn;
            }
            HasChanges |= (showQuickgameNotification != Config.ShowQuickgameNotification);
        }

        #endregion // API

        /// <summary>
        /// Each access wraps the serialized object in a new UpgradeToTMPro.
        /// </summary>
        UpgradeToTMPro _languageValue { get { return new UpgradeToTMPro(languageValue); } }
        UpgradeToTMPro _autoSaveValue { get { return new UpgradeToTMPro(autoSaveValue); } }
        UpgradeToTMPro _chattyNarratorValue { get { return new UpgradeToTMPro(chattyNarratorValue); } }
    }
}
