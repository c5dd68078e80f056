/*
 * Records a change to one float value of an entity through NOMServer.Instance.SetDirty with a
 * fixed key, reached only through public Entity or IComponent overloads that drop null input.
 */
namespace Seltalia.Server {
    public class Dirty_EvilnessManager {
        public Dirty_EvilnessManager() {
        }
        
        public static void Evilness(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Evilness");
            if (entity == null) return;
            Evilness(entity.Id, newValue);
        }
        
        public static void Evilness(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Evilness");
            if (comp == null || comp.Entity == null) return;
            Evilness(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The float is forwarded unchanged.
        /// </summary>
        private static void Evilness(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 28503, newValue);
        }
    }
}
