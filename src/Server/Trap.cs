/*
 * Keeps a trap's enabled state and its self-damage. The trap hurts itself once per trigger through
 * OnSomeoneEnter and per second while IsSomeoneAffected holds, but only while enabled and alive. A
 * Gimmick's deactivation switches it off and back on. A toggleable, self-targeted child skill
 * named Skill runs while the trap is enabled and is canceled when it is disabled. Another child
 * skill starts and stops with IsSomeoneAffected.
 */
using System;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Gimmick))]
    [EvilRequireComponent(typeof(Combat))]
    public class Trap : IComponent, IComponentCreationCallback, IComponentSynch, IComponentUpdate
    {
        #region Persist

        [Persist, Synch, Hidden]
        bool isEnabled = true;

        [Persist, Synch, Hidden]
        RefCountedBool isSomeoneAffected = new RefCountedBool();

        [Description("Damage taken per second while someone is affected by the trap."), Persist]
        float selfDamagePerSecond;

        [Description("Damage taken every time an enemy is affected by the trap."), Persist]
        float selfDamagePerTrigger;

        [Constant, AllowNull, Persist, OwnChild, EvilRequireComponent(typeof(Skill))]
        EntityTemplate skillSomeoneAffected;
        /// <summary>
        /// NonSerialized, so it is reassigned in OnEndCreate on every creation.
        /// </summary>
        [NonSerialized]
        Combat combat;
        [NonSerialized]
        Skill toggleSkill;
        #endregion

        public Entity Entity { get; private set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { ServerUtils.Set(this, 12598, ref isEnabled, value); }
        }



        public RefCountedBool IsSomeoneAffected
        {
            get { return isSomeoneAffected.With(this, "IsSomeoneAffected", 19067); }
        }

        void SelfDamage(float amount)
        {
            // Disabled or dead traps, and zero amounts, deal no self-damage.
            if (!IsEnabled || !combat.Alive || amount == 0)
                return;

            combat.ReceiveDamage(new Combat.DamageData {TrueDamage = amount, CanDamageIgnored = true, NoVisualization = true});
        }

        public void Update()
        {
            // Scaled by frame time; for example, 10 per second with a 0.1-second DeltaTime deals 1
            // damage this update.
            if (selfDamagePerSecond > 0 && IsEnabled && IsSomeoneAffected && combat.Alive)
                SelfDamage(selfDamagePerSecond * AI.DeltaTime);
        }

        public void OnEndCreate(bool isNewCreated)
        {
            combat = Entity.Combat;

            // Event hooks are made only for a newly created trap, while combat and toggleSkill are
            // fetched on every creation.
            if (isNewCreated)
            {
                Gimmick gimmick = Entity.Cmp<Gimmick>();
                if (gimmick != null)
                {
                    gimmick.Deactivated.OnActivated.Register(Disable);
                    gimmick.Deactivated.OnDeactivated.Register(Enable);
                    // A gimmick that starts deactivated starts the trap disabled; building the
                    // gimmick then enables it.
                    if (gimmick.Deactivated)
                        IsEnabled = false;
                }

                if (!IsEnabled && (gimmick != null))
                {
                    gimmick.OnBuild.Register0(Enable);
                }

                if (skillSomeoneAffected != null)
                {
                    IsSomeoneAffected.OnActivated.Register0(StartSkillSomeoneAffected);
                    IsSomeoneAffected.OnDeactivated.Register0(StopSkillSomeoneAffected);
                }
            }

            // The child named Skill counts only if it is toggleable and self-targeted; it is
            // executed at once and kept for Disable and Enable.
            Skill skill = Entity.Child<Skill>("Skill");
            if (skill != null && skill.Entity.Has<SkillToggleable>() && skill.Entity.Has<SkillTargetSelf>())
            {
                skill.ExecuteWithData(Skill.SkillData.FromMyself());
                toggleSkill = skill;
            }
        }

        void StopSkillSomeoneAffected()
        {
            Skill skill = Entity.Child<Skill>(skillSomeoneAffected);
            if (skill != null)
            {
                skill.StopSkill();
            }
        }

        void StartSkillSomeoneAffected()
        {
            Skill skill = Entity.Child<Skill>(skillSomeoneAffected);
            if (skill != null)
            {
                skill.StartSkill(Skill.SkillData.FromMyself());
            }
        }

        public void OnSomeoneEnter()
        {
            SelfDamage(selfDamagePerTrigger);
        }

        void Disable()
        {
            IsEnabled = false;

            if (toggleSkill.IsValid())
                toggleSkill.Cancel();

            // CheckBrain lets the brain react to the new enabled state.
            if (Entity.Brain != null)
                Entity.Brain.CheckBrain();
        }

        void Enable()
        {
            IsEnabled = true;

            if (toggleSkill.IsValid())
                toggleSkill.ExecuteWithData(Skill.SkillData.FromMyself());

            if (Entity.Brain != null)
                Entity.Brain.CheckBrain();
        }
    }
}
