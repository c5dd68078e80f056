/*
 * Checks server game rules in a world booted once per test instance. The constructor writes two
 * player blocks, a gold pile template and two buff templates (built in code from one Buff.PartData
 * that targets TreasureManager.GoldPerTile), then boots them along with the text templates. Tests
 * build vaults and units, change gold, skills, sectors or buffs, step frames with Tick, and then
 * check gold, stats, skill stages or placements. CreateVault builds a treasury room straight from
 * component types, and FindSkill picks a skill by its template name.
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
	/// Game rules of the server (payments, buffs, skills, rewards, placing, workers), each in a small world booted
	/// from template blocks the way GameLogicServer.BootServer does.
	/// </summary>
	public class ServerRulesTests : IDisposable
	{
		/// <summary>The templates as a map file writes them.</summary>
		private const string Templates = @"
Bench
{
	GimmickDimensionRequirement
	{
		X = 2
		Y = 1
	}
}
Flag
{
	Location = {}
	VictoryReward
	{
		SecondsBetweenRewards = 0
	}
}
Curse
{
	Skill = {}
	SkillCasterOnly = {}
	SkillIncreaseReceivedDamageFromUnitsWithUnitType
	{
		UnitType = Orc
		FactorToReceivedDamage = 2
	}
	SkillTimingConstantTime
	{
		EffectTime = 100
	}
}
Gaze
{
	Skill = {}
	SkillTargetAnyUnit = {}
	SkillTimingConstantTime
	{
		CastingTime = 100
	}
}
Caster
{
	Child = Curse
	Child = Gaze
	Location = {}
	PhxStimulus = {}
	Combat = {}
	SkillMaster = {}
	Brain = {}
}
Orc
{
	Location = {}
	PhxStimulus = {}
	Combat = {}
	UnitType
	{
		Types
		{
			Item = Orc
		}
	}
}
Imp
{
	Location = {}
	PhxStimulus = {}
	Combat = {}
}
Throne
{
	Child = Throne.DungeonHeart
	Child = Throne.TheLord
	Location = {}
	TileArea = {}
	Room = {}
	ThroneRoom
	{
		DismissHole
		{
			Radius = 2
		}
		RoyalTreasuryPosition
		{
			Item = 3 3
		}
	}
}
Throne.DungeonHeart
{
	Location = {}
	Combat = {}
	DungeonHeart = {}
}
Throne.TheLord
{
	Location = {}
}
Worker
{
	Location = {}
	PhxStimulus = {}
	Combat = {}
	Mover = {}
	Brain = {}
	WorkerBrain = {}
	HordeCommonBrainData = {}
	GetBeaten = {}
}
";

		private readonly TestServer test = new TestServer();

		public ServerRulesTests()
		{
			// Starting gold is 0, so Current counts only gold a test adds; PileTemplate1x1 names
			// the GoldPile template built below.
			Block player = Block.Empty.Named("Player")
				.Add("Owner", "SinglePlayer")
				.Add("PlayerStats", Block.Empty)
				.Add("TreasureManager", Block.Empty.Add("StartingGold", "0").Add("PileTemplate1x1", "GoldPile"))
				.Add("JobManager", Block.Empty).Add("ThroneRoomSpawner", Block.Empty).Add("EvilnessManager", Block.Empty).Add("RingMenuManager", Block.Empty);
			// The second player has only stats and a treasury; tests use it as a rival vault owner
			// and as an ally.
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
			// With Duration 1 the buff was still on after 10 frames and gone after 30, as the buff
			// test checks.
			Block buff = Block.Empty.Named("GoldBuff")
				.Add("Buff", Block.Empty
					.Add("Duration", "1")
					.Add("PartsData", Factory<Buff.PartData[]>.Instance.SerializeBlock(new[] { part }, null, false, null)));
			// A buff that sets the gold per tile of its targets to 50 until it is destroyed.
			part.Manipulator = BuffManipulator.Set;
			Block setBuff = Block.Empty.Named("GoldSetBuff")
				.Add("Buff", Block.Empty.Add("PartsData", Factory<Buff.PartData[]>.Instance.SerializeBlock(new[] { part }, null, false, null)));
			// Buff, set buff and pile come before the text templates in the template array.
			test.Boot(new[] { TestServer.WorldTemplate().Add("PlayerEntityManager", Block.Empty).Add("DoorManager", Block.Empty).Add("FlowFieldManager", Block.Empty), TestServer.DungeonTemplate(), player, player2 },
				new[] { buff, setBuff, pile }.Concat(Block.Parse(Templates, true).Children).ToArray());
		}

		public void Dispose()
		{
			test.Dispose();
		}

		private static void Tick()
		{
			TestServer.Tick();
		}

		private static Entity CreateVault(OwnerEn owner, params Tile[] tiles)
		{
			// Builds a vault from component types rather than a template; its owner and tiles are
			// set before EndCreate finishes the entity.
			Entity vault = World.BeginCreate(typeof(Room), typeof(Treasury), typeof(TileArea), typeof(Location));
			vault.Owner = owner;
			foreach (Tile tile in tiles)
				vault.Area.AddTile(tile);
			World.EndCreate(vault);
			return vault;
		}

		private static Skill FindSkill(Entity master, string template)
		{
			// Single throws if the master has no skill, or more than one, from that template.
			return master.Cmp<SkillMaster>().Skills.Single(s => s.Entity.Template.Name == template);
		}

		[Fact]
		public void PaymentFailsWhenThePileIsShort()
		{
			TreasureManager treasure = TreasureManager.GetInstance(OwnerEn.SinglePlayer);
			CreateVault(OwnerEn.SinglePlayer, new Tile(2, 2), new Tile(3, 2));
			treasure.AddToRoomOrCreateLoot(150f, new Tile(2, 2).Center);
			// The 150 goes into the vault tile (2, 2), so the treasury holds all of it.
			Assert.Equal(150f, treasure.Current);

			// 200 exceeds 150, so the payment fails and takes nothing.
			Assert.False(treasure.TryPay(200f));
			Assert.Equal(150f, treasure.Current);

			// 120 fits, leaving 150 - 120 = 30.
			Assert.True(treasure.TryPay(120f));
			Assert.Equal(30f, treasure.Current);
		}

		[Fact]
		public void GoldForAllStoragesGoesOnlyIntoTheOwnersVaults()
		{
			TreasureManager treasure = TreasureManager.GetInstance(OwnerEn.SinglePlayer);
			CreateVault(OwnerEn.Player2, new Tile(5, 5));
			CreateVault(OwnerEn.SinglePlayer, new Tile(2, 2));

			// GoldPerTile + 50 is more than the owner's one-tile vault can hold; the asserts only
			// check that the owner's tile is full and that Player2's vault gets none of it.
			treasure.AddOrCreateLootGlobal(treasure.GoldPerTile + 50f);

			Assert.Equal(treasure.GoldPerTile, treasure.Get(new Tile(2, 2)));
			Assert.Equal(0f, treasure.Get(new Tile(5, 5)));
		}

		[Fact]
		public void BuffChangesAStatUntilItsTimeIsOver()
		{
			// One entity holding only a TreasureManager is both the buff's target and its source.
			Entity player = World.BeginCreate(typeof(TreasureManager));
			World.EndCreate(player);
			TreasureManager treasure = player.Cmp<TreasureManager>();
			float gold = treasure.GoldPerTile;

			Buff buff = Buff.Create(player, EntityTemplate.Parse("GoldBuff"), player);
			Assert.Equal(gold + 50f, treasure.GoldPerTile);

			for (int i = 0; i < 10; i++)
				Tick();
			// Ten frames in, the one-second buff still adds 50.
			Assert.Equal(gold + 50f, treasure.GoldPerTile);

			for (int i = 0; i < 20; i++)
				Tick();
			// After 30 frames in all the stat is back to its old value and the buff entity is
			// gone.
			Assert.Equal(gold, treasure.GoldPerTile);
			Assert.False(buff.Entity.IsValid());
		}

		[Fact]
		public void SetBuffGivesEachTargetItsOwnValueBack()
		{
			Entity first = World.BeginCreate(typeof(TreasureManager));
			World.EndCreate(first);
			Entity second = World.BeginCreate(typeof(TreasureManager));
			World.EndCreate(second);
			// A fresh TreasureManager has GoldPerTile 100, as the check after the destroy expects;
			// the second target starts at 200.
			second.Cmp<TreasureManager>().GoldPerTile = 200f;

			Buff buff = Buff.Create(first, EntityTemplate.Parse("GoldSetBuff"), first);
			buff.AddTarget(second);
			Assert.Equal(50f, first.Cmp<TreasureManager>().GoldPerTile);
			Assert.Equal(50f, second.Cmp<TreasureManager>().GoldPerTile);

			// Destroying the buff gives each target its own earlier value: first 100 to 50 and
			// back to 100, second 200 to 50 and back to 200.
			World.Destroy(buff);
			Assert.Equal(100f, first.Cmp<TreasureManager>().GoldPerTile);
			Assert.Equal(200f, second.Cmp<TreasureManager>().GoldPerTile);
		}

		[Fact]
		public void PlaceThatFitsOnlyTurnedIsPlacedTurned()
		{
			// A 2x1 bench in a room two tiles wide and three tiles deep, where it only fits turned.
			Entity room = CreateVault(OwnerEn.SinglePlayer, new Tile(2, 2), new Tile(3, 2), new Tile(2, 3), new Tile(3, 3), new Tile(2, 4), new Tile(3, 4));
			EntityTemplate bench = EntityTemplate.Parse("Bench");

			PosHead place = GimmickDimensionRequirement.FindFittingPosition(bench, room, Pos.Zero);

			EvilBounds bounds = GimmickDimensionRequirement.GetBounds(bench, place);
			// The bench is 2 by 1 in its template, but the extent found is longer along Z than
			// along X, so it was placed turned.
			Assert.Equal(new Pos(3, 6), bounds.Max - bounds.Min);
			// The box must stay inside the area the test takes for the room's six tiles.
			Assert.True(bounds.Min.X >= 6 && bounds.Min.Z >= 6 && bounds.Max.X <= 12 && bounds.Max.Z <= 15);
		}

		[Fact]
		public void VictoryPointsInTeamDominationGoToTheOwnerAndItsAllies()
		{
			// CurrentGameMode is set through reflection on NetworkShared.
			typeof(NetworkShared).GetProperty("CurrentGameMode").SetValue(test.Server, GameMode.TeamDomination);
			PlayerStats owner = PlayerStats.GetInstance(OwnerEn.SinglePlayer);
			PlayerStats ally = PlayerStats.GetInstance(OwnerEn.Player2);
			owner.Alliance = AllianceEn.Alliance1;
			ally.Alliance = AllianceEn.Alliance1;
			// The sector is owned by SinglePlayer and covers the flag's tile.
			var sector = new Sector(new Seltalia.Polygon(new List<Pos> { new Pos(0, 0), new Pos(24, 0), new Pos(24, 24), new Pos(0, 24) }), "Sector", OwnerEn.SinglePlayer, 1);
			Region.GetRegion(new Tile(3, 3)).Entity.CmpOrAdd<RegionSectors>().sectorList.Add(sector);
			// SecondsBetweenRewards 0 lets a single tick pay the reward.
			TestServer.Create("Flag", OwnerEn.SinglePlayer, new Tile(3, 3).Center);

			Tick();

			Assert.Equal(1f, owner.VicotryPoints);
			Assert.Equal(1f, ally.VicotryPoints);
		}

		[Fact]
		public void CursedUnitTakesMoreDamageFromTheCursingUnitType()
		{
			Entity cursed = TestServer.Create("Caster", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			Combat orc = TestServer.Create("Orc", OwnerEn.AIPlayer5, new Tile(4, 3).Center).Combat;
			Combat imp = TestServer.Create("Imp", OwnerEn.AIPlayer5, new Tile(4, 4).Center).Combat;
			Skill curse = FindSkill(cursed, "Curse");
			// Curse is caster-only and starts on the caster; up to 20 frames are allowed for it to
			// reach its effect stage.
			curse.StartSkillOnMyself();
			for (int i = 0; i < 20 && curse.Stage != SkillStage.Effect; i++)
				Tick();
			Assert.Equal(SkillStage.Effect, curse.Stage);

			// The imp has no UnitType, so this hit sets the base damage d for 10.
			cursed.Combat.ReceiveDamage(imp, Damage.Parse("10"));
			float impDamage = cursed.Combat.MaxHealth - cursed.Combat.Health;
			cursed.Combat.ReceiveDamage(orc, Damage.Parse("10"));

			// The orc has UnitType Orc and the factor is 2, so its hit costs 2d and the total loss
			// is d + 2d = 3d.
			Assert.Equal(impDamage * 3, cursed.Combat.MaxHealth - cursed.Combat.Health);
		}

		[Fact]
		public void SkillStopsWhenItsTargetDiesBeforeTheEffect()
		{
			Entity caster = TestServer.Create("Caster", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			Combat target = TestServer.Create("Imp", OwnerEn.AIPlayer5, new Tile(4, 3).Center).Combat;
			Skill gaze = FindSkill(caster, "Gaze");
			// A casting time of 100 keeps Gaze in Casting long enough to kill its target.
			gaze.Execute(target.Entity, Pos.Zero);
			for (int i = 0; i < 20 && gaze.Stage != SkillStage.Casting; i++)
				Tick();
			Assert.Equal(SkillStage.Casting, gaze.Stage);

			target.Kill();
			Tick();

			// One tick after the target dies, the skill is back in Unstarted.
			Assert.Equal(SkillStage.Unstarted, gaze.Stage);
		}

		[Fact]
		public void PraisingWorkerIsNotBeaten()
		{
			// The lord stands on (5, 3); its praise spots lie up to two tiles north of it.
			for (int x = 3; x <= 7; x++)
				for (int z = 3; z <= 5; z++)
					Region.GetRegion(new Tile(x, z)).TileManager.DestroyTileAndCreateLoot(null, new Tile(x, z));
			// The throne is given its owner, position and lord tile (5, 3) before EndCreate.
			Entity throne = World.BeginCreate(EntityTemplate.Parse("Throne"));
			throne.Owner = OwnerEn.SinglePlayer;
			throne.Location.Position = new Tile(5, 3).Center;
			throne.Area.AddTile(new Tile(5, 3));
			World.EndCreate(throne);
			Entity worker = TestServer.Create("Worker", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			// One tick is enough for the worker to start praising the lord.
			Tick();
			Assert.True(worker.Cmp<PraiseTheLord>().Running);

			Assert.False(worker.Cmp<GetBeaten>().CanBeBeaten);
		}
	}
}
