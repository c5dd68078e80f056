/*
 * Fires a script trigger when one chosen unit reports that its life dropped below a quarter, and
 * passes that unit on as the triggering entity. Init resolves the unit from the parent's variables
 * and subscribes to its event. DeInit resolves it again and unsubscribes, so the variable must
 * still point to the same unit by then.
 */
using System.ComponentModel;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class LifeDroppedBelow25Percent : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull, EvilRequireComponent(typeof(Unit))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public LifeDroppedBelow25Percent()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            // Base initialisation runs first, and only then is Parent read to resolve the unit
            // variable.
            base.Init(parent);
            // If the variable yields no Unit component, nothing is subscribed and the failure is
            // logged, so this trigger never fires.
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);
            if (cmp != null)
                cmp.LifeDroppedBelow25Percent.Register(OnLifeDroppedBelow25Percent);
            else
                Fail(Parent.LoggingContext, "No unit provided");
        }

        public override void DeInit()
        {
            // An unresolvable unit is skipped quietly here, matching the case where Init
            // subscribed nothing.
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);
            if (cmp != null)
                cmp.LifeDroppedBelow25Percent.Unregister(OnLifeDroppedBelow25Percent);
            base.DeInit();
        }

        private void OnLifeDroppedBelow25Percent(Unit unit)
        {
            // The unit comes from the event itself, not from the variable.
            var entityVariable = new TriggeringEntity(unit.Entity);
            DoTrigger(entityVariable);
        }
    }
}
