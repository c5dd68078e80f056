/*
 * Marks a bool member of an entity as changed. The Entity and IComponent overloads stop on null
 * and forward the entity ID to NOMServer.Instance.SetDirty<bool>.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_CleanRestingPlace
    {
        public static void ActivelyCleaning(Entity entity, bool newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ActivelyCleaning");
            // Without this return, a null entity would fail at entity.Id on the next line.
            if (entity == null) return;
            ActivelyCleaning(entity.Id, newValue);
        }

        public static void ActivelyCleaning(IComponent comp, bool newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ActivelyCleaning");
            if (comp == null || comp.Entity == null) return;
            ActivelyCleaning(comp.Entity.Id, newValue);
        }

        private static void ActivelyCleaning(int entityId, bool newValue)
        {
            NOMServer.Instance.SetDirty<bool>(entityId, 33496, newValue);
        }
    }
}
