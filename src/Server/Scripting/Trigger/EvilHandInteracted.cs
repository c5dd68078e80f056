/*
 * Fires its script with the entity each time an evil-hand interactable reports an interaction. The
 * owner filter compares against the entity's own owner rather than an owner carried by the event.
 * An owner field of Everyone disables the filter.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Evil Hand")]
    public class EvilHandInteracted : ScriptTrigger
    {

        [Persist, Constant]
        OwnerEn owner;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            EvilHandInteractable.OnInteracted.Register(OnInteracted);
        }

        public override void DeInit()
        {
            EvilHandInteractable.OnInteracted.Unregister(OnInteracted);
            base.DeInit();
        }

        private void OnInteracted(Entity entity)
        {
            if (owner == OwnerEn.Everyone || entity.Owner == owner)
            {
                TriggeringEntity triggeringEntity = new TriggeringEntity(entity);
                DoTrigger(triggeringEntity);
            }
        }
    }
}
