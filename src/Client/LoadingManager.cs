using Seltalia.Client;
using Seltalia.Internal.Server;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Internal.Client
{
	/// <summary>
	/// Runs the client's side of starting and leaving a game: it loads the map, tells the own server
	/// to boot it, follows the server's boot and shutdown messages, and drives the network every
	/// frame. Game logic RPCs wait in the client's queue while a map loads and are handled from
	/// ClientBootingFinished on. AppGlobals adds it once.
	/// </summary>
	[RPCClientClass]
	public class LoadingManager : MonoBehaviour
	{
		/// <summary>The state of the game server as this client last heard of it; None before a game is started.</summary>
		public enum ServerState
		{
			None,
			BootingStarted,
			BootingFinished,
			BootingError,
			GameHasStarted,
			ShutdownStarted,
			ShutdownFinished,
		}

		static ServerState serverState;
		static string loadingSceneName;

		public static bool HasGameServerStarted { get { return serverState == ServerState.GameHasStarted; } }

		public static ServerState GetServerState()
		{
			return serverState;
		}

		/// <summary>Starts the scene the lobby has chosen.</summary>
		public static void StartGame()
		{
			StartGame(NetworkClient.Instance.CurrentScene);
		}

		/// <summary>
		/// Loads the map of the scene; once it is loaded, DungeonInitializer tells the own server to boot it.
		/// </summary>
		public static void StartGame(SceneInfo scene)
		{
			LoadMap(scene.SceneName);
		}

		static void LoadMap(string sceneName)
		{
			if (loadingSceneName == sceneName)
				return;
			loadingSceneName = sceneName;
			NetworkClient.Instance.HandleGameLogicRPCs = false;
			EvilUI.ShowLoadingScreen();
			Application.LoadLevel(sceneName);
		}

		/// <summary>The map is loaded and its objects are set up: the queued server frames may now be handled.</summary>
		public static void ClientBootingFinished()
		{
			loadingSceneName = null;
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.HandleGameLogicRPCs = true;
		}

		public static void OnNetworkClientCreated()
		{
			serverState = ServerState.None;
			loadingSceneName = null;
		}

		public static void OnMasterConnectionFailed(bool wasJoiningSession)
		{
			ShowMessage(Loca.ui_menu_master_connecting_failed);
			if (wasJoiningSession)
				UtilsClient.CleanupNetwork();
		}

		public static void OnMasterDisconnected()
		{
			ShowMessage(Loca.ui_menu_master_disconnected);
		}

		public static void OnWrongVersion(ushort requiredMasterServerVersion, ushort requiredGameVersion)
		{
			ShowMessage(Loca.ui_menu_version_mismatch);
			UtilsClient.CleanupNetwork();
		}

		/// <summary>The game server went away without this client asking for it.</summary>
		public static void OnServerDisconnected()
		{
			ShowMessage(Loca.ui_menu_multiplayer_closed);
			if (EvilUI.InGame)
				UtilsClient.BackToMainMenu();
		}

		static void ShowMessage(Loca.Entry text)
		{
			var dialog = EvilUI.CreateMessageDialog();
			if (dialog == null)
				return;
			dialog.DescriptionLabel = LocaManager.Get(text);
			dialog.ButtonLabel = LocaManager.Get(Loca.ui_menu_ok);
		}

		void Update()
		{
			ServerThread.Update();
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.Update();
		}

		#region RPCs the server calls (RLoadingManager)

		[RPCTarget(SpecialRPC.LoadingOldMultiplayerLoad)]
		static void OldMultiplayerLoadLevelDirect(string sceneName)
		{
			LoadMap(sceneName);
		}

		[RPCTarget(SpecialRPC.LoadingOnServerBootingStarted)]
		static void OnServerBootingStarted(string sceneName, Seltalia.Shared.ServerState state)
		{
			serverState = ServerState.BootingStarted;
			// The host has loaded the map already; a joining client loads it now.
			if (Application.loadedLevelName != sceneName)
				LoadMap(sceneName);
		}

		[RPCTarget(SpecialRPC.SystemStillBooting)]
		static void OnServerBootingProgress(Seltalia.Shared.ServerState state)
		{
		}

		[RPCTarget(SpecialRPC.LoadingOnServerBootingFinished)]
		static void OnServerBootingFinished(Seltalia.Shared.ServerState state)
		{
			serverState = ServerState.BootingFinished;
		}

		[RPCTarget(SpecialRPC.LoadingOnServerBootingError)]
		static void OnServerBootingError(Seltalia.Shared.ServerState state)
		{
			serverState = ServerState.BootingError;
			LoggingBase<Object>.Error("The game server could not boot the map");
			UtilsClient.BackToMainMenu();
		}

		[RPCTarget(SpecialRPC.SystemOnGameServerStarted)]
		static void OnGameServerStarted(Seltalia.Shared.ServerState state)
		{
			serverState = ServerState.GameHasStarted;
			EvilUI.HideLoadingScreen();
			Time.timeScale = 1f;
		}

		[RPCTarget(SpecialRPC.SystemOnServerShutdownStarted)]
		static void OnServerShutdownStarted(Seltalia.Shared.ServerState state)
		{
			serverState = ServerState.ShutdownStarted;
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnServerShutdownStarted();
		}

		[RPCTarget(SpecialRPC.SystemOnServerShutdownFinished)]
		static void OnServerShutdownFinished(Seltalia.Shared.ServerState state)
		{
			serverState = ServerState.ShutdownFinished;
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnServerShutdownFinished();
		}

		[RPCTarget(SpecialRPC.SystemOnPlayerDisconnected)]
		static void OnPlayerDisconnected(OwnerEn owner, string playerName)
		{
			ChatManager.AddSystemMessage(LocaManager.GetDirect(Loca.ui_menu_client_disconnected, Loca.Player.PlayerName, playerName), false);
		}

		[RPCTarget(SpecialRPC.SystemOnServerIsFull)]
		static void OnServerIsFull()
		{
			ShowMessage(Loca.ui_menu_multiplayer_server_is_full);
			// Only the connection ends: the client's system messages queued behind this one still
			// run on it.
			NetworkClient.Instance.DisconnectFromGame();
		}

		[RPCTarget(SpecialRPC.SystemOnServerAlreadyStarted)]
		static void OnServerAlreadyStarted()
		{
			ShowMessage(Loca.ui_menu_multiplayer_server_already_started);
			NetworkClient.Instance.DisconnectFromGame();
		}

		#endregion
	}
}
