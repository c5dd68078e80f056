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
		private readonly TestServer test = new TestServer();

		public ServerRulesTests()
		{
			// Owner "SinglePlayer" lets TreasureManager.GetInstance(OwnerEn.SinglePlayer) find
			// this player. StartingGold is 0, so every asserted amount comes only from the test
			// itself.
			Block player = Block.Empty.Named("Player")
				.Add("Owner", "SinglePlayer")
				.Add("PlayerStats", Block.Empty)
				.Add("TreasureManager", Block.Empty.Add("StartingGold", "0").Add("PileTemplate1x1", "GoldPile"));
			// A second owner, so a vault that does not belong to the player can exist.
			Block player2 = Block.Empty.Named("Player2")
				.Add("Owner", "Player2")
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
			// GoldBuff and GoldPile go in the second array: GoldBuff is parsed by name later and
			// GoldPile is named by PileTemplate1x1.
			test.Boot(new[] { TestServer.WorldTemplate().Add("PlayerEntityManager", Block.Empty), TestServer.DungeonTemplate(), player, player2 },
				new[] { buff, pile });
		}

		public void Dispose()
		{
			test.Dispose();
		}

		private static void Tick()
		{
			TestServer.Tick();
		}

		private static void CreateVault(OwnerEn owner, params Tile[] tiles)
		{
			Entity vault = World.BeginCreate(typeof(Room), typeof(Treasury), typeof(TileArea), typeof(Location));
			vault.Owner = owner;
			foreach (Tile tile in tiles)
				vault.Area.AddTile(tile);
			World.EndCreate(vault);
		}

		[Fact]
		public void PaymentFailsWhenThePileIsShort()
		{
			TreasureManager treasure = TreasureManager.GetInstance(OwnerEn.SinglePlayer);
			CreateVault(OwnerEn.SinglePlayer, new Tile(2, 2), new Tile(3, 2));
			treasure.AddToRoomOrCreateLoot(150f, new Tile(2, 2).Center);
			Assert.Equal(150f, treasure.Current);

			// 200 exceeds the 150 stored, so payment is refused and nothing is taken. The later
			// 120 succeeds and leaves 30.
			Assert.False(treasure.TryPay(200f));
			Assert.Equal(150f, treasure.Current);

			Assert.True(treasure.TryPay(120f));
			Assert.Equal(30f, treasure.Current);
		}

		[Fact]
		public void GoldForAllStoragesGoesOnlyIntoTheOwnersVaults()
		{
			TreasureManager treasure = TreasureManager.GetInstance(OwnerEn.SinglePlayer);
			CreateVault(OwnerEn.Player2, new Tile(5, 5));
			CreateVault(OwnerEn.SinglePlayer, new Tile(2, 2));

			// One vault tile takes at most GoldPerTile. The extra 50 must not reach Player2's
			// vault at (5,5).
			treasure.AddOrCreateLootGlobal(treasure.GoldPerTile + 50f);

			Assert.Equal(treasure.GoldPerTile, treasure.Get(new Tile(2, 2)));
			Assert.Equal(0f, treasure.Get(new Tile(5, 5)));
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

			// Ten ticks fall short of the one-second Duration, so the +50 still holds. Thirty in
			// total exceed it.
			for (int i = 0; i < 10; i++)
				Tick();
			Assert.Equal(gold + 50f, treasure.GoldPerTile);

			for (int i = 0; i < 20; i++)
				Tick();
			Assert.Equal(gold, treasure.GoldPerTile);
			// Expiry both restores the stat and destroys the buff's entity.
			Assert.False(buff.Entity.IsValid());
		}
	}
}
