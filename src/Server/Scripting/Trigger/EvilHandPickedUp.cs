/*
 * Fires its script with the picked-up entity whenever the server evil hand reports a pickup. It
 * keeps only pickups whose reported owner equals the owner field, or all of them when the field is
 * Everyone.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Evil Hand")]
    public class EvilHandPickedUp : ScriptTrigger
    {
        [Persist, Constant]
        OwnerEn owner;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            ServerEvilHand.OnPickup.Register(OnEntityPickedUp);
        }

        public override void DeInit()
        {
            ServerEvilHand.OnPickup.Unregister(OnEntityPickedUp);
            base.DeInit();
        }

        void OnEntityPickedUp(OwnerEn o, Entity entity)
        {
            if (owner == OwnerEn.Everyone || owner == o)
            {
                TriggeringEntity triggeringEntity = new TriggeringEntity(entity);
                DoTrigger(triggeringEntity);
            }
        }
    }
}
