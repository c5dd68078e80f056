/*
 * Shared base for activities in which a monster actively works at a workplace. Subclasses supply
 * HasNoWorkplace and DoHandleActiveWorking. OnPush starts a one-second tick that, while
 * ActiveWorking is set, adds boredom, grants production XP and passes EffectivePointsPerMinute /
 * 60 to the subclass. EffectivePriority drops to zero while blocked, while cooling down from
 * boredom or without a workplace, and the activity stops when the monster is totally bored or
 * loses its workplace.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public abstract class MonsterProductionBase : MonsterActivity
    {
        [Synch]
        [Persist]
        [Seltalia.Shared.Constant]
        Seltalia.Shared.Loca.Entry JobTitle;

        [Seltalia.Shared.Constant]
        [Synch]
        [Persist]
        Loca.Entry JobDescription;

        [Synch]
        [Hidden]
        [Persist]
        [Seltalia.Shared.Constant]
        private bool hasJob = true;

        [Persist]
        [Buffable]
        [global::DescriptionAttribute("Boredom generated per minute while actively working (not while walking to/from the working room).")]
        float boredomPerMinute = 60;

        [Hidden]
        [Persist]
        [Buffable]
        [Additive]
        float boredomPerMinutePerkFactor = 1;

        [Persist]
        [Buffable]
        [Multiplicative]
        float pointsPerMinute = 80;

        [Synch]
        [Buffable]
        [Additive]
        public float PointsPerMinutePerkBonusFactor
        {
            get { return pointsPerMinutePerkBonusFactor; }
            set { Set(ref pointsPerMinutePerkBonusFactor, value); }
        }

        [Hidden]
        [Persist]
        float pointsPerMinutePerkBonusFactor = 1;

        /// <summary>
        /// Points per minute times the perk bonus factor, so 80 × 1 = 80, handed on as 80/60 ≈ 1.33
        /// per tick.
        /// </summary>
        public float EffectivePointsPerMinute => pointsPerMinute * pointsPerMinutePerkBonusFactor;
        /// <summary>
        /// Default 60 × 1 gives 1 boredom per one-second tick.
        /// </summary>
        public float EffectiveBoredomPerMinute => boredomPerMinute * boredomPerMinutePerkFactor;

        [Synch]
        [Hidden]
        [Persist]
        protected bool activeWorking;

        protected bool ActiveWorking
        {
            get { return activeWorking; }
            set { Set(ref activeWorking, value); }
        }

        public override float BasePriority => Constants.Instance.PriorityProduction;

        [Persist]
        [Hidden]
        [global::DescriptionAttribute("Safeguard against issues where monster repeatedly re-entering production almost every frame.")]
        float blockProductionUntil;

        /// <summary>
        /// HasNoWorkplace runs only after the other checks pass; subclasses may search for and
        /// assign a workplace inside it.
        /// </summary>
        public override float EffectivePriority
        {
            get {
                if (blockProductionUntil > AI.Time)
                {
                    return 0.0f;
                }

                float basePrio = base.EffectivePriority;
                if (basePrio == 0) {
                    return 0.0f;
                }

                if (Data.CoolingDownFromBoredom)
                {
                    return 0.0f;
                }

                if (HasNoWorkplace())
                {
                    return 0;
                }

                return basePrio;
            }
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            
            SceneInfo info = ServerUtils.CurrentSceneInfo;

            // For scenes whose SaveVersion is below 5, NaN boredom, thirst and beer thirst factor
            // are reset to 0, 0 and 1. A NaN boredomPerMinute is reloaded from the template's
            // default for this component type.
            if (info.SaveVersion < 5)
            {

                if (Data != null)
                {
                    if (float.IsNaN(Data.Boredom))
                    {
                        Data.Boredom = 0f;
                    }

                    HordeCommonBrainData hcbdata = Data as HordeCommonBrainData;
                    if (hcbdata != null)
                    {
                        if (float.IsNaN(hcbdata.Thirst))
                        {
                            hcbdata.Thirst = 0f;
                        }
                        if (float.IsNaN(hcbdata.BeerThirstFactorMultiplicative))
                        {
                            hcbdata.BeerThirstFactorMultiplicative = 1f;
                        }
                    }
                }

                if (float.IsNaN(boredomPerMinute))
                {
                    boredomPerMinute = Entity.Template.Cmp(GetType()).GetDefaultValue<float>("BoredomPerMinute");
                }

            }
        }

        protected abstract BrainInstruction DoHandleActiveWorking(float production);
        protected abstract bool HasNoWorkplace();

        /// <summary>
        /// One tick: production and boredom are per-minute rates divided by 60, one XP goes to the
        /// basic production perk if the entity has it, and the subclass result is returned as the
        /// tick's instruction.
        /// </summary>
        private BrainInstruction HandleActiveWorking()
        {
            float production = EffectivePointsPerMinute / 60f;
            Data.IncreaseBoredom(EffectiveBoredomPerMinute / 60f);

            PerkLevelUpBasicProduction xpReceiver = Entity.Cmp<PerkLevelUpBasicProduction>();
            if (xpReceiver!=null)
            {
                xpReceiver.ReceiveXP(1, false);
            }

            return DoHandleActiveWorking(production);
        }

        public override void OnPush()
        {
            // ActiveWorking starts false, so the tick registered below adds no boredom or
            // production until a subclass sets it.
            ActiveWorking = false;
            Thought.When(Data.TotallyBored).Stop();
            Thought.When(HasNoWorkplace).Stop();
            Thought.Every(1).When(IsActiveWorking).Do(HandleActiveWorking).Quiet();
        }

        bool IsActiveWorking()
        {
            return ActiveWorking;
        }

        public override void OnPop()
        {
            base.OnPop();
            ActiveWorking = false;
        }
    }
}
