/*
 * Records a change to one float value of an entity by calling NOMServer.Instance.SetDirty with its
 * id and a fixed key, after public Entity or IComponent overloads assert on and drop null input.
 */
namespace Seltalia.Server {
    public class Dirty_DemonCommonBrainData {
        public Dirty_DemonCommonBrainData() {
        }
        
        public static void Worship(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Worship");
            if (entity == null) return;
            Worship(entity.Id, newValue);
        }
        
        public static void Worship(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Worship");
            if (comp == null || comp.Entity == null) return;
            Worship(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Reached only with an id from a non-null entity.
        /// </summary>
        private static void Worship(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 21394, newValue);
        }
    }
}
