/*
 * Records changes to two float values of an entity through NOMServer.Instance.SetDirty, each under
 * a fixed key. For each, public Entity and IComponent overloads assert and return on null, then
 * forward the id to a private int overload; no relation between the two values is checked here.
 */
namespace Seltalia.Server {
    public class Dirty_Energy {
        public Dirty_Energy() {
        }
        
        public static void Remaining(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Remaining");
            if (entity == null) return;
            Remaining(entity.Id, newValue);
        }
        
        public static void Remaining(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Remaining");
            if (comp == null || comp.Entity == null) return;
            Remaining(comp.Entity.Id, newValue);
        }
        
        private static void Remaining(int entityId, float newValue) {
            // Example: an entity with Id 5 and value 20f ends as SetDirty(5, 3600, 20f).
            NOMServer.Instance.SetDirty(entityId, 3600, newValue);
        }
        
        public static void Max(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Max");
            if (entity == null) return;
            Max(entity.Id, newValue);
        }
        
        public static void Max(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Max");
            if (comp == null || comp.Entity == null) return;
            Max(comp.Entity.Id, newValue);
        }
        
        private static void Max(int entityId, float newValue) {
            // A Max below the current Remaining is not rejected here; both floats are forwarded
            // unchanged.
            NOMServer.Instance.SetDirty(entityId, 41214, newValue);
        }
    }
}
