/*
 * Marks an int member of an entity as changed through NOMServer.Instance.SetDirty, entered with
 * either an Entity or a component, both checked for null first.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_Brewery
    {
        public static void BarrelCount(Entity entity, int newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: BarrelCount");
            if (entity == null) return;
            BarrelCount(entity.Id, newValue);
        }

        public static void BarrelCount(IComponent comp, int newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: BarrelCount");
            // Null input ends the call here, so SetDirty is never reached with a missing entity.
            if (comp == null || comp.Entity == null) return;
            BarrelCount(comp.Entity.Id, newValue);
        }

        private static void BarrelCount(int entityId, int newValue)
        {
            NOMServer.Instance.SetDirty<int>(entityId, 40453, newValue);
        }
    }
}
