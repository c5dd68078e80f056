/*
 * Makes a fighting unit break off combat and run when it is the only opponent its armed enemies
 * are fighting. OnPush sets up two triggers for the same check: one every 0.2 seconds and one on
 * each DamageReceived event. When the check passes, FleeForYourLife starts a two-second UnitFlee
 * away from the nearest enemy. Once that flee finishes, a follow-up thought drops every fight on
 * both sides.
 */
#define DEBUG
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class DesmodiFight : PlayerFightActivity
    {
        public override void OnPush()
        {
            base.OnPush();
            Thought.Every(0.2f)
                .When(AloneInTheFight)
                .Do(FleeForYourLife);
            Thought.WhenEvent(Combat.DamageReceived)
                .Do(FleeForYourLifeIfAlone);
        }

        private BrainInstruction FleeForYourLifeIfAlone()
        {
            if (AloneInTheFight())
            {
                return FleeForYourLife();
            }
            return null;
        }

        /// <summary>
        /// Returns true only if at least one enemy has an Attack component and every armed enemy is
        /// fighting just this entity. Enemies without Attack are skipped and never count. Example:
        /// two armed enemies that each fight only this unit give true, but if either also fights an
        /// ally the result is false. In the "CombatTest" scene the result is always false, so units
        /// never flee there.
        /// </summary>
        private bool AloneInTheFight()
        {
            if (ServerUtils.CurrentSceneInfo.SceneName == "CombatTest")
                return false;
            bool hadEnemy = false;
            foreach (Combat enemy in Combat.Enemies)
            {
                if (!enemy.Entity.Has<Attack>())
                    continue;
                hadEnemy = true;

                foreach (Combat enemyOfEmenyCombat in enemy.Enemies)
                {
                    if (enemyOfEmenyCombat.Entity != Entity)
                        return false;
                }
            }

            return hadEnemy;
        }

        private BrainInstruction FleeForYourLife()
        {
            Pos myPos = Entity.Location.Position;
            // The nearest enemy is found by squared distance, which gives the same order as true
            // distance.
            Combat closestEnemy = Combat.Enemies.MinItem(c => c.Entity.Location.Position.DistanceSq(myPos));
            UnitFlee fleeActivity = Entity.CmpOrAdd<UnitFlee>();
            // With no enemies left, the unit flees from Pos.Zero.
            fleeActivity.FleeFrom = closestEnemy == null ? Pos.Zero : closestEnemy.Entity.Location.Position;
            fleeActivity.FleeUntil = AI.Time + 2;
            // Enemies drop this unit right away so they stop chasing while it runs.
            foreach (Combat enemyCombat in Combat.Enemies)
            {
                enemyCombat.LeaveFightWith(Entity);
            }
            // After the flee ends, the drop is repeated and this unit also leaves its own fights,
            // which covers enemies gained while fleeing.
            fleeActivity.Thought
                .WhenFinished()
                .Do(LeaveFightWithEveryone);
            // The brain stays on the flee activity until it finishes.
            return Wait(fleeActivity);
        }

        BrainInstruction LeaveFightWithEveryone()
        {
            foreach (Combat enemy in Combat.Enemies)
            {
                enemy.LeaveFightWith(Entity);
            }
            Combat.LeaveFightWithEveryone();
            return null;
        }
    }
}
