/*
 * Scores targets for player-owned units by how much damage an enemy deals compared with how long
 * this unit needs to kill it. The unit falls back to the base FightActivity score when it is
 * AI-owned, or when the attack skill, the enemy's Attack, or the skill's damage or cooldown
 * provider is missing. The score is then adjusted by ModifyAttackScore, and ranged units get a
 * large penalty for targets they can't see.
 */
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class PlayerFightActivity : FightActivity
    {
        [Persist, Description("Used to select the best within all attackable targets. The higher this value, the more important is the enemies damage compared to the time I need to kill the enemy")]
        private float enemyDamageWeight = 1;

        protected override float GetAttackScore(Pos myPos, Combat enemy)
        {
            if (Entity.Owner.IsAI())
                return base.GetAttackScore(myPos, enemy);
            if (AttackSkill == null)
                return base.GetAttackScore(myPos, enemy);
            Attack enemyAttack = enemy.Entity.Attack;
            if (enemyAttack == null)
                return base.GetAttackScore(myPos, enemy);

            float enemyTotalDamage = enemyAttack.ApproximatelyTotalDamage.Amount;
            var totalDamageProvider = AttackSkill.Entity.Cmp<ISkillTotalDamageProvider>();
            var cooldownProvider = AttackSkill.Entity.Cmp<ISkillCooldownProvider>();
            if (totalDamageProvider == null || cooldownProvider == null)
                return base.GetAttackScore(myPos, enemy);

            Damage ownerBonusAspects = Entity.Attack == null ? new Damage() : Entity.Attack.BonusAspects;
            // Expected damage multiplier from crit chance as a percentage. Example: 20% chance
            // with multiplier 2 gives 1 + 0.2 × 1 = 1.2.
            float critFactor = 1 + Combat.CriticalHitChance / 100f * (Constants.Instance.CriticalHitMultiplier - 1);
            float m = 0;
            bool ignored;

            var total = totalDamageProvider.ApproximatelyTotalDamage;
            float ownerDamage = total.Calculate(enemy.vulnerabilities, critFactor, enemy.Armor, 0, 1, ownerBonusAspects, ref m, out ignored);
            // Example: enemy total damage 30, weight 1, enemy health 100, owner damage 20 and
            // cooldown 2 give 10 damage per second, a 10 s kill time and a score of 3.
            float ownerDamagePerSecond = ownerDamage / cooldownProvider.EffectiveCooldown;

            // My Attack time to Enemy in sec
            float ownerAttackTime = enemy.Health / ownerDamagePerSecond;


            // Finally calculate the total score for thisEnemy
            float attackScore = enemyTotalDamage * enemyDamageWeight / ownerAttackTime;

            ModifyAttackScore(enemy, ref attackScore);

            // A ranged unit that is not in close combat and has no line of sight gets 100000
            // subtracted, which ranks hidden targets below visible ones.
            if (Entity.Attack != null && Entity.Attack.IsRanged)
            {
                if (!Combat.InCloseCombatWith(enemy))
                {
                    if (!ServerUtils.HasLineOfSight(Entity, enemy.Entity.Location.Position))
                    {
                        attackScore -= 100000;
                    }
                }
            }

            return attackScore;
        }
    }
}
