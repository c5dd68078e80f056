/*
 * Fires a script trigger when a unit carried by the evil hand is dismissed, filtered by owner, and
 * passes that unit on. All dismissals come through one event on the EvilHandCarriedBrain type.
 */
using System.ComponentModel;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Evil Hand")]
    public class UnitDismissed : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant] private OwnerEn owner;

        // === Methods ===

        // --- Constructor ---

        public UnitDismissed()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // This is an event on the EvilHandCarriedBrain type, so dismissals by all owners
            // arrive here.
            EvilHandCarriedBrain.UnitDismissed.Register(OnUnitDismissed);
        }

        public override void DeInit()
        {
            EvilHandCarriedBrain.UnitDismissed.Unregister(OnUnitDismissed);

            base.DeInit();
        }

        private void OnUnitDismissed(Entity entity)
        {
            // SinglePlayer accepts every dismissed entity. Any other owner value accepts only
            // entities with that owner.
            if (owner == OwnerEn.SinglePlayer || owner == entity.Owner)
            {
                // The dismissed entity becomes the triggering entity.
                var entityVariable = new TriggeringEntity(entity);
                DoTrigger(entityVariable);
            }
        }
    }
}
