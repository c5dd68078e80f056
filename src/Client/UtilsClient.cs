using System;
using System.Linq;
using Seltalia.Internal.Client;
using Seltalia.Internal.Server;
using Seltalia.Shared;
using UnityEditor;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Seltalia.Client
{
	/// <summary>
	/// Session control of the client (the in-process server it hosts, the connection to a game
	/// server, pause, leaving a game) and small helpers for client components.
	/// </summary>
	public static class UtilsClient
	{
		/// <summary>The server this client started in its own process, if any.</summary>
		static NetworkServer ownServer;

		public static SceneInfo CurrentSceneInfo
		{
			get { return NetworkClient.Instance != null ? NetworkClient.Instance.CurrentScene : default(SceneInfo); }
		}

		public static GameMode CurrentGameMode
		{
			get { return NetworkClient.Instance != null ? NetworkClient.Instance.CurrentGameMode : default(GameMode); }
		}

		public static GameSettings CurrentGameSettings
		{
			get { return NetworkClient.Instance != null ? NetworkClient.Instance.CurrentGameSettings : default(GameSettings); }
		}

		public static bool IsPaused
		{
			get { return NetworkClient.Instance != null && NetworkClient.Instance.IsPaused; }
		}

		public static bool IsServerShuttingDown
		{
			get
			{
				var state = LoadingManager.GetServerState();
				return state == LoadingManager.ServerState.ShutdownStarted || state == LoadingManager.ServerState.ShutdownFinished;
			}
		}

		/// <summary>
		/// Creates the game server in this process, as TestServer does. It runs on its own thread
		/// unless the config asks for a synchronous server, which LoadingManager then updates.
		/// </summary>
		public static bool StartServer(bool useMasterServer, bool isQuickgame, bool singleplayer)
		{
			if (NetworkServer.Instance != null)
				StopServer();

			ownServer = new NetworkServer(useMasterServer, isQuickgame, singleplayer);
			if (!ownServer.Initialized)
			{
				LoggingBase<Object>.Error("Could not initialize NetworkServer");
				StopServer();
				return false;
			}
			ServerThread.SetSync(Config.ConfigSyncServer);
			return true;
		}

		/// <summary>Shuts down and disposes the server this client started.</summary>
		public static void StopServer()
		{
			var server = ownServer;
			ownServer = null;
			if (server == null)
				return;

			ServerThread.SetSync(true);
			if (!server.IsShutdown)
				server.DoShutdownServer();
			if (NetworkServer.Instance == server)
				server.Dispose();
		}

		/// <summary>Called when the client is disposed: a server it started goes with it.</summary>
		public static void CheckKillOwnSpawnedServerProcess()
		{
			StopServer();
		}

		static bool Connect(bool useMasterServer, bool isQuickgame, bool singleplayer)
		{
			var client = new NetworkClient(useMasterServer, isQuickgame, singleplayer);
			if (!client.Initialized)
				return false;
			client.ConnectToGame();
			return true;
		}

		/// <summary>Starts an own server for one player and connects to it; the caller waits for the connection.</summary>
		public static bool StartSingleplayer()
		{
			CleanupNetwork();
			return StartServer(false, false, true) && Connect(false, false, true);
		}

		/// <summary>Starts an own server that others can join (through the master server if useMasterServer) and connects to it.</summary>
		public static bool HostGame(bool useMasterServer, bool isQuickgame)
		{
			CleanupNetwork();
			return StartServer(useMasterServer, isQuickgame, false) && Connect(useMasterServer, isQuickgame, false);
		}

		/// <summary>Asks the master server for the game with this session number and joins it.</summary>
		public static bool JoinSessionId(int sessionId)
		{
			CleanupNetwork();
			var client = new NetworkClient(true, false, false);
			if (!client.Initialized)
				return false;
			client.ConnectToSessionId(sessionId);
			return true;
		}

		/// <summary>Joins the master server's quick match queue; the master tells this client to host or to join.</summary>
		public static void StartQuickgame(PlayerFaction faction)
		{
			CleanupNetwork();
			var client = new NetworkClient(true, true, false);
			client.QuickgameFaction = faction;
		}

		/// <summary>Disposes the client connection, if there is one.</summary>
		public static void CleanupNetwork()
		{
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.Dispose();
		}

		public static void PauseGame(bool pause = true, bool clientOnly = false)
		{
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.PauseGame(pause, clientOnly);
		}

		public static void BackToMainMenu()
		{
			StopServer();
			CleanupNetwork();
			Time.timeScale = 1f;
			Application.LoadLevel(Config.MainMenuSceneName);
		}

		/// <summary>Starts the current map again from its beginning.</summary>
		public static void InGameRestartScene()
		{
			var scene = CurrentSceneInfo;
			InGameLoadGame(new SceneInfo(scene.SceneName, scene.PlayerCount, scene.ForceFaction), LocalFaction());
		}

		/// <summary>Loads the newest quick save, if there is one.</summary>
		public static void InGameQuickLoad()
		{
			var saves = SceneInfo.GetSortedSaves(true, false, true, false).Where(GlobalDlcManager.IsSceneAvailable).ToList();
			if (saves.Count > 0)
				InGameLoadGame(saves[0], LocalFaction());
		}

		/// <summary>Leaves the running game and starts the given map or save game on a new own server.</summary>
		public static void InGameLoadGame(SceneInfo scene, PlayerFaction faction)
		{
			StopServer();
			if (!StartSingleplayer() || !NetworkClient.Instance.WaitForConnection(10))
			{
				LoggingBase<Object>.Error("InGameLoadGame: could not connect to the own server");
				CleanupNetwork();
				return;
			}

			NetworkClient.Instance._EditorSetScene(scene);
			RNetworkServer.SetScene(scene, GameMode.SinglePlayer);
			RNetworkServer.SetFaction(NetworkClient.Instance.LocalPlayerUniqueID, faction, GetAvailableFactions());
			NetworkClient.Instance.LocalPlayer.IsHostingPlayer = true;
			LoadingManager.StartGame(scene);
		}

		static PlayerFaction LocalFaction()
		{
			return NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null ? NetworkClient.Instance.LocalPlayer.Faction : PlayerFaction.Any;
		}

		/// <summary>The playable factions whose DLC is available.</summary>
		public static PlayerFaction[] GetAvailableFactions()
		{
			return Enum.GetValues(typeof(PlayableFaction)).Cast<PlayableFaction>().Select(f => (PlayerFaction)f).Where(GlobalDlcManager.IsFactionAvailable).ToArray();
		}

		public static bool IsLocalPlayer(OwnerEn owner)
		{
			return owner == OwnerClient.Myself;
		}

		/// <summary>The id of the server entity the object mirrors; 0 if it mirrors none.</summary>
		public static int GetServerEntityId(this GameObject go)
		{
			if (go == null)
				return 0;
			var entityRef = go.GetComponent<EntityReference>();
			return entityRef == null ? 0 : entityRef.serverEntityId;
		}

		public static int GetServerEntityId(this Component comp)
		{
			return comp == null ? 0 : GetServerEntityId(comp.gameObject);
		}

		public static T GetOrAddComponent<T>(Component comp) where T : Component
		{
			return GetOrAddComponent<T>(comp.gameObject);
		}

		public static T GetOrAddComponent<T>(GameObject go) where T : Component
		{
			var result = go.GetComponent<T>();
			if (result == null)
				result = go.AddComponent<T>();
			return result;
		}

		/// <summary>Marks an edited object for saving in the editor.</summary>
		public static void SetEvilDirty(this Object obj)
		{
			if (obj != null && !Application.isPlaying)
				EditorUtility.SetDirty(obj);
		}

		/// <summary>As SetEvilDirty, also while playing, and for a component also its GameObject.</summary>
		public static void RobustSetDirty(Object obj)
		{
			if (obj == null)
				return;
			EditorUtility.SetDirty(obj);
			var comp = obj as Component;
			if (comp != null)
				EditorUtility.SetDirty(comp.gameObject);
		}

		/// <summary>The rich-text tag that starts text in this colour, e.g. "&lt;color=#FF0000FF&gt;".</summary>
		public static string ToUIColor(Color color)
		{
			return string.Format("<color=#{0:X2}{1:X2}{2:X2}{3:X2}>", ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a));
		}

		static int ToByte(float channel)
		{
			return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
		}
	}
}
