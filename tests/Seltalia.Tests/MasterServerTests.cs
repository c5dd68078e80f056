using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// The second player's game, in its own AppDomain: the game keeps one client a process.
	/// </summary>
	public class JoiningPlayer : MarshalByRefObject
	{
		/// <summary>
		/// Reads the settings and joins the session. Its LAN ping goes to its own game port, where no game is, so the
		/// master server finds the host as for a player on another network.
		/// </summary>
		public bool Join(int sessionId, ushort gamePort)
		{
			Config.ReloadConfig();
			Config.GameServerPort = gamePort;
			return UtilsClient.JoinSessionId(sessionId);
		}

		/// <summary>
		/// One frame of the client; the ids in its lobby's slots.
		/// </summary>
		public ulong[] Update()
		{
			NetworkClient.Instance.Update();
			return NetworkClient.Instance.PlayerSlots.Select(p => p.UniqueID).ToArray();
		}

		public ulong LocalPlayerUniqueID
		{
			get { return NetworkClient.Instance.LocalPlayerUniqueID; }
		}

		/// <summary>
		/// Starts the player as the program does (main menu) and asks the master server for a quick match.
		/// </summary>
		public void StartQuickgame(PlayerFaction faction)
		{
			StartPlayerQuickgame(faction);
		}

		/// <summary>
		/// The same in the test's own AppDomain, for the host.
		/// </summary>
		public static void StartPlayerQuickgame(PlayerFaction faction)
		{
			StartTests.Start();
			// The main menu's first frame ends what network there was.
			for (int frame = 0; frame < 100 && Application.loadedLevelName != "MainMenu"; frame++)
				Engine.RunFrame();
			Engine.RunFrame();
			UtilsClient.StartQuickgame(faction);
		}

		/// <summary>
		/// One frame of the started player; its lobby's map, the loaded scene and the owner of the local player's object.
		/// </summary>
		public string RunFrame()
		{
			Engine.RunFrame();
			return LocalGame();
		}

		public static string LocalGame()
		{
			PlayerStatsClient player = Application.loadedLevelName == "multi_201" && LoadingManager.HasGameServerStarted ? ManagerBehaviour<PlayerStatsClient>.Instance : null;
			return NetworkClient.Instance.CurrentScene.SceneName + " " + Application.loadedLevelName + " " + (player != null && player.Owner == OwnerClient.Myself ? player.Owner : OwnerEn.Invalid);
		}

		/// <summary>
		/// The local player's throne room has its client object (ThroneRoomClient).
		/// </summary>
		public static bool HasThroneRoom()
		{
			return ThroneRoomClient.GetInstance(OwnerClient.Myself) != null;
		}

		public bool JoinerHasThroneRoom()
		{
			return HasThroneRoom();
		}

		public void Leave()
		{
			UtilsClient.CleanupNetwork();
		}
	}

	/// <summary>
	/// Hosting over the internet through the master server stand-in, in a fresh working folder with the settings
	/// and a two-player map.
	/// </summary>
	public class MasterServerTests
	{
		internal static ushort FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Runs frames of the master server, the host (LoadingManager updates its server and client) and the joiner until done.
		/// </summary>
		internal static bool Run(MasterServer master, JoiningPlayer joiner, Func<ulong[], bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < 10000)
			{
				master.Update();
				UnityEngine.StandIn.Engine.RunFrame();
				if (done(joiner != null ? joiner.Update() : null))
					return true;
				System.Threading.Thread.Sleep(1);
			}
			return false;
		}

		[Fact]
		public void HostGetsSessionNumberAndSecondPlayerJoinsByIt()
		{
			var workDir = Path.Combine(Path.GetTempPath(), "seltalia-master-" + Guid.NewGuid().ToString("N"));
			var oldDir = Environment.CurrentDirectory;
			var oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Directory.CreateDirectory(Path.Combine(workDir, "Assets\\Resources"));
			File.WriteAllText(Path.Combine(workDir, "Assets\\Resources", "allsceneinfos.block"),
				"{ SceneInfo { SceneName = \"duel\"\nPlayerCount = 2\nAvailableGameModes = Deathmatch\n} }");
			ushort masterPort = FreePort();
			File.WriteAllLines(Path.Combine(workDir, "config-default.cfg"), new[] {
				"Network.MasterServerHostname = 127.0.0.1", "Network.MasterServerPort = " + masterPort, "Network.GameServerPort = " + FreePort() });
			Environment.CurrentDirectory = workDir;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", workDir);
			Config.ReloadConfig();
			var loader = new GameObject("LoadingManager");
			loader.AddComponent<LoadingManager>();
			AppDomain joinerDomain = null;
			JoiningPlayer joiner = null;
			try
			{
				using (var master = new MasterServer(masterPort))
				{
					Assert.True(UtilsClient.HostGame(true, false));
					var host = NetworkClient.Instance;
					Assert.True(Run(master, null, _ => host.SessionId != 0 && host.AvailableScenes.Count == 1));
					// The host picks the map, as the lobby's map selection does; the lobby then has room for two.
					RNetworkServer.SetScene(host.AvailableScenes[0], GameMode.Deathmatch);
					Assert.True(Run(master, null, _ => host.CurrentScene.PlayerCount == 2));

					joinerDomain = AppDomain.CreateDomain("joiner", null, AppDomain.CurrentDomain.SetupInformation);
					joiner = (JoiningPlayer)joinerDomain.CreateInstanceAndUnwrap(typeof(JoiningPlayer).Assembly.FullName, typeof(JoiningPlayer).FullName);
					Assert.True(joiner.Join(host.SessionId, FreePort()));
					ulong joinerId = 0;
					Assert.True(Run(master, joiner, slots => slots.Contains(host.LocalPlayerUniqueID)
						&& (joinerId = joiner.LocalPlayerUniqueID) != 0 && host.PlayerSlots.Any(p => p.UniqueID == joinerId)));
				}
			}
			finally
			{
				if (joiner != null)
					joiner.Leave();
				if (joinerDomain != null)
					AppDomain.Unload(joinerDomain);
				UtilsClient.CleanupNetwork();
				UtilsClient.StopServer();
				UnityEngine.Object.DestroyImmediate(loader);
				Environment.CurrentDirectory = oldDir;
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
				Directory.Delete(workDir, true);
			}
		}

		[Fact]
		public void TwoQuickMatchPlayersLoadMulti201EachWithItsOwnPlayer()
		{
			using (new StartTests())
			{
				// The host's exceptions from the fog of war.
				string fogExceptions = "";
				Application.LogCallback log = (message, stackTrace, type) =>
				{
					if (type == LogType.Exception && (message + stackTrace).Contains("FogOfWarOutside"))
						fogExceptions += message + "\n" + stackTrace;
				};
				Application.logMessageReceived += log;
				try
				{
					PlayQuickMatch((run, joiner) =>
					{
						// Each player has its throne room's client object.
						Assert.True(run(() => joiner.JoinerHasThroneRoom() && JoiningPlayer.HasThroneRoom()), joiner.JoinerHasThroneRoom() + " " + JoiningPlayer.HasThroneRoom());

						// The game's first seconds: the fog of war uncovers the map for a moment.
						float loaded = Time.time;
						run(() => Time.time > loaded + 2);
						Assert.Equal("", fogExceptions);
					});
				}
				finally
				{
					Application.logMessageReceived -= log;
				}
			}
		}

		/// <summary>
		/// Two players start a quick match from the main menu (the host here, the joiner in its own AppDomain) and load
		/// multi_201; then play runs with a function that runs frames of both until its condition holds (false after 10 s),
		/// and the joiner.
		/// </summary>
		internal static void PlayQuickMatch(Action<Func<Func<bool>, bool>, JoiningPlayer> play)
		{
			ushort masterPort = FreePort();
			File.AppendAllLines("config-default.cfg", new[] { "Network.MasterServerPort = " + masterPort, "Network.GameServerPort = " + FreePort() });
			AppDomain joinerDomain = null;
			JoiningPlayer joiner = null;
			try
			{
				using (var master = new MasterServer(masterPort))
				{
					JoiningPlayer.StartPlayerQuickgame(PlayerFaction.Horde);
					Assert.True(Run(master, null, _ => NetworkClient.Instance.IsWaitingForQuickgamePlayers));

					joinerDomain = AppDomain.CreateDomain("joiner", null, AppDomain.CurrentDomain.SetupInformation);
					joiner = (JoiningPlayer)joinerDomain.CreateInstanceAndUnwrap(typeof(JoiningPlayer).Assembly.FullName, typeof(JoiningPlayer).FullName);
					joiner.StartQuickgame(PlayerFaction.Demon);
					// Both in the lobby of the quick match's map; all ready, the host starts the game and both load it.
					string joinerGame = null;
					Assert.True(Run(master, null, _ => (joinerGame = joiner.RunFrame()).StartsWith("multi_201 ") && JoiningPlayer.LocalGame().StartsWith("multi_201 ")
						&& NetworkClient.Instance.PlayerSlots.Count(p => p.UniqueID != 0) == 2), joinerGame + ", " + JoiningPlayer.LocalGame());
					Assert.True(Run(master, null, _ => (joinerGame = joiner.RunFrame()) == "multi_201 multi_201 " + OwnerEn.Player2
						&& JoiningPlayer.LocalGame() == "multi_201 multi_201 " + OwnerEn.SinglePlayer),
						joinerGame + ", " + JoiningPlayer.LocalGame());
					play(done => Run(master, null, _ => joiner.RunFrame() != null && done()), joiner);
				}
			}
			finally
			{
				if (joiner != null)
					joiner.Leave();
				if (joinerDomain != null)
					AppDomain.Unload(joinerDomain);
			}
		}
	}
}
