/*
 * Tests of the shared core, each reading back what it just wrote. The save tests write an object
 * graph or a save header and load it again. The config tests write a user config file and reload
 * Config from it. The template test renames a referenced template and runs it through the
 * serialize callbacks. The log test checks that the log buffer's writer thread keeps going after a
 * bad entry. The brain test drives a thought only by advancing an Updater one second at a time, so
 * game time never depends on the real clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Seltalia.Shared;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// One test a job of the shared core: saves with references, config, the save list and brain
	/// thoughts in game time. The game's data folder (ApplicationData) is pointed at a fresh
	/// temporary folder.
	/// </summary>
	// One collection with CoreNetworkTests: Factory's type cache is not thread-safe, so they do not run in parallel.
	[Collection("Core")]
	public class CoreTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so each test gets its own folder and its own
		/// files.
		/// </summary>
		private readonly string dataRoot;

		public CoreTests()
		{
			dataRoot = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataRoot);
			// The variable is process-wide, so it is set here, before any test body asks Utils for
			// a config or save path.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dataRoot);
		}

		public void Dispose()
		{
			// The recursive delete also removes the config file and any saves a test wrote below
			// the folder.
			Directory.Delete(dataRoot, true);
		}

		/// <summary>
		/// Partner and Children let one object be reached more than once. In the save test a and b
		/// are each other's Partner and also both children of root, which makes a cycle.
		/// </summary>
		public class SaveNode
		{
			[Persist] public string Name;
			[Persist] public SaveNode Partner;
			[Persist] public List<SaveNode> Children = new List<SaveNode>();
		}

		[Fact]
		public void BlockSaveKeepsSharedReferences()
		{
			var a = new SaveNode { Name = "a" };
			var b = new SaveNode { Name = "b", Partner = a };
			a.Partner = b;
			var root = new SaveNode { Name = "root", Children = { a, b } };

			// As a savegame is written: a first run finds the shared objects, the second writes.
			var context = new SerializationContext();
			// The same context must be used for both calls, because it carries what the first run
			// found. The first run's result is thrown away.
			Factory<SaveNode>.Instance.SerializeBlock(root, null, false, context);
			context.RefAwareness.SecondRun();
			string text = Factory<SaveNode>.Instance.SerializeBlock(root, null, false, context).ToString();

			// Reading uses a fresh context; the shared objects are rebuilt from what the text
			// itself holds.
			SaveNode loaded = Factory<SaveNode>.Instance.DeserializeBlock(Block.Parse(text), null, new SerializationContext());

			Assert.Equal("root", loaded.Name);
			Assert.Equal(new[] { "a", "b" }, loaded.Children.Select(c => c.Name));
			// Assert.Same checks identity, so a loader that built a separate copy for each
			// reference would fail here.
			Assert.Same(loaded.Children[1], loaded.Children[0].Partner);
			Assert.Same(loaded.Children[0], loaded.Children[1].Partner);
		}

		[Fact]
		public void TemplateSaveKeepsEveryReferenceToARenamedTemplate()
		{
			var skill = UnityEngine.ScriptableObject.CreateInstance<Seltalia.Client.Template>();
			skill.name = "CoreTestsSkill";
			skill.OnValidate();
			var instructor = UnityEngine.ScriptableObject.CreateInstance<Seltalia.Client.Template>();
			instructor.name = "CoreTestsInstructor";
			instructor.OnValidate();
			// Both worker-skill properties point at the skill by name, so the rename below has to
			// reach two references, not just the first.
			var component = instructor.GetOrAddComponent("MonsterInstructor");
			foreach (string id in new[] { "KillWorkerSkill", "ActivationWorkerSkill" })
				instructor.GetOrAddProperty(component.Get(id)).Value = skill.name;

			skill.name = "CoreTestsRenamedSkill";
			skill.OnValidate();
			// The rename is only seen after the instructor is marked dirty and goes through the
			// before-serialize and after-deserialize callbacks, as on a save and load.
			instructor.SetTemplateDirty();
			instructor.OnBeforeSerialize();
			instructor.OnAfterDeserialize();

			component = instructor.GetOrAddComponent("MonsterInstructor");
			Assert.Equal("CoreTestsRenamedSkill", component.Get("KillWorkerSkill").Value);
			Assert.Equal("CoreTestsRenamedSkill", component.Get("ActivationWorkerSkill").Value);
			UnityEngine.Object.DestroyImmediate(instructor);
			UnityEngine.Object.DestroyImmediate(skill);
		}

		[Fact]
		public void ReloadConfigReadsTheUserConfigFile()
		{
			// In the fresh data folder the config file's directory does not exist yet.
			Directory.CreateDirectory(Path.GetDirectoryName(Utils.GetConfigFilePath()));
			File.WriteAllLines(Utils.GetConfigFilePath(), new[]
			{
				"# user settings",
				"Input.KeyboardScheme = qwertz",
				"Benchmarker.ServerSpeed = 0.5",
				"Logging.Network = 2",
			});

			Config.ReloadConfig();

			Assert.Equal("qwertz", Config.KeyboardScheme);
			// 0.5 is exact in binary, so the float comparison needs no tolerance.
			Assert.Equal(0.5f, Config.BenchmarkerServerSpeed);
			Assert.Equal(2, Config.LogLevelNetwork);
		}

		[Fact]
		public void ReloadConfigReadsADotDecimalUnderACommaDecimalCulture()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Utils.GetConfigFilePath()));
			File.WriteAllLines(Utils.GetConfigFilePath(), new[] { "Benchmarker.ServerSpeed = 0.5" });
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so parsing "0.5" with the thread's
			// culture would not give 0.5.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Config.ReloadConfig();
			}
			finally
			{
				// The culture is restored before the assert, so a failing reload cannot leave the
				// test thread in German culture.
				Thread.CurrentThread.CurrentCulture = culture;
			}

			Assert.Equal(0.5f, Config.BenchmarkerServerSpeed);
		}

		private static void WriteSave(string name, string saveDateUtc)
		{
			// The header holds only what the save list reads. The scene name is derived from the
			// save name, so the test can check both fields.
			Block header = Block.Empty.Named("Header")
				.Add("SceneName", "map_" + name)
				.Add("SaveName", name)
				.Add("SaveDateUTC", saveDateUtc)
				.Add("PlayerCount", "1");
			string path = Utils.GetSavegamePath(name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var sw = new StreamWriter(Utils.GetSavegameStream(path, true)))
			{
				sw.Write(header.ToNamedString());
			}
		}

		[Fact]
		public void SortedSavesListsTheNewestFirst()
		{
			// The saves are written out of date order, so the expected list can only come from
			// sorting on SaveDateUTC.
			WriteSave("monday", "2024-01-01 10:00:00 (UTC)");
			WriteSave("wednesday", "2024-01-03 10:00:00 (UTC)");
			WriteSave("tuesday", "2024-01-02 10:00:00 (UTC)");

			List<SceneInfo> saves = SceneInfo.GetSortedSaves(false);

			Assert.Equal(new[] { "wednesday", "tuesday", "monday" }, saves.Select(s => s.SaveName));
			Assert.Equal("map_tuesday", saves[1].SceneName);
			// FileName comes from the save's file, not from the header.
			Assert.Equal("tuesday", saves[1].FileName);
		}

		[Fact]
		public void SegmentsIntersectOnlyWithinBothSegments()
		{
			// The diagonal runs along y = x from (0,0) to (4,4). The vertical x = 1 crosses it at
			// (1,1), inside both segments.
			var diagonal = new Seltalia.Evil.Line { point0 = new UnityEngine.Vector2(0, 0), point1 = new UnityEngine.Vector2(4, 4) };
			var vertical = new Seltalia.Evil.Line { point0 = new UnityEngine.Vector2(1, -1), point1 = new UnityEngine.Vector2(1, 5) };
			// Its line meets the diagonal's line at (6,6), which lies past the diagonal's end at
			// (4,4), so the segments do not meet.
			var farVertical = new Seltalia.Evil.Line { point0 = new UnityEngine.Vector2(6, 0), point1 = new UnityEngine.Vector2(6, 9) };
			// It runs along y = x + 1, so it never meets the diagonal.
			var parallel = new Seltalia.Evil.Line { point0 = new UnityEngine.Vector2(0, 1), point1 = new UnityEngine.Vector2(4, 5) };

			UnityEngine.Vector2 at;
			Assert.True(diagonal.GetIntersection(vertical, out at));
			Assert.Equal(1f, at.y, 3);
			Assert.False(diagonal.IntersectsWith(farVertical));
			Assert.False(diagonal.IntersectsWith(parallel));
		}

		[Fact]
		public void PlayerNamesLoseControlCharactersAndStayShort()
		{
			// The tab and the zero-width space are dropped and the outer spaces are trimmed.
			// Dropping the tab leaves the single space that followed it.
			Assert.Equal("Evil One", Player.NameSanityCheck("  Evil\t One\u200b "));
			// Thirty characters come back cut to exactly the maximum length.
			Assert.Equal(Player.PLAYER_NAME_MAX_LENGTH, Player.NameSanityCheck(new string('x', 30)).Length);
		}

		/// <summary>
		/// Has a fixed frame count and a PauseServer that does nothing, so the log runs without a
		/// game around it.
		/// </summary>
		private class RecordingLog : LogBuffer
		{
			public readonly List<string> Taken = new List<string>();
			public RecordingLog() : base("core-tests") { }
			public override int GetFrameCount() { return 0; }
			public override void PauseServer(string messageHeader, string message, string stacktrace) { }

			// Runs on the writer thread for each entry it takes from the buffer.
			protected override void CreateContextString(ref LogEntry entry)
			{
				// Taken is filled on the writer thread and read on the test thread, so both sides
				// lock it.
				lock (Taken)
					Taken.Add(entry.Message);
				base.CreateContextString(ref entry);
			}
		}

		[Fact]
		public void LogKeepsWritingAfterAnEntryThatCannotBeFormatted()
		{
			var log = new RecordingLog();
			// As LoggingBase.Info passes it: a text with braces and no arguments.
			log.LogInfo(false, LogModuleEn.Default, null, "loaded Header { SaveName = monday }", new object[0]);
			log.LogInfo(false, LogModuleEn.Default, null, "saved", new object[0]);
			// Dispose waits until the writer thread has emptied the buffer.
			log.Dispose();

			// The test passes only if the writer thread went on to the second entry after the
			// first.
			lock (log.Taken)
				Assert.Contains("saved", log.Taken);
		}

		/// <summary>
		/// The timer reports a delta of one second. Time passes only through the Updater, which the
		/// test advances by hand.
		/// </summary>
		private class GameTimer : ITimer
		{
			private readonly Updater updater = new Updater();
			public float time { get { return 0f; } }
			public float deltaTime { get { return 1f; } }
			public int frameCount { get { return 0; } }
			public Updater Updater { get { return updater; } }
		}

		/// <summary>
		/// Does nothing and serves as both the brain's start activity and its default activity.
		/// </summary>
		private class IdleActivity : IActivity
		{
			private readonly ActivityBrainData brainData = new ActivityBrainData();
			public IBrain Brain { get; set; }
			public ActivityBrainData BrainData { get { return brainData; } }
			public void OnPush() { }
			public void OnPop() { }
			public void Dispose() { }
		}

		/// <summary>
		/// A brain as Server/Brain.cs makes one: it hands everything to its BrainImpl.
		/// </summary>
		private class TestBrain : IBrain
		{
			private readonly BrainImpl impl = new BrainImpl();
			private readonly IActivity startActivity;

			public TestBrain(IdleActivity startActivity, ITimer timer)
			{
				this.startActivity = startActivity;
				// The activity is linked to the brain before impl.Init runs.
				startActivity.Brain = this;
				impl.Init(this, timer);
			}

			public ITimer Timer { get { return impl.timer; } }
			public void SetNewBrain(IActivity activity, object param) { impl.SetNewBrain(activity, param); }
			public Thought CreateThought(IActivity activity) { return impl.CreateThought(activity); }
			public void RemoveThought(Thought thought) { impl.RemoveThought(thought); }
			public void RemoveEvent() { impl.RemoveEvent(); }
			public void ResetBrain() { impl.ResetBrain(); }
			public bool thinking { get { return impl.thinking; } set { impl.thinking = value; } }
			public bool mainActivityEventDisabled { get { return impl.mainActivityEventDisabled; } }
			public bool DoInvariantThoughts(IActivity upToThisActivity, bool removeDoWork, out bool skipToNextFrame) { return impl.DoInvariantThoughts(upToThisActivity, removeDoWork, out skipToNextFrame); }
			public void HandleWork() { impl.HandleWork(); }
			public bool HandleInstruction(BrainInstruction next, IActivity fromActivity, bool removeDoWork) { return impl.HandleInstruction(next, fromActivity, removeDoWork); }
			public bool IsPerforming(IActivity activity) { return impl.IsPerforming(activity); }
			public void EvilLog(string text, params object[] param) { }
			public Pair<IActivity, object> GetCurrentDefaultActivity() { return new Pair<IActivity, object>(startActivity, null); }
			public BrainImpl _editor_impl { get { return impl; } }
			public string ProfilingName { get { return "TestBrain"; } }
			public void PushActivityInfo(ActivityInfo i) { }
			public void PopActivityInfo() { }
			public void OnPingPongActivity() { }
			public void OnBrokenBrain() { impl.OnBrokenBrain(); }
		}

		[Fact]
		public void ThoughtFiresEveryIntervalWhileItsConditionHolds()
		{
			var timer = new GameTimer();
			var activity = new IdleActivity();
			var brain = new TestBrain(activity, timer);

			bool awake = false;
			var fired = new List<int>();
			int second = 0;
			// The thought checks whether awake holds every 2 seconds of updater time and records
			// the current second when it fires.
			brain.CreateThought(activity).When(() => awake).Do(() => { fired.Add(second); return null; }).Every(2f);

			// The checks fall on seconds 2, 4, 6 and 8. awake turns true at second 5, so only the
			// checks at 6 and 8 fire.
			for (second = 1; second <= 8; second++)
			{
				if (second == 5)
					awake = true;
				timer.Updater.AdvanceTime(1f);
			}

			Assert.Equal(new[] { 6, 8 }, fired);
		}
	}
}
