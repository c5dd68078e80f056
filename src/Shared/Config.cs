/*
 * Holds the game's settings as static fields of Config, each tagged with a ConfigItem attribute
 * that carries its key, default and description. ReloadConfig builds one dictionary with
 * lower-cased keys by layering config-default.cfg, the user config, config-editor.cfg and
 * config-priority.cfg, with later files overriding earlier keys. It then lets each field's
 * attribute assign that field from the dictionary, and finally fires the reload callbacks.
 * WriteConfig goes the other way and rewrites the user config file with only those values that are
 * neither default nor equal to config-default.cfg. The SyncServer setting is read straight from
 * the cached dictionary rather than from a field, and campaign progress is kept as space-separated
 * scene lists that AddCampaignProgress extends and saves at once.
 */
namespace Seltalia.Shared
{
    using System;
    using System.IO;
    using System.Collections.Generic;

    using Seltalia.Internal.Shared;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Static holder whose attributed fields, private ones included, are found by reflection in
    /// both ReloadConfig and WriteConfig. Adding a setting therefore only takes a new static field
    /// with a ConfigItem attribute. A field without such an attribute is neither loaded nor saved.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Shared default level for the Network, Brain, Entity, Rpc and Sound log items. Only the
        /// Script item uses defaultScriptLogLevel, which is one step more verbose on the 0–2 scale
        /// given in the descriptions.
        /// </summary>
        private const int defaultLogLevel = 1;
        private const int defaultScriptLogLevel = 2;
        /// <summary>
        /// Default for the "Debug" item that fills IsDebugVersion.
        /// </summary>
        private const bool defaultEnableDebug = true;
        private const bool trueWhenDelpoy = false;

#region Logging
        // ( IsDebugVersion )
        [BoolConfigItem("Debug", defaultEnableDebug, "Enable generic debug stuff (cheat menu, fps display, ...)")]
        public static bool IsDebugVersion;

        // ( ON-SCREEN-INFO )
        [BoolNConfigItem("Debug.ShowInfoHeader", "Show on screen debug header (git hash, map, fps, ...).\n# Default value falls back to IsDebugVersion.")]
        public static Nullable<bool> ShowInfoHeader;

        [BoolNConfigItem("Debug.ShowMemoryHeader", false, "Show on screen debug header for memory pools.")]
        public static bool ShowMemoryHeader;

        // ( CHEATS )
        [BoolNConfigItem("Debug.EnableCheats", "Activate cheats. Default value falls back to IsDebugVersion.")]
        public static Nullable<bool> EnableCheats;

        // ( SERVER_DEBUG )
        [BoolNConfigItem("Debug.ServerMonoDebug", "Start server in debug mode")]
        public static Nullable<bool> ServerMonoDebug;

        // ( DISABLED DLC )
        [StringConfigItem("Debug.DisabledDlc", "", "Disable specific DLC for testing, even if you paid hard money for it (values: morningwood, pixieville, achanceofdragons, agameofwinter).")]
        public static string DisabledDlc;

        [StringConfigItem("Debug.EnabledDlc", "", "Enable specific DLC for testing, only works in !GOLDMASTER. Same values as for Debug.DisabledDlc.")]
        public static string EnabledDlc;

        // ( LOGGING )
        [IntConfigItem("Logging.Network", defaultLogLevel, "Network LogLevel: 0 = Error/Warn; 1 = Error/Warn/Info; 2 = Error/Warn/Info/Debug")]
        public static int LogLevelNetwork;

        [IntConfigItem("Logging.Script", defaultScriptLogLevel, "Script LogLevel: 0 = Error/Warn; 1 = Error/Warn/Info; 2 = Error/Warn/Info/Debug")]
        public static int LogLevelScript;

        [IntConfigItem("Logging.Brain", defaultLogLevel, "Brain LogLevel: 0 = Error/Warn; 1 = Error/Warn/Info; 2 = Error/Warn/Info/Debug")]
        public static int LogLevelBrain;

        [IntConfigItem("Logging.Entity", defaultLogLevel, "Entity LogLevel: 0 = Error/Warn; 1 = Error/Warn/Info; 2 = Error/Warn/Info/Debug")]
        public static int LogLevelEntity;

        [IntConfigItem("Logging.Rpc", defaultLogLevel, "RPC LogLevel: 0 = Error/Warn; 1 = Error/Warn/Info; 2 = Error/Warn/Info/Debug;\n# Client->Server RPCs are Info; Server->Client RPCs are debug because there are lots of them (we still filter some like SynchMessage)...")]
        public static int LogLevelRpc;

        [IntConfigItem("Logging.Sound", defaultLogLevel, "Sound LogLevel: 0 = Error/Warn; 1 = Error/Warn/Info; 2 = Error/Warn/Info/Debug")]
        public static int LogLevelSound;
#endregion

        // ( SERVER SPEED )
        [FloatConfigItem("Benchmarker.ServerSpeed", 0.1f, "Server speed factor in benchmarker")]
        public static float BenchmarkerServerSpeed;
            
        // ( PAUSE SERVER ON CUSTOM LOG )
        [StringConfigItem("Debug.PauseServerOnLoggingSubstring", "", "Pause the server and display log on screen if value is a substring of any formated log entry.\n# There is a performance hit on logging if set to not null/empty since we have to format\n# the message string and have to do a string.Contains() call on every logging event.")]
        public static string PauseServerOnLoggingSubstring;

        // ( RECORD RPC HISTORY )
        [BoolConfigItem("RecordRPCs", false, "Sholud we record RPCs in a history?")]
        public static bool ConfigDebugRecordRPCs;

        // ( RECORD RPCs )
        [BoolConfigItem("DumpRPCs", false, "Sholud we store every sent RPC to a file?")]
        public static bool ConfigDebugDumpRPCsToFile;

        // ( PROFILER )
        [FloatConfigItem("Profiler.DumpThreshold", 0.05f, "Dump profiling info if the frame took longer than ProfilerDumpThreshold seconds")]
        public static float ProfilerDumpThreshold;

        /// <summary>
        /// 0.00025 s is a quarter of a millisecond, so lines cheaper than that are hidden. A dump
        /// itself is triggered only by frames longer than ProfilerDumpThreshold's default of 0.05
        /// s, that is 50 ms.
        /// </summary>
        [FloatConfigItem("Profiler.HideThreshold", 0.00025f, "Never show lines that took below ProfilerHideThreshold seconds")]
        public static float ProfilerHideThreshold;

        [StringConfigItem("Profiler.Path", "", "Path to place the profiler log into (defaults to APPDATA/logging/date/)")]
        public static string ProfilerPath;

        [IntConfigItem("Profiler.InitialDataSize", 4096, "Array size for the number of spike profiler entry within one frame. It will be resized on demand.")]
        public static int ProfilerInitialDataSize;

        [IntConfigItem("Profiler.InitialStackSize", 64, "Array size for the depth of stacks the spike profiler can track within one frame. It will be resized on demand.")]
        public static int ProfilerInitialStackSize;

        /// <summary>
        /// 1048576 is 1024 × 1024 entries, 256 times the initial 4096. The stack limit of 512 below
        /// is likewise 8 times its initial 64.
        /// </summary>
        [IntConfigItem("Profiler.MaxDataSize", 1048576, "Max array size for data entries. If the program still needs more, we disable the profiler.")]
        public static int ProfilerMaxDataSize;

        [IntConfigItem("Profiler.MaxStackSize", 512, "Max array size for the stack depth we resize to. If the program still needs more, we disable the profiler.")]
        public static int ProfilerMaxStackSize;

        // ( SOUND )
#region Sound
        [FloatConfigItem("Sound.Volume.Master", 1.0f, "Sound Master Volume [0.0f, 1.0f]")]
        public static float VolumeMaster;
        
        [FloatConfigItem("Sound.Volume.Music", 1.0f, "Sound Music Volume [0.0f, 1.0f]")]
        public static float VolumeMusic;
        
        [FloatConfigItem("Sound.Volume.Dialog", 1.0f, "Sound Dialog Volume [0.0f, 1.0f]")]
        public static float VolumeDialog;
        
        [FloatConfigItem("Sound.Volume.Fx", 1.0f, "Sound FX Volume [0.0f, 1.0f]")]
        public static float VolumeSoundFx;

        /// <summary>
        /// According to the descriptions, this factor multiplies the dialog volume. At the
        /// defaults, German dialog ends up at 1.0 × 0.6 = 0.6 and Spanish dialog at 1.0 × 0.8 =
        /// 0.8.
        /// </summary>
        [FloatConfigItem("Sound.Volume.LanguageFactor.De", 0.6f, "Language (de) volume factor (additional/multiplicative to dialog setting) [0.0f, 1.0f]")]
        public static float VolumeLanguageDe;

        [FloatConfigItem("Sound.Volume.LanguageFactor.Es", 0.8f, "Language (es) volume factor (additional/multiplicative to dialog setting) [0.0f, 1.0f]")]
        public static float VolumeLanguageEs;

        [FloatConfigItem("Sound.Duck.FadeTime", 0.5f, "Duck fade time in seconds.\n# FadeDown starts when the Dialog starts, FadeUp starts after the dialog has ended.")]
        public static float DuckFadeTime;

        [FloatConfigItem("Sound.Duck.Music", 0.5f, "Duck music to this value when a dialog is playing [0.0f, 1.0f]")]
        public static float DuckMusic;

        [FloatConfigItem("Sound.Duck.2D", 0.5f, "Duck 2D Sound FX to this value when a dialog is playing [0.0f, 1.0f]")]
        public static float Duck2D;

        [FloatConfigItem("Sound.Duck.3D", 0.5f, "Duck 3D Sound FX to this value when a dialog is playing [0.0f, 1.0f]")]
        public static float Duck3D;

        [FloatConfigItem("Sound.LoopFadeTime", 0.5f, "Default In/Out-FadeTime for looped sounds if no _intro/_extro file was found.")]
        public static float LoopFadeTime;

        [FloatConfigItem("Sound.MusicFadeTime", 2.0f, "In/Out-FadeTime between music.")]
        public static float MusicFadeTime;

        [FloatConfigItem("Sound.MusicGoodEvilChangeDelay", 3.0f, "If camera good/evil changes, wait ... seconds to avoid rapid switching back and forth...")]
        public static float MusicGoodEvilChangeDelay;

        [BoolConfigItem("Sound.Subtitles", true, "Show subtitles in game.")]
        public static bool Subtitles;

        [BoolConfigItem("Sound.MuteOnFocusLost", true, "Mute sound if application lost focus.")]
        public static bool MuteOnFocusLost;

        [IntConfigItem("Sound.EvilLaughter", 0, "Your evil laughter as index from the list of all possible laughters.")]
        public static int EvilLaughter;

        /// <summary>
        /// The initializer matches the attribute default, so the field already reads true before
        /// ReloadConfig has run.
        /// </summary>
        [BoolConfigItem("Sound.Async", true, "Load audio resources asynchronously.")]
        public static bool SoundAsync = true;
#endregion

        [BoolConfigItem("NoIntroVideo", false, "Don't play intro videos.")]
        public static bool NoIntroVideo;

        // ( EXPERIMENTAL RESOLUTION )
        [BoolConfigItem("Graphic.ExperimentalFullscreen", false, "Seperate gui and scene resolution")]
        public static bool ExperimentalFullscreen;

        public enum SceneUpscaleFilter
        {
            Point,
            Bilinear,
        }
        [EnumConfigItem("Graphic.ExperimentalFullscreen.Filter", typeof(SceneUpscaleFilter), SceneUpscaleFilter.Point, "Simple filtering mode to upscale scene. TODO: fancy sharpening filter and temporal AA")]
        public static SceneUpscaleFilter ExperimentalFullscreenFilter;

        // ( GFX RESOLUTION )
        [StringConfigItem("Graphic.Resolution", "", "Screen resolution")]
        public static string Resolution;

        // ( GFX FULLSCREEN && VSYNC && FRAME-RATE )

        [BoolConfigItem("Graphic.FullScreen", true, "Full screen")]
        public static bool FullScreen;

        public enum VSync
        {
            Off,
            Single,
            Double
        }

        [EnumConfigItem("Graphic.VSync", typeof(VSync), VSync.Single, "Sync frames with display interval. Single buffered or double buffered (higher latency with possible performance benefit")]
        public static VSync GraphicVSync;

        /// <summary>
        /// This field is private, yet ReloadConfig and WriteConfig still reach it because both pass
        /// BindingFlags.NonPublic. Callers read it through GraphicTargetFrameRate, which clamps it.
        /// </summary>
        [IntConfigItem("Graphic.TargetFrameRate", 150, "Frame rate cap [10; inf[")]
        private static int graphicTargetFrameRate;

        [IntConfigItem("Graphic.ManaBallDetail", 2, "Graphics detail of ManaBall. Use Value between [0; 2] (0: low; 1: medium; 2: high).")]
        public static int ManaBallDetail;

        [IntConfigItem("Graphic.ManaBall.MaxSmallCount", 2, "Max. number of big balls per pile.")]
        public static int ManaBallMaxSmallCount;

        [IntConfigItem("Graphic.ManaBall.MaxBigCount", 2, "Max. number of big balls per pile.")]
        public static int ManaBallMaxBigCount;

        [IntConfigItem("Graphic.ManaBall.SmallCapacity", 10, "Amount of mana a small ball can hold.")]
        public static int ManaBallSmallCapacity;

        [IntConfigItem("Graphic.ManaBall.BigCapacity", 25, "Amount of mana a big ball can hold.")]
        public static int ManaBallBigCapacity;

        [FloatConfigItem("Input.Gamepad.MultiSelectionSpeed", 0.5f, "Speed of multi selection circle expanding.")]
        public static float InputGamepadMultiSelectionSpeed;

        #region Grapic Quality

        public enum QualityPreset
        {
            Low,
            Medium,
            High,
            Custom
        }

        public enum AntiAliasing
        { 
            None,
            FXAA
        }

        public enum SSAO
        { 
            Off,
            On
        }

        public enum Glow
        { 
            Off,
            On
        }

        /// <summary>
        /// The values are not consecutive: 0x00, 0x01, then 0x02 through 0x10, where each
        /// anisotropic value equals the factor in its name (0x10 is 16). Code stepping through the
        /// levels cannot simply add one.
        /// </summary>
        public enum Filtering
        {
            Bilinear = 0x00,
            Trilinear = 0x01,
            Anisotropicx2 = 0x02,
            Anisotropicx4 = 0x04,
            Anisotropicx8 = 0x08,
            Anisotropicx16 = 0x10
        }

        public enum Shadows
        { 
            Off,
            Low,
            High
        }

        public enum Textures
        { 
            Low,
            Medium,
            High
        }

        public enum Effects
        { 
            Low,
            Medium,
            High
        }

        [EnumConfigItem("Graphic.Quality.Preset", typeof(QualityPreset), QualityPreset.High, "Quality Preset")]
        public static QualityPreset GraphicQualityPreset;

        [EnumConfigItem("Graphic.Quality.AA", typeof(AntiAliasing), AntiAliasing.FXAA, "Anti aliasing technique to use")]
        public static AntiAliasing GraphicQualityAA;

        [EnumConfigItem("Graphic.Quality.SSAO", typeof(SSAO), SSAO.On, "Screen space ambient occlusion")]
        public static SSAO GraphicQualitySSAO;

        [EnumConfigItem("Graphic.Quality.Glow", typeof(Glow), Glow.On, "Glow effect")]
        public static Glow GraphicQualityGlow;
        
        [EnumConfigItem("Graphic.Quality.Filtering", typeof(Filtering), Filtering.Anisotropicx2, "Texture filtering")]
        public static Filtering GraphicQualityFiltering;
                
        [EnumConfigItem("Graphic.Quality.Shadows", typeof(Shadows), Shadows.High, "Shadow quality")]
        public static Shadows GraphicQualityShadows;
        
        [EnumConfigItem("Graphic.Quality.Textures", typeof(Textures), Textures.High, "Texture quality")]
        public static Textures GraphicQualityTextures;
        
        [EnumConfigItem("Graphic.Quality.Effects", typeof(Effects), Effects.High, "Effects quality")]
        public static Effects GraphicQualityEffects;

        [BoolConfigItem("Graphic.Quality.Effects.SoftParticles", true, "Soft particles. Automatically set by Graphic.Quality.Effects.")]
        public static bool GraphicQualitySoftParticles;

        [BoolConfigItem("Graphic.Quality.Effects.TerrainDetails", true, "Terrain Details (grass, flowers, ...). Automatically set by Graphic.Quality.Effects.")]
        public static bool GraphicQualityTerrainDetails;

        [BoolConfigItem("Graphic.Quality.Effects.ParallaxMapping", true, "Parallax Mapping. Automatically set by Graphic.Quality.Effects.")]
        public static bool GraphicQualityParallaxMapping;

        #endregion
        
        [FloatConfigItem("Input.CameraBorderScrollSpeed", 50f, "map scroll speed in meter per second")]
        public static float InputCamBorderScrollSpeed;
        
        [BoolConfigItem("Gameplay.ShowHints", true, "Show hints")]
        public static bool ShowHints;
        
        [BoolConfigItem("Gameplay.AlwaysShowFloatingNames", true, "Show hints")]
        public static bool AlwaysShowFloatingNames;
        
        [BoolConfigItem("Gameplay.ShowQuickgameNotification", false, "Show notification if someone is looking for a quickgame")]
        public static bool ShowQuickgameNotification;

        [BoolConfigItem("Gameplay.PointPickingHand", false, "Use the pointing hand when hovering an pickable unit")]
        public static bool PointPickingHand;

        // ( NETWORK );
        [BoolConfigItem("Network.UseMasterServer", false, "Use the MasterServer (match making server)")]
        public static bool UseMasterServer;

        [StringConfigItem("Network.Localhost", "127.0.0.1", "Hostname or IP of 'localhost' (used for PS4 development when you start the server on your PC and want the PS4 to connect to this)")]
        public static string Localhost;

        [StringConfigItem("Network.MasterServerHostname", "masterserver.example", "Hostname or IP of the MasterServer (match making server)")]
        public static string MasterServerHostname;

        [UShortConfigItem("Network.MasterServerPort", 60485, "Port of the MasterServer (match making server)")]
        public static ushort MasterServerPort;

        [UShortConfigItem("Network.GameServerPort", 25001, "Port of the GameServer")]
        public static ushort GameServerPort;

        /// <summary>
        /// 60000 ms is one minute. The loading timeout below, 180000 ms, is three minutes.
        /// </summary>
        [UIntConfigItem("Network.TimeoutNormal", 60000, "Network timeout in ms during game play")]
        public static uint NetworkTimeoutNormal;

        [UIntConfigItem("Network.TimeoutLoading", 180000, "Network timeout in ms while loading and/or saving")]
        public static uint NetworkTimeoutLoading;

        // ( MISC )
        [StringConfigItem("Language", null, "Language to use ('de'; 'en'; ...)")]
        public static string Language;

        /// <summary>
        /// Has no ConfigItem attribute, so ReloadConfig never assigns it and WriteConfig never
        /// saves it.
        /// </summary>
        public static string AudioLanguage;

        [StringConfigItem("MonoExe", "mono/bin/mono", "Path of the mono exe to use when 'SyncServer' config is set to mono")]
        public static string MonoExe;

        [StringConfigItem("StandaloneServerExe", "server/dedicated.server.exe", "Path of the standalone server exe to use when 'SyncServer' config is set to process or mono")]
        public static string ConfigStandaloneServerExe;

        [StringConfigItem("MonoGcParams", "major=marksweep-par,concurrent-sweep,nursery-size=16m", "Value we set the MONO_GC_PARAMS environment variable to before starting the process.")]
        public static string MonoGcParams;

        [FloatConfigItem("BootServerTimeout", 30.0f, "If booting the server took this long, we consider it failed...")]
        public static float BootServerTimeout;

        [IntConfigItem("Save.KeepCount", 2, "Keep ... auto/quick saves")]
        public static int KeepSaveCount;

        /// <summary>
        /// 30 * 60 gives 1800 seconds, so the default autosave interval is half an hour.
        /// </summary>
        [FloatConfigItem("Save.Interval", 30 * 60, "Perform an autosave ever ... seconds")]
        public static float AutosaveInterval;

        [BoolConfigItem("BrainLog", true, "Enable/disable the EvilLog (mostly brain-related). Very spammy!")]
        public static bool BrainLog;

        [BoolConfigItem("BrainLog.StackTrace", false, "Enable stacktraces when logging into EvilLog. Slow!")]
        public static bool BrainLog_StackTrace;

        [IntConfigItem("BrainLog.History", 20000, "Number of history entries to hold in memory (log is halved if this count is reached for better performance)")]
        public static int BrainLog_History;

        [IntConfigItem("BrainLog.EntityIdOnly", 0, "If not null, restrict the log to the given entity ID")]
        public static int BrainLog_EntityIdOnly;

        [BoolConfigItem("NoServerKill", false, "If true, an existing server process will be used if present instead of replacing the server process. Always true for dev-builds.")]
        public static bool NoServerKill;

        [BoolConfigItem("NoServer", false, "If true, always assume that there is a running server already present.")]
        public static bool NoServer;

        [FloatConfigItem("ServerWaitTime", 0.0f, "Time to sleep-wait before starting the server.")]
        public static float ServerWaitTime;

        [FloatConfigItem("ChatDisplayTime", 3.0f, "Time (in sectonds) to show chat history after the client received a new message.")]
        public static float ChatDisplayTime;

        [StringConfigItem("MainMenuSceneName", "MainMenu", "Scene name of the main menu. Do not change this unless you know what you're doing.")]
        public static string MainMenuSceneName;

        /// <summary>
        /// Initialized to String.Empty so the field is not null before ReloadConfig has run.
        /// </summary>
        [StringConfigItem("Debug.ConsoleWindow.Position", "", "Position and size of the console window of a stand-alone debug build.")]
        public static string DebugConsoleWindowPosition = String.Empty;

        [BoolConfigItem("UseExportedMap", false, "If true: the client only sends map/save name in the BootServer command and the server than uses the exported maps.\n# If false: the client scans for all Templats and sends the server all the info.")]
        public static bool UseExportedMaps;

        // Campaign progress
        [StringConfigItem("Campaign.Horde.Progress", "", "List of all the won maps (space seperated) within the horde campaign.\n# This is used unlock maps in the campaign map screen.\n# Only \"cheater\"s may play everything from the start (hint! hint!)"), CloudConfig]
        public static string CampaignHordeProgress;

        /// <summary>
        /// Uses the same space-separated format as the horde list. IsInCampaignProgress reads it,
        /// and AddCampaignProgress appends to it and saves it. A "cheater" entry anywhere in the
        /// list unlocks every scene of the campaign.
        /// </summary>
        [StringConfigItem("Campaign.Undead.Progress", "", "List of all the won maps (space seperated) within the undead campaign.\n# This is used unlock maps in the campaign map screen.\n# Only \"cheater\"s may play everything from the start (hint! hint!)"), CloudConfig]
        public static string CampaignUndeadProgress;

        [BoolConfigItem("ShowContinue", false, "if false, don't show continue button (grey it out)"), CloudConfig]
        public static bool ShowContinue;

        /// <summary>
        /// The initializer matches the attribute default "wasd", so the keybinding name is usable
        /// before ReloadConfig has run.
        /// </summary>
        [StringConfigItem("Input.KeyboardScheme", "wasd", "The XXX in the keybindings-XXX.txt resource that defines the keybindings.")]
        public static string KeyboardScheme = "wasd";

        /// <summary>
        /// Initialized to string.Empty so the field is not null before ReloadConfig has run.
        /// </summary>
        [StringConfigItem("Gameplay.SuppressDialogTags", "", "The narrator plays general quips")]
        public static string SuppressDialogTags = string.Empty;

        /// <summary>
        /// The initializer matches the attribute default of true.
        /// </summary>
        [BoolConfigItem("AutosaveOnQuit", true, "Do an autosave when quit the game")]
        public static bool AutosaveOnQuit = true;

        /// <summary>
        /// Invoked at the end of ReloadConfig, but only when the reload runs off the server thread.
        /// </summary>
        public static Action OnAfterConfigReloadClient;
        /// <summary>
        /// Invoked at the end of every ReloadConfig, after the client callback, whatever thread is
        /// reloading.
        /// </summary>
        public static Action OnAfterConfigReloadServer;
        /// <summary>
        /// Merged key/value cache with keys lower-cased by ReadConfigLine. It is null until
        /// GetConfig first builds it, and ReloadConfig resets it to null to force a fresh read from
        /// disk.
        /// </summary>
        static Dictionary<string, string> staticInternalConfigDiv;

        /// <summary>
        /// Reports true as soon as GetConfig has built the cache. GetSyncServerSetting can do this
        /// without ReloadConfig, so true means the files were read, not necessarily that the fields
        /// were assigned.
        /// </summary>
        public static bool IsConfigLoaded
        {
            get { return staticInternalConfigDiv != null; }
        }

        /// <summary>
        /// Clearing the cache first makes GetConfig re-read every file, so edits made on disk since
        /// the last load are picked up. Each attributed field is then handed the merged dictionary.
        /// A failure on one field is logged and the remaining fields are still assigned. The
        /// callbacks run last, so listeners see the new values.
        /// </summary>
        public static void ReloadConfig()
        {
            staticInternalConfigDiv = null;

            var cfg = GetConfig();

            // BindingFlags.NonPublic is needed so that private items such as
            // graphicTargetFrameRate are filled as well.
            foreach (var field in typeof(Config).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                try
                {
                    var attr = TypeUtils.GetCustomAttribute<ConfigItem>(field);

                    if (attr != null)
                    {
                        // Converting from the merged dictionary into the field's type is left
                        // entirely to the attribute.
                        attr.SetValue(field, cfg);
                    }
                }
                catch (Exception ex)
                {
                    LoggingBase<int>.Error(ex);
                }
            }

            // The client callback is skipped when the reload happens on the server thread. The
            // server callback below runs either way.
            if (!Utils.IsServerThread())
            {
                if (OnAfterConfigReloadClient != null)
                    OnAfterConfigReloadClient();
            }

            if (OnAfterConfigReloadServer != null)
                OnAfterConfigReloadServer();
        }

        /// <summary>
        /// Returns the cached dictionary, building it on first use. Each LoadOverwriteConfig call
        /// writes straight into the cache, so a key set by a later file replaces the same key from
        /// an earlier one. For example, "sound.subtitles = true" in config-default.cfg and
        /// "sound.subtitles = false" in the user file yield "false", and config-priority.cfg
        /// overrides both.
        /// </summary>
        static Dictionary<string, string> GetConfig()
        {
            Dictionary<string, string> cfg = staticInternalConfigDiv;
            
            if (cfg == null)
            {
                // The cache must be assigned before any file is read, because LoadOverwriteConfig
                // writes into staticInternalConfigDiv rather than into a local dictionary.
                cfg = staticInternalConfigDiv = new Dictionary<string, string>();

                var sb = new StringBuilder(200);
                sb.Append("Config loaded");
                // This path is relative, so it is resolved against the process's current
                // directory.
                if (LoadOverwriteConfig("config-default.cfg"))
                    sb.Append(" (including config-default)");
                if (!LoadOverwriteConfig(Utils.GetConfigFilePath()))
                    sb.Append(" (no user config found)");

                // Its result is ignored, so a missing editor config is neither logged nor noted.
                LoadOverwriteConfig(Path.Combine(Utils.GetDungeons2Path(), "config-editor.cfg"));


                if (LoadOverwriteConfig(Utils.ResolveDataPath("config-priority.cfg", false)))
                    sb.Append(" (including config-priority)");
            }

            return cfg;
        }

        /// <summary>
        /// Merges one file into the cache and returns true only if the file exists and was read
        /// without an exception. File.ReadAllLines reads the whole file before the loop, so a read
        /// failure leaves the cache untouched. If a key repeats within one file, its last line
        /// wins.
        /// </summary>
        static bool LoadOverwriteConfig(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return false;

                var lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    string key;
                    string value;
                    if (ReadConfigLine(line, out key, out value))
                    {
                        staticInternalConfigDiv[key] = value;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingBase<int>.Error(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like LoadOverwriteConfig but into a fresh dictionary, and leaves the cache
        /// untouched. WriteConfig needs each file's own contents rather than the merged result. A
        /// missing file gives an empty dictionary, and on an exception the dictionary is returned
        /// as far as it got.
        /// </summary>
        static Dictionary<string, string> LoadConfigFile(string path)
        {
            var result = new Dictionary<string, string>();
            if (!File.Exists(path))
                return result;

            try
            {
                var lines = File.ReadAllLines(path);
                foreach (var line in lines)
                {
                    string key;
                    string value;
                    if (ReadConfigLine(line, out key, out value))
                    {
                        result[key] = value;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingBase<int>.Error(ex);
            }

            return result;
        }

        /// <summary>
        /// Splits a line at its first '='. The key is trimmed and lower-cased, while the value is
        /// only trimmed, so " Sound.Volume.Music = 0.8 " gives key "sound.volume.music" and value
        /// "0.8". Because of the first-'=' split, "a=b=c" gives value "b=c". Blank lines and lines
        /// starting with '#' or '//' return false and are skipped.
        /// </summary>
        static bool ReadConfigLine(string line, out string key, out string value)
        {
            key = value = null;
            string l = line.Trim();
            if (string.IsNullOrEmpty(l) || l.StartsWith("#") || l.StartsWith("//"))
                return false;

            int i = l.IndexOf('=');
            // Covers both a line with no '=' and one that starts with '='. The whole line becomes
            // the key and the value is null, so "=foo" yields key "=foo" with a null value.
            if (i < 1)
            {
                key = l.Trim().ToLowerInvariant();
                value = null;
                return true;
            }

            key = l.Substring(0, i).Trim().ToLowerInvariant();
            value = l.Substring(i + 1).Trim();
            return true;
        }

        /// <summary>
        /// Writes one entry as a "# description" line, a "key = value" line and a blank line. When
        /// the key does not start with prefix, two extra blank lines come first and prefix becomes
        /// the key's first three characters, for example "Sou" for "Sound.Subtitles".
        /// </summary>
        static void WriteItem(StreamWriter sw, ConfigItem item, string value, ref string prefix)
        {
            if (!item.Key.StartsWith(prefix))
            {
                sw.WriteLine();
                sw.WriteLine();
                prefix = item.Key.Remove(Math.Min(3, item.Key.Length));
            }

            sw.WriteLine("# {0}", item.Description);
            sw.WriteLine("{0} = {1}", item.Key, value);
            sw.WriteLine();
        }

        /// <summary>
        /// Rewrites the user config file from the current field values. Only entries that differ
        /// from both the attribute default and config-default.cfg are written, so the file holds
        /// just the user's deviations. Errors on single fields are logged and skipped, and any
        /// other error is logged without rethrowing.
        /// </summary>
        public static void WriteConfig()
        {
            try
            {
                // Per the message, ReloadConfig here replaces any field values set in memory so
                // far with the values from the files.
                if (!IsConfigLoaded)// no config file read, load default config stuff
                {
                    LoggingBase<int>.Error("WriteConfig was called before config was loaded. Enforcing load to prevent null values from getting stamped into config. This means values set before are lost!");
                    ReloadConfig();
                }

                // The three files are read separately, not merged, because each plays its own role
                // below: the defaults filter out values equal to them, and the priority file
                // decides which keys are copied from the user file.
                var defaults = LoadConfigFile("config-default.cfg");
                var userValues = LoadConfigFile(Utils.GetConfigFilePath());
                var ignoredValues = LoadConfigFile(Utils.ResolveDataPath("config-priority.cfg", false));

                // On a fresh profile the game's folder does not exist until something creates it.
                Directory.CreateDirectory(Utils.GetDungeons2Path());
                // Passing false to the StreamWriter replaces the existing user file rather than
                // appending to it.
                using (var sw = new StreamWriter(Utils.GetConfigFilePath(), false))
                {
                    sw.WriteLine("\n# Dungeons 2 config file\n\n");
                    string prefix = string.Empty;
                    foreach (var field in typeof(Config).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        try
                        {
                            var attr = TypeUtils.GetCustomAttribute<ConfigItem>(field);

                            if (attr == null)
                                continue;

                            // For a key found in the priority file, the field's current value is
                            // not written. The user file's own entry for that key is copied
                            // through instead, or nothing at all if the user file has none.
                            if (ignoredValues.ContainsKey(attr.Key))
                            {
                                if (userValues.ContainsKey(attr.Key))
                                {
                                    WriteItem(sw, attr, userValues[attr.Key], ref prefix);
                                }
                                continue; 
                            }

                            var value = attr.GetValue(field);

                            // Items whose attribute yields null, such as Language with its null
                            // default, produce no line at all.
                            if (value == null)
                                continue;

                            if (!attr.IsDefault(field))
                            {
                                // Compared ignoring case, so "True" and "true" count as equal and
                                // nothing is written. A key missing from config-default.cfg is
                                // always written once it passes the IsDefault check.
                                if (!defaults.ContainsKey(attr.Key) || !Utils.EqualsIgnoreCase(value, defaults[attr.Key]))
                                {
                                    WriteItem(sw, attr, value, ref prefix);
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            LoggingBase<int>.Error(ex);
                        }
                    }
                    sw.WriteLine();
                    sw.WriteLine();

                    sw.Flush();
                }
            }
            catch (Exception ex)
            {
                LoggingBase<int>.Error(ex);
            }
        }

        /// <summary>
        /// This is an exact, case-insensitive match on the raw SyncServer value, and the same holds
        /// for the two properties below. With no SyncServer entry the value is "editor", so all
        /// three are false.
        /// </summary>
        public static bool ConfigServerProcess
        {
            get { return String.Compare(GetSyncServerSetting(), "process", true) == 0; }
        }

        public static bool ConfigServerMono
        {
            get { return String.Compare(GetSyncServerSetting(), "mono", true) == 0; }
        }

        public static bool ConfigEmbeddedServer
        {
            get { return String.Compare(GetSyncServerSetting(), "embedded", true) == 0; }
        }

        /// <summary>
        /// Returns true for "true" and "editor", and false for "process", "mono", "embedded" and
        /// "false". Any other value logs a warning and also returns true, so an unrecognised
        /// setting behaves like the default "editor".
        /// </summary>
        public static bool ConfigSyncServer
        {
            get
            {
                var setting = GetSyncServerSetting();

                switch (setting.Trim().ToLowerInvariant())
                {
                    case "true": 
                        return true;

                    case "process":
                    case "mono":
                    case "embedded":
                    case "false":
                        return false;

                    case "editor":
                        return true;
                }

                LoggingBase<int>.Warn("Invalid SyncServer config setting: '{0}'", setting);
                return true;
            }
        }

        /// <summary>
        /// The key is lower-cased to match the keys ReadConfigLine stores. Because the value is
        /// read from the dictionary on each call, it reflects the files rather than any field. If
        /// nothing has been loaded yet, GetConfig builds the cache here, but the attributed fields
        /// are only ever assigned by ReloadConfig.
        /// </summary>
        static string GetSyncServerSetting()
        {
            var cfg = GetConfig();

            string value;
            if (cfg.TryGetValue("SyncServer".ToLowerInvariant(), out value))
            {
                return value;
            }

            return "editor";
        }

        /// <summary>
        /// Clamps the configured cap to at least 10: a value of 5 gives 10, while 150 stays 150.
        /// </summary>
        public static int GraphicTargetFrameRate
        {
            get { return Math.Max(graphicTargetFrameRate, 10); }
        }

        /// <summary>
        /// Returns true for a null or blank scene. Otherwise it looks for the scene, trimmed and
        /// case-insensitively, among the single-space-separated entries of the campaign's progress,
        /// and any "cheater" entry matches every scene. With progress "Map1 map2", the scene " MAP2
        /// " is found. An unknown campaign or an empty list yields false.
        /// </summary>
        public static bool IsInCampaignProgress(string campaign, string scene)
        {
            if (scene == null)
                return true;

            var s = scene.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(s)) // missing map in campaign-maplist?
                return true;

            var progress = GetCampaignProgress(campaign);
            var scenes = progress == null ? null : progress.Split(' ');

            if (scenes != null)
            {
                for (int i = 0; i < scenes.Length; i++)
                {
                    // Splitting on single spaces leaves empty entries wherever two spaces meet or
                    // the list starts with a space, so those entries are skipped.
                    if (string.IsNullOrEmpty(scenes[i])) 
                        continue;
                    var maptrim = scenes[i].Trim().ToLowerInvariant();

                    if (maptrim == s || maptrim == "cheater")
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends a won scene to the campaign's list and saves the whole config at once through
        /// WriteConfig. A scene already present, compared case-insensitively, returns early without
        /// saving. A null list starts fresh with just the scene. An empty list splits into one
        /// empty entry, so "" becomes " scene" with a leading space, which IsInCampaignProgress
        /// skips over.
        /// </summary>
        public static void AddCampaignProgress(string campaign, string scene)
        {
            var progress = GetCampaignProgress(campaign);
            var progarr = progress == null ? null : progress.Split(' ');
            if (progarr == null || progarr.Length == 0)
            {
                progress = scene;
            }
            else
            {
                for (int i = 0; i < progarr.Length; i++)
                {
                    if (Utils.EqualsIgnoreCase(progarr[i].Trim(), scene))
                        return;
                }
                progress += " " + scene;
            }
            // For an unknown campaign, GetCampaignProgress returns null and SetCampaignProgress
            // only logs an error, but WriteConfig below still runs.
            SetCampaignProgress(campaign, progress);
            WriteConfig();
        }

        /// <summary>
        /// Maps the campaign name, case-insensitively, to its progress field. Any other name logs
        /// an error and yields null.
        /// </summary>
        static string GetCampaignProgress(string campaign)
        {
            switch (campaign.ToLowerInvariant())
            {
                case "horde":
                    return CampaignHordeProgress;

                case "undead":
                    return CampaignUndeadProgress;
            }

            LoggingBase<int>.Error("Unknown campaign '{0}'", campaign);
            return null;
        }

        /// <summary>
        /// Counterpart of GetCampaignProgress. An unknown campaign name is logged and nothing is
        /// stored.
        /// </summary>
        static void SetCampaignProgress(string campaign, string value)
        {
            switch (campaign.ToLowerInvariant())
            {
                case "horde":
                    CampaignHordeProgress = value;
                    break;

                case "undead":
                    CampaignUndeadProgress = value;
                    break;

                default:
                    LoggingBase<int>.Error("Unknown campaign '{0}'", campaign);
                    break;
            }
        }

        /// <summary>
        /// Plain property with no ConfigItem attribute, so ReloadConfig and WriteConfig neither set
        /// nor save it.
        /// </summary>
        public static string[] DlcFiles { get; set; }
    }
}
