/*
 * Marks a float member of an entity as changed through NOMServer.Instance.SetDirty, entered with
 * an Entity or a component, each checked for null.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_CarriedTreasure
    {
        public static void Current(Entity entity, float newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Current");
            if (entity == null) return;
            Current(entity.Id, newValue);
        }

        public static void Current(IComponent comp, float newValue)
        {
            // A component counts only if it has an Entity, since that is where the ID comes from.
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Current");
            if (comp == null || comp.Entity == null) return;
            Current(comp.Entity.Id, newValue);
        }

        private static void Current(int entityId, float newValue)
        {
            NOMServer.Instance.SetDirty<float>(entityId, 20484, newValue);
        }
    }
}
