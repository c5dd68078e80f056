using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Shared
{
	public partial struct SceneInfo
	{
		// Public fields
		public readonly string SceneName;
		public readonly int GameVersion;
		public readonly int PlayerCount;
		public readonly string Campaign;
		public readonly string[] UnlockDependencies;
		public readonly Loca.Entry MapTitle;
		public readonly Loca.Entry MapDescription;
		public readonly Vector2i MapSize;
		public readonly int SectorCount;
		public readonly string TexturePreviewPath;
		public readonly string TextureMinimapPath;
		public readonly string IntroVideo;
		public readonly string ExtroVideo;
		public readonly GameMode[] AvailableGameModes;

		public readonly string FileName;

		// Save Info:
		public readonly string SaveName;
		public readonly int SaveVersion;
		public readonly PlayerFaction ForceFaction;
		public readonly PlayerFaction[] SavedPlayerFaction;	// Faction for Online-Games (index = owner - 1)
		public readonly string VersionTxt;
		public readonly string OriginalVersionTxt;

		public readonly int FrameCount;
		public readonly float Playtime;
		public readonly DateTime SaveDate;

		public readonly bool IsQuicksave;
		public readonly bool IsAutosave;

		public readonly byte[] SaveScreenShot;

		public readonly GameMode SavedGameMode;
		public readonly GameSettings SavedGameSettings;

		public SceneInfo( Block header, Block clientData, string fileName = "")
		{
			FileName = fileName;

			SceneName = Factory<string>.Instance.DeserializeBlock (header.FindChild ("SceneName"), null);
			GameVersion = Factory<int>.Instance.DeserializeBlock(header.FindChild("GameVersion"), 0);
			PlayerCount = Factory<int>.Instance.DeserializeBlock(header.FindChild("PlayerCount"), 0);
			Campaign = Factory<string>.Instance.DeserializeBlock(header.FindChild("Campaign"), null);
			UnlockDependencies = Factory<string[]>.Instance.DeserializeBlock(header.FindChild("UnlockDependencies"), null);
			MapTitle = Loca.Entry.Parse(Factory<string>.Instance.DeserializeBlock(header.FindChild("LocaTitle"), null));
			MapDescription = Loca.Entry.Parse(Factory<string>.Instance.DeserializeBlock(header.FindChild("LocaDesc"), null));
			int[] mapSize = Factory<int[]>.Instance.DeserializeBlock(header.FindChild("MapSize"), null);
			if (mapSize == null || mapSize.Length != 2)
			{
				MapSize = new Vector2i(10, 10);
			}
			else
			{
				MapSize = new Vector2i(mapSize[0], mapSize[1]);
			}
			SectorCount = Factory<int>.Instance.DeserializeBlock(header.FindChild("SectorCount"), 4);

			if (SceneName == null)
			{
				TexturePreviewPath = TextureMinimapPath = null;
			}
			else
			{
				TexturePreviewPath = Factory<string>.Instance.DeserializeBlock(header.FindChild("TexturePreviewPath"), SceneName.ToLower () + "_preview");
				TextureMinimapPath = Factory<string>.Instance.DeserializeBlock(header.FindChild("TextureMinimapPath"), SceneName.ToLower () + "_minimap");
			}
			IntroVideo = Factory<string>.Instance.DeserializeBlock(header.FindChild("IntroVideo"), null);
			ExtroVideo = Factory<string>.Instance.DeserializeBlock(header.FindChild("ExtroVideo"), null);
			AvailableGameModes = Factory<GameMode[]>.Instance.DeserializeBlock(header.FindChild("AvailableGameModes"), null);

			SaveName = Factory<string>.Instance.DeserializeBlock(header.FindChild("SaveName"), null);
			SaveVersion = Factory<int>.Instance.DeserializeBlock(header.FindChild("SaveVersion"), 6);
			ForceFaction = Factory<PlayerFaction>.Instance.DeserializeBlock(header.FindChild("ForceFaction"), PlayerFaction.NeutralAI);
			SavedPlayerFaction = Factory<PlayerFaction[]>.Instance.DeserializeBlock(header.FindChild("SavedPlayerFaction"), null);
			VersionTxt = Factory<string>.Instance.DeserializeBlock(header.FindChild("version.txt"), null);
			OriginalVersionTxt = Factory<string>.Instance.DeserializeBlock(header.FindChild("original.version.txt"), null);

			FrameCount = Factory<int>.Instance.DeserializeBlock(header.FindChild("FrameCount"), 0);

			string saveDateUTCStr = Factory<string>.Instance.DeserializeBlock(header.FindChild("SaveDateUTC"), null);
			const string parseDateFormat = "yyyy\"-\"MM\"-\"dd HH\":\"mm\":\"ss \"(UTC)\"";
			DateTime.TryParseExact(saveDateUTCStr, parseDateFormat, null, System.Globalization.DateTimeStyles.None, out SaveDate);
			Playtime = Factory<float>.Instance.DeserializeBlock(header.FindChild("PlayTime"), 0.0f);

			IsQuicksave = Factory<bool>.Instance.DeserializeBlock(header.FindChild("IsQuicksave"), false);
			IsAutosave = Factory<bool>.Instance.DeserializeBlock(header.FindChild("IsAutosave"), false);

			SavedGameMode = Factory<GameMode>.Instance.DeserializeBlock(header.FindChild("SavedGameMode"), GameMode.SinglePlayer);
			SavedGameSettings = Factory<GameSettings>.Instance.DeserializeBlock(header.FindChild("SavedGameSettings"), default(GameSettings));

			var cache = Factory<SavedClientData>.Instance.DeserializeBlock(clientData, default(SavedClientData));
			SaveScreenShot = cache.ScreenShot;
		}

		public SceneInfo(string sceneName, int playerCount, PlayerFaction forceFaction)
		{
			SceneName = sceneName;
			GameVersion = 0;
			PlayerCount = playerCount;
			Campaign = null;
			UnlockDependencies = null;
			AvailableGameModes = null;
			MapTitle = Loca.Entry.Parse("dlg_mission_" + sceneName + "_title");
			MapDescription = Loca.Null;
			MapSize = new Vector2i(10, 10);
			SectorCount = 4;
			TexturePreviewPath = null;
			TextureMinimapPath = null;
			IntroVideo = null;
			ExtroVideo = null;

			SaveName = null;
			SaveVersion = 6;
			ForceFaction = forceFaction;
			SavedPlayerFaction = null;
			VersionTxt = null;
			OriginalVersionTxt = null;

			FrameCount = 0;
			SaveDate = DateTime.UtcNow;
			Playtime = 0.0f;

			FileName = string.Empty;

			IsQuicksave = false;
			IsAutosave = false;
			SaveScreenShot = null;

			SavedGameMode = GameMode.SinglePlayer;
			SavedGameSettings = new GameSettings();
		}

		bool IsEqual( string name, object a, object b, bool warnIfDifferent )
		{
			if (object.Equals(a, b)) return true;
			if (warnIfDifferent) Log.Warn ("{0} mismatch: {1} != {2}", name, a, b);
			return false;
		}

		public bool IsEqual( SceneInfo other, bool warnIfDifferent=false )
		{
			if (!IsEqual ("Scenename", SceneName, other.SceneName, warnIfDifferent)) return false;
			if (!IsEqual ("GameVersion", GameVersion, other.GameVersion, warnIfDifferent)) return false;
			if (!IsEqual ("PlayerCount", PlayerCount, other.PlayerCount, warnIfDifferent)) return false;
			if (!IsEqual ("Campaign", Campaign, other.Campaign, warnIfDifferent)) return false;
			if (!IsEqual ("FileName", FileName, other.FileName, warnIfDifferent)) return false;

			if (!IsEqual ("SaveName", SaveName, other.SaveName, warnIfDifferent)) return false;
			if (!IsEqual ("SaveVersion", SaveVersion, other.SaveVersion, warnIfDifferent)) return false;
			if (!IsEqual ("ForceFaction", ForceFaction, other.ForceFaction, warnIfDifferent)) return false;
			if (!IsEqual ("FrameCount", FrameCount, other.FrameCount, warnIfDifferent)) return false;

			if (!IsEqual ("SavedGameMode", SavedGameMode, other.SavedGameMode, warnIfDifferent)) return false;
			
			return true;
		}

		public static bool IsSame( SceneInfo a, SceneInfo b )
		{
			return (a.SaveName == b.SaveName) && (a.SceneName == b.SceneName);
		}

		public bool IsSaveGame()
		{
			return !string.IsNullOrEmpty(SaveName);
		}

		public bool IsCampaign()
		{
			return !string.IsNullOrEmpty(Campaign);
		}

		public bool IsSandbox()
		{
			return !IsMultiplayer () && !IsCampaign ();
		}

		public bool IsMultiplayer()
		{
			return PlayerCount > 1;
		}

		public bool IsCompatible()
		{
			if (string.IsNullOrEmpty (SceneName)) return false;

			if (IsSaveGame()) {
				return SaveVersion >= 4 && SaveVersion <= 6;
			}
			return GameVersion >= 0 && GameVersion <= 0;
		}

		public bool IsUnlocked()
		{
			if (string.IsNullOrEmpty(Campaign)) {
				Log.Fail ("Non-campaign maps are always unlocked. Why are you even asking?");
				return true;
			}

			if (UnlockDependencies == null || UnlockDependencies.Length == 0) {
				return true;
			}

			for (int i=0; i<UnlockDependencies.Length; i++) {
				if (Config.IsInCampaignProgress (Campaign, UnlockDependencies [i])) {
					return true;
				}
			}
			return false;
		}

		public bool IsCompleted()
		{
			if (string.IsNullOrEmpty(Campaign)) {
				Log.Fail ("Non-campaign maps are not tracked for completion. Why are you even asking?");
				return false;
			}

			return Config.IsInCampaignProgress (Campaign, SceneName);
		}

		public bool IsGameModeAvailable(GameMode mode)
		{
			if (IsSaveGame () && mode == SavedGameMode) {
				return true;
			}

			if (!IsMultiplayer () && mode == GameMode.SinglePlayer) {
				return true;
			}

			if (AvailableGameModes == null) {
				return false;
			}

			for (int i=0; i<AvailableGameModes.Length; i++) {
				if (AvailableGameModes[i] == mode) {
					return true;
				}
			}
			return false;
		}

		public PlayerFaction GetForcedPlayerFaction( OwnerEn owner )
		{
			if (SavedPlayerFaction == null) return ForceFaction;
			int index = (int)owner-1;
			if (index < 0 || index >= SavedPlayerFaction.Length) return ForceFaction;
			return SavedPlayerFaction[index];
		}

		public override string ToString()
		{
			if (IsSaveGame()) {
				return string.Format ("[{0}] save {1} ({2}; Camp: {3}; Force: {4}; GV: {5}; SV: {6})",
					                   PlayerCount, SaveName, SceneName, Campaign, ForceFaction, GameVersion, SaveVersion);
			} else {
				return string.Format ("[{0}] {1} (Camp: {2}; Force: {3}; GV: {4}; SV: {5})",
					                   PlayerCount, SceneName, Campaign, ForceFaction, GameVersion, SaveVersion);
			}
		}

		public static List<SceneInfo> GetSortedSaves( bool compatibleOnly, bool includeMultiplayer=true, bool quickOnly=false, bool autoOnly=false)
		{
			Log.Assert (!quickOnly || !autoOnly, "You may not set both: quickOnly and autoOnly...");

			var saves = new List<SceneInfo> ();
			string[] filenames = Utils.GetSavegameFilenames ();
			if (filenames != null)
			{
				foreach (string file in filenames) {
					SceneInfo info;
					if (GetSavegameSceneInfo (file, out info, false)) {
						if (compatibleOnly && !info.IsCompatible ()) continue;
						if (!includeMultiplayer && info.IsMultiplayer ()) continue;
						if (quickOnly && !info.IsQuicksave) continue;
						if (autoOnly && !info.IsAutosave) continue;

						saves.Add( info );
					}
				}
			}

			return saves.OrderByDescending(si => si.SaveDate).ToList();
		}

		public static void DeleteOldSaves( int keepCount, bool quicksave )
		{
			List<SceneInfo> saves = GetSortedSaves (true, true, quicksave, !quicksave);
			for (int i=saves.Count-1; i>=keepCount; i--) {
				try {
					string path = Utils.GetSavegamePath (saves [i].FileName);
					File.Delete (path);
				} catch (System.Exception ex) {
					Log.Error (ex);
				}
			}
		}

		public static List<SceneInfo> ScanAllSceneInfos()
		{
			var infos = new List<SceneInfo>();
			string[] files = Directory.GetFiles ("Assets\\Resources", "allsceneinfos*.block");
			foreach (string file in files) {
				try{
				if (File.Exists (file)) {
					string text = File.ReadAllText (file);
					Block block;
					block = Block.Parse (text);
				
					Block[] blockInfos = block.FindChildren("SceneInfo").ToArray();
					foreach ( var blockInfo in blockInfos )
					{
						var info = new SceneInfo(blockInfo, Block.Empty, string.Empty);
						infos.Add(info);
					}
				}
				}catch(Exception ex)
				{
					Log.Error(ex);
				}
			}

			string[] pathes = Utils.GetSavegameFilenames ();
			if (pathes != null)
			{
				foreach (string path in pathes) {
					SceneInfo info;
					if (GetSavegameSceneInfo (path, out info, false)) {
						infos.Add(info);
					}
				}
			}

			return infos;
		}
	}
}
