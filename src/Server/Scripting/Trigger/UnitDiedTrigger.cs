/*
 * Fires a script trigger when any entity in the trigger's entity list dies, and passes the victim
 * and the killer on. The three overrides all go through OnEntityListChanged. That method
 * subscribes to an entity's Died event when the entity is added or initialised and unsubscribes
 * when it is removed or deinitialised. Entities without a Combat component are ignored.
 */
using System.ComponentModel;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitDiedTrigger : EntityListTrigger
    {
        // === Methods ===

        // --- Constructor ---

        public UnitDiedTrigger()
        {
        }

        /// <summary>
        /// Initialising an entity is treated like adding it to the list.
        /// </summary>
        protected override void InitEntity(Entity entity)
        {
            OnEntityListChanged(entity, true);
        }

        protected override void DeInitEntity(Entity entity)
        {
            // Deinitialising an entity is treated like removing it, so its subscription is
            // dropped.
            OnEntityListChanged(entity, false);
        }

        protected override void OnEntityListChanged(Entity entity, bool added)
        {
            // Death is reported through the Combat component, so entities without one are skipped
            // for both adding and removing.
            var combat = entity.Cmp<Combat>();
            if (combat != null)
            {
                // added selects between subscribing and unsubscribing the same handler.
                if (added)
                {
                    combat.Died.Register(OnUnitDied);
                }
                else
                {
                    combat.Died.Unregister(OnUnitDied);
                }
            }
        }

        /// <summary>
        /// victim is the Combat component that died; killer is the Combat component credited with
        /// the kill.
        /// </summary>
        private void OnUnitDied(Combat victim, Combat killer)
        {
            // The victim is taken from its Combat component's entity.
            var victimEntityVariable = new VictimEntity(victim.Entity);

            var killerEntityVariable = new AttackingEntity(killer);
            // The victim comes first in the trigger arguments and the attacker second.
            DoTrigger(victimEntityVariable, killerEntityVariable);
        }
    }
}
