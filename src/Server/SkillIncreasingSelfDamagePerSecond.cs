/*
 * For each affected entity with Combat, starts a one-second periodic event dealing true damage.
 * Damage begins at startDamage and grows by increasePerSecond each tick. Each event holds its own
 * DamageInfo, so targets ramp independently. An event ends once its target is invalid, dead or no
 * longer affected, or once the next amount would be zero or less.
 */
using UnityEngine;
using Seltalia;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Server
{
    public class SkillIncreasingSelfDamagePerSecond : SkillComponent
    {
        [Persist] private float increasePerSecond = 1f;
        [Persist] private float startDamage = 1f;

        public override void OnEntityAffected(Entity target)
        {
            if(target.Combat == null) return;

            Seltalia.Shared.Updater.TimedEvent evt = AI.Updater.AddPeriodicEvent(DamagePerSecond, 1);
            DamageInfo info = new DamageInfo() { target = target.Combat, damage = startDamage };
            evt.Cookie = info;
        }

        private class DamageInfo
        {
            public Combat target;
            public float damage;
        }

        private void DamagePerSecond(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            DamageInfo info = (DamageInfo)timedEvent.Cookie;
            // Setting Interval to 0 is how this periodic event ends itself.
            if(!info.target.IsValid() || !info.target.Alive || this.Skill.affectedEntities == null || !this.Skill.affectedEntities.Contains(info.target.Entity))
            {
                timedEvent.Interval = 0;
                return;
            }

            info.target.ReceiveDamage(new Combat.DamageData() { TrueDamage = info.damage });

            // E.g. start 1 and increase 1 deal 1, 2, 3, and so on; an increase of -0.5 deals 1,
            // then 0.5, then stops.
            info.damage += increasePerSecond;
            if(info.damage <= 0f) timedEvent.Interval = 0;
        }
    }
}
