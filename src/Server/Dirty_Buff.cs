/*
 * Marks a BuffType member of an entity as changed. Both public overloads stop on null input and
 * forward the entity ID to a private method that calls NOMServer.Instance.SetDirty.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_Buff
    {
        public static void BuffType(Entity entity, Seltalia.Shared.BuffType newValue)
        {
            // After this assertion, the next line's return is what keeps entity.Id from being read
            // on null.
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: BuffType");
            if (entity == null) return;
            BuffType(entity.Id, newValue);
        }

        public static void BuffType(IComponent comp, Seltalia.Shared.BuffType newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: BuffType");
            if (comp == null || comp.Entity == null) return;
            BuffType(comp.Entity.Id, newValue);
        }

        private static void BuffType(int entityId, Seltalia.Shared.BuffType newValue)
        {
            // The type argument must stay Seltalia.Shared.BuffType to match the synch.
            NOMServer.Instance.SetDirty<Seltalia.Shared.BuffType>(entityId, 54632, newValue);
        }
    }
}
