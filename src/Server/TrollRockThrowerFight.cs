/*
 * A troll that switches between a mobile mode and a sieged mode, each with its own attack skill
 * and ring menu item. The IsSieged setter applies the armor and immobilization change through
 * ApplySiegedStuff, swaps the ring menu attack, and marks the state dirty for sync. Any teleport
 * unsieges the troll. Skills and menu items are resolved in OnEndCreateLate. ShouldUseSkill blocks
 * the attack that doesn't match the mode, and a minimum range applies only while sieged.
 */
using System;
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class TrollRockThrowerFight : PlayerFightActivity, IComponentCreationCallbackLate
    {
        [Synch, Persist] private bool isSieged;
        [EvilRequireComponent(typeof(Skill)), Persist] private EntityTemplate unsiegedAttackTemplate;
        [EvilRequireComponent(typeof(Skill)), Persist] private EntityTemplate siegedAttackTemplate;
        [EvilRequireComponent(typeof(RingMenuItem)), Persist] private EntityTemplate skillItemUnsieged;
        [EvilRequireComponent(typeof(RingMenuItem)), Persist] private EntityTemplate skillItemSieged;
        [NonSerialized] private Skill unsiegedAttack;
        [NonSerialized] private Skill siegedAttack;

        [BuffableAttribute]
        public bool IsSieged
        {
            get
            {
                return isSieged;
            }
            set
            {
                // Before initialization, only the field is set. A new entity that starts sieged
                // gets ApplySiegedStuff from OnEndCreate instead.
                if (!Entity.IsInitialized(this))
                {
                    isSieged = value;
                    return;
                }
                // The early return on an unchanged value means ApplySiegedStuff runs only on a
                // real change, so each armor and immobilize step is paired with its opposite.
                if (isSieged == value)
                {
                    return;
                }
                isSieged = value;
                ApplySiegedStuff();

                var manager = Entity.GetManager<RingMenuManager>(false);
                if (manager != null)
                {
                    EntityTemplate template = value ? skillItemSieged : skillItemUnsieged;
                    Entity.Cmp<UnitActionProvider>().SetAttack(template);
                }

                Dirty_TrollRockThrowerFight.IsSieged(this, isSieged);
                Dirty_FightActivity.AttackSkill(this, AttackSkill);
            }
        }

        public override float MinimumRange
        {
            get
            {
                // For example, with the default of 1 a sieged troll won't attack targets closer
                // than 1, while an unsieged one has no minimum.
                return IsSieged ? minimumRangeWhenSieged : 0;
            }
        }

        [SynchDerived]
        public override Skill AttackSkill
        {
            get
            {
                return IsSieged ? siegedAttack : unsiegedAttack;
            }
        }

        [Synch, Persist, EditorRadius("1,0,0")]
        private float minimumRangeWhenSieged = 1;

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated)
            {
                if (IsSieged)
                {
                    ApplySiegedStuff();
                }
                // Teleporting goes through the setter, so it also restores armor, mobility and the
                // menu item.
                Entity.Location.OnTeleport.Register0(Unsiege);
            }
        }

        void Unsiege()
        {
            IsSieged = false;
        }

        private void ApplySiegedStuff()
        {
            Combat combat = Entity.Combat;
            // Armor drops by 100 on siege and rises by 100 on unsiege.
            combat.Armor += IsSieged ? -100 : 100;
            // The immobilize count goes up when sieged and down when not, with this component as
            // the key.
            Entity.Cmp<Mover>().Immobilized.IncDec(IsSieged, this);
        }

        public void OnEndCreateLate(bool isNewCreated)
        {
            // Both attack skills are matched by template; if none matches, AttackSkill is null for
            // that mode.
            foreach (Skill s in SkillMaster.Skills)
            {
                if (s.Entity.TemplateNonScene == unsiegedAttackTemplate)
                    unsiegedAttack = s;
                if (s.Entity.TemplateNonScene == siegedAttackTemplate)
                    siegedAttack = s;
            }

            var uap = Entity.Cmp<UnitActionProvider>();
            if (uap != null && uap.ringMenu != null)
                for (int i = 0; i < uap.ringMenu.Length; i++)
                {
                    if (uap.ringMenu[i] == null)
                        continue;
                    // A ring item counts only if its RtsSkillItem default SkillTemplate equals one
                    // of the two attack templates.
                    var x = uap.ringMenu[i].Cmp<RtsSkillItem>();
                    EntityTemplate skillTemplate = x == null ? null : x.GetDefaultValue<EntityTemplate>("SkillTemplate");
                    if (skillTemplate == unsiegedAttackTemplate)
                        skillItemUnsieged = uap.ringMenu[i];
                    else if (skillTemplate == siegedAttackTemplate)
                        skillItemSieged = uap.ringMenu[i];
                }

            var attack = Entity.Attack;
            if (attack != null)
                attack.UpdateStats();
        }

        protected override bool ShouldUseSkill(Skill s, bool includeRunning)
        {
            // Only the skill matching the current mode may run; the base rules decide everything
            // else.
            if (s == unsiegedAttack && IsSieged)
                return false;
            if (s == siegedAttack && !IsSieged)
                return false;
            return base.ShouldUseSkill(s, includeRunning);
        }
    }
}
