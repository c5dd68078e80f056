/*
 * Base for relax activities. It only competes for priority once boredom has reached 100 or the
 * monster is already cooling down from boredom. OnPop clears the cooling-down flag once boredom is
 * at or below BoredomDecreaseUntil and stops the evil interest. IsBored and NoBoredom both compare
 * boredom against that floor.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public abstract class RelaxActivity : MonsterActivity
	{
		[Persist]
		[Buffable]
		[Description("Quality of this relax activity. The boredom won't decrease below this value.")]
		public float BoredomDecreaseUntil;

		[Hidden]
		[Persist] private float boredomWhenStarted;

		protected RelaxActivity()
		{
		}

		public override float EffectivePriority
		{
			get
			{
				if (Data.Boredom < 100 && !Data.CoolingDownFromBoredom) return 0;
				return base.EffectivePriority;
			}
		}

		public override void OnPush()
		{
			base.OnPush();
			// Boredom at the start is kept for subclasses and reset to 0 in OnPop.
			boredomWhenStarted = Data.Boredom;
		}

		public override void OnPop()
		{
			base.OnPop();
			if (NoBoredom())
			{
				Data.CoolingDownFromBoredom = false;
			}
			StopEvilInterest();
			boredomWhenStarted = 0f;
		}

		protected bool IsBored()
		{
			return Data.Boredom > BoredomDecreaseUntil;
		}

		protected bool NoBoredom()
		{
			return Data.Boredom <= BoredomDecreaseUntil;
		}
	}
}
