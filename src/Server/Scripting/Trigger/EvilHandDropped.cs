/*
 * Fires its script whenever the server evil hand drops an entity, passing that entity as the
 * triggering entity. The owner field keeps only drops whose reported owner equals it, and the
 * value Everyone accepts drops by any owner.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Evil Hand")]
    public class EvilHandDropped : ScriptTrigger
    {
        [Persist, Constant]
        OwnerEn owner;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            ServerEvilHand.OnDrop.Register(OnEntityDropped);
        }

        public override void DeInit()
        {
            ServerEvilHand.OnDrop.Unregister(OnEntityDropped);
            base.DeInit();
        }

        void OnEntityDropped(OwnerEn o, Entity entity)
        {
            if (owner == OwnerEn.Everyone || owner == o)
            {
                TriggeringEntity triggeringEntity = new TriggeringEntity(entity);
                DoTrigger(triggeringEntity);
            }
        }
    }
}
