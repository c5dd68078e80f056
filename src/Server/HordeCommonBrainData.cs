/*
 * Adds thirst to the common brain data for horde units. Persisted thirst is clamped to the number
 * of barrels drunk per batch; its rate and percentage decide the strike sign. Buffable factors and
 * the BeerManager's global factors scale the rate, and a reference-counted flag can switch it off.
 * Upgrades copy thirst and Dept before the base values.
 */
using Seltalia.Shared;
using System;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RCommonBrainDataClient))]
#pragma warning disable 108
    public class HordeCommonBrainData : CommonBrainData
    {
		#region IMonsterupgraded
		public override void UpgradeMonsterTo(Entity e) {
			HordeCommonBrainData commonBrainData = e.CmpOrAdd<HordeCommonBrainData>();

            // Thirst is clamped by the target's own BeerBarrels, so copying onto a unit with fewer
            // barrels lowers it.
            commonBrainData.Thirst = Thirst;
            commonBrainData.Dept = Dept;

            base.UpgradeMonsterTo(e);
		}


		#endregion

        [Description("Amount of barrels the unit drinks in one batch (it won't go to brewery before Thirst is so many barrels).")]
        [Synch, Persist]
        int beerBarrels = 1;

        [Buffable, Multiplicative, Persist, Hidden]
        public float BeerThirstFactorMultiplicative = 1;
        [Buffable, Additive, Persist, Hidden]
        public float BeerThirstFactorAdditive = 1;


        [Hidden]
        [Persist]
        [Synch]
        float thirst;
        [Persist, Hidden]
        private RefCountedBool noThirstGeneration = new RefCountedBool();

        [Description("Approximately each so many seconds, a horde unit goes to the brewery if the unit is idle and under no other thirst-influence.")]
        [Constant]
        [Persist]
        public float BeerThirstInterval = (float) TimeSpan.FromMinutes(4).TotalSeconds;

        [Persist]
        [Description("So many anger is generated per minute for every full batch (can be multiple barrels) of Thirst the unit has.")]
        public float AngerThirstPerMinute = 25;

        /// <summary>
        /// Gets or sets the thirst which is the amount of barrels a unit has to drink to relax.
        /// </summary>
        /// <value>The thirst.</value>
        [Additive]
        [Buffable]
        public float Thirst
        {
            get
            {
                return thirst;
            }
            set
            {
                // The upper bound is the batch size, so a full batch means a ThirstPercent of 100.
                ServerUtils.Set(this, ref thirst, MathEx.Clamp(value, 0, beerBarrels));
            }
        }

        public float BeerPerSecond
        {
            get
            {
                // Needs to be on for being able to consume beer
                // but does not mean it has to consume beer right now (if it has no thirs, if it ignores beer generation)
                if (NoThirstGeneration)
                    return 0;
                float factor = 1;

                BeerManager bm = Entity.GetManager<BeerManager>();
                if (bm != null) {
                    // Without a BeerManager both global factors are skipped and factor stays 1.
                    factor *= bm.GlobalThirstFactor;

                    MonsterGuardRoom customer = Entity.Cmp<MonsterGuardRoom>();
                    if (customer != null && customer.Running)
                        factor *= bm.GlobalThirstFactorWhileGuarding;
                }

                // One full batch builds over one interval. For example, 2 barrels with every
                // factor at 1 and the default 240-second interval give about 0.0083 barrels per
                // second, which fills the batch in 240 seconds.
                return BeerThirstFactorMultiplicative * BeerThirstFactorAdditive * BeerBarrels * factor / BeerThirstInterval;
            }
        }

        [Buffable]
        public int BeerBarrels
        {
            get
            {
                return beerBarrels;
            }
            set
            {
                ServerUtils.Set(this, ref beerBarrels, value);
            }
        }

        public RefCountedBool NoThirstGeneration
        {
            get { return noThirstGeneration.With(this, "NoThirstGeneration"); }
        }


        #region Logic properties

        public float ThirstPercent
        {
            get
            {
                // For example, thirst 1.5 with 3 barrels is 50. Zero barrels yields 0 instead of
                // dividing by zero.
                return BeerBarrels != 0 ? 100 * Thirst / BeerBarrels : 0;
            }
        }

        #endregion

        public override AnimationPropsEn GetStrikeReason() {
            // Dept together with a full batch gives the combined sign, then Dept alone, then full
            // thirst, and otherwise the base sign.
            if (Dept > 0 && ThirstPercent >= 100)
                return AnimationPropsEn.Sign_Gold_Thirst;
            else if (Dept > 0) 
                return AnimationPropsEn.Sign_Gold;
            else if (ThirstPercent >= 100)
                return AnimationPropsEn.Sign_Thirst;
            else 
                return base.GetStrikeReason();
        }
    }
}
