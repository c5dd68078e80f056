/*
 * Deals true damage as percentages of the target's max and current health, either once when an
 * entity is affected or every second while it stays affected. By default the hit is capped so the
 * target survives.
 */
using System;
using Seltalia.Server;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    public class SkillRelativeDamage : SkillComponent
    {
        [Persist] private float percentageMaxHealth;
        [Persist] private float percentageCurrentHealth;
        [Persist, Constant] private bool damageIsPerSecond;

        [Persist] private bool cannotKillUnit = true;

        public override void OnEntityAffected(Entity target)
        {
            if(damageIsPerSecond) AI.Updater.AddPeriodicEvent(DamagePerSecond, 1f).Cookie = target;
            else DealDamage(target);
        }

        private void DamagePerSecond(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            var entity = (Entity)timedEvent.Cookie;
            // Each per-entity event carries the entity itself and ends when that entity leaves the
            // affected set.
            if(this.Skill.affectedEntities == null || !this.Skill.affectedEntities.Contains(entity))
            {
                timedEvent.Interval = 0;
                return;
            }

            DealDamage(entity);
        }

        void DealDamage(Entity target)
        {
            float amount = 0;
            Combat targetCombat = target.Combat;
            if(targetCombat == null) return;
            // Percent values out of 100: e.g. 10 of MaxHealth 200 plus 50 of current Health 80
            // gives 20 + 40 = 60.
            if(percentageMaxHealth != 0f) amount += ((percentageMaxHealth/100)*targetCombat.MaxHealth);
            if(percentageCurrentHealth != 0f) amount += ((percentageCurrentHealth/100)*targetCombat.Health);

            // With cannotKillUnit, a hit reaching current Health becomes Health - 1, e.g. 60
            // against Health 50 becomes 49.
            if(amount >= targetCombat.Health) if(cannotKillUnit) amount = targetCombat.Health - 1f;

            // Also covers a cap at Health 1 or less, which yields 0 or below and deals nothing.
            if(amount <= 0) return;

            targetCombat.ReceiveDamage(new Combat.DamageData {TrueDamage = amount});
        }

    }
}
