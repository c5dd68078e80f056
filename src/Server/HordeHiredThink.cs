/*
 * Drives anger and thirst for a hired horde creature. Once the brain is pushed, thirst rises every
 * second. DoTestAnger turns high thirst and unpaid debt into anger, and resets anger once both are
 * settled. OnEndCreate must run first, because it caches the brain data that the other methods
 * read.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(HordeCommonBrainData))]
	public class HordeHiredThink : ThinkBrainBase
	{
		[NonSerialized]
		private HordeCommonBrainData data;

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			data = Entity.Cmp<HordeCommonBrainData>();
			angryBrain = Entity.CmpOrAdd<MonsterOnStrike>();
		}

		public override void DoTestAnger(bool onlyDecrease)
		{
			// Thirst anger scales with how far thirst is past 100 percent: at 150 percent and 30
			// per minute, 1.5 * 30 / 60 adds 0.75.
			if (data.ThirstPercent >= 100f && !onlyDecrease)
			{
				data.IncreaseAnger(data.ThirstPercent / 100f * data.AngerThirstPerMinute / 60f);
			}

			MonsterPayday payday = Entity.Cmp<MonsterPayday>();
			if (payday != null && data.Dept > 0f && !onlyDecrease)
			{
				// A salary of zero is replaced by 100: a debt of 50 at 6 per minute then adds 50 /
				// 100 * 6 / 60 = 0.05.
				data.IncreaseAnger(data.Dept / ((payday.EffectiveSalary == 0f) ? 100f : payday.EffectiveSalary) * payday.AngerDeptsPerMinute / 60f);
			}

			// This runs even when onlyDecrease is true, so it is the one path that lowers anger.
			if (data.Dept == 0f && data.ThirstPercent < 100f)
			{
				data.Anger = 0f;
			}
		}

		public override void OnPush()
		{
			base.OnPush();
			Thought.Every(1f).Do(HandleThirst).Quiet();
		}

		private BrainInstruction HandleThirst()
		{
			data.Thirst += data.BeerPerSecond;
			return null;
		}
	}
}
