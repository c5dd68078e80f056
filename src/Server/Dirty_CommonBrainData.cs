/*
 * Records changes to three float values of an entity by calling NOMServer.Instance.SetDirty with
 * the entity's id, a fixed key per value and the new value. For each value a public Entity
 * overload and a public IComponent overload validate their input, return early on null, and pass
 * the id to a private int overload that makes the call. Nothing is stored between calls.
 */
namespace Seltalia.Server {
    public class Dirty_CommonBrainData {
        public Dirty_CommonBrainData() {
        }
        
        public static void Anger(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Anger");
            if (entity == null) return;
            Anger(entity.Id, newValue);
        }
        
        /// <summary>
        /// Uses the Entity that owns the component; a component whose Entity is null is asserted on
        /// and ignored.
        /// </summary>
        public static void Anger(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Anger");
            if (comp == null || comp.Entity == null) return;
            Anger(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Only reached with an id taken from a non-null entity, since the public overloads return
        /// early otherwise.
        /// </summary>
        private static void Anger(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 21166, newValue);
        }
        
        public static void Boredom(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Boredom");
            if (entity == null) return;
            Boredom(entity.Id, newValue);
        }
        
        public static void Boredom(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Boredom");
            if (comp == null || comp.Entity == null) return;
            Boredom(comp.Entity.Id, newValue);
        }
        
        private static void Boredom(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 20201, newValue);
        }
        
        public static void Dept(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Dept");
            if (entity == null) return;
            Dept(entity.Id, newValue);
        }
        
        public static void Dept(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Dept");
            if (comp == null || comp.Entity == null) return;
            Dept(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Same chain as Anger and Boredom with its own key; the float is forwarded unchanged, with
        /// no range check here.
        /// </summary>
        private static void Dept(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 45758, newValue);
        }
    }
}
