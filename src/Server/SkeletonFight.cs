/*
 * Lets a skeleton switch between a sword skill and a bow skill through the buffable UseBow flag.
 * OnEndCreateLate finds both skills in SkillMaster by template, and the matching ring menu items
 * by their SkillTemplate default. Until then AttackSkill returns null. ShouldUseSkill blocks
 * whichever skill doesn't match the flag, and the setter swaps the ring menu attack and marks
 * UseBow and AttackSkill dirty for sync.
 */
using System;
using Seltalia.Shared;
namespace Seltalia.Server
{
    class SkeletonFight : PlayerFightActivity, IComponentCreationCallbackLate
    {
        [Synch, Persist] private bool useBow;
        [EvilRequireComponent(typeof(Skill)), Persist] private EntityTemplate swordAttackTemplate;
        [EvilRequireComponent(typeof(Skill)), Persist] private EntityTemplate bowAttackTemplate;
        [EvilRequireComponent(typeof(RingMenuItem)), Persist] private EntityTemplate skillItemSword;
        [EvilRequireComponent(typeof(RingMenuItem)), Persist] private EntityTemplate skillItemBow;
        [NonSerialized] private Skill swordAttack;
        [NonSerialized] private Skill bowAttack;

        [BuffableAttribute]
        bool UseBow
        {
            get
            {
                return useBow;
            }
            set
            {
                // Before the entity is initialized, only the field is set; the ring menu swap and
                // dirty marks are left out.
                if (!Entity.IsInitialized(this))
                {
                    useBow = value;
                    return;
                }
                // Setting the same value again does nothing, so no menu swap or sync happens.
                if (useBow == value)
                {
                    return;
                }
                useBow = value;

                var manager = Entity.GetManager<RingMenuManager>(false);
                // The ring menu attack item is swapped only when the entity has a RingMenuManager.
                if (manager != null)
                {
                    EntityTemplate template = value ? skillItemBow : skillItemSword;
                    Entity.Cmp<UnitActionProvider>().SetAttack(template);
                }
                Dirty_SkeletonFight.UseBow(this, useBow);
                Dirty_FightActivity.AttackSkill(this, AttackSkill);
            }
        }
        [SynchDerived]
        public override Skill AttackSkill
        {
            get
            {
                return useBow ? bowAttack : swordAttack;
            }
        }

        public void OnEndCreateLate(bool isNewCreated)
        {
            foreach (Skill s in SkillMaster.Skills)
            {
                if (s.Entity.TemplateNonScene == swordAttackTemplate)
                    swordAttack = s;
                if (s.Entity.TemplateNonScene == bowAttackTemplate)
                    bowAttack = s;
            }
            var uap = Entity.Cmp<UnitActionProvider>();
            if (uap != null && uap.ringMenu != null)
                for (int i = 0; i < uap.ringMenu.Length; i++)
                {
                    if (uap.ringMenu[i] == null)
                        continue;
                    var x = uap.ringMenu[i].Cmp<RtsSkillItem>();
                    // A ring item counts only if it has an RtsSkillItem whose default
                    // SkillTemplate equals one of the two attack templates; items matching neither
                    // are left alone.
                    EntityTemplate skillTemplate = x == null ? null : x.GetDefaultValue<EntityTemplate>("SkillTemplate");
                    if (skillTemplate == swordAttackTemplate)
                        skillItemSword = uap.ringMenu[i];
                    else if (skillTemplate == bowAttackTemplate)
                        skillItemBow = uap.ringMenu[i];
                }

            // Attack stats are refreshed once the skills are resolved.
            var attack = Entity.Attack;
            if (attack != null)
                attack.UpdateStats();
        }

        protected override bool ShouldUseSkill(Skill s, bool includeRunning)
        {
            // Only the skill matching useBow may run; the base rules decide everything else.
            if (s == swordAttack && useBow)
                return false;
            if (s == bowAttack && !useBow)
                return false;
            return base.ShouldUseSkill(s, includeRunning);
        }
    }
}
