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
	/// Game rules of the server (payments, buffs), each in a small world booted from template blocks
	/// the way GameLogicServer.BootServer does.
	/// </summary>
	public class ServerRulesTests : IDisposable
	{
		private readonly string workDir;
		private readonly string oldDir = Environment.CurrentDirectory;
		private readonly NetworkServer server;
		private readonly GameLogicServer logic;

		public ServerRulesTests()
		{
			workDir = Path.Combine(Path.GetTempPath(), "server-rules-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(workDir, "Assets\\Resources"));
			Environment.CurrentDirectory = workDir;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", workDir);
			server = new NetworkServer(false, false, true);
			server.ServerState = ServerState.BootingStarted;
			logic = new GameLogicServer();
			Block world = Block.Empty.Named("World")
				.Add("WorldImpl", Block.Empty).Add("ServerMainLoop", Block.Empty).Add("ServerUpdater", Block.Empty)
				.Add("EventManagerServer", Block.Empty).Add("Constants", Block.Empty).Add("PlayerEntityManager", Block.Empty);
			Block region = Block.Empty.Named("Dungeon")
				.Add("Owner", "SinglePlayer")
				.Add("Region", Block.Empty
					.Add("Position", Factory<Tile>.Instance.SerializeBlock(new Tile(0, 0), default(Tile), false, null))
					.Add("Size", Factory<Tile>.Instance.SerializeBlock(new Tile(8, 8), default(Tile), false, null)))
				.Add("TileManager", Block.Empty).Add("PhxWorld", Block.Empty);
			Block player = Block.Empty.Named("Player")
				.Add("Owner", "SinglePlayer")
				.Add("PlayerStats", Block.Empty)
				.Add("TreasureManager", Block.Empty.Add("StartingGold", "0").Add("PileTemplate1x1", "GoldPile"));
			Block pile = Block.Empty.Named("GoldPile").Add("Location", Block.Empty).Add("CurrencyPile", Block.Empty);
			// A buff that raises the gold per tile of its target by 50 for one second.
			var part = new Buff.PartData {
				Component = typeof(TreasureManager),
				Property = typeof(TreasureManager).GetProperty("GoldPerTile"),
				Manipulator = BuffManipulator.Add,
				Type = TypeUtils.GetStorage(typeof(Buff.PartFloat)),
				value = "50",
			};
			Block buff = Block.Empty.Named("GoldBuff")
				.Add("Buff", Block.Empty
					.Add("Duration", "1")
					.Add("PartsData", Factory<Buff.PartData[]>.Instance.SerializeBlock(new[] { part }, null, false, null)));
			logic.BootServer(new BootServerParameter {
				worldTemplateName = "World",
				serverTemplateNames = new List<Pair<int, string>> { Pair.Create(1, "World"), Pair.Create(2, "Dungeon"), Pair.Create(3, "Player") },
				allTemplateBlocks = new List<Block> { world, region, buff, player, pile },
				allAnimationAssignments = new List<ServerAnimationAssignment>(),
				loadedLevelName = "test",
				audioLanguage = "en",
			});
		}

		public void Dispose()
		{
			logic.ShutdownServer();
			logic.Dispose();
			server.Dispose();
			Environment.CurrentDirectory = oldDir;
			Directory.Delete(workDir, true);
		}

		private static void Tick()
		{
			World.Cmp<ServerMainLoop>().Tick(GameLogicServer.ServerFrameDt);
		}

		[Fact]
		public void PaymentFailsWhenThePileIsShort()
		{
			TreasureManager treasure = TreasureManager.GetInstance(OwnerEn.SinglePlayer);
			Entity vault = World.BeginCreate(typeof(Room), typeof(Treasury), typeof(TileArea), typeof(Location));
			vault.Owner = OwnerEn.SinglePlayer;
			vault.Area.AddTile(new Tile(2, 2));
			vault.Area.AddTile(new Tile(3, 2));
			World.EndCreate(vault);
			treasure.AddToRoomOrCreateLoot(150f, new Tile(2, 2).Center);
			Assert.Equal(150f, treasure.Current);

			Assert.False(treasure.TryPay(200f));
			Assert.Equal(150f, treasure.Current);

			Assert.True(treasure.TryPay(120f));
			Assert.Equal(30f, treasure.Current);
		}

		[Fact]
		public void BuffChangesAStatUntilItsTimeIsOver()
		{
			Entity player = World.BeginCreate(typeof(TreasureManager));
			World.EndCreate(player);
			TreasureManager treasure = player.Cmp<TreasureManager>();
			float gold = treasure.GoldPerTile;

			Buff buff = Buff.Create(player, EntityTemplate.Parse("GoldBuff"), player);
			Assert.Equal(gold + 50f, treasure.GoldPerTile);

			for (int i = 0; i < 10; i++)
				Tick();
			Assert.Equal(gold + 50f, treasure.GoldPerTile);

			for (int i = 0; i < 20; i++)
				Tick();
			Assert.Equal(gold, treasure.GoldPerTile);
			Assert.False(buff.Entity.IsValid());
		}
	}
}
