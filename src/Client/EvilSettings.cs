/*
 * Exposes editor preferences as static properties, each backed by an EditorPrefs entry under the
 * key prefix "Evil." and a nullable static cache. A getter reads EditorPrefs only while its cache
 * is null and then returns the cached value, so values written to EditorPrefs by other code are
 * not seen until the statics are reset. Setters write EditorPrefs and the cache together. Boolean
 * settings go through the bool Get/Set pair, and LogLevel goes through the generic pair, which
 * stores the enum's name as a string.
 */
using System;
using UnityEditor;
using UnityEngine;

namespace Seltalia.Client {
	public class EvilSettings {
		/// <summary>
		/// Each Description attribute holds the user-facing text for its setting; the second Get
		/// argument is the default used when no preference is stored, e.g. false here.
		/// </summary>
		[Description("Display descriptions about properties in various custom editors.")]
		public static bool ShowHelpText {
			get { return Get("ShowHelpText", false, ref showHelpText); }
			set { Set("ShowHelpText", value, ref showHelpText); }
		}
		[Description("Makes help texts and headings larger (only in some editors)")]
		public static bool JalranoMode {
			get { return Get("JalranoMode", false, ref jalranoMode); }
			set { Set("JalranoMode", value, ref jalranoMode); }
		}
		[Description("Adds more noise to Console logging.")]
		public static LogLevelEn LogLevel {
			// Stored as the enum name string, defaulting to Warn1; an unreadable stored name also
			// yields Warn1.
			get { return Get<LogLevelEn>("LogLevel", LogLevelEn.Warn1, ref logLevel); }
			set { Set<LogLevelEn>("LogLevel", value, ref logLevel); }
		}
		[Description("Toggle top-down view when entering Dungeon or Outside editor.")]
		public static bool SwitchToTopView {
			// Defaults to true, unlike most settings here, so a missing preference turns the top
			// view switch on.
			get { return Get("SwitchToTopView", true, ref switchToTopView); }
			set { Set("SwitchToTopView", value, ref switchToTopView); }
		}
		[Description("Hides the temporary game object folder from hierarchy (needs restart).")]
		public static bool HideTempGameObjects {
			get { return Get("HideTempGameObjects", false, ref hideTempGameObjects); }
			set { Set("HideTempGameObjects", value, ref hideTempGameObjects); }
		}
		[Description("Automatically stop play mode when scripts are reloaded.")]
		public static bool StopOnScriptReload {
			get { return Get("StopOnScriptReload", true, ref stopOnScriptReload); }
			set { Set("StopOnScriptReload", value, ref stopOnScriptReload); }
		}
		                                             
		[Description("Show the ID of an entity next to its name in server hierarchy.")]
		public static bool ShowEntityIdInHierarchy {
			get { return Get("ShowEntityIdInHierarchy", false, ref showEntityIdInHierarchy); }
			set { Set("ShowEntityIdInHierarchy", value, ref showEntityIdInHierarchy); }
		}
		[Description("When inside a dungeon, rotate the 2D view yaw angle in editor scene view like the ingame rotation.")]
		public static bool RotateTopView {
			get { return Get("RotateTopView", true, ref rotateTopView); }
			set { Set("RotateTopView", value, ref rotateTopView); }
		}
		[Description("Server Inspector shows all values - not only persistable. (For debugging purpose)")]
		public static bool ShowDebugInspector {
			get { return Get("ShowDebugInspector", false, ref showDebugInspector); }
			set { Set("ShowDebugInspector", value, ref showDebugInspector); }
		}
		[Description("Zoom camera and pre-select (if outside) the current editor selection when pressing 'Play'")]
		public static bool ZoomToSelectionOnPlay {
			get { return Get("ZoomToSelectionOnPlay", false, ref zoomToSelectionOnPlay); }
			set { Set("ZoomToSelectionOnPlay", value, ref zoomToSelectionOnPlay); }
		}
		[Description("Server inspector collapses components by default.")]
		public static bool CollapseDefault {
			get { return Get("CollapseDefault", true, ref collapseDefault); }
			set { Set("CollapseDefault", value, ref collapseDefault); }
		}
		[Description("PrefabBrowser remembers the owner across editor restarts.")]
		public static bool RememberDefaultOwner {
			get { return Get("RememberDefaultOwner", false, ref rememberDefaultOwner); }
			set { Set("RememberDefaultOwner", value, ref rememberDefaultOwner); }
		}
		[Description("Completely deactivate fog of war, uncover logic and dungeon cloak.")]
		public static bool DisableFogOfWar {
			get { return Get("DisableFogOfWar", false, ref disableFogOfWar); }
			set { Set("DisableFogOfWar", value, ref disableFogOfWar); }
		}
		[Description("Turns the lightning setting of scene views off by default.")]
		public static bool LightningOff {
			get { return Get("LightningOff", false, ref lightningOff); }
			set { Set("LightningOff", value, ref lightningOff); }
		}
		[Description("Do not use the auto ambient lighting (dungeon vs. outside) but keep the scene settings (best combined with 'Lightning Off').")]
		public static bool KeepAmbientLight {
			get { return Get("KeepAmbientLight", false, ref keepAmbientLight); }
			set { Set("KeepAmbientLight", value, ref keepAmbientLight); }
		}
		[Description("Be clever about the owner when placing new templates. Heroes use first AI-Enemy without a home region..")]
		public static bool SetOwnerIntelligent {
			// Defaults to false; when true, DefaultFolderFor.Place returns before sorting a new
			// object into a folder.
			get { return Get("SetOwnerIntelligent", false, ref setOwnerIntelligent); }
			set { Set("SetOwnerIntelligent", value, ref setOwnerIntelligent); }
		}
		[Description("Disable some warning popups.")]
		public static bool DisableIntrusiveWarnings {
			get { return Get("DisableIntrusiveWarnings", false, ref disableIntrusiveWarnings); }
			set { Set("DisableIntrusiveWarnings", value, ref disableIntrusiveWarnings); }
		}
		/// <summary>
		/// Defaults to true, so scene backups are on unless a preference turns them off.
		/// </summary>
		[Description("Create a backup of every scene before saving.")]
		public static bool BackupScene {
			get { return Get("BackupScene", true, ref backupScene); }
			set { Set("BackupScene", value, ref backupScene); }
		}
		[Description("Warn if you do not launch using UnityLauncher.exe")]
		public static bool WarnAboutLauncher {
			get { return Get("WarnAboutLauncher", true, ref warnAboutLauncher); }
			set { Set("WarnAboutLauncher", value, ref warnAboutLauncher); }
		}
		[Description("Always use a synchronous server and disable all thread stuff. Used for debugging thread issues")]
		public static bool AlwaysSynch {
			get { return Get("AlwaysSynch", false, ref alwaysSynch); }
			set { Set("AlwaysSynch", value, ref alwaysSynch); }
		}
		[Description("Allow profiling from other threads via ProfilerAsync. Warning: instable when stop/start/assembly reload while debugging.")]
		public static bool AllowAsyncProfiling {
			get { return Get("AllowAsyncProfiling", false, ref allowAsyncProfiling); }
			set { Set("AllowAsyncProfiling", value, ref allowAsyncProfiling); }
		}
		
		

		/// <summary>
		/// Null means not yet loaded from EditorPrefs; each property owns one such field, passed by
		/// ref to Get and Set.
		/// </summary>
		static bool? showHelpText;
		/// <summary>
		/// Lazy read: with no cache, EditorPrefs.GetBool returns the stored value or the given
		/// default, e.g. a first ShowHelpText read with nothing stored caches false under key
		/// Evil.ShowHelpText; later reads skip EditorPrefs.
		/// </summary>
		static bool Get(string key, bool value, ref bool? cache)
		{
			if (cache==null)
				cache = EditorPrefs.GetBool("Evil."+key, value);
			return cache.Value;
		}
		/// <summary>
		/// Writes the preference before updating the cache so both agree after the call; the value
		/// persists in the editor across sessions.
		/// </summary>
		static void Set(string key, bool value, ref bool? cache)
		{
			EditorPrefs.SetBool("Evil."+key, value);
			cache = value;
		}
		
		static bool? jalranoMode;

		/// <summary>
		/// Cache for LogLevel, used with the generic Get and Set.
		/// </summary>
		static LogLevelEn? logLevel;
		/// <summary>
		/// Generic read used by LogLevel; the value is stored as text and converted back with
		/// Enum&lt;T&gt;.TryParse.
		/// </summary>
		static T Get<T>(string key, T value, ref T? cache) where T : struct, IConvertible
		{
			if (cache==null)
			{
				T newValue;
				// The default's ToString is passed as fallback, so with nothing stored the
				// default's own name is parsed; if the stored text does not parse, the default is
				// cached instead of failing.
				if (!Enum<T>.TryParse(EditorPrefs.GetString("Evil."+key, value.ToString()), out newValue))
				{
					newValue = value;
				}
				cache = newValue;
			}
			return cache.Value;
		}
		/// <summary>
		/// Stores value.ToString(), the enum name such as Warn1, which Get&lt;T&gt; reads back.
		/// </summary>
		static void Set<T>(string key, T value, ref T? cache) where T : struct, IConvertible
		{
			EditorPrefs.SetString("Evil."+key, value.ToString());
			cache = value;
		}

		static bool? switchToTopView;
		static bool? hideTempGameObjects;
		static bool? stopOnScriptReload;

		static bool? showEntityIdInHierarchy;
		static bool? rotateTopView;
		static bool? showDebugInspector;
		static bool? zoomToSelectionOnPlay;

		static bool? collapseDefault;
		static bool? rememberDefaultOwner;
		static bool? disableFogOfWar;
		static bool? lightningOff;
		static bool? keepAmbientLight;
		static bool? setOwnerIntelligent;
		static bool? disableIntrusiveWarnings;
		static bool? backupScene;
		static bool? warnAboutLauncher;	
		static bool? alwaysSynch;	
		static bool? allowAsyncProfiling;	
	}}
