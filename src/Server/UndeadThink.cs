using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(UndeadCommonBrainData))]
	public class UndeadThink : ThinkBrainBase, IActivityPerform 
	{
		[NonSerialized]
		UndeadCommonBrainData data;

		public UndeadThink()
		{
		}
		
		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			
			data = this.Entity.Cmp<UndeadCommonBrainData>();
			angryBrain = this.Entity.CmpOrAdd<MonsterOnStrike>();
		}

		/// <summary>
		/// Called per think tick; anger rises from over-resting and from unpaid debt, both scaled
		/// from per-minute rates to per-second.
		/// </summary>
		public override void DoTestAnger(bool onlyDecrease)
		{
			var training = this.Entity.Cmp<MonsterTraining>();
			// No anger changes at all while training runs, not even the reset below.
			if (training != null && training.Running)
				return;
			
            {
			    if (data.RestingPercent >= 100f)
				    data.IncreaseAnger(data.RestingPercent / 100f * data.AngerRestingPerMinute / 60f);

			    var payday = this.Entity.Cmp<MonsterPayday>();
				if (payday != null && data.Dept > 0f)
					data.IncreaseAnger(data.Dept / (payday.EffectiveSalary == 0f ? 100f : payday.EffectiveSalary) * payday.AngerDeptsPerMinute / 60f);
			}

            // Anger is wiped only when neither cause is active.
            if (data.Dept == 0f && data.RestingPercent < 100f) // Hmm... ist zwar unsauber aber mir fällt gerade keine bessere Lösung ein. -.-
                data.Anger = 0f;
		}

        public override void OnPush()
        {
	        base.OnPush();
			Thought.Every(1f).Do(HandleResting).Quiet();
        }

	    private BrainInstruction HandleResting()
	    {
		    data.Resting += data.RestingPerSecond; // Muss nur einmal pro Sekunde passieren, ist aber trotzdem in Think, weil nur da die Anger-Werte feststehen.
		    return null; // und immer schlafen legen
	    }
	}
}
