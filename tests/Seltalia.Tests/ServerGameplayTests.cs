/*
 * Runs server gameplay in a small world. Each test instance boots a TestServer from the Templates
 * text, opens floor with Dig, places entities with TestServer.Create and steps frames with Tick
 * until a condition holds or a frame budget runs out. xUnit makes a new instance for each test, so
 * the constructor boots a fresh world every time and Dispose tears it down. The save test shuts
 * the server down and boots it again from the save it just wrote. Commander hands raw RPC bytes to
 * the server the way a connected player would. FarseerObstacleTests builds its own dungeon from a
 * tile field and a cost field so it can inspect the physics world's bodies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// Gameplay jobs of the server (fighting, digging, building rooms), each in a small world booted
	/// from template blocks the way GameLogicServer.BootServer does and stepped by ServerMainLoop.
	/// </summary>
	public class ServerGameplayTests : IDisposable
	{
		/// <summary>The templates as a map file writes them.</summary>
		private const string Templates = @"
Player
{
	Owner = SinglePlayer
	PlayerStats = {}
	DigManager = {}
	JobManager = {}
}
Bite
{
	Skill
	{
		IsStandardAttack = true
	}
	SkillBasicAttack
	{
		Damage = 10
	}
}
Monster
{
	Child = Bite
	Location = {}
	PhxStimulus = {}
	Attack = {}
	SkillMaster = {}
	Brain = {}
	WaitForEnemiesActivity = {}
	FightActivity = {}
}
Slam
{
	Skill = {}
	SkillAiCastFilterNumberOfOtherUnitsAround = {}
}
Slammer
{
	Child = Slam
	Location = {}
	PhxStimulus = {}
	Combat = {}
	SkillMaster = {}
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
	EvilHandPickup = {}
}
Walker
{
	Location = {}
	Mover = {}
}
Hand
{
	Location = {}
	ServerEvilHand = {}
}
Lair
{
	Room = {}
}
Enemy
{
	Location = {}
	PhxStimulus = {}
	Combat
	{
		Armor = 4
	}
}
TrackedEnemy
{
	Location = {}
	PhxStimulus = {}
	Combat = {}
	PathDistanceTracker = {}
}
Marker
{
	Location = {}
}
MarkerSpawner
{
	Location = {}
	CannonFodder
	{
		UnitToSpawn = Marker
		OwnerOfSpawnedUnit = SinglePlayer
		KillDelayMin = 0
		KillDelayMax = 0
	}
}
";

		/// <summary>
		/// Owns the booted server for this test instance; Boot and Shutdown both go through it, and
		/// Dispose releases it.
		/// </summary>
		private readonly TestServer test = new TestServer();

		public ServerGameplayTests()
		{
			Boot(null);
		}

		/// <summary>
		/// A null savegame starts a fresh world; a save name boots from that save with the same
		/// blocks, as the tracker test does after Shutdown.
		/// </summary>
		private void Boot(string savegame)
		{
			// Player must stay the first block of Templates, because index 0 is split off below
			// and the rest become the templates.
			Block[] templates = Block.Parse(Templates, true).Children.ToArray();
			Block world = TestServer.WorldTemplate()
				.Add("PlayerEntityManager", Block.Empty).Add("DoorManager", Block.Empty).Add("FlowFieldManager", Block.Empty);
			// The Player block is passed beside the world and dungeon blocks rather than among the
			// templates that Create takes names from.
			test.Boot(new[] { world, TestServer.DungeonTemplate().Add("DungeonCloak", Block.Empty), templates[0] }, templates.Skip(1).ToArray(), savegame);
		}

		public void Dispose()
		{
			test.Dispose();
		}

		private static void Tick(int frames)
		{
			for (int i = 0; i < frames; i++)
				TestServer.Tick();
		}

		/// <summary>
		/// Tests call this before placing units, to open floor around them; each tile is destroyed
		/// through the tile manager of its own region, with null as the first argument.
		/// </summary>
		private static void Dig(params Tile[] tiles)
		{
			foreach (Tile tile in tiles)
				Region.GetRegion(tile).TileManager.DestroyTileAndCreateLoot(null, tile);
		}

		[Fact]
		public void UnitAttacksAnEnemyInRange()
		{
			Dig(new Tile(3, 3), new Tile(4, 3));
			Entity monster = TestServer.Create("Monster", OwnerEn.SinglePlayer, new Pos(10, 10.5f));
			Combat enemy = TestServer.Create("Enemy", OwnerEn.AIPlayer5, new Pos(12, 10.5f)).Combat;
			Damage bite = monster.Cmp<SkillMaster>().Skills.Single().Entity.Cmp<SkillBasicAttack>().Damage;
			float shield = 0;
			bool bonus;
			// Expected damage comes from the same Calculate call, with crit 1, no true damage,
			// factor 1 and an empty shield, so the test does not depend on Bite's 10 or Enemy's
			// Armor 4.
			float expected = bite.Calculate(enemy.vulnerabilities, 1, enemy.Armor, 0, 1, default(Damage), ref shield, out bonus);

			// The loop stops on the first frame where health drops, so the exact check below
			// expects a single bite; 100 frames is the budget before the assertion fails.
			for (int i = 0; i < 100 && enemy.Health == enemy.MaxHealth; i++)
				Tick(1);

			Assert.Equal(enemy.MaxHealth - expected, enemy.Health);
		}

		[Fact]
		public void UnitAttacksAnEnemyThatItCanReachOnTheDugTileBesideIt()
		{
			// The enemy's path distance tracker tells which tiles it can reach; the monster stands one row south.
			Dig(new Tile(3, 3), new Tile(3, 4));
			TestServer.Create("Monster", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			Combat enemy = TestServer.Create("TrackedEnemy", OwnerEn.AIPlayer5, new Tile(3, 4).Center).Combat;

			// Only a drop in health is asserted here, not its amount.
			for (int i = 0; i < 100 && enemy.Health == enemy.MaxHealth; i++)
				Tick(1);

			Assert.True(enemy.Health < enemy.MaxHealth);
		}

		[Fact]
		public void PathDistanceTrackerListensOnceForDugTilesAfterALoad()
		{
			Dig(new Tile(3, 3));
			int id = TestServer.Create("TrackedEnemy", OwnerEn.AIPlayer5, new Tile(3, 3).Center).Id;
			// The save is requested first and written by PerformSave; Shutdown must come before
			// Boot reuses the same TestServer.
			test.Logic.DoSaveGame("tracker", new SavedClientData());
			test.Logic.PerformSave();
			test.Shutdown();
			// Single needs exactly one file beginning with "tracker" in the savegame folder, and
			// the extension is stripped because Boot takes the save's name.
			Boot(Path.GetFileNameWithoutExtension(Directory.GetFiles(Utils.GetSavegamePath(), "tracker*").Single()));
			// The entity id from before the save finds the same tracker after the load.
			PathDistanceTracker tracker = World.Get(id).Cmp<PathDistanceTracker>();

			// Both maps of the event manager, the saved one and the one that is not saved.
			var events = (EventManagerServer)EventManager.instance;
			var unsaved = (Dictionary<string, List<EventManagerServer.Entry>>)typeof(EventManagerServer).GetField("globalEntriesNonSerialized", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(events);
			// Counts entries for TileDiggedStatusChanged whose target is this tracker, over both
			// maps and skipping nulls; 1 means the load neither dropped nor doubled the listener.
			int listeners = new[] { events._Editor_GetGlobalEntries(), unsaved }.Where(m => m.ContainsKey("TileDiggedStatusChanged"))
				.Sum(m => m["TileDiggedStatusChanged"].Count(e => e != null && e.target == tracker));
			Assert.Equal(1, listeners);
		}

		[Fact]
		public void SkillCastFilterCountsTheEnemiesAroundTheSpellTarget()
		{
			Dig(new Tile(3, 3), new Tile(4, 3), new Tile(5, 3), new Tile(6, 3), new Tile(7, 3));
			Entity slammer = TestServer.Create("Slammer", OwnerEn.SinglePlayer, new Pos(10, 10.5f));
			Entity target = TestServer.Create("Enemy", OwnerEn.AIPlayer5, new Pos(20, 10.5f));
			// The filter belongs to the slammer's only skill; Single throws if Slammer gets a
			// second child skill.
			var filter = slammer.Cmp<SkillMaster>().Skills.Single().Entity.Cmp<SkillAiCastFilterNumberOfOtherUnitsAround>();
			var data = new Skill.SkillData { Target = target };

			// This enemy stands next to the slammer, not the target, so the filter still refuses
			// to cast.
			TestServer.Create("Enemy", OwnerEn.AIPlayer5, new Pos(11, 10.5f));
			Assert.False(filter.ShouldCast(data));

			// A second unit beside the target at (20, 10.5) makes the filter pass, so the filter
			// counts units around the target and not around the caster.
			TestServer.Create("Enemy", OwnerEn.AIPlayer5, new Pos(21, 10.5f));
			Assert.True(filter.ShouldCast(data));
		}

		[Fact]
		public void WorkerDigsAMarkedTile()
		{
			Dig(new Tile(3, 3), new Tile(4, 3));
			// The worker starts on (3, 3), with dug (4, 3) between it and the wall at (5, 3) that
			// it must dig.
			TestServer.Create("Worker", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			var wall = new Tile(5, 3);
			DigManager.GetInstance(OwnerEn.SinglePlayer).AddTiles(new List<Tile> { wall }, new Commander(OwnerEn.SinglePlayer));

			// Digging takes walking plus work, so the budget is 400 frames.
			for (int i = 0; i < 400 && !wall.IsDigged(); i++)
				Tick(1);

			Assert.True(wall.IsDigged());
			// A finished dig must also remove the tile from the dig manager's marks.
			Assert.False(DigManager.GetInstance(OwnerEn.SinglePlayer).IsMarkedForDigging(wall));
		}

		[Fact]
		public void UnitWithoutABodyFacesAlongItsPath()
		{
			Dig(new Tile(3, 3), new Tile(4, 3), new Tile(5, 3));
			Entity walker = TestServer.Create("Walker", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			walker.Cmp<ServerNavAgent>().Move(new Tile(5, 3).Center, walker.Region.CostFieldUnitsInHomeRegion, 0, null, Pos.Zero);

			Tick(5);

			// Eastward, along +X.
			Assert.True(walker.Location.Position.X > new Tile(3, 3).Center.X);
			// The expected heading for travel along +X is 90; precision 1 compares both values
			// rounded to one decimal.
			Assert.Equal(90f, walker.Location.Heading.Angle, 1);
		}

		[Fact]
		public void RoomBuiltOnDugTilesBecomesARoomOfItsOwner()
		{
			Dig(new Tile(3, 3), new Tile(4, 3));

			// (5, 3) is not dug yet, so the room takes only the first two tiles, as the asserts
			// below check.
			Room.CreateOrAdd(new Commander(OwnerEn.SinglePlayer), "Lair", new[] { new Tile(3, 3), new Tile(4, 3), new Tile(5, 3) }.ToList());

			Room room = Room.Get(new Tile(3, 3));
			Assert.Equal(OwnerEn.SinglePlayer, room.Entity.Owner);
			Assert.Same(room, Room.Get(new Tile(4, 3)));
			Assert.Null(Room.Get(new Tile(5, 3)));
			Assert.Equal(2, room.Entity.Area.Count);

			// A second room on (6, 3); the tile between joins both into one room that owns all four.
			Dig(new Tile(5, 3), new Tile(6, 3));
			Room.CreateOrAdd(new Commander(OwnerEn.SinglePlayer), "Lair", new[] { new Tile(6, 3) }.ToList());
			// (6, 3) does not touch the first room yet, so it gets a room of its own.
			Assert.NotSame(room, Room.Get(new Tile(6, 3)));
			// Filling the gap at (5, 3) touches both rooms, which merge into one of area 4: 2 + 1
			// + 1.
			Room.CreateOrAdd(new Commander(OwnerEn.SinglePlayer), "Lair", new[] { new Tile(5, 3) }.ToList());

			Room joined = Room.Get(new Tile(5, 3));
			Assert.Equal(4, joined.Entity.Area.Count);
			foreach (int x in new[] { 3, 4, 6 })
				Assert.Same(joined, Room.Get(new Tile(x, 3)));
		}

		[Fact]
		public void SpawnerRemovesItsUnitWhenItsSectorIsLost()
		{
			// The square from 0 to 24 covers the spawner's tile; the sector starts out neutral.
			var sector = new Sector(new Seltalia.Polygon(new List<Pos> { new Pos(0, 0), new Pos(24, 0), new Pos(24, 24), new Pos(0, 24) }), "Sector", OwnerEn.NeutralPlayer16, 1);
			Region.GetRegion(new Tile(3, 3)).Entity.CmpOrAdd<RegionSectors>().sectorList.Add(sector);
			Entity spawner = TestServer.Create("MarkerSpawner", OwnerEn.SinglePlayer, new Tile(3, 3).Center);

			// Taking the sector makes the spawner produce its marker at once; Single below throws
			// unless exactly one Marker exists.
			sector.Owner = OwnerEn.SinglePlayer;
			Entity marker = World.All.Single(e => e.Template.Name == "Marker");
			// Losing the sector must remove the spawned unit within five frames while the spawner
			// itself stays valid.
			sector.Owner = OwnerEn.Player2;
			Tick(5);

			Assert.False(marker.IsValid());
			Assert.True(spawner.IsValid());
		}

		[Fact]
		public void HandCommandAfterADismissDropIsHandled()
		{
			ServerEvilHand hand = TestServer.Create("Hand", OwnerEn.SinglePlayer, new Pos(2, 2)).Cmp<ServerEvilHand>();
			Entity worker = TestServer.Create("Worker", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			var player = new Commander(OwnerEn.SinglePlayer);
			// Only players in AllPlayers are read by FetchAndDeserializeRPCs.
			test.Server.AllPlayers.Add(player);

			// The client's RServerEvilHand.FireUnit after the drop into the dismiss hole, then the hand's next position.
			BinaryWriter fireUnit = test.Server.SerializeRpcHeader(8514);
			Factory<int>.Instance.SerializeComplete(hand.Entity.Id, fireUnit);
			Factory<int>.Instance.SerializeComplete(worker.Id, fireUnit);
			player.Send(fireUnit);
			BinaryWriter setPosition = test.Server.SerializeRpcHeader(9795);
			Factory<int>.Instance.SerializeComplete(hand.Entity.Id, setPosition);
			Factory<Pos>.Instance.SerializeComplete(new Pos(5, 6), setPosition);
			Factory<float>.Instance.SerializeComplete(1f, setPosition);
			player.Send(setPosition);
			// Both commands are fetched and handled in one pass; the hand's new position shows
			// that the second was still applied after the first.
			test.Server.FetchAndDeserializeRPCs();
			test.Server.Handle();

			Assert.Equal(new Pos(5, 6), hand.Position);
		}

		/// <summary>A player whose commands reach the server as its RPCs do; the server's answers are dropped.</summary>
		private sealed class Commander : Player
		{
			/// <summary>
			/// The commands run in the order they were sent; serverRecv takes them one per call.
			/// </summary>
			private readonly Queue<byte[]> commands = new Queue<byte[]>();

			public Commander(OwnerEn owner) : base(null)
			{
				Owner = owner;
			}

			/// <summary>Queues the RPC written so far and empties the writer for the next one.</summary>
			public void Send(BinaryWriter rpc)
			{
				// Flush pushes every buffered byte into the MemoryStream before ToArray copies it;
				// the cast requires a writer backed by a MemoryStream.
				rpc.Flush();
				var stream = (MemoryStream)rpc.BaseStream;
				commands.Enqueue(stream.ToArray());
				stream.SetLength(0);
			}

			public override void serverSend(byte[] msg, RakNet.PacketPriority priority, RakNet.PacketReliability reliability, byte channel)
			{
			}

			public override byte[] serverRecv()
			{
				// Null means no further command is waiting.
				return commands.Count > 0 ? commands.Dequeue() : null;
			}
		}
	}
	/// <summary>
	/// The static colliders of the physics world, in a world booted like ServerGameplayTests' with a dungeon
	/// whose cost field was scanned from its models: tile (3, 3) is dug and has a pillar in one nav cell.
	/// </summary>
	public class FarseerObstacleTests : IDisposable
	{
		/// <summary>A grid obstacle on an entity without a region: only its parent body, no fixtures.</summary>
		private const string Blocker = @"
Blocker
{
	Location = {}
	FarseerCostFieldObstacle = {}
}
";

		private static readonly Tile Pillar = new Tile(3, 3);
		private readonly TestServer test = new TestServer();

		public FarseerObstacleTests()
		{
			// The tile field allocates the flags through ref; they are written to the dungeon's
			// TileManager below.
			byte[] flags = null;
			var field = new TileFieldAccess(new AsyncTileFieldData(0, 0, 8, 8, ref flags));
			field.SetDigged(Pillar, true);
			var costField = new CostFieldCheap();
			costField.ResetFromTileField(field);
			// Blocks nav cell 5 of the pillar tile, which is the cell whose collider the first
			// test looks for.
			costField.SetBlocked(new NavCell(new Tile(0, 0), Pillar, 5));
			// The cost field goes into the save format as space-separated data and heights, with
			// row width 8 and origin tile (0, 0) to match the 8x8 field.
			Block cheap = Block.Empty.Add("Data", string.Join(" ", costField._EditorGetDataRef()))
				.Add("HeightField", string.Join(" ", costField._EditorGetHeightRef())).Add("Row", "8").Add("Start", Block.SerializeBlock(new Tile(0, 0)));
			// The default TileManager is swapped for one carrying these flags, so the booted
			// dungeon has (3, 3) dug.
			Block dungeon = TestServer.DungeonTemplate().Remove("TileManager")
				.Add("TileManager", Block.Empty.Add("Base64Flags", Convert.ToBase64String(flags)))
				.Add("CostFieldCheap", cheap).Add("FarseerDungeonObstacle", Block.Empty);
			test.Boot(new[] { TestServer.WorldTemplate().Add("FlowFieldManager", Block.Empty).Add("FarseerWorld", Block.Empty), dungeon },
				Block.Parse(Blocker, true).Children.ToArray());
		}

		public void Dispose()
		{
			test.Dispose();
		}

		private static List<FarseerPhysics.Dynamics.Body> Bodies
		{
			get { return World.Cmp<FarseerWorld>().World.BodyList; }
		}

		[Fact]
		public void DugTileOfANewDungeonGetsAColliderForItsWallCell()
		{
			Pos pillar = new NavCell(new Tile(0, 0), Pillar, 5).GetCenter(new Tile(0, 0));

			// Physics bodies lie in a plane, so a body's Y is compared with the cell's world Z.
			Assert.Single(Bodies, b => b.Position.X == pillar.X && b.Position.Y == pillar.Z);
		}

		[Fact]
		public void DestroyedGridObstacleLeavesNoBodyBehind()
		{
			// The count is taken first because the dungeon already contributes bodies of its own.
			int before = Bodies.Count;
			Entity blocker = World.BeginCreate(EntityTemplate.Parse("Blocker"));
			World.EndCreate(blocker);
			Assert.Equal(before + 1, Bodies.Count);

			// Destroying the entity must also remove the parent body it added.
			World.Destroy(blocker);

			Assert.Equal(before, Bodies.Count);
		}
	}
}
