/*
 * Adds resting to the common brain data for undead units. It keeps a non-negative resting value, a
 * per-second rate scaled by guarding, and its percentage of RestingPoints, which together choose
 * the strike sign. A reference-counted flag turns generation off. Upgrades copy resting before the
 * base values.
 */
using Seltalia.Shared;
using System;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RCommonBrainDataClient))]
#pragma warning disable 108
    public class UndeadCommonBrainData : CommonBrainData
    {
        [Hidden]
        [Persist]
        [Synch]
        float resting;

        [Description("Amount of resting points this unit generates during the Constants.RestingInterval. (Comparable to the BeerBarrels of horde units).")]
        [Synch, Persist]
        public float restingPoints = 1;

        [Description("So many anger is generated per minute for every 100% resting percentage the unit has (e.g. for RestingPoints=3, Resting=6 and AngerRestingPerMinute=25, 50 anger per minute is generated).")]
        [Persist]
        public float AngerRestingPerMinute = 25;

        [Persist, Hidden]
        private RefCountedBool noRestingGeneration = new RefCountedBool();

        #region custom properties

        public float Resting
        {
            get
            {
                return resting;
            }
            set
            {
                ServerUtils.Set(this, ref resting, Math.Max(0, value));
            }
        }

		[Buffable]
        public float RestingPoints
        {
            get
            {
                return restingPoints;
            }
            set
            {
                ServerUtils.Set(this, ref restingPoints, value);
            }
        }

        public float RestingPerSecond
        {
            get
            {
                // While the flag is held, no resting is generated regardless of guarding.
                if (NoRestingGeneration)
                    return 0;
                float factor = 1;
                // A running guard room applies the player's guarding factor. For example,
                // RestingPoints 1, factor 1.5 and a RestingInterval of 30 give 0.05 per second.
                MonsterGuardRoom customer = Entity.Cmp<MonsterGuardRoom>();
                if (customer != null && customer.Running){
                    PlayerStats stats = Entity.GetManager<PlayerStats>();
                    if(stats != null)
                        factor *= stats.GlobalWorshipOrRestingGenerationGuardingFactor;
                }
                return RestingPoints * factor / Constants.Instance.RestingInterval;
            }
        }

        public float RestingPercent
        {
            get
            {
                // For example, Resting 1.5 with RestingPoints 3 is 50. Zero points yields 0
                // instead of dividing by zero.
                return RestingPoints != 0 ? 100 * Resting / RestingPoints : 0;
            }
        }

        public RefCountedBool NoRestingGeneration
        {
            get { return noRestingGeneration.With(this, "NoRestingGeneration"); }
        }
        #endregion

        #region IMonsterupgraded

        public override void UpgradeMonsterTo(Entity e)
        {
            UndeadCommonBrainData commonBrainData = e.CmpOrAdd<UndeadCommonBrainData>();
			// Resting is copied first, and base.UpgradeMonsterTo then copies anger, boredom and
			// the cool-down flag.
			commonBrainData.Resting = Resting;
            base.UpgradeMonsterTo(e);
        }
        #endregion

        public override AnimationPropsEn GetStrikeReason() {
            // Dept with full resting gives the combined sign, then Dept alone, then full resting,
            // and otherwise the base sign.
            if (Dept > 0 && RestingPercent >= 100)
                return AnimationPropsEn.Sign_Gold_Resting;
            else if (Dept > 0) 
                return AnimationPropsEn.Sign_Gold;
            else if (RestingPercent >= 100)
                return AnimationPropsEn.Sign_Resting;
			else
                return base.GetStrikeReason();
        }
    }
}
