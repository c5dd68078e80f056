/*
 * Pushes an ActivityInfo value for one entity member to NOMServer.Instance.SetDirty. The Entity
 * and component overloads stop on null and forward the entity ID to the private method.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_Brain
    {
        public static void ActivityInfo(Entity entity, Seltalia.Shared.ActivityInfo newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ActivityInfo");
            if (entity == null) return;
            ActivityInfo(entity.Id, newValue);
        }

        public static void ActivityInfo(IComponent comp, Seltalia.Shared.ActivityInfo newValue)
        {
            // The component path needs comp.Entity as well, because the ID is read from it.
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ActivityInfo");
            if (comp == null || comp.Entity == null) return;
            ActivityInfo(comp.Entity.Id, newValue);
        }

        private static void ActivityInfo(int entityId, Seltalia.Shared.ActivityInfo newValue)
        {
            // Seltalia.Shared.ActivityInfo is written out in full, since ActivityInfo alone means
            // this method.
            NOMServer.Instance.SetDirty<Seltalia.Shared.ActivityInfo>(entityId, 40085, newValue);
        }
    }
}
