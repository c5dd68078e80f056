/*
 * Fires a script trigger when a buff changes a unit's owner, and passes the caster as the
 * attacking entity and the affected unit as the victim. Init subscribes to the Combat component of
 * every existing unit, then listens for newly created units and subscribes to them as well. DeInit
 * stops listening for new units first and then unsubscribes from the Combat component of every
 * unit that exists at that time.
 */
using System.ComponentModel;
using Seltalia.Server;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class OwnerChangedByBuff : ScriptTrigger
    {
        public OwnerChangedByBuff()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // Existing units are hooked up before the creation event is registered.
            var units = World.CmpList<Unit>();             

            foreach (var unit in units)
            {
                // The same per-unit routine serves existing units and new ones.
                OnUnitCreated(unit);
            }

            // From here on, each new unit is handled by OnUnitCreated.
            Unit.Created.Register(OnUnitCreated);
        }

        /// <summary>
        /// Hooks a unit's Combat component.
        /// </summary>
        private void OnUnitCreated(Unit unit)
        {          
            var combat = unit.Entity.Cmp<Combat>();

            // Units without a Combat component cannot report owner changes and are skipped.
            if (combat == null)
            {
                return;
            }
            combat.OwnerChangedByBuff.Register(OnOwnerChangedByBuff);
        }

        public override void DeInit()
        {
            // Stopping creation events first means no new subscriptions are added while existing
            // ones are being removed.
            Unit.Created.Unregister(OnUnitCreated);

            var units = World.CmpList<Unit>();

            foreach (var unit in units)
            {
                // Units without Combat were never subscribed, so they are skipped here too.
                var combat = unit.Entity.Cmp<Combat>();
                if (combat == null)
                {
                    continue;
                }

                combat.OwnerChangedByBuff.Unregister(OnOwnerChangedByBuff);
            }
            base.DeInit();
        }

        private void OnOwnerChangedByBuff(Entity caster, Entity victim)
        {
            var attackingEntity = new AttackingEntity(caster);
            var victimEntity = new VictimEntity(victim);
            // The attacking entity comes before the victim in the trigger arguments.
            DoTrigger(attackingEntity, victimEntity);
        }
    }    
}
