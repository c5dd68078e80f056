using System.Collections.Generic;
using System.Reflection;
using Seltalia.Server;
using Seltalia.Shared;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// The rules that rest on the foundation types: damage with shield, armour and crit; the
	/// resurrection delay formula; the updater's timed and periodic events; which fields a save keeps;
	/// the reflection wrapper's instance members.
	/// </summary>
	public class FoundationTests
	{
		private static DamageAspect Bonus(Aspect aspect, float percent)
		{
			return new DamageAspect { Aspect = aspect, DamageBonus = percent };
		}

		[Theory]
		// shield 4 takes 4 of 10, armour 2 leaves 4, +50% against a Melee-vulnerable target gives 6, crit x2 = 12, +1 true damage
		[InlineData(10f, 4f, 2f, 0f, true, 2f, 1f, 13f, 0f)]
		// a hit the shield takes completely stays 0 even with crit; only true damage gets through
		[InlineData(3f, 5f, 0f, 0f, true, 2f, 1f, 1f, 2f)]
		// armour (halved by 50% IgnoreArmor) above the rest is floored to 1 before crit x1.5; no bonus
		[InlineData(10f, 4f, 20f, 50f, false, 1.5f, 0f, 1.5f, 0f)]
		public void DamageGoesThroughShieldArmourBonusAndCrit(float amount, float shield, float armour, float ignoreArmorPercent, bool meleeVulnerable, float crit, float trueDamage, float expected, float shieldLeft)
		{
			var aspects = new List<DamageAspect> { Bonus(Aspect.Melee, 50f) };
			if (ignoreArmorPercent > 0)
				aspects.Add(Bonus(Aspect.IgnoreArmorPercent, ignoreArmorPercent));
			var damage = new Damage { Amount = amount, Aspects = aspects.ToArray() };
			bool hasBonus;

			float dealt = damage.Calculate(meleeVulnerable ? Aspect.Melee : Aspect.Ranged, crit, armour, trueDamage, 1f, default(Damage), ref shield, out hasBonus);

			Assert.Equal(expected, dealt, 3);
			Assert.Equal(shieldLeft, shield, 3);
			Assert.Equal(meleeVulnerable, hasBonus);
		}

		[Fact]
		public void ResurrectionDelayGrowsPerDeathUpToAMinuteAndSurvivesASave()
		{
			var field = typeof(AutoResurrectAtThroneRoom).GetField("resurrectionTime", BindingFlags.Instance | BindingFlags.NonPublic);
			var formula = (Formula)field.GetValue(new AutoResurrectAtThroneRoom());

			Assert.Equal(20f, formula.Evaluate(null, 1));
			Assert.Equal(30f, formula.Evaluate(null, 2));
			Assert.Equal(60f, formula.Evaluate(null, 5));
			Assert.Equal(60f, formula.Evaluate(null, 9));

			// a designer's formula (the distance fall-off of SkillDamageDecreasingByDistance) read back from a save
			Block saved = Factory<Formula>.Instance.SerializeBlock(new Formula("(1 - d^2) / 2"));
			Formula loaded = Factory<Formula>.Instance.DeserializeBlock(Block.Parse(saved.ToString()));
			Assert.Equal(0.375f, loaded.Evaluate(null, 0.5f), 4);
		}

		private class Recorder : IValidatableObject
		{
			public readonly List<string> Calls = new List<string>();
			public void First(float late, Updater.TimedEvent e) { Calls.Add("first"); }
			public void Second(float late, Updater.TimedEvent e) { Calls.Add("second"); }
			public void Same(float late, Updater.TimedEvent e) { Calls.Add("same"); }
			public void Tick(float late, Updater.TimedEvent e) { Calls.Add("tick"); }
		}

		[Fact]
		public void UpdaterRunsDueEventsInTimeOrderAndRepeatsPeriodicOnes()
		{
			var updater = new Updater();
			var r = new Recorder();
			updater.AddTimedEvent(r.Second, 2f, r);
			updater.AddTimedEvent(r.First, 1f, r);
			updater.AddTimedEvent(r.Same, 1f, r);
			updater.AddPeriodicEvent(r.Tick, 0.75f, r);

			updater.AdvanceTime(1f);
			Assert.Equal(new[] { "tick", "first", "same" }, r.Calls);

			r.Calls.Clear();
			updater.AdvanceTime(1f);
			Assert.Equal(new[] { "tick", "second" }, r.Calls);

			// a late frame: the periodic event is due at 2.25 and again at 3.0, so it runs twice
			r.Calls.Clear();
			updater.AdvanceTime(1f);
			Assert.Equal(new[] { "tick", "tick" }, r.Calls);
		}

		public class Chest
		{
			[Persist] private int gold;
			[NoPersist] public int cachedValue;
			public string label;

			public int Gold { get { return gold; } set { gold = value; } }
		}

		[NoDefaultPersist]
		public class StrictChest
		{
			[Persist] public int gold;
			public string label;
		}

		[Fact]
		public void SaveKeepsPersistAndPublicFieldsButNotNoPersistOnes()
		{
			var chest = new Chest { Gold = 12, cachedValue = 99, label = "hoard" };
			Block block = Factory<Chest>.Instance.SerializeBlock(chest);
			Chest loaded = Factory<Chest>.Instance.DeserializeBlock(Block.Parse(block.ToString()));

			Assert.Equal(12, loaded.Gold);
			Assert.Equal("hoard", loaded.label);
			Assert.Equal(0, loaded.cachedValue);

			// with NoDefaultPersist only the fields marked Persist are kept
			var strict = new StrictChest { gold = 7, label = "hidden" };
			StrictChest strictLoaded = Factory<StrictChest>.Instance.DeserializeBlock(Block.Parse(Factory<StrictChest>.Instance.SerializeBlock(strict).ToString()));
			Assert.Equal(7, strictLoaded.gold);
			Assert.Null(strictLoaded.label);
		}

		[Fact]
		public void InternalClassReachesInstanceMembersAndConstructorArguments()
		{
			InternalClass vector = InternalClass.InstantiateInternal("Vector3", 1f, 2f, 3f);
			Assert.Equal(2f, vector.Get<float>("y"));

			var terrainData = new UnityEngine.TerrainData();
			new InternalClass(terrainData).Call("SetHeights", 0, 0, new float[,] { { 0.5f } });
			Assert.Equal(300f, terrainData.GetHeight(0, 0));
			Assert.Equal(16, Seltalia.Evil.TerrainDataExtensions.GetAlphamapTexture(terrainData, 0).width);
			Assert.NotNull(InternalClass.GetMethod(typeof(UnityEngine.TerrainData), "GetAlphamapTexture", new[] { typeof(int) }));
		}
	}
}
