/*
 * Hands a Damage value for one entity member to NOMServer as changed. The Entity and IComponent
 * overloads each stop on null input and forward the entity ID to the private method.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_Attack
    {
        public static void ApproximatelyTotalDamage(Entity entity, Seltalia.Shared.Damage newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ApproximatelyTotalDamage");
            // Returning here matters, because the next line dereferences entity.
            if (entity == null) return;
            ApproximatelyTotalDamage(entity.Id, newValue);
        }

        public static void ApproximatelyTotalDamage(IComponent comp, Seltalia.Shared.Damage newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ApproximatelyTotalDamage");
            if (comp == null || comp.Entity == null) return;
            ApproximatelyTotalDamage(comp.Entity.Id, newValue);
        }

        private static void ApproximatelyTotalDamage(int entityId, Seltalia.Shared.Damage newValue)
        {
            // The type argument picks the typed synch, so it must stay Seltalia.Shared.Damage.
            NOMServer.Instance.SetDirty<Seltalia.Shared.Damage>(entityId, 31320, newValue);
        }
    }
}
