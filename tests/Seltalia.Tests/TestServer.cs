using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Tests
{
	/// <summary>
	/// A small server world booted from template blocks the way GameLogicServer.BootServer does, in a fresh
	/// working folder: the server reads its scene list from Assets\Resources there, and saves go there too.
	/// </summary>
	public sealed class TestServer : IDisposable
	{
		private readonly string workDir = Path.Combine(Path.GetTempPath(), "seltalia-tests-" + Guid.NewGuid().ToString("N"));
		private readonly string oldDir = Environment.CurrentDirectory;
		public NetworkServer Server { get; private set; }
		public GameLogicServer Logic { get; private set; }

		public TestServer()
		{
			Directory.CreateDirectory(Path.Combine(workDir, "Assets\\Resources"));
			Environment.CurrentDirectory = workDir;
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", workDir);
		}

		/// <summary>The world entity's template with the components every world has.</summary>
		public static Block WorldTemplate()
		{
			return Block.Empty.Named("World")
				.Add("WorldImpl", Block.Empty).Add("ServerMainLoop", Block.Empty).Add("ServerUpdater", Block.Empty)
				.Add("EventManagerServer", Block.Empty).Add("Constants", Block.Empty);
		}

		/// <summary>An 8x8 dungeon region of the single player, with its tile manager and sensor world.</summary>
		public static Block DungeonTemplate()
		{
			return Block.Empty.Named("Dungeon")
				.Add("Owner", "SinglePlayer")
				.Add("Region", Block.Empty
					.Add("Position", Factory<Tile>.Instance.SerializeBlock(new Tile(0, 0), default(Tile), false, null))
					.Add("Size", Factory<Tile>.Instance.SerializeBlock(new Tile(8, 8), default(Tile), false, null)))
				.Add("TileManager", Block.Empty).Add("PhxWorld", Block.Empty);
		}

		/// <summary>
		/// Boots the world: the boot templates are created as the map's entities, in order; the others are only known.
		/// </summary>
		public void Boot(Block[] bootTemplates, Block[] otherTemplates = null, string savegame = null)
		{
			Server = new NetworkServer(false, false, true);
			Server.ServerState = ServerState.BootingStarted;
			Logic = new GameLogicServer();
			Logic.BootServer(new BootServerParameter {
				worldTemplateName = bootTemplates[0].Name,
				serverTemplateNames = bootTemplates.Select((t, i) => Pair.Create(i + 1, t.Name)).ToList(),
				allTemplateBlocks = bootTemplates.Concat(otherTemplates ?? new Block[0]).ToList(),
				allAnimationAssignments = new List<ServerAnimationAssignment>(),
				loadedLevelName = "test",
				savefilename = savegame,
				audioLanguage = "en",
			});
		}

		public static void Tick()
		{
			World.Cmp<ServerMainLoop>().Tick(GameLogicServer.ServerFrameDt);
		}

		/// <summary>Creates an entity of the template for the owner at the position.</summary>
		public static Entity Create(string template, OwnerEn owner, Pos position)
		{
			Entity e = World.BeginCreate(EntityTemplate.Parse(template));
			e.Owner = owner;
			e.Location.Position = position;
			World.EndCreate(e);
			return e;
		}

		public void Shutdown()
		{
			Logic.ShutdownServer();
			Logic.Dispose();
			Server.Dispose();
		}

		public void Dispose()
		{
			Shutdown();
			Environment.CurrentDirectory = oldDir;
			Directory.Delete(workDir, true);
		}
	}
}
