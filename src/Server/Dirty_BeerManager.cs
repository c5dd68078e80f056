/*
 * Marks either of two float members of an entity as changed. Each member has Entity and IComponent
 * overloads that return on null and pass the entity ID to a private method, which calls
 * NOMServer.Instance.SetDirty<float>.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_BeerManager
    {
        public static void Beer(Entity entity, float newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Beer");
            if (entity == null) return;
            Beer(entity.Id, newValue);
        }

        public static void Beer(IComponent comp, float newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Beer");
            if (comp == null || comp.Entity == null) return;
            Beer(comp.Entity.Id, newValue);
        }

        private static void Beer(int entityId, float newValue)
        {
            // Beer and CarryMax share the float type argument, so the fixed number passed is what
            // tells the two members apart.
            NOMServer.Instance.SetDirty<float>(entityId, 23137, newValue);
        }

        public static void CarryMax(Entity entity, float newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryMax");
            if (entity == null) return;
            CarryMax(entity.Id, newValue);
        }

        public static void CarryMax(IComponent comp, float newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarryMax");
            // Only the entity ID travels on; the value itself is never checked.
            if (comp == null || comp.Entity == null) return;
            CarryMax(comp.Entity.Id, newValue);
        }

        private static void CarryMax(int entityId, float newValue)
        {
            NOMServer.Instance.SetDirty<float>(entityId, 45050, newValue);
        }
    }
}
