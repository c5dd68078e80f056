/*
 * Fires a script trigger when the chosen entity is teleported, and passes that entity on. Init
 * resolves the entity's Location component from the parent's variables and subscribes to its
 * teleport event. DeInit resolves the component again and unsubscribes.
 */
using System.ComponentModel;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitTeleported : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull, EvilRequireComponent(typeof(Location))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public UnitTeleported()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // Without a Location component, no subscription is made and a failure is logged.
            var cmp = unit.Cmp<Location>(parent.VariableContainer);
            // Register0 is used here, while Unregister is used in DeInit.
            if (cmp != null)
                cmp.OnTeleport.Register0(OnTeleport);
            else
                Fail(Parent.LoggingContext, "No unit provided");
        }

        public override void DeInit()
        {
            // If the component cannot be resolved, there is nothing to unsubscribe.
            var cmp = unit.Cmp<Location>(Parent.VariableContainer);
            if (cmp != null)
                cmp.OnTeleport.Unregister(OnTeleport);

            base.DeInit();
        }

        /// <summary>
        /// The event passes no arguments, so the entity has to come from the variable.
        /// </summary>
        private void OnTeleport()
        {
            // The variable is read when the event fires, so the entity passed is the one the
            // variable holds at that moment.
            var tarEnt = new TriggeringEntity(unit.GetValue(Parent.VariableContainer));
            DoTrigger(tarEnt);
        }
    }
}
