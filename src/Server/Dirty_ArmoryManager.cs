/*
 * Marks one list-valued member of an entity for resending. Both public overloads check their
 * input, reduce it to an entity ID and pass it to the private method, which hands the list and a
 * fixed number to NOMServer.Instance.SetDirty<List<EntityTemplate>>.
 */
using System.Collections.Generic;
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_ArmoryManager
    {
        public static void FreeResearch(Entity entity, List<EntityTemplate> newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: FreeResearch");
            // The explicit return, not the assertion, is what keeps a null entity from reaching
            // entity.Id.
            if (entity == null) return;
            FreeResearch(entity.Id, newValue);
        }

        public static void FreeResearch(IComponent comp, List<EntityTemplate> newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: FreeResearch");
            if (comp == null || comp.Entity == null) return;
            FreeResearch(comp.Entity.Id, newValue);
        }

        private static void FreeResearch(int entityId, List<EntityTemplate> newValue)
        {
            NOMServer.Instance.SetDirty<List<EntityTemplate>>(entityId, 10050, newValue);
        }
    }
}
