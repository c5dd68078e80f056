using System;
using System.Collections.Generic;
using System.IO;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using Seltalia.Server.Scripting.Action;
using Seltalia.Server.Scripting.Condition;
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
		private readonly TestServer test = new TestServer();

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

		private static KeyValuePair<string, Block> Field(string name, Block value)
		{
			return new KeyValuePair<string, Block>(name, value);
		}

		private static Block Items(params Block[] items)
		{
			Block list = Block.Empty;
			foreach (Block item in items)
				list = list.Add("Item", item);
			return list;
		}

		private static Block SetCounter(int value)
		{
			return Element<ScriptAction>(new SetIntValue(),
				Field("Source", Serialized(new IntVariable(null, value))),
				Field("Destination", Serialized(new IntVariable("Counter", 0))));
		}

		private static Block CounterEquals(int value)
		{
			return Element<ScriptCondition>(new CompareInt(),
				Field("A", Serialized(new IntVariable("Counter", 0))),
				Field("Op", Serialized(CompareOperator.equal)),
				Field("B", Serialized(new IntVariable(null, value))));
		}

		private static int Counter
		{
			get { return World.Cmp<ScriptManager>().GetValue<int>("Counter"); }
		}

		private static void Tick(int frames)
		{
			for (int i = 0; i < frames; i++)
				TestServer.Tick();
		}


		/// <summary>
		/// Boots a world whose script fires every second (once only when playOnlyOnce), checks the
		/// conditions and runs the actions.
		/// </summary>
		private void Boot(bool playOnlyOnce, Block[] conditions, params Block[] actions)
		{
			Boot(EverySecond(), playOnlyOnce, conditions, actions);
		}

		private static Block EverySecond()
		{
			return Element<ScriptTrigger>(new PeriodicTrigger(), Field("Duration", Serialized(new FloatVariable(null, 1f))));
		}

		/// <summary>
		/// A unit-died trigger watching the global list "Watched"; the list is a field of its base class.
		/// </summary>
		private static Block WatchedUnitDied()
		{
			Block block = Serialized<ScriptTrigger>(new UnitDiedTrigger());
			Block inner = block.FindChild("__Value");
			Block units = Block.Empty.Add("Units", Serialized(new EntityListVariable("Watched", null)));
			return block.Remove("__Value").Add("__Value", inner.Remove("Base").Add("Base", units));
		}

		/// <summary>
		/// Boots a world with the globals Counter and Watched (an empty entity list), the script with the
		/// given trigger, and the other templates after it.
		/// </summary>
		private void Boot(Block trigger, bool playOnlyOnce, Block[] conditions, Block[] actions, params Block[] others)
		{
			Block world = TestServer.WorldTemplate().Add("PlayerEntityManager", Block.Empty)
				.Add("ScriptManager", Block.Empty.Add("GlobalVariables", Serialized<IScriptVariable[]>(new IScriptVariable[] {
					new IntVariable("Counter", 0), new EntityListVariable("Watched", new List<Entity>()) })));
			Block container = Block.Empty
				.Add("PlayOnlyOnce", Serialized(playOnlyOnce))
				.Add("Triggers", Items(trigger))
				.Add("Actions", Items(actions));
			if (conditions != null)
				container = container.Add("Conditions", Items(conditions));
			Block script = Block.Empty.Named("Script").Add("ScriptContainer", container);
			var templates = new List<Block> { world, script };
			templates.AddRange(others);
			test.Boot(templates.ToArray());
		}

		/// <summary>
		/// A unit with a Combat, added to the global list "Watched" as a script would add it.
		/// </summary>
		private static Combat WatchedUnit()
		{
			Entity unit = World.BeginCreate(typeof(Combat), typeof(Location));
			World.EndCreate(unit);
			// A unit gets valid, and so can send events, only at the next frame.
			TestServer.Tick();
			new EntityListVariable("Watched", null).AddEntity(World.Cmp<ScriptContainer>().VariableContainer, unit);
			return unit.Cmp<Combat>();
		}

		public void Dispose()
		{
			test.Dispose();
		}

		[Fact]
		public void PeriodicTriggerRunsAScriptThatSetsAGlobalVariable()
		{
			Boot(false, null, SetCounter(7));
			Assert.Equal(0, Counter);

			Tick(40);

			Assert.Equal(7, Counter);
		}

		[Fact]
		public void AFailingConditionKeepsTheActionsFromRunning()
		{
			Boot(false, new[] { CounterEquals(5) }, SetCounter(7));

			Tick(60);

			Assert.Equal(0, Counter);
		}

		[Fact]
		public void WaitDelaysTheNextActionByItsTime()
		{
			Block wait = Element<ScriptAction>(new Wait(), Field("Duration", Serialized(new FloatVariable(null, 2f))));
			Boot(true, null, SetCounter(1), wait, SetCounter(2));

			int frames = 0;
			while (Counter == 0 && frames++ < 60)
				Tick(1);
			Assert.Equal(1, Counter);

			// 2 s are 40 frames: still waiting after 30, done after 50.
			Tick(30);
			Assert.Equal(1, Counter);
			Tick(20);
			Assert.Equal(2, Counter);
		}

		[Theory]
		[InlineData(0, 7)]
		[InlineData(1, 3)]
		public void IfThenElseRunsThenWhenItsConditionsHoldElseOtherwise(int compared, int expected)
		{
			Block ifThenElse = Element<ScriptAction>(new IfThenElse(),
				Field("Conditions", Items(CounterEquals(compared))),
				Field("ThenActions", Items(SetCounter(7))),
				Field("ElseActions", Items(SetCounter(3))));
			Boot(true, null, ifThenElse);

			Tick(40);

			Assert.Equal(expected, Counter);
		}

		[Fact]
		public void GameOverWinsTheGameForItsOwner()
		{
			Block gameOver = Element<ScriptAction>(new GameOver(),
				Field("Player", Serialized(OwnerEn.SinglePlayer)),
				Field("Ending", Serialized(GameOver.Ending.Wins)));
			Block player = Block.Empty.Named("Player")
				.Add("Owner", "SinglePlayer").Add("PlayerStats", Block.Empty).Add("GameOverManager", Block.Empty);
			Boot(EverySecond(), true, null, new[] { gameOver }, TestServer.DungeonTemplate(), player);
			GameOverManager manager = GameOverManager.GetInstance(OwnerEn.SinglePlayer);
			Assert.False(manager.HasWon);

			Tick(40);

			Assert.True(manager.HasWon);
			Assert.False(manager.HasLost);
		}

		[Theory]
		[InlineData(1, 2)]
		[InlineData(0, 1)]
		public void WaitForTriggerGoesOnOnlyWhenItsConditionsHold(int compared, int expected)
		{
			Block waitForTrigger = Element<ScriptAction>(new WaitForTrigger(),
				Field("Triggers", Items(EverySecond())),
				Field("Conditions", Items(CounterEquals(compared))));
			Boot(true, null, SetCounter(1), waitForTrigger, SetCounter(2));

			Tick(100);

			Assert.Equal(expected, Counter);
		}

		[Fact]
		public void UnitDiedTriggerFiresWhenAWatchedUnitIsKilled()
		{
			Boot(WatchedUnitDied(), false, null, new[] { SetCounter(7) });
			Combat unit = WatchedUnit();
			Tick(40);
			Assert.Equal(0, Counter);

			unit.Kill();
			Tick(40);

			Assert.Equal(7, Counter);
		}
	}
}
