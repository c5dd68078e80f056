/*
 * Records a change to one bool value of an entity by calling NOMServer.Instance.SetDirty with its
 * id and a fixed key, after public Entity or IComponent overloads reject null input.
 */
namespace Seltalia.Server {
    public class Dirty_DigBrain {
        public Dirty_DigBrain() {
        }
        
        public static void IsDigging(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsDigging");
            if (entity == null) return;
            IsDigging(entity.Id, newValue);
        }
        
        public static void IsDigging(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: IsDigging");
            if (comp == null || comp.Entity == null) return;
            IsDigging(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// True and false are both forwarded.
        /// </summary>
        private static void IsDigging(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 17209, newValue);
        }
    }
}
