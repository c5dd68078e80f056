/*
 * Adds worship to the common brain data. It keeps a persisted, non-negative worship value, the
 * rate at which worship builds, and its percentage of WorshipPoints, which together decide the
 * strike sign. A reference-counted flag can switch generation off. Upgrades copy worship before
 * the base values.
 */
using Seltalia.Shared;
using System;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(RCommonBrainDataClient))]
#pragma warning disable 108
	public class DemonCommonBrainData : CommonBrainData
    {
		[Hidden]
		[Persist]
		[Synch]
		float worship;

		[Description("Amount of worship points this unit generates during the Constants.WorshipInterval. (Comparable to the BeerBarrels of horde units).")]
		[Buffable]
		[Persist]
		public float WorshipPoints = 1;

		[Description("So many anger is generated per minute for every 100% worship percentage the unit has (e.g. for WorshipPoints=3, Worship=6 and AngerWorshipPerMinute=25, 50 anger per minute is generated).")]
		[Persist]
		public float AngerWorshipPerMinute = 25;

        [Persist, Hidden]
        private RefCountedBool noWorshipGeneration = new RefCountedBool();


        #region custom properties

		public float Worship
		{
			get
			{
				return worship;
			}
			set
			{
				ServerUtils.Set(this, ref worship, Math.Max(0, value));
			}
		}

		public float WorshipPerSecond
		{
			get
			{
                // While NoWorshipGeneration is set, the rate is zero whatever the guarding state.
                if (NoWorshipGeneration)
                    return 0;
                float factor = 1;
                // A running guard room multiplies the rate by the player's guarding factor. For
                // example, WorshipPoints 3, factor 2 and a WorshipInterval of 60 give 0.1 per
                // second.
                MonsterGuardRoom customer = Entity.Cmp<MonsterGuardRoom>();
                if (customer != null && customer.Running){
                    PlayerStats stats = Entity.GetManager<PlayerStats>();
                    if(stats != null)
                        factor *= stats.GlobalWorshipOrRestingGenerationGuardingFactor;
                }
                return WorshipPoints * factor / Constants.Instance.WorshipInterval;
			}
		}

		public float WorshipPercent
		{
			get
			{
				// Worship as a percentage of one interval's points. For example, Worship 1.5 with
				// WorshipPoints 3 is 50. Zero points yields 0 instead of dividing by zero.
				return WorshipPoints != 0 ? 100 * Worship / WorshipPoints : 0;
			}
		}

        public RefCountedBool NoWorshipGeneration
        {
            get { return noWorshipGeneration.With(this, "NoWorshipGeneration"); }
        }

		#endregion

		#region IMonsterupgraded

		public override void UpgradeMonsterTo(Entity e)
		{
			DemonCommonBrainData commonBrainData = e.CmpOrAdd<DemonCommonBrainData>();
			commonBrainData.Worship = Worship;
			base.UpgradeMonsterTo(e);
		} 
		#endregion

        public override AnimationPropsEn GetStrikeReason() {
            // Dept together with full worship gives the combined sign. Each condition alone gives
            // its own sign, and neither falls back to the base.
            if (Dept > 0 && WorshipPercent >= 100)
                return AnimationPropsEn.Sign_Gold_Admiration;
            else if (Dept > 0) 
                return AnimationPropsEn.Sign_Gold;
            else if (WorshipPercent >= 100)
                return AnimationPropsEn.Sign_Admiration;
            else 
                return base.GetStrikeReason();
        }
    }
}
