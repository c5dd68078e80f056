/*
 * Marks an entity's member that refers to another Entity as changed. The Entity and IComponent
 * overloads stop on null and forward the entity ID to NOMServer.Instance.SetDirty<Entity>.
 */
using Seltalia.Internal.Server;
using Seltalia.Shared;


namespace Seltalia.Server
{
    public class Dirty_BringLoot
    {
        /// <summary>
        /// Only the target entity is checked; newValue may be null and is passed on as is.
        /// </summary>
        public static void CarriedLootbag(Entity entity, Entity newValue)
        {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarriedLootbag");
            if (entity == null) return;
            CarriedLootbag(entity.Id, newValue);
        }

        public static void CarriedLootbag(IComponent comp, Entity newValue)
        {
            LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarriedLootbag");
            if (comp == null || comp.Entity == null) return;
            CarriedLootbag(comp.Entity.Id, newValue);
        }

        private static void CarriedLootbag(int entityId, Entity newValue)
        {
            NOMServer.Instance.SetDirty<Entity>(entityId, 28522, newValue);
        }
    }
}
