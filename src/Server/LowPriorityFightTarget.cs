/*
 * Components that block or cancel combat against their entity through hooks on its Combat. Each
 * one registers its handlers in OnEndCreate, and only when isNewCreated is true.
 * OnShouldEnemyAcceptMe handlers veto an attacker's choice of this entity as an enemy.
 * AttackReceived handlers set IgnoreAttack on a single hit unless the hit is flagged
 * CanDamageIgnored. FightAcceptOnlyEnemiesInArc works from the other side: it vetoes which enemies
 * this entity accepts, using an arc sensor that is enabled on creation and disabled in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Combat))]
    public class LowPriorityFightTarget : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist]
        public float ScorePenalty = 100000;

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.Combat.OnShouldEnemyAcceptMe.Register(OnAcceptEnemy);
            }
        }

        /// <summary>
        /// An attacker whose fight sets PreventTargetSwitch is never vetoed here, and an existing
        /// veto is kept. Otherwise the attacker is refused when it already has an enemy without
        /// this component. Example: an attacker already fighting a normal unit is vetoed, while an
        /// attacker with no enemies, or only low-priority ones, is accepted.
        /// </summary>
        void OnAcceptEnemy(Combat sender, EventManager.Veto veto)
        {
            FightActivity fight = sender.Entity.Cmp<FightActivity>();
            if (fight != null && fight.PreventTargetSwitch)
                return;
            if (!veto.vetoed)
                if (sender.Enemies.Any(c => !c.Entity.Has<LowPriorityFightTarget>()))
                {
                    veto.vetoed = true;
                }
        }
    }

    public class CannotBeAttackedOrReceiveDamageDirectly : IComponent, IComponentCreationCallback, IValidatableObject
    {
        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.Combat.OnShouldEnemyAcceptMe.Register(OnAcceptEnemy);
                Entity.Combat.AttackReceived.Register(OnAttackReceived);
            }
        }

        /// <summary>
        /// Every hit not flagged CanDamageIgnored is cancelled. Together with the unconditional
        /// veto below, this entity can't be chosen as an enemy and only takes flagged hits.
        /// </summary>
        void OnAttackReceived(Combat.DamageData data, Combat defender)
        {
            if (!data.CanDamageIgnored)
            {
                data.IgnoreAttack = true;
            }
        }

        void OnAcceptEnemy(Combat sender, EventManager.Veto veto)
        {
            veto.vetoed = true;
        }
    }

    public class CannotBeAttackedByTrapImmune : IComponent, IComponentCreationCallback, IValidatableObject
    {
        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.Combat.OnShouldEnemyAcceptMe.Register(OnAcceptEnemy);
                Entity.Combat.AttackReceived.Register(OnAttackReceived);
            }
        }

        /// <summary>
        /// Only hits from attackers that have IgnoreTraps are cancelled; a hit with a null attacker
        /// passes through.
        /// </summary>
        void OnAttackReceived(Combat.DamageData data, Combat defender)
        {
            if (!data.CanDamageIgnored)
            {
                if (data.Attacker != null)
                {
                    if (data.Attacker.Entity.Has<IgnoreTraps>())
                    {
                        data.IgnoreAttack = true;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the hit rule above: attackers with IgnoreTraps can't take this entity as an
        /// enemy, and an existing veto is left alone.
        /// </summary>
        void OnAcceptEnemy(Combat sender, EventManager.Veto veto)
        {
            if (!veto.vetoed)
            {
                if (sender != null)
                {
                    if (sender.Entity.Has<IgnoreTraps>())
                    {
                        veto.vetoed = true;
                    }
                }
            }
        }
    }

    public class CannotBeAttackedByRangedCombat : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist, UnitType]
        private string exceptUnitType;

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.Combat.AttackReceived.Register(OnAttackReceived);
            }
        }

        /// <summary>
        /// Each early return leaves the hit untouched: it is already ignored, it is flagged
        /// CanDamageIgnored, it has no attacker, the attacker has the excepted unit type (when one
        /// is set), or the attacker is in close combat with the defender. Any other hit, such as a
        /// shot from range, is cancelled. The test uses close-combat state, not the attack's range.
        /// </summary>
        void OnAttackReceived(Combat.DamageData data, Combat defender)
        {
            if (data.IgnoreAttack)
            {
                return;
            }
            if (data.CanDamageIgnored)
            {
                return;
            }
            if (data.Attacker == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(exceptUnitType) && UnitType.HasType(data.Attacker.Entity, exceptUnitType))
            {
                return;
            }
            if (data.Attacker.InCloseCombatWith(defender))
            {
                return;
            }

            data.IgnoreAttack = true;
        }
    }

    public class AlreadySeenFakeTrap : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Sprite, Persist]
        private string bubbleIcon;

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
        }

        /// <summary>
        /// Both NonSerialized fields start fresh after loading: lastTimeReported at 0 and the set
        /// empty.
        /// </summary>
        [NonSerialized]
        private float lastTimeReported;

        [NonSerialized]
        private HashSet<Entity> reportedFakeTraps = new HashSet<Entity>();

        /// <summary>
        /// Vetoes any enemy of unit type "FakeTrap". Raid members skip traps already offered on the
        /// raid whiteboard, and other units skip traps in their own set. A trap in line of sight is
        /// recorded and offered to the raid. A bubble shows at most once per 3 seconds: last report
        /// at 10 and now 12.5 gives no bubble, while now 13.5 shows one and stores 13.5.
        /// </summary>
        void OnAcceptEnemy(Combat enemy, EventManager.Veto veto)
        {
            Entity entity = enemy.Entity;
            if (!UnitType.HasType(entity, "FakeTrap"))
                return;

            veto.vetoed = true;

            var raidMember = Entity.Cmp<RaidMember>();
            if (raidMember != null)
            {
                var wb = raidMember.WhiteboardRaid;
                if (wb.AllOffers("FakeTrap").Contains(entity))
                    return;
            }
            if (raidMember == null && reportedFakeTraps.Contains(enemy.Entity))
                return;
            if (ServerUtils.HasLineOfSight(Entity, enemy.Entity.Location.Position))
            {
                reportedFakeTraps.Add(enemy.Entity);
                if (raidMember != null)
                {
                    var wb = raidMember.WhiteboardRaid;
                    wb.OfferOther("FakeTrap", entity);
                }
                if (lastTimeReported + 3 < AI.Time)
                {
                    RThoughtBubbleProvider.ShowBubbleOnce(Entity, bubbleIcon);
                    lastTimeReported = AI.Time;
                }
            }
        }
    }

    [EvilRequireComponent(typeof(Combat))]
    public class FightAcceptOnlyEnemiesInArc : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist]
        private ArcSensor enemyArc;

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                // The sensor gets its parent and the entity's location before it is enabled, so it
                // tracks from this entity.
                enemyArc.SetParent(this);
                enemyArc.SetLocationComponent(Entity.Location);
                enemyArc.SetEnabled();

                Entity.Combat.OnIAcceptTheEnemy.Register(OnIAcceptTheEnemy);
            }
        }

        public void Dispose()
        {
            enemyArc.SetDisabled();
        }

        void OnIAcceptTheEnemy(Combat enemy, EventManager.Veto veto)
        {
            var stimulus = enemy.Entity.Stimulus;
            // An enemy without a stimulus is rejected just like one whose stimulus is outside the
            // arc.
            if (stimulus == null || !enemyArc.CurrentlyInside.Contains(stimulus))
            {
                veto.vetoed = true;
            }
        }
    }
}
