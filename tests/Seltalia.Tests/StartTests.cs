using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// The program's start: the player (stubs/Player) runs the boot scene from a copy of the shipped data folder with
	/// FirstScene's arguments, in-process, for a bounded number of frames.
	/// </summary>
	public class StartTests : IDisposable
	{
		readonly string oldDir = Environment.CurrentDirectory;
		readonly string runDir = Path.Combine(Path.GetTempPath(), "seltalia-start-" + Guid.NewGuid().ToString("N"));

		public StartTests()
		{
			string data = DataDir();
			foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(runDir, file.Substring(data.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			Environment.CurrentDirectory = runDir;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", runDir);
		}

		static string DataDir([CallerFilePath] string here = null)
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "data"));
		}

		public void Dispose()
		{
			Engine.SceneLoading = null;
			Engine.ResourceLoading = null;
			Engine.FixedFrameTime = 0f;
			Engine.QuitRequested = false;
			// The client is told its server shuts down, as at a game's end: the input modes drop their cached states.
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnServerShutdownStarted();
			UtilsClient.CleanupNetwork();
			UtilsClient.StopServer();
			foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
				UnityEngine.Object.DestroyImmediate(go);
			// The next start creates the app's single global object anew, as a new process does.
			typeof(AppGlobals).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Environment.CurrentDirectory = oldDir;
			Directory.Delete(runDir, true);
		}

		internal static void Start(params string[] args)
		{
			(Type.GetType("Program") ?? Type.GetType("Program, Player", true)).GetMethod("Boot", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Engine.RunFrame();
			// FirstScene reads the command line; the test hands it the arguments in its place.
			typeof(FirstScene).GetField("args", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(UnityEngine.Object.FindObjectOfType<FirstScene>(), new List<string> { "Player.exe" }.Concat(args).ToList());
		}

		static List<string> Entities()
		{
			WorldImpl world = (WorldImpl)World.Instance;
			return world.All.Concat(world.AllInactive).Select(e => e.Id + " " + e.Template.Name).OrderBy(e => e).ToList();
		}

		// The -saveload start of the shipped map, until its game has started (before the first save, after delayMin to
		// delayMax seconds of game time).
		static void StartTiny(string delayMin = "100", string delayMax = "100")
		{
			Engine.FixedFrameTime = 0.1f;
			Start("-saveload", "-scene", "tiny", "-delayMin", delayMin, "-delayMax", delayMax);
			for (int frame = 0; frame < 200 && !(Application.loadedLevelName == "tiny" && LoadingManager.HasGameServerStarted); frame++)
				Engine.RunFrame();
		}

		[Fact]
		public void SaveLoadStartSavesTheShippedMapAndLoadsItBack()
		{
			StartTiny("1", "2");

			Assert.Equal("tiny", Application.loadedLevelName);
			// The shipped map: the player's throne room on dug tiles, a worker, two monsters and an enemy.
			Assert.Equal(9, ThroneRoom.GetInstance(OwnerEn.SinglePlayer).Entity.Area.Count);
			Assert.True(TileExtensionsServer.IsDigged(new Tile(3, 3)));
			Assert.Equal(2, World.CmpList<FightActivity>(OwnerEn.SinglePlayer).Count());
			Assert.True(World.CmpList<Combat>(OwnerEn.AIPlayer5).Single().Alive);
			Entity worker = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single().Entity;
			Assert.True(NOMClient.Instance.HasNetworkObject(worker.Id));

			// The SaveLoadTester saves after one to two seconds of game time and loads that save.
			List<string> saved = null;
			NetworkClient.Instance.OnSavingGameFinished += success => saved = Entities();
			IWorld bootedWorld = World.Instance;
			for (int frame = 0; frame < 400 && (World.Instance == bootedWorld || !LoadingManager.HasGameServerStarted); frame++)
				Engine.RunFrame();

			Assert.NotNull(saved);
			Assert.Contains(SceneInfo.GetSortedSaves(true, false), s => s.SaveName == "saveloadtester");
			Assert.NotSame(bootedWorld, World.Instance);
			Assert.True(NetworkServer.Instance.CurrentScene.IsSaveGame());
			Assert.Equal(saved, Entities());
		}

		// Single player from the main menu on tiny, until its game has started.
		static void StartTinyFromTheMenu()
		{
			Engine.FixedFrameTime = 0.1f;
			Start();
			for (int frame = 0; frame < 100 && Application.loadedLevelName != "MainMenu"; frame++)
				Engine.RunFrame();

			// Single player as the menu starts it: connect (OpenSingleplayerMenuButton), list the scenes (CampaignMenu),
			// the mission with the faction its scene gives (MissionSelectButton), then MissionPreview.StartMission's calls.
			EvilUI.ServerConnector connector = new EvilUI.ServerConnector();
			connector.BeginConnect();
			for (int frame = 0; frame < 100 && !connector.EndConnect(); frame++)
				Engine.RunFrame();
			RNetworkServer.ScanAvailableScenes();
			for (int frame = 0; frame < 100 && NetworkClient.Instance.AvailableScenes.All(s => s.SceneName != "tiny"); frame++)
				Engine.RunFrame();
			SceneInfo scene = NetworkClient.Instance.AvailableScenes.First(s => s.SceneName == "tiny");
			RNetworkServer.SetScene(scene, GameMode.SinglePlayer);
			RNetworkServer.SetFaction(NetworkClient.Instance.LocalPlayerUniqueID, scene.ForceFaction, UtilsClient.GetAvailableFactions());
			LoadingManager.StartGame(scene);
			for (int frame = 0; frame < 200 && !(Application.loadedLevelName == "tiny" && LoadingManager.HasGameServerStarted); frame++)
				Engine.RunFrame();
		}

		[Fact]
		public void SinglePlayerFromTheMenuBootsTinyWithTheStartGoldAndPaysARoom()
		{
			StartTinyFromTheMenu();

			Assert.Equal("tiny", Application.loadedLevelName);
			PlayerStatsClient stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself);
			for (int frame = 0; frame < 10 && stats.Gold == 0; frame++)
				Engine.RunFrame();
			float startGold = TreasureManager.GetInstance(OwnerEn.SinglePlayer).StartingGold;
			Assert.True(startGold > 0);
			Assert.Equal(startGold, stats.Gold);

			// A room as the game's input builds it: the build-room mode with the room chosen (BuildRoomItemClient.OnClick),
			// then the picked area; the map's one dug tile away from the throne room.
			BuildRoomMode buildRoom = EvilInputManager.instance.Get<BuildRoomMode>();
			buildRoom.RoomType = ScriptableObject.CreateInstance<Template>();
			buildRoom.RoomType.name = "Room";
			buildRoom.isActive = true;
			buildRoom.OnAreaPicked(new List<Tile> { new Tile(7, 7) });
			for (int frame = 0; frame < 10 && stats.Gold == startGold; frame++)
				Engine.RunFrame();

			Room room = Room.Get(new Tile(7, 7));
			Assert.True(room.GoldCostPerTile > 0);
			Assert.Equal(startGold - room.GoldCostPerTile, stats.Gold);
		}

		[Fact]
		public void TheHandSlapsAUnitAndItLosesHealthOnTheServer()
		{
			StartTinyFromTheMenu();
			Combat worker = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single().Entity.Combat;
			float health = worker.Health;

			// The hand over the unit (EvilHand.UpdateHandGui), a right click with the hand empty slaps it.
			GameObject unit = NOMClient.Instance.GetClientGameObject(worker.Entity.Id);
			typeof(EvilHand).GetField("underHand", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EvilHand.MyHand, unit.GetComponent<Selectable>());
			EvilInputManager.instance.Get<DungeonInputMode>().MouseButtonUp(new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Right));
			for (int frame = 0; frame < 20 && worker.Health == health; frame++)
				Engine.RunFrame();

			Assert.True(worker.Health < health);
		}

		// On multi_201, the host's new monster put (on the server) into the far corner of the other player's dungeon: off
		// its own terrain and out of the reach (aggro radius) of that player's heart. Its menu, once its client object has it.
		static UnitActionProviderClient MonsterOutside(Func<Func<bool>, bool> run, out Entity monster)
		{
			Assert.False(ThroneRoom.GetInstance(OwnerEn.SinglePlayer).Spawn(1).Valid);
			monster = World.CmpList<UnitActionProvider>(OwnerEn.SinglePlayer).Single().Entity;
			monster.Location.SetPositionEx(new Pos(3015.5f, 17.5f));
			int id = monster.Id;
			UnitActionProviderClient menu = null;
			Assert.True(run(() => NOMClient.Instance.HasNetworkObject(id) && (menu = NOMClient.Instance.GetClientGameObject(id).GetComponent<UnitActionProviderClient>()) != null
				&& menu.GetRingMenu().Count(item => item != null) == 2 && menu.transform.position.x > 3000));
			return menu;
		}

		[Fact]
		public void AUnitsSkillFromItsMenuHitsATargetOffItsTerrain()
		{
			MasterServerTests.PlayQuickMatch(run =>
			{
				Entity monster;
				UnitActionProviderClient menu = MonsterOutside(run, out monster);
				// The target: the other player's dungeon heart.
				Combat heart = World.CmpList<DungeonHeart>(OwnerEn.Player2).Single().Entity.Combat;
				float health = heart.Health;
				GameObject target = NOMClient.Instance.GetClientGameObject(heart.Entity.Id);

				// The skill's item casts it through the skill-cast mode on the target.
				RtsSkillItemClient bite = menu.GetRingMenu().OfType<RtsSkillItemClient>().Single();
				Assert.False(bite.IsDisabled(menu));
				bite.OnClick(menu);
				EvilInputManager.instance.Get<SkillCastMode>().ExecuteDirectly(target);

				Assert.True(run(() => heart.Health < health));
			});
		}

		[Fact]
		public void AUnitOrderedFromItsMenuMovesOffItsTerrain()
		{
			MasterServerTests.PlayQuickMatch(run =>
			{
				Entity monster;
				UnitActionProviderClient menu = MonsterOutside(run, out monster);
				// A spot in the same corner, also out of the heart's reach (a click on the ground orders an attack-move).
				Pos spot = new Pos(3017.5f, 15.5f);

				// The move item turns the move mode on; a click on the ground orders the selected unit there.
				RtsOrderItemClient move = menu.GetRingMenu().OfType<RtsOrderItemClient>().Single();
				Assert.False(move.IsDisabled(menu));
				RTSControl.Instance.Select(menu.GetComponent<Selectable>(), false, false);
				move.OnClick(menu);
				MoveToMode moveTo = EvilInputManager.instance.Get<MoveToMode>();
				Assert.True(run(() => moveTo.isActive));
				typeof(Picking).GetField("_positionWalkHeightUnderMouse", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Picking.instance, spot.ToVector3Zero());
				moveTo.MouseButtonDown(new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Left));

				Assert.True(run(() => monster.Location.Position.InRange(spot, 1f)));
			});
		}

		[Fact]
		public void BenchmarkRunsOverTheRegionsTerrainAndQuits()
		{
			Engine.FixedFrameTime = 0.1f;
			Start("-benchmark", "-quit", "-scene", "tiny");

			for (int frame = 0; frame < 3000 && !Engine.QuitRequested; frame++)
				Engine.RunFrame();

			Assert.True(Engine.QuitRequested);
		}

		[Fact]
		public void MapStartTurnsTheDungeonInputModeOnAndTheToolModesOff()
		{
			StartTiny();

			EvilInputManager input = EvilInputManager.instance;
			Assert.Equal(GodsCamera.CameraStatus.DungeonMine, GodsCamera.instance.cameraStatus);
			Assert.True(input.Get<DungeonInputMode>().isActive);
			Assert.False(input.Get<BuildRoomMode>().isActive);
			Assert.False(input.Get<SkillCastMode>().isActive);
			Assert.False(input.Get<MoveToMode>().isActive);
			Assert.False(input.Get<BuildGimmickInputMode>().isActive);
			Assert.False(input.Get<FillTileInputMode>().isActive);
			ServerEvilHand hand = EvilHandManager.GetInstance(OwnerEn.SinglePlayer).EvilHand;
			Assert.Same(NOMClient.Instance.GetClientGameObject(hand.Entity.Id), EvilHand.MyHand.gameObject);
		}

		[Fact]
		public void DigInputMarksAWallTileOnTheServerAndDrawsItsMark()
		{
			StartTiny();
			Tile wall = new Tile(6, 3);
			DigTileInputMode dig = EvilInputManager.instance.Get<DigTileInputMode>();

			// The drag that picks the area starts on the tile.
			typeof(TileRangeSelectionInputMode).GetField("start", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dig, wall);
			dig.OnAreaPicked(new List<Tile> { wall });
			for (int frame = 0; frame < 50 && !TileMarkerManagerClient.MarkedTiles.Contains(wall); frame++)
				Engine.RunFrame();

			Assert.True(DigManager.GetInstance(OwnerEn.SinglePlayer).IsMarkedForDigging(wall));
			Assert.True(ManagerBehaviour<DigManagerClient>.Instance.IsMarkedForDigging(wall));
			// The client draws the mark through the TileMarker resource.
			Assert.Contains(wall, TileMarkerManagerClient.MarkedTiles);
		}

		[Fact]
		public void AUnitTheThroneRoomSpawnsGetsItsClientObjectAndTheHandPicksItUp()
		{
			StartTiny();

			// A worker the throne room spawns gets its client object; the hand picks it up as the unit list does.
			Entity shipped = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single().Entity;
			ThroneRoom.GetInstance(OwnerEn.SinglePlayer).Spawn(0);
			Entity unit = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single(w => w.Entity != shipped).Entity;
			Engine.RunFrame();
			GameObject unitObject = NOMClient.Instance.GetClientGameObject(unit.Id);
			Assert.NotNull(unitObject);
			Assert.True(EvilHand.MyHand.TryPickup(unitObject, false));
			for (int frame = 0; frame < 20 && !unit.Cmp<EvilHandPickup>().Carried; frame++)
				Engine.RunFrame();

			Assert.True(unit.Cmp<EvilHandPickup>().Carried);
		}
	}
}
