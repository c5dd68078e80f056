/*
 * Fires a script trigger when one chosen unit reports that its life dropped below half, and passes
 * that unit on as the triggering entity. Init resolves the unit from the parent's variables and
 * subscribes to its event. DeInit resolves it again to unsubscribe, so both calls must reach the
 * same unit.
 */
using System.ComponentModel;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class LifeDroppedBelow50Percent : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull, EvilRequireComponent(typeof(Unit))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public LifeDroppedBelow50Percent()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            // Base initialisation runs before Parent is read for the unit variable.
            base.Init(parent);
            // A missing Unit component leaves the trigger unsubscribed and logs a failure, so it
            // will never fire.
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);
            if (cmp != null)
                cmp.LifeDroppedBelow50Percent.Register(OnLifeDroppedBelow50Percent);
            else
                Fail(Parent.LoggingContext, "No unit provided");
        }

        public override void DeInit()
        {
            // Unsubscribing happens before base teardown, while the parent's variable container is
            // still read.
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);
            if (cmp != null)
                cmp.LifeDroppedBelow50Percent.Unregister(OnLifeDroppedBelow50Percent);
            base.DeInit();
        }

        private void OnLifeDroppedBelow50Percent(Unit unit)
        {
            // The unit that raised the event is wrapped so the script can read it as the
            // triggering entity.
            var entityVariable = new TriggeringEntity(unit.Entity);
            DoTrigger(entityVariable);
        }
    }
}
