/*
 * Forwards a new Location for one entity member to NOMServer.Instance.SetDirty, reaching the
 * entity ID from either an Entity or a component and stopping on null.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_Attachable
    {
        public static void Parent(Entity entity, Location newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Parent");
            if (entity == null) return;
            Parent(entity.Id, newValue);
        }

        public static void Parent(IComponent comp, Location newValue)
        {
            // A component that has no entity is refused here, as is a null component.
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Parent");
            if (comp == null || comp.Entity == null) return;
            Parent(comp.Entity.Id, newValue);
        }

        private static void Parent(int entityId, Location newValue)
        {
            NOMServer.Instance.SetDirty<Location>(entityId, 20569, newValue);
        }
    }
}
