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
			// And without the game-end handlers of a run before (the benchmark's, which takes each win and loss).
			typeof(GameOverManagerUI).GetField("WinLose", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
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

		// Single player as the menu starts it: connect (OpenSingleplayerMenuButton), list the scenes (CampaignMenu), the
		// mission with the faction its scene gives (MissionSelectButton), then MissionPreview.StartMission's calls; until
		// the game has started and the HUD shows the gold.
		internal static PlayerStatsClient StartTinyFromTheMenu()
		{
			Engine.FixedFrameTime = 0.1f;
			Start();
			for (int frame = 0; frame < 100 && Application.loadedLevelName != "MainMenu"; frame++)
				Engine.RunFrame();
			EvilUI.ServerConnector connector = new EvilUI.ServerConnector();
			connector.BeginConnect();
			for (int frame = 0; frame < 100 && !connector.EndConnect(); frame++)
				Engine.RunFrame();
			RNetworkServer.ScanAvailableScenes();
			for (int frame = 0; frame < 100 && NetworkClient.Instance.AvailableScenes.All(s => s.SceneName != "tiny"); frame++)
				Engine.RunFrame();
			SceneInfo scene = NetworkClient.Instance.AvailableScenes.First(s => s.SceneName == "tiny");
			// The campaign menu's scan of its missions finds tiny available and not yet completed.
			MissionSelectButton mission = new GameObject("tiny").AddComponent<MissionSelectButton>();
			typeof(MissionSelectButton).GetField("sceneName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(mission, "tiny");
			Assert.True(mission.IsMissionAvailable() && !mission.IsMissionCompleted());
			RNetworkServer.SetScene(scene, GameMode.SinglePlayer);
			RNetworkServer.SetFaction(NetworkClient.Instance.LocalPlayerUniqueID, scene.ForceFaction, UtilsClient.GetAvailableFactions());
			// The loaded map boots the client's current scene, which the server's answer sets.
			RunFor(5, () => NetworkClient.Instance.CurrentScene.SceneName == "tiny");
			LoadingManager.StartGame(scene);
			for (int frame = 0; frame < 200 && !(Application.loadedLevelName == "tiny" && LoadingManager.HasGameServerStarted); frame++)
				Engine.RunFrame();
			Assert.Equal("tiny", Application.loadedLevelName);
			PlayerStatsClient stats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Myself);
			for (int frame = 0; frame < 10 && stats.Gold == 0; frame++)
				Engine.RunFrame();
			return stats;
		}

		// The ring menu's click on an item (the first of its class, or the one of the template named), as RingMenuInputMode
		// opens it over a tile: the menu of the room on the tile, else the root menu.
		static void ClickRingMenu<T>(Tile tile, string item = null) where T : RingMenuItemClient
		{
			RingMenuProviderClient provider = RoomClient.Get(tile);
			if (provider == null)
				provider = RingMenuManagerClient.Instance;
			provider.GetRingMenu().OfType<T>().First(i => item == null || i.Template.name == item).OnClick(provider);
		}

		// The hand picks the unit up and puts it down at the spot: the hand follows the point picked under the mouse (kept
		// while the physics stand-in's rays pick nothing) to the spot, the carried unit with it, and the request
		// EvilHand.TryDrop sends once the physics ray finds the ground there; the server places the unit where it is carried.
		static void PutDown(GameObject unit, Pos spot)
		{
			typeof(EvilHand).GetField("previousPickPosition", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EvilHand.MyHand, spot.ToVector3Zero());
			Assert.True(EvilHand.MyHand.TryPickup(unit, false));
			Assert.True(RunFor(5, () => EvilHand.MyHand.IsCarryingSomething() && unit.transform.position.ToPos().InRange(spot, 0.5f)));
			RServerEvilHand.TryDrop(EvilHand.MyHand, unit.GetComponent<EvilHandPickupClient>(), spot);
		}

		// A room chosen from the root menu on the tile, and the gimmick chosen from its menu placed on the tile, as the
		// build modes place them at the picked area and at the mouse.
		static RoomWithWorkstationsClient BuildRoomWithGimmick(Tile tile, string roomItem)
		{
			ClickRingMenu<BuildRoomItemClient>(tile, roomItem);
			EvilInputManager.instance.Get<BuildRoomMode>().OnAreaPicked(new List<Tile> { tile });
			RunFor(2, () => RoomClient.Get(tile) != null);
			ClickRingMenu<BuildGimmickItemClient>(tile);
			BuildGimmickInputMode buildGimmick = EvilInputManager.instance.Get<BuildGimmickInputMode>();
			GameObject preview = (GameObject)typeof(BuildGimmickInputMode).GetField("gimmick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(buildGimmick);
			preview.transform.position = tile.GetCenterVec3();
			buildGimmick.MouseButtonDown(new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Left));
			RoomWithWorkstationsClient room = RoomClient.Get(tile).GetComponent<RoomWithWorkstationsClient>();
			RunFor(2, () => room.Workstations.Length > 0 && room.Workstations[0] != null);
			return room;
		}

		[Fact]
		public void SinglePlayerFromTheMenuBootsTinyWithTheStartGoldAndPaysARoom()
		{
			PlayerStatsClient stats = StartTinyFromTheMenu();
			float startGold = TreasureManager.GetInstance(OwnerEn.SinglePlayer).StartingGold;
			Assert.True(startGold > 0);
			Assert.Equal(startGold, stats.Gold);

			// The root menu lists its items; a room as the game's input builds it: the room chosen from the menu, then
			// the picked area, the map's one dug tile away from the throne room.
			RingMenuItemClient[] rootMenu = RingMenuManagerClient.Instance.GetRingMenu();
			Assert.NotEmpty(rootMenu);
			Assert.DoesNotContain(null, rootMenu);
			ClickRingMenu<BuildRoomItemClient>(new Tile(7, 7));
			BuildRoomMode buildRoom = EvilInputManager.instance.Get<BuildRoomMode>();
			Assert.True(buildRoom.isActive);
			buildRoom.OnAreaPicked(new List<Tile> { new Tile(7, 7) });
			for (int frame = 0; frame < 10 && stats.Gold == startGold; frame++)
				Engine.RunFrame();

			Room room = Room.Get(new Tile(7, 7));
			Assert.True(room.GoldCostPerTile > 0);
			Assert.Equal(startGold - room.GoldCostPerTile, stats.Gold);
		}

		// The hand over the unit (EvilHand.UpdateHandGui), a right click with the hand empty slaps it.
		static void Slap(GameObject unit)
		{
			typeof(EvilHand).GetField("underHand", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(EvilHand.MyHand, unit.GetComponent<Selectable>());
			EvilInputManager.instance.Get<DungeonInputMode>().MouseButtonUp(new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Right));
		}

		[Fact]
		public void TheRootMenusRoomHasItsRoomClientAndTheRootMenusRemovalTakesItOff()
		{
			StartTinyFromTheMenu();
			Tile tile = new Tile(7, 7);
			BuildRoomMode buildRoom = EvilInputManager.instance.Get<BuildRoomMode>();
			ClickRingMenu<BuildRoomItemClient>(tile);
			buildRoom.OnAreaPicked(new List<Tile> { tile });
			Assert.True(RunFor(2, () => RoomClient.Get(tile) != null));
			RoomClient room = RoomClient.Get(tile);
			Assert.Same(NOMClient.Instance.GetClientGameObject(Room.Get(tile).Entity.Id), room.gameObject);

			// The removal item, a room item without a room, chosen from the root menu: the picked area loses its room.
			ClickRingMenu<BuildRoomItemClient>(new Tile(5, 3), "RemoveRoom");
			Assert.True(buildRoom.isActive && buildRoom.RoomType == null);
			buildRoom.OnAreaPicked(new List<Tile> { tile });
			Assert.True(RunFor(2, () => room == null));

			Assert.Null(Room.Get(tile));
			Assert.Null(RoomClient.Get(tile));

			// The throne room may not be removed: the removal over all its tiles leaves it and its heart.
			Entity throneRoom = World.CmpList<ThroneRoom>(OwnerEn.SinglePlayer).Single().Entity;
			List<Tile> throneTiles = throneRoom.Area.Tiles.ToList();
			RoomClient throneRoomClient = RoomClient.Get(throneTiles[0]);
			Entity heart = DungeonHeart.GetInstance(OwnerEn.SinglePlayer).Entity;
			buildRoom.OnAreaPicked(throneTiles);
			RunFor(2, () => !throneRoom.IsValid() || throneRoom.Area.Count < throneTiles.Count);

			Assert.True(throneRoom.IsValid() && heart.IsValid());
			Assert.Equal(throneTiles.Count, throneRoom.Area.Count);
			Assert.True(throneRoomClient != null && NOMClient.Instance.HasNetworkObject(heart.Id));
			Assert.Equal(throneTiles.Count, throneRoomClient.TileCount);
		}

		[Fact]
		public void OnTinyTheHeartsClientObjectStandsWhereTheServerHasTheHeart()
		{
			StartTinyFromTheMenu();
			Entity heart = DungeonHeart.GetInstance(OwnerEn.SinglePlayer).Entity;

			Assert.Equal(heart.Location.Position, NOMClient.Instance.GetClientGameObject(heart.Id).transform.position.ToPos());
		}

		[Fact]
		public void TheHandSlapsAUnitAndItLosesHealthOnTheServer()
		{
			StartTinyFromTheMenu();
			Combat worker = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single().Entity.Combat;
			float health = worker.Health;

			GameObject unit = NOMClient.Instance.GetClientGameObject(worker.Entity.Id);
			Slap(unit);
			for (int frame = 0; frame < 20 && worker.Health == health; frame++)
				Engine.RunFrame();

			Assert.True(worker.Health < health);
			// The client gets the slap's end, which its unit controllers read for the slap.
			Assert.True(RunFor(2, () => NOMClient.Instance.GetValue<float>(unit, Synch.GettingSlapped.slappedUntil) > 0));
		}

		[Fact]
		public void TheRtsInputModesDragBoxSelectsAUnit()
		{
			StartTinyFromTheMenu();
			GameObject unit = NOMClient.Instance.GetClientGameObject(World.CmpList<FightActivity>(OwnerEn.SinglePlayer).First().Entity.Id);

			// A drag with the left button from below and left of the unit to above and right of it, in the view.
			Vector2 at = GodsCamera.mainCamera.WorldToViewportPoint(unit.transform.position);
			RTSInputMode rts = EvilInputManager.instance.Get<RTSInputMode>();
			rts.MouseButtonDown(new MouseEventArgs(at - new Vector2(0.1f, 0.1f), Vector2.zero, MouseButton.Left));
			rts.MouseMove(new MouseEventArgs(at + new Vector2(0.1f, 0.1f), Vector2.zero, MouseButton.Left));
			rts.MouseButtonUp(new MouseEventArgs(at + new Vector2(0.1f, 0.1f), Vector2.zero, MouseButton.Left));

			Assert.Contains(unit.GetComponent<Selectable>(), RTSControl.Instance.Selection);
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
			MasterServerTests.PlayQuickMatch((run, joiner) =>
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
			MasterServerTests.PlayQuickMatch((run, joiner) =>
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
		public void OnMulti201APlayerBuildsARoomOnItsOwnDugTiles()
		{
			MasterServerTests.PlayQuickMatch((run, joiner) =>
			{
				// Each player has its worker; the host's room, chosen from the root menu, on its dug tile away from its throne
				// room.
				Assert.Equal(new[] { OwnerEn.SinglePlayer, OwnerEn.Player2 }, World.CmpList<WorkerBrain>().Select(w => w.Entity.Owner).OrderBy(o => o).ToArray());
				Tile dug = new Tile(6, 2);
				ClickRingMenu<BuildRoomItemClient>(dug);
				EvilInputManager.instance.Get<BuildRoomMode>().OnAreaPicked(new List<Tile> { dug });

				Assert.True(run(() => Room.Get(dug) != null));
			});
		}

		[Fact]
		public void TheRootMenuPlacesAGimmickMarksAFillAndRecruitsAPaidMonsterAndTheHotkeyLaughs()
		{
			PlayerStatsClient stats = StartTinyFromTheMenu();

			// A gimmick: chosen from the menu, its preview over a dug tile (where the mouse puts it), placed by a click.
			ClickRingMenu<BuildGimmickItemClient>(new Tile(2, 5));
			BuildGimmickInputMode gimmickMode = EvilInputManager.instance.Get<BuildGimmickInputMode>();
			Assert.True(gimmickMode.isActive);
			GameObject preview = (GameObject)typeof(BuildGimmickInputMode).GetField("gimmick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gimmickMode);
			// Off the terrain, where no tile field is, the click is refused and the mode stays on.
			preview.transform.position = new Vector3(-30f, 0, -30f);
			gimmickMode.MouseButtonDown(new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Left));
			Assert.True(gimmickMode.isActive);
			preview.transform.position = new Vector3(7.5f, 0, 16.5f);
			gimmickMode.MouseButtonDown(new MouseEventArgs(Vector2.zero, Vector2.zero, MouseButton.Left));
			for (int frame = 0; frame < 20 && !World.CmpList<Gimmick>(OwnerEn.SinglePlayer).Any(g => NOMClient.Instance.HasNetworkObject(g.Entity.Id)); frame++)
				Engine.RunFrame();
			Gimmick gimmick = World.CmpList<Gimmick>(OwnerEn.SinglePlayer).Single();
			Assert.Equal(new Tile(2, 5), gimmick.Entity.Location.Position.ToTile());
			Assert.NotNull(NOMClient.Instance.GetClientGameObject(gimmick.Entity.Id).GetComponent<GimmickClient>());

			// Fill: chosen from the menu, then the picked dug tile is marked on the server.
			Tile dug = new Tile(7, 7);
			ClickRingMenu<FillRoomItemClient>(dug);
			FillTileInputMode fill = EvilInputManager.instance.Get<FillTileInputMode>();
			Assert.True(fill.isActive);
			fill.OnAreaPicked(new List<Tile> { dug });
			for (int frame = 0; frame < 20 && !ManagerBehaviour<DigManagerClient>.Instance.IsMarkedForFilling(dug); frame++)
				Engine.RunFrame();
			Assert.Contains(dug, FillManager.GetInstance(OwnerEn.SinglePlayer).GetPossibleJobs());
			Assert.True(ManagerBehaviour<DigManagerClient>.Instance.IsMarkedForFilling(dug));

			// Recruiting: the spawner's monster type the item names is spawned with its client object and paid.
			float gold = stats.Gold;
			List<Entity> monsters = World.CmpList<FightActivity>(OwnerEn.SinglePlayer).Select(f => f.Entity).ToList();
			ClickRingMenu<SpawnItemClient>(dug);
			Entity recruit = null;
			for (int frame = 0; frame < 20 && (recruit == null || !NOMClient.Instance.HasNetworkObject(recruit.Id) || stats.Gold == gold); frame++)
			{
				Engine.RunFrame();
				recruit = World.CmpList<FightActivity>(OwnerEn.SinglePlayer).Select(f => f.Entity).FirstOrDefault(e => !monsters.Contains(e));
			}
			Assert.NotNull(recruit);
			Assert.NotNull(NOMClient.Instance.GetClientGameObject(recruit.Id).GetComponent<UnitClient>());
			Assert.Equal(gold - recruit.Cmp<HiringInfo>().HiringCost, stats.Gold);

			// The laughter: the key the shipped binding gives the global hotkey item's hotkey id, pressed as the input
			// manager hands a key to its modes; the client receives the laugh.
			Template laughter = EvilInputManager.instance.Get<HotkeyInputMode>().globalHotkeys.Single(t => t.name == "EvilLaughterKey");
			KeyCode key = HotkeyManager.instance.GetHotkeyMapping(laughter.Cmp<RMenuHotkey>().GetValue<string>("HotkeyId"));
			Assert.NotEqual(KeyCode.None, key);
			bool laughed = false;
			Application.LogCallback received = (message, stack, type) => laughed |= message.Contains("Recv EvilLaughterManager.Laugh");
			Application.logMessageReceived += received;
			EvilSettings.LogLevel = LogLevelEn.Debug;
			Config.LogLevelRpc = 2;
			try
			{
				typeof(EvilInputManager).GetMethod("SendKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(EvilInputManager.instance, new object[] { key });
				for (int frame = 0; frame < 20 && !laughed; frame++)
					Engine.RunFrame();
			}
			finally
			{
				Application.logMessageReceived -= received;
				EvilSettings.LogLevel = LogLevelEn.Warn1;
				Config.LogLevelRpc = 0;
			}
			Assert.True(laughed);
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
		public void BenchmarkRestartedMidRunStartsOverAndQuits()
		{
			Engine.FixedFrameTime = 0.1f;
			Start("-benchmark", "-quit", "-scene", "tiny");
			FieldInfo runner = typeof(Benchmarker).GetField("coroutine", BindingFlags.NonPublic | BindingFlags.Instance);
			for (int frame = 0; frame < 3000 && (Benchmarker.Instance == null || runner.GetValue(Benchmarker.Instance) == null); frame++)
				Engine.RunFrame();

			Benchmarker.Instance.ProcessCommand(Benchmarker.Command.restart);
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
			DigMarksItsTile(new Tile(6, 3));
		}

		// The dig input marks the wall tile on the server, and the client draws its mark.
		static void DigMarksItsTile(Tile wall)
		{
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
		public void ASlappedUnitsBuffShowsInItsBuffManagerClientWithItsValuesAndTheLoadLogsNoEmptyAssert()
		{
			List<string> asserts = new List<string>();
			Application.LogCallback log = (message, trace, type) => { if (message.Trim() == "ASSERT:") asserts.Add(message); };
			Application.logMessageReceived += log;
			try
			{
				StartTiny();
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Empty(asserts);

			// The slap's buff on the unit; the unit's BuffManagerClient binds its Buffs by name ([SynchFrom] without an id).
			Entity unit = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single().Entity;
			GameObject unitObject = NOMClient.Instance.GetClientGameObject(unit.Id);
			Slap(unitObject);
			Func<GameObject[]> clientBuffs = () =>
			{
				Component buffs = unitObject.GetComponents<Component>().SingleOrDefault(c => c.GetType().Name == "BuffManagerClient");
				return buffs == null ? null : (GameObject[])buffs.GetType().GetField("Buffs").GetValue(buffs);
			};
			BuffClient buffClient = null;
			RunFor(5, () => (buffClient = clientBuffs()?.FirstOrDefault()?.GetComponent<BuffClient>()) != null && buffClient.HasLocaName);

			Assert.NotNull(buffClient);
			Buff buff = unit.Cmp<BuffManager>().CurrentAppliedBuffs.Single();
			Assert.Equal(new[] { NOMClient.Instance.GetClientGameObject(buff.Entity.Id) }, clientBuffs());
			Assert.Equal(BuffType.Generic, buff.BuffType);
			Assert.Equal(buff.BuffType, buffClient.BuffType);
			Assert.True(buffClient.HasLocaName);
			Assert.Equal(buff.Entity.Cmp<LocaName>().Title, buffClient.Title);
		}

		[Fact]
		public void AUnitTheThroneRoomSpawnsGetsItsClientObjectAndTheHandPicksItUpAndDropsItTwice()
		{
			StartTiny();

			// A worker the throne room spawns gets its client object; the hand picks it up as the unit list does and drops
			// it on a dug tile, twice.
			Entity shipped = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single().Entity;
			ThroneRoom.GetInstance(OwnerEn.SinglePlayer).Spawn(0);
			Entity unit = World.CmpList<WorkerBrain>(OwnerEn.SinglePlayer).Single(w => w.Entity != shipped).Entity;
			for (int frame = 0; frame < 20 && NOMClient.Instance.GetClientGameObject(unit.Id) == null; frame++)
				Engine.RunFrame();
			GameObject unitObject = NOMClient.Instance.GetClientGameObject(unit.Id);
			Assert.NotNull(unitObject);
			for (int drop = 0; drop < 2; drop++)
			{
				Assert.True(EvilHand.MyHand.TryPickup(unitObject, false), "pickup " + drop);
				for (int frame = 0; frame < 50 && !(unit.Cmp<EvilHandPickup>().Carried && EvilHand.MyHand.IsCarryingSomething()); frame++)
					Engine.RunFrame();
				Assert.True(unit.Cmp<EvilHandPickup>().Carried && EvilHand.MyHand.IsCarryingSomething(), "carried " + drop);

				// The drop EvilHand.TryDrop asks the server for over walkable ground (the physics stand-in's rays hit nothing).
				RServerEvilHand.TryDrop(EvilHand.MyHand, unitObject.GetComponent<EvilHandPickupClient>(), new Tile(7, 7).Center);
				for (int frame = 0; frame < 50 && (unit.Cmp<EvilHandPickup>().Carried || EvilHand.MyHand.IsCarryingSomething()); frame++)
					Engine.RunFrame();
				Assert.False(unit.Cmp<EvilHandPickup>().Carried, "server " + drop);
				Assert.False(EvilHand.MyHand.IsCarryingSomething(), "client " + drop);
			}
			DigMarksItsTile(new Tile(6, 3));
		}

		[Fact]
		public void TheRootMenusUpgradeRaisesTheThroneRoomsTier()
		{
			PlayerStatsClient stats = StartTinyFromTheMenu();
			ThroneRoom throneRoom = ThroneRoom.GetInstance(OwnerEn.SinglePlayer);
			Assert.Equal(1, throneRoom.Tier);

			ClickRingMenu<TierUpgradeItemClient>(new Tile(5, 3));
			for (int frame = 0; frame < 20 && stats.Tier < 2; frame++)
				Engine.RunFrame();

			Assert.Equal(2, throneRoom.Tier);
			Assert.Equal(2, stats.Tier);
		}

		[Fact]
		public void ResearchStartsAtTheDeskOfAResearchRoomAndCompletesWhenAMonsterWorksIt()
		{
			StartTinyFromTheMenu();
			Tile tile = new Tile(6, 2);
			RoomWithWorkstationsClient room = BuildRoomWithGimmick(tile, "BuildResearchRoom");
			ResearchStation station = World.CmpList<ResearchStation>(OwnerEn.SinglePlayer).Single();
			ProducedResearchItem research = World.CmpList<ProducedResearchItem>(OwnerEn.SinglePlayer).Single();

			// The desk selected (as the room's workstation panel selects it), the research starts there; cancelled, the
			// desk is free again, and the research starts anew.
			ProducedResearchItemClient researchClient = room.GetRingMenu().OfType<ProducedResearchItemClient>().Single();
			Action startResearch = () =>
			{
				room.SetSelectedWorkstation(room.Workstations[0]);
				RunFor(2, () => researchClient.GetState(room) == RingMenuItemState.Normal);
				ClickRingMenu<ProducedResearchItemClient>(tile);
				RunFor(2, () => station.CurrentlyResearching != null && researchClient.InResearch);
				Assert.Same(research, station.CurrentlyResearching);
			};
			startResearch();
			ClickRingMenu<CancelResearchItemClient>(tile);
			RunFor(2, () => station.CurrentlyResearching == null && !researchClient.InResearch);
			Assert.False(research.InResearch);
			startResearch();

			// A monster the hand picks up and puts down goes to work at the desk; the research completes.
			Entity monster = World.CmpList<MonsterWorkshop>(OwnerEn.SinglePlayer).First().Entity;
			GameObject monsterObject = NOMClient.Instance.GetClientGameObject(monster.Id);
			PutDown(monsterObject, tile.Center);
			RunFor(10, () => researchClient.IsResearched);

			Assert.True(research.IsResearched);
			Assert.Null(station.CurrentlyResearching);
		}

		[Fact]
		public void AMonsterPutDownAtATrainingRoomsInstructorTrainsTheOptionChosenFromTheRoomsMenu()
		{
			StartTinyFromTheMenu();
			Tile tile = new Tile(6, 2);
			RoomWithWorkstationsClient room = BuildRoomWithGimmick(tile, "BuildTrainingRoom");
			MonsterInstructor instructor = World.CmpList<MonsterInstructor>(OwnerEn.SinglePlayer).Single();

			// The hand puts a monster down at the instructor: it becomes the trainee, with its default option.
			MonsterTraining monster = World.CmpList<MonsterTraining>(OwnerEn.SinglePlayer).First();
			GameObject monsterObject = NOMClient.Instance.GetClientGameObject(monster.Entity.Id);
			PutDown(monsterObject, tile.Center);
			MonsterTrainingClient trainee = monsterObject.GetComponent<MonsterTrainingClient>();
			RunFor(3, () => trainee.CurrentTraining != null);
			Assert.Same(monster, instructor.Trainee);
			Assert.Equal("Monster", monster.CurrentTraining.Template.Name);

			// The instructor selected, the room's menu shows the trainee's options; the other one is chosen.
			room.SetSelectedWorkstation(room.Workstations[0]);
			RunFor(2, () => room.GetRingMenu().OfType<MonsterTrainingItemClient>().Count() == 2);
			ClickRingMenu<MonsterTrainingItemClient>(tile, "TrainBrute");
			RunFor(2, () => trainee.CurrentTraining.Template.name == "Brute");

			Assert.Equal("Brute", monster.CurrentTraining.Template.Name);

			// Trained at the instructor for the option's time, the monster becomes a brute, on the server and the client.
			Entity brute = null;
			Assert.True(RunFor(15, () => (brute = World.CmpList<MonsterTraining>(OwnerEn.SinglePlayer).Select(m => m.Entity)
				.FirstOrDefault(e => e.Template.Name == "Brute")) != null && NOMClient.Instance.HasNetworkObject(brute.Id)));
			Assert.False(monster.IsValid());
			Assert.True(monsterObject == null);
			Assert.Equal("Brute", EntityReference.GetTemplate(NOMClient.Instance.GetClientGameObject(brute.Id).transform).name);
			// The brute bites, on the server and in its client object's skills.
			Assert.Equal("Bite", brute.Cmp<SkillMaster>().Skills.Single().Entity.Template.Name);
			SkillMasterClient skills = NOMClient.Instance.GetClientGameObject(brute.Id).GetComponent<SkillMasterClient>();
			Assert.True(RunFor(2, () => skills.Skills.Length == 1 && skills.Skills[0] != null));
		}

		// Runs frames until done or until the wall clock passes the seconds: the server's game time follows it.
		static bool RunFor(double seconds, Func<bool> done)
		{
			System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
			while (!done() && watch.Elapsed.TotalSeconds < seconds)
			{
				Engine.RunFrame();
				System.Threading.Thread.Sleep(1);
			}
			return done();
		}

		[Fact]
		public void OnTinyAMonsterFightsTheEnemyOnceTheWayToItIsDug()
		{
			StartTinyFromTheMenu();
			Combat enemy = World.CmpList<Combat>(OwnerEn.AIPlayer5).Single();
			List<FightActivity> monsters = World.CmpList<FightActivity>(OwnerEn.SinglePlayer).ToList();
			Tile enemyTile = enemy.Entity.Location.Position.ToTile();
			Assert.False(TileExtensionsServer.GetTileField(enemyTile).GetDiscovered(enemyTile));

			// The dig input marks the way from the dug area to the enemy's walled-in tile; the worker digs it.
			List<Tile> way = new List<Tile> { new Tile(5, 6), new Tile(5, 7), new Tile(6, 7) };
			DigTileInputMode dig = EvilInputManager.instance.Get<DigTileInputMode>();
			typeof(TileRangeSelectionInputMode).GetField("start", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dig, way[0]);
			dig.OnAreaPicked(way);
			Assert.True(RunFor(60, () => way.All(t => TileExtensionsServer.IsDigged(t))), "dug: " + string.Join(", ", way.Where(t => TileExtensionsServer.IsDigged(t))));

			// The monsters goof around the dungeon, often farther from the enemy than their aggro radius: the hand puts one
			// down on the dug way, by the enemy. They fight both ways, and the client takes each hit without an exception.
			GameObject monsterObject = NOMClient.Instance.GetClientGameObject(monsters[0].Entity.Id);
			string exceptions = "";
			Application.LogCallback log = (message, trace, type) => { if (type == LogType.Exception) exceptions += message + "\n" + trace; };
			Application.logMessageReceived += log;
			try
			{
				PutDown(monsterObject, way[2].Center);
				Assert.True(RunFor(20, () => enemy.Health < enemy.MaxHealth && monsters[0].Entity.Combat.Health < monsters[0].Entity.Combat.MaxHealth));
			}
			finally
			{
				Application.logMessageReceived -= log;
			}

			Assert.Contains(monsters, m => m.Target == enemy);
			Assert.Equal("", exceptions);
		}

		[Fact]
		public void ADestroyedHeartEndsTheSinglePlayerGameAsLost()
		{
			StartTinyFromTheMenu();
			GameOverManagerUI gameOver = ManagerBehaviour<GameOverManagerUI>.GetInstance(OwnerClient.Myself);

			DungeonHeart.GetInstance(OwnerEn.SinglePlayer).Entity.Combat.Kill();
			Assert.True(RunFor(10, () => gameOver.HasLost));

			Assert.True(GameOverManager.GetInstance(OwnerEn.SinglePlayer).HasLost);
			Assert.False(PlayerStats.GetInstance(OwnerEn.SinglePlayer).Alive);
			Assert.False(gameOver.HasWon);
		}

		[Fact]
		public void OnMulti201APlayerReachingTheVictoryPointsWins()
		{
			MasterServerTests.PlayQuickMatch((run, joiner) =>
			{
				// The host's worker, at work and at its lord's side in its home region, stays within the neutral flag pole's
				// capture radius (the map's, over the region's dug area) and takes the pole's sector; the pole's victory points
				// (50 a second) go to the host.
				FlagPole pole = World.CmpList<FlagPole>().Single();
				GameOverManagerUI gameOver = ManagerBehaviour<GameOverManagerUI>.GetInstance(OwnerClient.Myself);
				Assert.True(Enumerable.Range(0, 8).Any(tenSeconds => run(() => gameOver.HasWon)));

				Assert.Equal(OwnerEn.SinglePlayer, pole.Sector.Owner);
				Assert.True(PlayerStats.GetInstance(OwnerEn.SinglePlayer).VicotryPoints >= NetworkServer.Instance.CurrentGameSettings.VictoryPoints);
				Assert.True(GameOverManager.GetInstance(OwnerEn.SinglePlayer).HasWon);
				Assert.True(GameOverManager.GetInstance(OwnerEn.Player2).HasLost);
			});
		}
	}
}
