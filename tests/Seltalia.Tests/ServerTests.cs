using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// Each test boots a small server world from template blocks the way GameLogicServer.BootServer
	/// does (world entity and one 8x8 dungeon region) and steps ServerMainLoop.
	/// </summary>
	public class ServerTests : IDisposable
	{
		private readonly string workDir;
		private readonly string oldDir = Environment.CurrentDirectory;
		private NetworkServer server;
		private GameLogicServer logic;

		public ServerTests()
		{
			// The server reads its scene list from Assets\Resources of the working directory; saves
			// go to the game's data folder, pointed at the same fresh folder.
			workDir = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(workDir, "Assets\\Resources"));
			Environment.CurrentDirectory = workDir;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", workDir);
			Boot(null);
		}

		private void Boot(string savegame)
		{
			server = new NetworkServer(false, false, true);
			server.ServerState = ServerState.BootingStarted;
			logic = new GameLogicServer();
			Block world = Block.Empty.Named("World")
				.Add("WorldImpl", Block.Empty).Add("ServerMainLoop", Block.Empty).Add("ServerUpdater", Block.Empty)
				.Add("EventManagerServer", Block.Empty).Add("Constants", Block.Empty);
			Block region = Block.Empty.Named("Dungeon")
				.Add("Owner", "SinglePlayer")
				.Add("Region", Block.Empty
					.Add("Position", Factory<Tile>.Instance.SerializeBlock(new Tile(0, 0), default(Tile), false, null))
					.Add("Size", Factory<Tile>.Instance.SerializeBlock(new Tile(8, 8), default(Tile), false, null)))
				.Add("TileManager", Block.Empty).Add("PhxWorld", Block.Empty);
			logic.BootServer(new BootServerParameter {
				worldTemplateName = "World",
				serverTemplateNames = new List<Pair<int, string>> { Pair.Create(1, "World"), Pair.Create(2, "Dungeon") },
				allTemplateBlocks = new List<Block> { world, region },
				allAnimationAssignments = new List<ServerAnimationAssignment>(),
				loadedLevelName = "test",
				savefilename = savegame,
				audioLanguage = "en",
			});
		}

		private void Shutdown()
		{
			logic.ShutdownServer();
			logic.Dispose();
			server.Dispose();
		}

		public void Dispose()
		{
			Shutdown();
			Environment.CurrentDirectory = oldDir;
			Directory.Delete(workDir, true);
		}

		private static void Tick()
		{
			World.Cmp<ServerMainLoop>().Tick(GameLogicServer.ServerFrameDt);
		}

		private static Entity Create(Pos position, params Type[] components)
		{
			Entity e = World.BeginCreate(components[0], components.Skip(1).ToArray());
			e.Location.Position = position;
			World.EndCreate(e);
			return e;
		}

		[Fact]
		public void StimulusEntersAndLeavesASensor()
		{
			Entity tower = World.BeginCreate(typeof(PhxSensorComponent), typeof(Location));
			tower.Location.Position = new Pos(6, 6);
			tower.Cmp<PhxSensorComponent>().Sensor = new PhxCircleSensor(2f);
			World.EndCreate(tower);
			Entity unit = Create(new Pos(20, 20), typeof(PhxStimulus), typeof(Location));
			PhxSensor sensor = tower.Cmp<PhxSensorComponent>().Sensor;

			Tick();
			Assert.DoesNotContain(unit.Stimulus, sensor.CurrentlyInside);

			unit.Location.Position = new Pos(7, 6);
			Tick();
			Assert.Contains(unit.Stimulus, sensor.CurrentlyInside);

			unit.Location.Position = new Pos(20, 20);
			Tick();
			Assert.DoesNotContain(unit.Stimulus, sensor.CurrentlyInside);
		}

		[Fact]
		public void DamagedWallIsDugOnceItsHealthIsGone()
		{
			TileManager tiles = Region.GetRegion(new Tile(3, 3)).TileManager;
			var tile = new Tile(3, 3);
			Assert.False(tiles.TileField.IsDigged(tile));

			tiles.DamageTile(null, tile, Constants.Instance.WallHealth / 2);
			Assert.False(tiles.TileField.IsDigged(tile));

			tiles.DamageTile(null, tile, Constants.Instance.WallHealth);
			Assert.True(tiles.TileField.IsDigged(tile));
		}
	

		[Fact]
		public void SavedWorldLoadsBackWithTheSameEntities()
		{
			Entity unit = Create(new Pos(7, 6), typeof(PhxStimulus), typeof(Location));
			Region.GetRegion(new Tile(3, 3)).TileManager.DestroyTileAndCreateLoot(null, new Tile(3, 3));
			int[] ids = World.All.Select(e => e.Id).OrderBy(id => id).ToArray();

			logic.DoSaveGame("servertest", new SavedClientData());
			logic.PerformSave();
			string save = Path.GetFileNameWithoutExtension(Directory.GetFiles(Utils.GetSavegamePath(), "servertest*").Single());
			Shutdown();
			Boot(save);

			Assert.Equal(ServerState.WaitForClients, server.ServerState);
			Assert.Equal(ids, World.All.Select(e => e.Id).OrderBy(id => id).ToArray());
			Assert.Equal(new Pos(7, 6), World.Get(unit.Id).Location.Position);
			Assert.True(new Tile(3, 3).IsDigged());
		}
	}
}
