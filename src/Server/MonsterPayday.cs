/*
 * Lets a hired monster collect its salary: every payday adds EffectiveSalary to the monster's debt
 * (Data.Dept), and this activity then walks to a gold pile and pays from it. EffectivePriority
 * fills the treasury list of pile positions that PerformAll moves to, so PerformAll depends on a
 * priority check having run first. The cached TreasureManager is refreshed when the owner changes,
 * and OnPop hands over to the brain's anger test.
 */
namespace Seltalia.Server
{
    using System.Collections.Generic;
    using System.Linq;
    using Seltalia.Shared;

    public class MonsterPayday : MonsterActivity, IActivityPerformAll, IBrainDescription
    {
        /// <summary>
        /// Not serialized; OnEndCreate and owner changes refill it through CacheManager.
        /// </summary>
        [System.NonSerialized]
        TreasureManager treasureManager;

        [Persist]
        [global::DescriptionAttribute("The monster wants that many gold at every payday.")]
        float salary;

        /// <summary>
        /// Setting the salary also reports the changed EffectiveSalary through Dirty_MonsterPayday.
        /// </summary>
        [Buffable]
        float Salary
        {
            get { return salary; }
            set
            {
                salary = value;
                Dirty_MonsterPayday.EffectiveSalary(this, EffectiveSalary);
            }
        }

        [global::DescriptionAttribute("Amount of anger generated per minute and per one whole salary depts.")]
        [Persist]
        public float AngerDeptsPerMinute = 20.0f;

        /// <summary>
        /// Base salary scaled by the global SalaryFactor, so a salary of 100 with a factor of 1.5
        /// yields 150 per payday.
        /// </summary>
        [Synch]
        public float EffectiveSalary
        {
            get
            {
                return salary * Constants.Instance.SalaryFactor;
            }
        }

        [Synch]
        string fetchGoldVariation;

        string FetchGoldVariation
        {
            get { return fetchGoldVariation; }
            set { Set(ref fetchGoldVariation, value); }
        }
        
        public override float BasePriority => Constants.Instance.PriorityPayday;

        /// <summary>
        /// Positions of piles holding currency, filled by FillPossibleTreasuryForPayingDepts and
        /// used as movement targets.
        /// </summary>
        List<Pos> treasury = new List<Pos>();

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            CacheManager();
            // The payday and owner-change handlers are registered only for newly created entities,
            // and the payday handler only for entities with HiringInfo.
            if (isNewCreated)
            {
                if (Entity.Has<HiringInfo>())
                {
                    PaydayCounter.Payday.Register(OnPayday);
                }
                Entity.OnOwnerChanged.Register0(CacheManager);
            }
        }

        private void CacheManager()
        {
            treasureManager = Entity.GetManager<TreasureManager>(false);
        }

        /// <summary>
        /// Adds one salary to the debt and asks the brain to re-check its activities. Nothing
        /// happens when there is no treasure manager or no brain data.
        /// </summary>
        void OnPayday()
        {
            if (treasureManager == null)
            {
                return;
            }

            if (Data == null)
            {
                return;
            }
            Data.Dept += EffectiveSalary;
            ThinkBrainBase brainBase = Entity.Cmp<ThinkBrainBase>();
            if (brainBase!=null)
            {
                brainBase.CheckHasBetterActivity();
            }
        }

        public override float EffectivePriority
        {
            get
            {
                if (Data.Dept <= 0)
                {
                    return 0;
                }
                // Usable and non-usable gold both count.
                float availableGold = treasureManager.Current + treasureManager.CurrentNonUsable;
                if (availableGold <= 0)
                {
                    return 0;
                }
                FillPossibleTreasuryForPayingDepts();
                if (treasury.Count((t) => Entity.IsReachable(t)) == 0)
                {
                    return 0;
                }
                // Unless the player picked it up, the monster waits until it can pay at least the
                // smaller of one salary and the whole debt. With salary 150, debt 300 and gold 100
                // this returns 0; with gold 200 it goes on.
                if (!HasEvilInterest
                    && availableGold < MathEx.Min(EffectiveSalary, Data.Dept)
                    && Data.Dept > availableGold
                )
                {
                    return 0;
                }
                return base.EffectivePriority;
            }
        }

        public void FillPossibleTreasuryForPayingDepts()
        {
            // The list is cleared first so no stale piles remain; with no gold at all it stays
            // empty.
            treasury.Clear();
            if (treasureManager.Current + treasureManager.CurrentNonUsable == 0)
            {
                return;
            }
            treasureManager.GetAllPilesWithCurrency(treasury);
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            // Holds the rounded debt before paying and, after PayFrom, the rounded amount paid. A
            // debt of 150 with 30 left gives 120, shown as -120 gold.
            int displayGoldDept = MathEx.RoundToInt(Data.Dept);

            using (Thought.When(NoMoreDepts).Stop())
            {
                // Moves to any one of the collected pile positions, within 0.75 units; if the move
                // fails, it waits a second and aborts.
                Mover.MovementData fetchGold = Mover.MovementData.Move(treasury, 0.75f);
                yield return Wait(Mover, fetchGold);
                if (fetchGold.Status != Seltalia.Server.Mover.Status.Success)
                {
                    yield return Wait(1);
                    yield return Abort();
                }
                // Optional fetch_gold animation: its clip is synced through FetchGoldVariation and
                // payment waits for its length.
                var anim = Entity.ServerAnimation.GetRandomAnimation("fetch_gold");
                if (anim!=null && anim.EffectiveLength>0)
                {
                    FetchGoldVariation = anim.Clip;
                    yield return Wait(anim.EffectiveLength);
                }
                float tmpDept = Data.Dept;
                // PayFrom takes gold from the current tile and lowers the local copy of the debt
                // through ref; the result is then written back to Data.Dept.
                treasureManager.PayFrom(Entity.Location.Tile, ref tmpDept);
                Data.Dept = tmpDept;
                displayGoldDept -= MathEx.RoundToInt(Data.Dept);
            }
            if (displayGoldDept > 0)
            {
                RPopup.FloatingNumberOn(Entity, -displayGoldDept, FloatingNumber.Gold);
            }
        }

        public override void OnPop()
        {
            base.OnPop();
            // After leaving, the brain re-tests anger with true passed in, and the synced
            // animation variation is cleared.
            ThinkBrainBase brain = Entity.Cmp<ThinkBrainBase>();
            if (brain != null)
            {
                brain.DoTestAnger(true);
            }
            FetchGoldVariation = null;
        }

        bool NoMoreDepts()
        {
            return Data.Dept <= 0;
        }

        public override System.Type RoomTypeForEvilInterest
        {
            get
            {
                return typeof (Treasury);
            }            
        }

        protected override void OnDecideEvilInterestRoom(EvilHandPickup.DecideEvilInterest decider)
        {
            // Offers a treasury as interest target only while the monster is owed salary.
            if (Data.Dept>0)
            {
                base.OnDecideEvilInterestRoom(decider);    
            }
        }

        public ActivityInfo ActivityInfo => new ActivityInfo
        {
            ActivityDescription = Loca.activity_gold,
            ActivityType = Data.IsStriking ? ActivityTypeEn.Angry : ActivityTypeEn.Payday
        };

        /// <summary>
        /// Returns 0 for entities without a payday component.
        /// </summary>
        public static float GetSalary(Entity e)
        {
            MonsterPayday p = e.Cmp<MonsterPayday>();
            return p == null ? 0 : p.EffectiveSalary;
        }
    }
}
