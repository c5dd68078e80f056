/*
 * Switches a goblin's attack between a plain attack and a backstab, depending on invisibility and
 * research. InitSkills, called first by every entry point, finds the child skills by name and, on
 * later calls, the backstab's research item in the RingMenuManager. Visibility changes, finished
 * research and the research item's own event all lead to RefreshAttackSkill. That method marks
 * AttackSkill dirty for sync and swaps the ring menu attack item. Becoming invisible also ends a
 * running fight through the "StopFight" thought that OnPush registers.
 */
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class GoblinAssassinFight : PlayerFightActivity
    {
        [EvilRequireComponent(typeof(RingMenuItem))]
        [Persist]
        private EntityTemplate skillItemAttack;
        [EvilRequireComponent(typeof(RingMenuItem))]
        [Persist]
        private EntityTemplate skillItemBackstab;

        private Skill attack;
        private Skill backstab;
        private Skill invisibility;
        private Thought stopFight;
        private ResearchItem backstabResearch;
        private UnitActionProvider actionProvider;

        /// <summary>
        /// The research lookup runs on each call until a research item is found, while the skill
        /// lookup runs only once because it is guarded by attack. On the very first call backstab
        /// is still null, so the research part can only succeed from the second call on.
        /// </summary>
        public void InitSkills()
        {
            if (backstab != null && backstabResearch == null)
            {
                var b = backstab.Entity.Cmp<SkillNeedsResearch>();
                var backstabResearchTemplate = b == null ? null : b.Research;
                if (backstabResearchTemplate != null)
                {
                    RingMenuManager manager = Entity.GetManager<RingMenuManager>(false);
                    if (manager != null)
                    {
                        backstabResearch = manager.GetItem(backstabResearchTemplate) as ResearchItem;
                        if (backstabResearch != null)
                        {
                            // RefreshAttackSkill is hooked to this research item only once,
                            // because backstabResearch is no longer null afterwards.
                            backstabResearch.OnResearched.Register0(RefreshAttackSkill);
                        }
                    }
                }
            }
            if (attack != null)
                return;
            attack = Entity.Child<Skill>("Attack");
            backstab = Entity.Child<Skill>("Backstab");
            invisibility = Entity.Child<Skill>("Invisibility");
        }

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            actionProvider = Entity.Cmp<UnitActionProvider>();
            Combat.Invisible.OnActivated.Register(OnBecomeInvisible);
            Combat.Invisible.OnDeactivated.Register(OnBecomeVisible);
            var ringMenuManager = Entity.GetManager<RingMenuManager>(false);
            if (ringMenuManager != null)
                ringMenuManager.OnResearchFinished.Register0(RefreshAttackSkill);
        }

        public override void OnPush()
        {
            base.OnPush();
            // The thought is kept so OnBecomeInvisible can trigger it; OnPush must have run before
            // an invisibility event arrives while the fight is Running.
            stopFight = Thought.WhenTriggered("StopFight").Stop();
        }

        private void RefreshAttackSkill()
        {
            InitSkills();
            Skill x = AttackSkill;
            Dirty_FightActivity.AttackSkill(this, x);
            RingMenuManager manager = Entity.GetManager<RingMenuManager>(false);
            if (manager != null)
            {
                // The menu item follows the result of AttackSkill: the backstab item only when
                // that result is the backstab skill.
                EntityTemplate template = x == backstab ? skillItemBackstab : skillItemAttack;
                actionProvider.SetAttack(template);
            }
        }

        void OnBecomeVisible()
        {
            RefreshAttackSkill();
        }

        /// <summary>
        /// When the fight activity is running, it is stopped through the trigger. Otherwise a
        /// still-running attack skill gets a stop thought at once.
        /// </summary>
        void OnBecomeInvisible()
        {
            RefreshAttackSkill();
            if (Running)
            {
                stopFight.Trigger();
            }
            else if (attack.Running)
            {
                attack.Thought.Every(0).Stop();
            }
        }

        /// <summary>
        /// Checks run in this order. Units not under RTS control don't cast invisibility before
        /// backstab is researched. RTS-controlled units don't attack or backstab while invisibility
        /// runs. Invisibility is never restarted while it runs. Everything else goes to the base
        /// rules.
        /// </summary>
        protected override bool ShouldUseSkill(Skill s, bool includeRunning)
        {
            InitSkills();
            bool isRtsControled = RtsControlledActivity.IsControlled(Entity);

            if (!isRtsControled && s == invisibility && backstabResearch != null && !backstabResearch.IsResearched)
            {
                DLog("ShouldUseSkill: ignore {0} because backstab not researched yet", s);
                return false;
            }
            if (invisibility.Running)
                if (s == attack || s == backstab)
                    if (isRtsControled)
                    {
                        DLog("ShouldUseSkill: ignore {0} because invisible and RTS controlled", s);
                        return false;
                    }

            if (invisibility.Running && s == invisibility)
            {
                DLog("ShouldUseSkill ignore {0} because its already running");
                return false;
            }
            return base.ShouldUseSkill(s, includeRunning);
        }

        [SynchDerived]
        public override Skill AttackSkill
        {
            get
            {
                InitSkills();

                // While research is pending the plain attack is used. Backstab is chosen only when
                // invisibility is running and Combat reports invisible. Example: research done and
                // invisibility running, but IsInvisible is false, so the result is attack.
                if (backstabResearch != null && !backstabResearch.IsResearched)
                {
                    return attack;
                }

                return invisibility.Running && Combat.IsInvisible ? backstab : attack;
            }
        }
    }
}
