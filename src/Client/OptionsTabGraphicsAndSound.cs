using System;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Seltalia.Internal.Client;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace Seltalia.Client
{
    public class OptionsTabGraphics : OptionsTab, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        //
        // internal classes
        //

        private struct GraphicSettings : IEquatable<GraphicSettings>
        {
            public string resolution;
            public bool fullScreen;
            public Seltalia.Shared.Config.VSync vsync;
            public Seltalia.Shared.Config.QualityPreset quality;
            public AdvancedSettings advanced;

            public bool Equals(GraphicSettings other)
            {
                return resolution == other.resolution &&
                    fullScreen == other.fullScreen &&
                    vsync == other.vsync &&
                    quality == other.quality &&
                    advanced.Equals(other.advanced);
            }
        }

        private struct AdvancedSettings : IEquatable<AdvancedSettings>
        {
            public Seltalia.Shared.Config.AntiAliasing antiAliasing;
            public Seltalia.Shared.Config.Filtering filtering;
            public Seltalia.Shared.Config.Shadows shadowQuality;
            public Seltalia.Shared.Config.Glow glow;
            public Seltalia.Shared.Config.SSAO ssao;
            public Seltalia.Shared.Config.Textures textureQuality;
            public Seltalia.Shared.Config.Effects effects;

            public bool Equals(AdvancedSettings other)
            {
                return antiAliasing == other.antiAliasing &&
                    filtering == other.filtering &&
                    shadowQuality == other.shadowQuality &&
                    glow == other.glow &&
                    ssao == other.ssao &&
                    textureQuality == other.textureQuality &&
                    effects == other.effects;
            }
        }

        //
        // variables
        //

        public bool resolutionFullscreen = false;

        private Resolution[] availableResolutions;

        private GraphicSettings initialGui;
        private GraphicSettings config;
        private GraphicSettings current;
        private GraphicSettings lastGui;

        [SerializeField]
        private Slider resolutionSlider;
        [SerializeField]
        private UnityEngine.Object resolutionValue;

        [SerializeField]
        private Toggle fullScreenToggle;

        [SerializeField]
        private UnityEngine.Object vsyncValue;
        [SerializeField]
        private Slider vsyncSlider;
        [SerializeField]
        private Slider qualitySlider;
        [SerializeField]
        private UnityEngine.Object qualityValue;

        [SerializeField]
        private Slider antiAliasingSlider;
        [SerializeField]
        private UnityEngine.Object antiAliasingValue;
        [SerializeField]
        private Slider filteringSlider;
        [SerializeField]
        private UnityEngine.Object filteringValue;
        [SerializeField]
        private Slider shadowQualitySlider;
        [SerializeField]
        private UnityEngine.Object shadowQualityValue;
        [SerializeField]
        private Toggle bloomToggle;
        [SerializeField]
        private Toggle ssaoToggle;
        [SerializeField]
        private Slider textureQualitySlider;
        [SerializeField]
        private UnityEngine.Object textureQualityValue;
        [SerializeField]
        private Slider effectsSlider;
        [SerializeField]
        private UnityEngine.Object effectsValue;

        private bool screenFullscreen;
        private string screenResolution;


        //
        // Unity Callbacks
        //

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();

            ShowCustomQuality(current.quality == Seltalia.Shared.Config.QualityPreset.Custom);

            this.vsyncSlider.wholeNumbers = true;
            this.vsyncSlider.minValue = 0;
            this.vsyncSlider.maxValue = Seltalia.Shared.Config.VSync.GetNames(typeof(Seltalia.Shared.Config.VSync)).Length - 2;
            this.antiAliasingSlider.wholeNumbers = true;
            this.antiAliasingSlider.minValue = 0;
            this.antiAliasingSlider.maxValue = Seltalia.Shared.Config.AntiAliasing.GetNames(typeof(Seltalia.Shared.Config.AntiAliasing)).Length - 1;
            this.filteringSlider.wholeNumbers = true;
            this.filteringSlider.minValue = 0;
            this.filteringSlider.maxValue = Seltalia.Shared.Config.Filtering.GetNames(typeof(Seltalia.Shared.Config.Filtering)).Length - 1;
            this.shadowQualitySlider.wholeNumbers = true;
            this.shadowQualitySlider.minValue = 0;
            this.shadowQualitySlider.maxValue = Seltalia.Shared.Config.Shadows.GetNames(typeof(Seltalia.Shared.Config.Shadows)).Length - 1;
            this.textureQualitySlider.wholeNumbers = true;
            this.textureQualitySlider.minValue = 0;
            this.textureQualitySlider.maxValue = Seltalia.Shared.Config.Textures.GetNames(typeof(Seltalia.Shared.Config.Textures)).Length - 1;
            this.effectsSlider.wholeNumbers = true;
            this.effectsSlider.minValue = 0;
            this.effectsSlider.maxValue = Seltalia.Shared.Config.Effects.GetNames(typeof(Seltalia.Shared.Config.Effects)).Length - 1;

            Reload();
        }


        //
        // utility functions
        //

        private UpgradeToTMPro _resolutionValue {
            get { return new UpgradeToTMPro(this.resolutionValue); }
        }
        void UpdateAvailableResolutions(bool fullscreen)
        {
            resolutionFullscreen = fullscreen;

            availableResolutions = GraphicSettingsManager.GetSupportedResolutions(fullscreen);

            resolutionSlider.wholeNumbers = true;
            resolutionSlider.minValue = 0;
            resolutionSlider.maxValue = availableResolutions.Length - 1;

            for (int i = 0; i < availableResolutions.Length; i++)
            {
                if (EvilUI.ResolutionToString(availableResolutions[i]) == current.resolution)
                {
                    resolutionSlider.value = i;
                    break;
                }
            }
        }

        private UpgradeToTMPro _vsyncValue {
            get { return new UpgradeToTMPro(this.vsyncValue); }
        }
        private UpgradeToTMPro _qualityValue {
            get { return new UpgradeToTMPro(this.qualityValue); }
        }
        private UpgradeToTMPro _antiAliasingValue {
            get { return new UpgradeToTMPro(this.antiAliasingValue); }
        }
        private UpgradeToTMPro _filteringValue {
            get { return new UpgradeToTMPro(this.filteringValue); }
        }
        private UpgradeToTMPro _shadowQualityValue {
            get { return new UpgradeToTMPro(this.shadowQualityValue); }
        }
        private UpgradeToTMPro _textureQualityValue {
            get { return new UpgradeToTMPro(this.textureQualityValue); }
        }
        private UpgradeToTMPro _effectsValue {
            get { return new UpgradeToTMPro(this.effectsValue); }
        }

        //
        // overrides
        //

        public override void Apply()
        {
            WriteConfig(current); // save changes
            AppGlobals.GraphicSettingsManager.ApplyConfigSettings(); // apply configurations
            base.Apply();
        }
        public override void Reload()
        {

            config = ReadConfig(); // load from config
            current = config;
            screenFullscreen = Screen.fullScreen;
            screenResolution = EvilUI.ResolutionToString(GraphicSettingsManager.ActiveResolution);
            current.fullScreen = screenFullscreen;
            current.resolution = screenResolution;

            UpdateAvailableResolutions(current.fullScreen);

            lastGui = current;
            initialGui = current; // init for change comparison
            WriteGui(current); // write into gui
            requestApplyOnChange = true;
            HasChanges = false;
        }
        public override void Reset()
        {
            Reload();
        }


        //
        // evil callbacks
        //

        public void EvilUpdate()
        {
            current = ReadGui(); // read from gui

            if (screenFullscreen != Screen.fullScreen)
            {
                current.fullScreen = Screen.fullScreen;
                initialGui.fullScreen = Screen.fullScreen;
                screenFullscreen = Screen.fullScreen;
            }

            var currentResolution = GraphicSettingsManager.ActiveResolution;
            if (EvilUI.ResolutionToString(currentResolution) != screenResolution)
            {
                screenResolution = EvilUI.ResolutionToString(currentResolution);
                current.resolution = screenResolution;
                initialGui.resolution = screenResolution;

                UpdateAvailableResolutions(current.fullScreen);
                // resolutionSlider etc. should change automatically

            }

            if (resolutionFullscreen != current.fullScreen)
            {
                UpdateAvailableResolutions(current.fullScreen);
            }

            if (current.quality != lastGui.quality) {
                ApplyQualityPreset();
            } else
            if (!current.advanced.Equals(lastGui.advanced))
            {
                OnAdvancedSettingChanged();
            }

            lastGui = current;

            WriteGui(current); // write to gui
            requestApplyOnChange = !current.Equals(initialGui);
            HasChanges = !current.Equals(config) || !current.Equals(initialGui);
        }

        private void ApplyQualityPreset()
        {
            if (current.quality == (Seltalia.Shared.Config.QualityPreset)Seltalia.Shared.Config.QualityPreset.Custom)
            {
                return;
            }

            ShowCustomQuality(false);
            current.advanced = GetPreset(current.quality);
        }

        private static AdvancedSettings GetPreset(Seltalia.Shared.Config.QualityPreset preset)
        {
            AdvancedSettings result;

            switch (preset)
            {
                case Seltalia.Shared.Config.QualityPreset.Low:
                    {
                        result.antiAliasing = Seltalia.Shared.Config.AntiAliasing.None;
                        result.filtering = Seltalia.Shared.Config.Filtering.Trilinear;
                        result.shadowQuality = Seltalia.Shared.Config.Shadows.Off;
                        result.glow = Seltalia.Shared.Config.Glow.Off;
                        result.ssao = Seltalia.Shared.Config.SSAO.Off;
                        result.textureQuality = Seltalia.Shared.Config.Textures.High;
                        result.effects = Seltalia.Shared.Config.Effects.Low;
                        break;
                    }
                case Seltalia.Shared.Config.QualityPreset.Medium:
                    {
                        result.antiAliasing = Seltalia.Shared.Config.AntiAliasing.FXAA;
                        result.filtering = Seltalia.Shared.Config.Filtering.Anisotropicx4;
                        result.shadowQuality = Seltalia.Shared.Config.Shadows.Low;
                        result.glow = Seltalia.Shared.Config.Glow.On;
                        result.ssao = Seltalia.Shared.Config.SSAO.Off;
                        result.textureQuality = Seltalia.Shared.Config.Textures.High;
                        result.effects = Seltalia.Shared.Config.Effects.Medium;
                        break;
                    }
                case Seltalia.Shared.Config.QualityPreset.High:
                    {
                        result.antiAliasing = Seltalia.Shared.Config.AntiAliasing.FXAA;
                        result.filtering = Seltalia.Shared.Config.Filtering.Anisotropicx8;
                        result.shadowQuality = Seltalia.Shared.Config.Shadows.High;
                        result.glow = Seltalia.Shared.Config.Glow.On;
                        result.ssao = Seltalia.Shared.Config.SSAO.On;
                        result.textureQuality = Seltalia.Shared.Config.Textures.High;
                        result.effects = Seltalia.Shared.Config.Effects.High;
                        break;
                    }
                default: throw new System.ArgumentOutOfRangeException("preset");
            }

            return result;
        }

        private void OnAdvancedSettingChanged()
        {
            foreach (var preset in Enum<Seltalia.Shared.Config.QualityPreset>.GetValues())
            {
                if (preset == (Seltalia.Shared.Config.QualityPreset)Seltalia.Shared.Config.QualityPreset.Custom)
                {
                    continue;
                }

                if (current.advanced.Equals(GetPreset(preset)))
                {
                    current.quality = preset;
                    ShowCustomQuality(false);
                    return;
                }
            }
            // nothing found
            current.quality = Seltalia.Shared.Config.QualityPreset.Custom;
            ShowCustomQuality(true);
        }

        private void ShowCustomQuality(bool state)
        {
            qualitySlider.wholeNumbers = true;
            qualitySlider.minValue = 0;
            qualitySlider.maxValue = Seltalia.Shared.Config.QualityPreset.GetNames(typeof(Seltalia.Shared.Config.QualityPreset)).Length - (state ? 1 : 2);
        }




        //
        // static
        //

        public static void ValidateConfig()
        {
            GraphicSettings config = ReadConfig();
            if (config.quality != (Seltalia.Shared.Config.QualityPreset)Seltalia.Shared.Config.QualityPreset.Custom)
            {
                 config.advanced = GetPreset(config.quality);
            }
            WriteConfig(config);
        }

        private static GraphicSettings ReadConfig()
        {
            GraphicSettings config = new GraphicSettings();
            config.resolution = Seltalia.Shared.Config.Resolution;
            config.fullScreen = Seltalia.Shared.Config.FullScreen;
            config.vsync = Seltalia.Shared.Config.GraphicVSync;
            config.quality = Seltalia.Shared.Config.GraphicQualityPreset;
            config.advanced.antiAliasing = Seltalia.Shared.Config.GraphicQualityAA;
            config.advanced.filtering = Seltalia.Shared.Config.GraphicQualityFiltering;
            config.advanced.shadowQuality = Seltalia.Shared.Config.GraphicQualityShadows;
            config.advanced.glow = Seltalia.Shared.Config.GraphicQualityGlow;
            config.advanced.ssao = Seltalia.Shared.Config.GraphicQualitySSAO;
            config.advanced.textureQuality = Seltalia.Shared.Config.GraphicQualityTextures;
            config.advanced.effects = Seltalia.Shared.Config.GraphicQualityEffects;
            return config;
        }

        private static void WriteConfig(GraphicSettings settings)
        {
            Seltalia.Shared.Config.Resolution = settings.resolution;
            Seltalia.Shared.Config.FullScreen =  settings.fullScreen;
            Seltalia.Shared.Config.GraphicVSync =  settings.vsync;
            Seltalia.Shared.Config.GraphicQualityPreset =  settings.quality;
            Seltalia.Shared.Config.GraphicQualityAA =  settings.advanced.antiAliasing;
            Seltalia.Shared.Config.GraphicQualityFiltering =  settings.advanced.filtering;
            Seltalia.Shared.Config.GraphicQualityShadows =  settings.advanced.shadowQuality;
            Seltalia.Shared.Config.GraphicQualityGlow =  settings.advanced.glow;
            Seltalia.Shared.Config.GraphicQualitySSAO =  settings.advanced.ssao;
            Seltalia.Shared.Config.GraphicQualityTextures =  settings.advanced.textureQuality;
            Seltalia.Shared.Config.GraphicQualityEffects =  settings.advanced.effects;
            Seltalia.Shared.Config.GraphicQualitySoftParticles = settings.advanced.effects >= Seltalia.Shared.Config.Effects.Medium;
            Seltalia.Shared.Config.GraphicQualityTerrainDetails = settings.advanced.effects >= Seltalia.Shared.Config.Effects.Medium;
            Seltalia.Shared.Config.GraphicQualityParallaxMapping = settings.advanced.effects >= Seltalia.Shared.Config.Effects.High;
        }

        private static int EnumToIndex<T>(T value)
        {
            var values = Enum<T>.GetValues();
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Equals(value))
                {
                    return i;
                }
            }
            return 0;
        }

        private static T IndexToEnum<T>(int index)
        {
            return Enum<T>.GetValues()[index];
        } 

        private GraphicSettings ReadGui()
        {
            GraphicSettings result = new GraphicSettings();
            result.fullScreen = fullScreenToggle.isOn;
            result.resolution = EvilUI.ResolutionToString(availableResolutions[(int)(resolutionSlider.value)]);
            result.vsync = IndexToEnum<Seltalia.Shared.Config.VSync>((int)vsyncSlider.value);
            result.quality = IndexToEnum<Seltalia.Shared.Config.QualityPreset>((int)qualitySlider.value);
            result.advanced.antiAliasing = IndexToEnum<Seltalia.Shared.Config.AntiAliasing>((int)antiAliasingSlider.value);
            result.advanced.filtering = IndexToEnum<Seltalia.Shared.Config.Filtering>((int)filteringSlider.value);
            result.advanced.shadowQuality = IndexToEnum<Seltalia.Shared.Config.Shadows>((int)shadowQualitySlider.value);
            result.advanced.glow = bloomToggle.isOn ? Seltalia.Shared.Config.Glow.On : Seltalia.Shared.Config.Glow.Off;
            result.advanced.ssao = ssaoToggle.isOn ? Seltalia.Shared.Config.SSAO.On : Seltalia.Shared.Config.SSAO.Off;
            result.advanced.textureQuality = IndexToEnum<Seltalia.Shared.Config.Textures>((int)textureQualitySlider.value);
            result.advanced.effects = IndexToEnum<Seltalia.Shared.Config.Effects>((int)effectsSlider.value);
            return result;
        }

        private void WriteGui(GraphicSettings settings)
        {
            fullScreenToggle.isOn = settings.fullScreen;

            for (int i = 0; i < availableResolutions.Length; i++)
            {
                if (EvilUI.ResolutionToString(availableResolutions[i]) == settings.resolution)
                {
                    resolutionSlider.value = i;
                    break;
                }
            }

            vsyncSlider.value = EnumToIndex(settings.vsync);
            qualitySlider.value = EnumToIndex(settings.quality);
            antiAliasingSlider.value = EnumToIndex(settings.advanced.antiAliasing);
            filteringSlider.value = EnumToIndex(settings.advanced.filtering);
            shadowQualitySlider.value = EnumToIndex(settings.advanced.shadowQuality);
            bloomToggle.isOn = settings.advanced.glow == Seltalia.Shared.Config.Glow.On;
            ssaoToggle.isOn = settings.advanced.ssao == Seltalia.Shared.Config.SSAO.On;
            textureQualitySlider.value = EnumToIndex(settings.advanced.textureQuality);
            effectsSlider.value = EnumToIndex(settings.advanced.effects);


            UpdateGuiTexts();
        }

        private void UpdateGuiTexts()
        {
            GraphicSettings current = ReadGui();

            _resolutionValue.s_text(current.resolution);
            _vsyncValue.s_text(LocaManager.Get(MetaGameSettings.Instance.VSyncSettings[EnumToIndex(current.vsync)]));
            _qualityValue.s_text(LocaManager.Get(MetaGameSettings.Instance.QualitySettings[EnumToIndex(current.quality)]));
            _antiAliasingValue.s_text(LocaManager.Get(MetaGameSettings.Instance.AntiAliasingSettings[EnumToIndex(current.advanced.antiAliasing)]));
            _filteringValue.s_text(LocaManager.Get(MetaGameSettings.Instance.FilteringSettings[EnumToIndex(current.advanced.filtering)]));
            _shadowQualityValue.s_text(LocaManager.Get(MetaGameSettings.Instance.ShadowsSettings[EnumToIndex(current.advanced.shadowQuality)]));
            _textureQualityValue.s_text(LocaManager.Get(MetaGameSettings.Instance.TexturesSettings[EnumToIndex(current.advanced.textureQuality)]));
            _effectsValue.s_text(LocaManager.Get(MetaGameSettings.Instance.EffectsSettings[EnumToIndex(current.advanced.effects)]));

        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }

    public class OptionsTabSound : OptionsTab, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        //
        // variables
        //

        private float oldMasterVolume;
        public Slider masterVolumeSlider;
        [SerializeField]
        private UnityEngine.Object masterVolumeValue; // label

        private float oldMusicVolume;
        public Slider musicVolumeSlider;
        [SerializeField]
        private UnityEngine.Object musicVolumeValue; // label

        private float oldDialogVolume;
        public Slider dialogVolumeSlider;
        [SerializeField]
        private UnityEngine.Object dialogVolumeValue; // label

        private float oldEffectsVolume;
        public Slider effectsVolumeSlider;
        [SerializeField]
        private UnityEngine.Object effectsVolumeValue; // label

        private bool subtitles;
        public Toggle subtitlesToggle;

        private int evilLaughter;
        public Slider evilLaughterSlider;
        [SerializeField]
        private UnityEngine.Object evilLaughterText;

        private bool duringReload;
        //
        // overrides
        //

        public override void Apply()
        {
            oldMasterVolume = Seltalia.Shared.Config.VolumeMaster;
            oldMusicVolume = Seltalia.Shared.Config.VolumeMusic;
            oldEffectsVolume = Seltalia.Shared.Config.VolumeSoundFx;
            oldDialogVolume = Seltalia.Shared.Config.VolumeDialog;
            Seltalia.Shared.Config.Subtitles = this.subtitles;
            Seltalia.Shared.Config.EvilLaughter = this.evilLaughter;
            base.Apply();
        }
        public override void Reload()
        {
            try
            {
                duringReload = true; // do not play sounds from the slider callbacks

                if (HasChanges)
                {
                    Seltalia.Shared.Config.VolumeMaster = oldMasterVolume;
                    Seltalia.Shared.Config.VolumeMusic = oldMusicVolume;
                    Seltalia.Shared.Config.VolumeSoundFx = oldEffectsVolume;
                    Seltalia.Shared.Config.VolumeDialog = oldDialogVolume;
                }
                else
                {
                    oldMasterVolume = Seltalia.Shared.Config.VolumeMaster;
                    oldMusicVolume = Seltalia.Shared.Config.VolumeMusic;
                    oldEffectsVolume = Seltalia.Shared.Config.VolumeSoundFx;
                    oldDialogVolume = Seltalia.Shared.Config.VolumeDialog;
                }

                if (masterVolumeSlider != null) { masterVolumeSlider.value = Seltalia.Shared.Config.VolumeMaster; }
                if (musicVolumeSlider != null) { musicVolumeSlider.value = Seltalia.Shared.Config.VolumeMusic; }
                if (dialogVolumeSlider != null) { dialogVolumeSlider.value = Seltalia.Shared.Config.VolumeDialog; }
                if (effectsVolumeSlider != null) { effectsVolumeSlider.value = Seltalia.Shared.Config.VolumeSoundFx; }

                subtitles = Seltalia.Shared.Config.Subtitles;
                if (subtitlesToggle != null) { subtitlesToggle.isOn = subtitles; }

                evilLaughter = Seltalia.Shared.Config.EvilLaughter;
                if (evilLaughterSlider != null)
                {
                    if (EvilLaughterManager.instance != null)
                    {
                        evilLaughterSlider.maxValue = EvilLaughterManager.instance.laughters.Length - 1;
                    }
                    evilLaughterSlider.value = evilLaughter;
                }

                HasChanges = false;
                EvilUpdate(); // update labels
            }
            finally
            {
                duringReload = false;
            }
        }
        public override void Reset()
        {
            Seltalia.Shared.Config.VolumeMaster = 1.0f;
            Seltalia.Shared.Config.VolumeMusic = 1.0f;
            Seltalia.Shared.Config.VolumeDialog = 1.0f;
            Seltalia.Shared.Config.VolumeSoundFx = 1.0f;
            Seltalia.Shared.Config.Subtitles = true;
            Seltalia.Shared.Config.EvilLaughter = 0;
            Reload();
            HasChanges = false;
        }

        public void PlayEffect(float value)
        {
            if (this.duringReload) { return; }

            Seltalia.Shared.Config.VolumeSoundFx = value;
            SoundManager.OptionsTabVolumesChanged();
            SoundManager.PlaySound(null, "menu_volumetest_sfx", false);
        }
        public void PlayDialog(float value)
        {
            if (this.duringReload) { return; }

            Seltalia.Shared.Config.VolumeDialog = value;
            SoundManager.OptionsTabVolumesChanged();
            EvilLaughterManager.LaughAlways(1);
        }


        //
        // evil callbacks
        //

        public void EvilUpdate()
        {

            if (masterVolumeSlider != null) { Seltalia.Shared.Config.VolumeMaster = masterVolumeSlider.value; }
            if (masterVolumeValue != null) { _masterVolumeValue.s_text(((int)(Seltalia.Shared.Config.VolumeMaster * 100.0f)) + "%"); }
            HasChanges |= !(oldMasterVolume == Seltalia.Shared.Config.VolumeMaster);


            if (musicVolumeSlider != null) { Seltalia.Shared.Config.VolumeMusic = musicVolumeSlider.value; }
            if (musicVolumeValue != null) { _musicVolumeValue.s_text(((int)(Seltalia.Shared.Config.VolumeMusic * 100.0f)) + "%"); }
            HasChanges |= !(oldMusicVolume == Seltalia.Shared.Config.VolumeMusic);


            if (dialogVolumeSlider != null) { Seltalia.Shared.Config.VolumeDialog = dialogVolumeSlider.value; }
            if (dialogVolumeValue != null) { _dialogVolumeValue.s_text(((int)(Seltalia.Shared.Config.VolumeDialog * 100.0f)) + "%"); }
            HasChanges |= !(oldDialogVolume == Seltalia.Shared.Config.VolumeDialog);


            if (effectsVolumeSlider != null) { Seltalia.Shared.Config.VolumeSoundFx = effectsVolumeSlider.value; }
            if (effectsVolumeValue != null) { _effectsVolumeValue.s_text(((int)(Seltalia.Shared.Config.VolumeSoundFx * 100.0f)) + "%"); }
            HasChanges |= !(oldEffectsVolume == Seltalia.Shared.Config.VolumeSoundFx);

            if (subtitlesToggle != null) { subtitles = subtitlesToggle.isOn; }
            HasChanges |= !(subtitles == Seltalia.Shared.Config.Subtitles);

            if (evilLaughterSlider != null) {
                evilLaughter = (int)evilLaughterSlider.value;
            }

            if (evilLaughterText != null && EvilLaughterManager.instance != null) {

                var laughters = EvilLaughterManager.instance.laughters;

                if (evilLaughter >= 0 && evilLaughter < laughters.Length)
                {
                    _evilLaughterText.s_text(LocaManager.Get(laughters[evilLaughter].loca));
                }
                else
                {
                    _evilLaughterText.s_text(string.Empty);
                }
            }
            HasChanges |= !(this.evilLaughter == Seltalia.Shared.Config.EvilLaughter);
        }

        public void PlayEvilLaughter(float value)
        {
            if (this.duringReload) { return; }
            if (value == -1.0f) value = this.evilLaughter;
            EvilLaughterManager.LaughAlways((int)value);
        }


        //
        // utility functions
        //
        private UpgradeToTMPro _masterVolumeValue {
            get { return new UpgradeToTMPro(this.masterVolumeValue); }
        }
        private UpgradeToTMPro _musicVolumeValue {
            get { return new UpgradeToTMPro(this.musicVolumeValue); }
        }
        private UpgradeToTMPro _dialogVolumeValue {
            get { return new UpgradeToTMPro(this.dialogVolumeValue); }
        }
        private UpgradeToTMPro _effectsVolumeValue {
            get { return new UpgradeToTMPro(this.effectsVolumeValue); }
        }

        private UpgradeToTMPro _evilLaughterText {
            get { return new UpgradeToTMPro(this.evilLaughterText); }
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
    }
}
