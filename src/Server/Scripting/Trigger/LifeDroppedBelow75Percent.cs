/*
 * Fires a script trigger when one chosen unit reports that its life dropped below three quarters,
 * and hands that unit to the script as the triggering entity. Init resolves the unit from the
 * parent's variables and subscribes to that unit's event. DeInit resolves it again and
 * unsubscribes, so the variable has to resolve to the same unit at both times.
 */
using System.ComponentModel;

using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class LifeDroppedBelow75Percent : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull, EvilRequireComponent(typeof(Unit))]
        private EntityVariable unit;

        // === Methods ===

        // --- Constructor ---

        public LifeDroppedBelow75Percent()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            // Base initialisation must come before Parent is used to resolve the unit.
            base.Init(parent);
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);

            // With no Unit component behind the variable, the trigger logs a failure and stays
            // unsubscribed.
            if(cmp != null)
                cmp.LifeDroppedBelow75Percent.Register(OnLifeDroppedBelow75Percent);
            else
                Fail(Parent.LoggingContext, "No unit provided");
        }

        public override void DeInit()
        {
            var cmp = unit.Cmp<Unit>(Parent.VariableContainer);

            // A null component means Init never subscribed, so there is nothing to remove.
            if (cmp != null) 
                cmp.LifeDroppedBelow75Percent.Unregister(OnLifeDroppedBelow75Percent);

            base.DeInit();
        }

        private void OnLifeDroppedBelow75Percent(Unit unit)
        {
            // The event's own unit argument is wrapped, not the variable's current value.
            var entityVariable = new TriggeringEntity(unit.Entity);
            DoTrigger(entityVariable);
        }
    }
}
