using System;
using System.Collections.Generic;
using System.IO;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using Seltalia.Server.Scripting.Action;
using Seltalia.Server.Scripting.Trigger;
using Seltalia.Shared;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// A script on a scene entity of a small server world, built from template blocks as the editor
	/// writes them, runs when its trigger fires.
	/// </summary>
	public class ScriptingTests : IDisposable
	{
		private readonly string workDir;
		private readonly string oldDir = Environment.CurrentDirectory;
		private readonly NetworkServer server;
		private readonly GameLogicServer logic;

		private static Block Serialized<T>(T value)
		{
			return Factory<T>.Instance.SerializeBlock(value, default(T), false, new SerializationContext());
		}

		/// <summary>
		/// A polymorphic list element with the given fields set, as the generic inspector saves it.
		/// </summary>
		private static Block Element<T>(T value, params KeyValuePair<string, Block>[] fields)
		{
			Block block = Serialized<T>(value);
			Block inner = block.FindChild("__Value");
			foreach (var field in fields)
				inner = inner.Remove(field.Key).Add(field.Key, field.Value);
			return block.Remove("__Value").Add("__Value", inner);
		}

		public ScriptingTests()
		{
			workDir = Path.Combine(Path.GetTempPath(), "scripting-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(workDir, "Assets\\Resources"));
			Environment.CurrentDirectory = workDir;

			server = new NetworkServer(false, false, true);
			server.ServerState = ServerState.BootingStarted;
			logic = new GameLogicServer();
			Block world = Block.Empty.Named("World")
				.Add("WorldImpl", Block.Empty).Add("ServerMainLoop", Block.Empty).Add("ServerUpdater", Block.Empty)
				.Add("EventManagerServer", Block.Empty).Add("Constants", Block.Empty)
				.Add("ScriptManager", Block.Empty.Add("GlobalVariables", Serialized<IScriptVariable[]>(new IScriptVariable[] { new IntVariable("Counter", 0) })));
			Block trigger = Element<ScriptTrigger>(new PeriodicTrigger(),
				new KeyValuePair<string, Block>("Duration", Serialized(new FloatVariable(null, 1f))));
			Block action = Element<ScriptAction>(new SetIntValue(),
				new KeyValuePair<string, Block>("Source", Serialized(new IntVariable(null, 7))),
				new KeyValuePair<string, Block>("Destination", Serialized(new IntVariable("Counter", 0))));
			Block script = Block.Empty.Named("Script")
				.Add("ScriptContainer", Block.Empty
					.Add("Triggers", Block.Empty.Add("Item", trigger))
					.Add("Actions", Block.Empty.Add("Item", action)));
			logic.BootServer(new BootServerParameter {
				worldTemplateName = "World",
				serverTemplateNames = new List<Pair<int, string>> { Pair.Create(1, "World"), Pair.Create(2, "Script") },
				allTemplateBlocks = new List<Block> { world, script },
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

		[Fact]
		public void PeriodicTriggerRunsAScriptThatSetsAGlobalVariable()
		{
			ScriptManager scripts = World.Cmp<ScriptManager>();
			Assert.Equal(0, scripts.GetValue<int>("Counter"));

			for (int i = 0; i < 40; i++)
				World.Cmp<ServerMainLoop>().Tick(GameLogicServer.ServerFrameDt);

			Assert.Equal(7, scripts.GetValue<int>("Counter"));
		}
	}
}
