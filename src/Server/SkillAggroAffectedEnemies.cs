/*
 * For each entity the skill affects, puts it into a fight with the skill's caster if both have
 * Combat and are enemies. If alsoDirectlyAttackPlayer is set, it also passes the entity's
 * IActivatableThroughDirectlyAggroed component to the helper, when it has one.
 */
namespace Seltalia.Server {
    using Seltalia.Server;
    using Seltalia.Shared;

    [EvilRequireComponent(typeof(SkillEntitySelector))]
    public class SkillAggroAffectedEnemies : SkillComponent
    {
        [Persist, Description("Not only enter combat with the caster of the skill, but also change brain to 'attack player' if it has the capability (e.g. DistanceBasedWanderer)")]
        private bool alsoDirectlyAttackPlayer = false;

        public override void OnEntityAffected(Entity target)
        {
            if (this.Skill.Master.Combat != null && target.Combat != null && Combat.AreEnemies(this.Skill.Master, target))
            {
                target.Combat.EnterFightWith(this.Skill.Master.Combat);
            }
            // This runs even when the enemy check above failed, so allies or targets without
            // Combat still reach the helper.
            if(alsoDirectlyAttackPlayer)
            {
                var directlyAggro = target.Cmp<IActivatableThroughDirectlyAggroed>();
                if(directlyAggro != null)
                {
                    ActivatableThroughDirectlyAggroedHelper.OnAggroed(directlyAggro);
                }
            }
        }
    }
}
