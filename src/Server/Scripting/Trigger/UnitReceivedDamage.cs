/*
 * Fires a script trigger each time the chosen unit receives damage, and passes that unit on. Init
 * resolves the Unit component from the parent's variables and subscribes to its damage event.
 * DeInit resolves the component again and unsubscribes, so the variable must still point to the
 * same unit.
 */
using System.ComponentModel;

using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitReceivedDamage : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull, EvilRequireComponent(typeof(Unit))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public UnitReceivedDamage()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            // Base initialisation happens before Parent is read.
            base.Init(parent);

            // If the variable gives no Unit component, nothing is subscribed and the failure is
            // logged.
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);
            if (cmp != null)
                cmp.DamageReceived.Register(OnDamageReceived);
            else
                Fail(Parent.LoggingContext, "No unit provided");
        }

        public override void DeInit()
        {
            // A null component means there is no subscription to remove.
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);
            if (cmp != null)
                cmp.DamageReceived.Unregister(OnDamageReceived);

            base.DeInit();
        }

        /// <summary>
        /// Fires once for every damage event, so repeated hits fire repeatedly.
        /// </summary>
        private void OnDamageReceived(Unit unit)
        {
            // The damaged unit from the event becomes the triggering entity.
            var entityVariable = new TriggeringEntity(unit.Entity);
            DoTrigger(entityVariable);
        }
    }
}
