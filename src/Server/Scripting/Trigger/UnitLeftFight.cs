/*
 * Fires a script trigger without arguments when the chosen unit's combat reports that its last
 * enemy is gone. Init resolves the unit's Combat component from the parent's variables and
 * subscribes to it. DeInit resolves the component again and unsubscribes.
 */
using System.ComponentModel;

using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitLeftFight : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant, EvilRequireComponent(typeof(Combat))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public UnitLeftFight()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // A missing Combat component leaves the trigger unsubscribed and logs a failure, so it
            // never fires.
            var cmp = unit.Cmp<Combat>(parent.VariableContainer);
            if (cmp != null)
                cmp.OnLastEnemyGone.Register(OnUnitLeftFight);
            else
                Fail(Parent.LoggingContext, "No unit provided");
        }

        public override void DeInit()
        {
            // If Init could not resolve a component, DeInit skips the unsubscribe too.
            var cmp = unit.Cmp<Combat>(Parent.VariableContainer);
            if (cmp != null)
                cmp.OnLastEnemyGone.Unregister(OnUnitLeftFight);

            base.DeInit();
        }

        /// <summary>
        /// No triggering variables are passed, since the unit is fixed by the variable.
        /// </summary>
        private void OnUnitLeftFight()
        {
            DoTrigger();
        }
    }
}
