/*
 * Records a change to a list of DialogManagerEntry values on an entity by passing the entity's id,
 * a fixed key and the list to NOMServer.Instance.SetDirty. Public Entity and IComponent overloads
 * assert and return on a null owner, then call a private int overload.
 */
namespace Seltalia.Server {
    public class Dirty_DialogManager {
        public Dirty_DialogManager() {
        }
        
        public static void Entries(Entity entity, System.Collections.Generic.List<Seltalia.Shared.DialogManagerEntry> newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Entries");
            if (entity == null) return;
            Entries(entity.Id, newValue);
        }
        
        public static void Entries(IComponent comp, System.Collections.Generic.List<Seltalia.Shared.DialogManagerEntry> newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Entries");
            if (comp == null || comp.Entity == null) return;
            Entries(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Only the owner is null-checked; the list itself is forwarded as given, null or empty
        /// included.
        /// </summary>
        private static void Entries(int entityId, System.Collections.Generic.List<Seltalia.Shared.DialogManagerEntry> newValue) {
            NOMServer.Instance.SetDirty(entityId, 4263, newValue);
        }
    }
}
