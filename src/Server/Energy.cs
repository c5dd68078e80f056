/*
 * Tracks a unit's energy as an amount used out of Max, with Remaining derived as Max minus used.
 * Each write to EnergyUsed or EnergyRegeneration compares NeedsUpdate before and after. It adds or
 * removes a once-per-second OnEnergyRegeneration event, so ticking happens only while regeneration
 * can change the value. Writes to EnergyUsed also report the new Remaining through Dirty_Energy.
 * When usage lands exactly on Max they raise OnOutOfEnergy, and death forces that state.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class Energy : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist, Synch]
        float max = 100f;

        [Hidden, Persist]
        float energyUsed = 0;

        /// <summary>
        /// A positive rate lowers EnergyUsed by that amount each one-second tick; a negative rate
        /// raises it.
        /// </summary>
        [Persist, Description("Regenerated energy per second. May be negative in which case the unit looses energy over time.")]
        float energyRegeneration = 1f;

        [Hidden, Persist]
        RefCountedBool preventEnergyRegeneration = new RefCountedBool();


        [Multiplicative, Buffable]
        public float Max
        {
            get { return max; }
            set
            {
                // Remaining is re-reported only when ServerUtils.Set reports a change.
                if (ServerUtils.Set(this, 41214, ref max, value)) {
                    Dirty_Energy.Remaining(this, Remaining);
                }

            }
        }

        public Entity Entity { get; private set; }

        [Multiplicative, Buffable]
        public float EnergyRegeneration
        {
            get { return energyRegeneration; }
            set
            {

                bool oldneedsUpdate = NeedsUpdate();
                energyRegeneration = value;
                bool newNeedsUpdate = NeedsUpdate();

                if (oldneedsUpdate && !newNeedsUpdate) {
                    AI.Updater.RemoveEvent(OnEnergyRegeneration);
                }  else if (!oldneedsUpdate && newNeedsUpdate) {
                    AI.Updater.AddPeriodicEvent(OnEnergyRegeneration, 1f);
                }
            }
        }

        [Synch, Buffable]
        public float Remaining
        {
            get { return Max - EnergyUsed; }
            // Setting Remaining shifts usage by the given value instead of assigning it. Example:
            // with Max 100 and used 30, Remaining = 20 makes used 10 and Remaining 90, clamped to
            // 0..Max.
            set { EnergyUsed = MathEx.Clamp(EnergyUsed - value, 0f, Max); }
        }

        public bool TryUseEnergy(float amount)
        {
            // A negative amount fails and zero succeeds, both without touching state; overspending
            // fails without partial use. Example: Max 100, used 90: 15 returns false, while 10
            // succeeds and raises OnOutOfEnergy.
            if (amount <= 0)
                return amount == 0;

            if (EnergyUsed + amount > Max)
                return false;

            EnergyUsed += amount;

            return true;
        }

        public float RemainingPercent
        {
            get
            {
                // Guards the division when Max is zero or negative.
                if (Max <= 0)
                    return 0;
                return Remaining * 100f / Max;
            }
        }

        public EventRegistrar OnOutOfEnergy
        {
            get
            {
                return new EventRegistrar(this, "OnOutOfEnergy");
            }
        }

        public float EnergyUsed
        {
            get { return energyUsed; }
            set
            {
                bool oldneedsUpdate = NeedsUpdate();
                energyUsed = value;
                Dirty_Energy.Remaining(this, Remaining);
                bool newNeedsUpdate = NeedsUpdate();

                if (oldneedsUpdate && !newNeedsUpdate) {
                    AI.Updater.RemoveEvent(OnEnergyRegeneration);
                }
                else if (!oldneedsUpdate && newNeedsUpdate) {
                    AI.Updater.AddPeriodicEvent(OnEnergyRegeneration, 1f);
                }

                // Exact comparison. Clamping in OnEnergyRegeneration and OnDied produces exactly
                // Max, and so does a TryUseEnergy that spends exactly what is left.
                if (energyUsed == Max) {
                    OnOutOfEnergy.Raise();
                }
            }
        }

        private void OnEnergyRegeneration(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            if (PreventEnergyRegeneration)
                return;

            // Example: used 0.5 with regeneration 1 clamps to 0 rather than -0.5.
            EnergyUsed = MathEx.Clamp(EnergyUsed - EnergyRegeneration, 0f, Max);

            if (!NeedsUpdate()) {
                timedEvent.Interval = 0;
            }

        }

        public RefCountedBool PreventEnergyRegeneration
        {
            get { return preventEnergyRegeneration.With(this, "PreventEnergyRegeneration", 0); }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated) {
                if (NeedsUpdate()) {
                    AI.Updater.AddPeriodicEvent(OnEnergyRegeneration, 1f);
                }

                if (Entity.Combat != null) {
                    Entity.Combat.Died.Register0(OnDied);
                }

            }
        }

        void OnDied()
        {
            EnergyUsed = Max;
        }

        bool NeedsUpdate()
        {

            // True when regeneration can still move the value: a positive rate with energy spent,
            // or a negative rate with energy left. At full energy with a positive rate this is
            // false, so no event runs.
            return (EnergyUsed  > 0 && EnergyRegeneration > 0) || (Remaining > 0 && EnergyRegeneration < 0);
        }


    }
}
