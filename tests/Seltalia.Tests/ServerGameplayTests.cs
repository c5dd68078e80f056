using System;
using System.Collections.Generic;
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
Worker
{
	Location = {}
	PhxStimulus = {}
	Combat = {}
	Mover = {}
	Brain = {}
	WorkerBrain = {}
	HordeCommonBrainData = {}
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
";

		private readonly TestServer test = new TestServer();

		public ServerGameplayTests()
		{
			Block[] templates = Block.Parse(Templates, true).Children.ToArray();
			Block world = TestServer.WorldTemplate()
				.Add("PlayerEntityManager", Block.Empty).Add("DoorManager", Block.Empty).Add("FlowFieldManager", Block.Empty);
			test.Boot(new[] { world, TestServer.DungeonTemplate().Add("DungeonCloak", Block.Empty), templates[0] }, templates.Skip(1).ToArray());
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

		private static void Dig(params Tile[] tiles)
		{
			foreach (Tile tile in tiles)
				Region.GetRegion(tile).TileManager.DestroyTileAndCreateLoot(null, tile);
		}

		private static Entity Create(string template, OwnerEn owner, Pos position)
		{
			Entity e = World.BeginCreate(EntityTemplate.Parse(template));
			e.Owner = owner;
			e.Location.Position = position;
			World.EndCreate(e);
			return e;
		}

		[Fact]
		public void UnitAttacksAnEnemyInRange()
		{
			Dig(new Tile(3, 3), new Tile(4, 3));
			Entity monster = Create("Monster", OwnerEn.SinglePlayer, new Pos(10, 10.5f));
			Combat enemy = Create("Enemy", OwnerEn.AIPlayer5, new Pos(12, 10.5f)).Combat;
			Damage bite = monster.Cmp<SkillMaster>().Skills.Single().Entity.Cmp<SkillBasicAttack>().Damage;
			float shield = 0;
			bool bonus;
			float expected = bite.Calculate(enemy.vulnerabilities, 1, enemy.Armor, 0, 1, default(Damage), ref shield, out bonus);

			for (int i = 0; i < 100 && enemy.Health == enemy.MaxHealth; i++)
				Tick(1);

			Assert.Equal(enemy.MaxHealth - expected, enemy.Health);
		}

		[Fact]
		public void WorkerDigsAMarkedTile()
		{
			Dig(new Tile(3, 3), new Tile(4, 3));
			Create("Worker", OwnerEn.SinglePlayer, new Tile(3, 3).Center);
			var wall = new Tile(5, 3);
			DigManager.GetInstance(OwnerEn.SinglePlayer).AddTiles(new List<Tile> { wall }, new Commander(OwnerEn.SinglePlayer));

			for (int i = 0; i < 400 && !wall.IsDigged(); i++)
				Tick(1);

			Assert.True(wall.IsDigged());
			Assert.False(DigManager.GetInstance(OwnerEn.SinglePlayer).IsMarkedForDigging(wall));
		}

		[Fact]
		public void RoomBuiltOnDugTilesBecomesARoomOfItsOwner()
		{
			Dig(new Tile(3, 3), new Tile(4, 3));

			Room.CreateOrAdd(new Commander(OwnerEn.SinglePlayer), "Lair", new[] { new Tile(3, 3), new Tile(4, 3), new Tile(5, 3) }.ToList());

			Room room = Room.Get(new Tile(3, 3));
			Assert.Equal(OwnerEn.SinglePlayer, room.Entity.Owner);
			Assert.Same(room, Room.Get(new Tile(4, 3)));
			Assert.Null(Room.Get(new Tile(5, 3)));
			Assert.Equal(2, room.Entity.Area.Count);
		}

		/// <summary>A player whose commands reach the server as its RPCs do; it sends nothing back.</summary>
		private sealed class Commander : Player
		{
			public Commander(OwnerEn owner) : base(null)
			{
				Owner = owner;
			}

			public override void serverSend(byte[] msg, RakNet.PacketPriority priority, RakNet.PacketReliability reliability, byte channel)
			{
			}

			public override byte[] serverRecv()
			{
				return null;
			}
		}
	}
}
