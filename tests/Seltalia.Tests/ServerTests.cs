/*
 * Each test gets a fresh instance, which boots a world entity and one dungeon region through
 * TestServer in its constructor and shuts it down in Dispose. The tests then step the server loop
 * with Tick to check a sensor, wall digging by damage, and a save-and-load round trip, which shuts
 * the world down and boots it again from its own savegame.
 */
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
		private readonly TestServer test = new TestServer();

		public ServerTests()
		{
			Boot(null);
		}

		private void Boot(string savegame)
		{
			test.Boot(new[] { TestServer.WorldTemplate(), TestServer.DungeonTemplate() }, null, savegame);
		}

		public void Dispose()
		{
			test.Dispose();
		}

		private static void Tick()
		{
			TestServer.Tick();
		}

		private static Entity Create(Pos position, params Type[] components)
		{
			// The first type is passed apart from the rest, so components must hold at least one
			// type.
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

			// The sensor's inside list is read only after a tick. At (20,20) the unit is far
			// outside the radius of 2 around (6,6); at (7,6) it is 1 away, so it is inside.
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

			// Half of WallHealth leaves the tile undug; the next hit of the full WallHealth digs
			// it.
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
			// The ids are sorted so the comparison after loading does not depend on the order of
			// World.All.
			int[] ids = World.All.Select(e => e.Id).OrderBy(id => id).ToArray();

			test.Logic.DoSaveGame("servertest", new SavedClientData());
			test.Logic.PerformSave();
			// Single() fails unless the save wrote exactly one file with this prefix; Boot takes
			// its name without the extension.
			string save = Path.GetFileNameWithoutExtension(Directory.GetFiles(Utils.GetSavegamePath(), "servertest*").Single());
			test.Shutdown();
			Boot(save);

			Assert.Equal(ServerState.WaitForClients, test.Server.ServerState);
			Assert.Equal(ids, World.All.Select(e => e.Id).OrderBy(id => id).ToArray());
			Assert.Equal(new Pos(7, 6), World.Get(unit.Id).Location.Position);
			Assert.True(new Tile(3, 3).IsDigged());
		}
	}
}
