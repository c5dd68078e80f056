/*
 * Records a change to one Location value of an entity by calling NOMServer.Instance.SetDirty with
 * its id and a fixed key, after public Entity or IComponent overloads reject null input.
 */
namespace Seltalia.Server {
    public class Dirty_Draggable {
        public Dirty_Draggable() {
        }
        
        public static void Dragger(Entity entity, Location newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Dragger");
            if (entity == null) return;
            Dragger(entity.Id, newValue);
        }
        
        public static void Dragger(IComponent comp, Location newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Dragger");
            if (comp == null || comp.Entity == null) return;
            Dragger(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The Location is not checked here.
        /// </summary>
        private static void Dragger(int entityId, Location newValue) {
            NOMServer.Instance.SetDirty(entityId, 60927, newValue);
        }
    }
}
