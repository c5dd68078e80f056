/*
 * Fires a script trigger when one chosen unit is destroyed, and passes that unit on. It listens to
 * an event on the Unit type that reports all destroyed units. Each report is compared with the
 * unit the variable resolves to at that moment.
 */
using System.ComponentModel;

using SeltaliaAsync;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitDestroyedTrigger : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull, EvilRequireComponent(typeof(Unit))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public UnitDestroyedTrigger()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // The event covers every unit, so filtering happens in the handler.
            Unit.Destroyed.Register(OnUnitDestroyed);
        }

        public override void DeInit()
        {
            Unit.Destroyed.Unregister(OnUnitDestroyed);
            base.DeInit();
        }

        /// <summary>
        /// Runs for every destroyed unit in the world.
        /// </summary>
        private void OnUnitDestroyed(Unit sender)
        {
            // The variable is resolved fresh on each event, so the trigger follows whatever unit
            // the variable holds when the destruction happens.
            if (sender == unit.Cmp<Unit>(Parent.VariableContainer))
            {
                // The destroyed unit's entity becomes the triggering entity.
                var triggeredUnit = new TriggeringEntity(sender.Entity);
                DoTrigger(triggeredUnit);
            }
        }
    }
}
