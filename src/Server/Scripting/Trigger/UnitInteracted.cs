/*
 * Fires its script each time the entity held by the interactable variable is interacted with,
 * passing the interactor's entity as the triggering entity. The variable is resolved at Init and
 * again at DeInit. When it yields no entity, or an entity without an Interactable, Init warns and
 * registers nothing, and DeInit does nothing.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitInteracted : ScriptTrigger
    {
        [Persist, Constant]
        EntityVariable interactable;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            Entity interactableEntity = interactable.GetValue(Parent.VariableContainer);
            Interactable interactableComp = interactableEntity == null ? null : interactableEntity.Cmp<Interactable>();
            if (interactableComp == null)
            {
                Context.Warn("No interactable for script {0}", Parent);
                return;
            }
            interactableComp.InteractedWith.Register1(OnInteracted);
        }

        public override void DeInit()
        {
            Entity interactableEntity = interactable.GetValue(Parent.VariableContainer);
            Interactable interactableComp = interactableEntity == null ? null : interactableEntity.Cmp<Interactable>();
            if (interactableComp != null)
            {
                interactableComp.InteractedWith.Unregister(OnInteracted);
            }
            base.DeInit();
        }

        private void OnInteracted(Interactor interactor)
        {
            // A null interactor still fires, with a null triggering entity.
            var triggeringEntity = new TriggeringEntity(interactor == null ? null : interactor.Entity);
            DoTrigger(triggeringEntity);
        }
    }
}
