/*
 * Records a change to one DoorStateEn value of an entity through NOMServer.Instance.SetDirty with
 * a fixed key, reached through public Entity or IComponent overloads that drop null input.
 */
namespace Seltalia.Server {
    public class Dirty_Door {
        public Dirty_Door() {
        }
        
        public static void State(Entity entity, Seltalia.Shared.DoorStateEn newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: State");
            if (entity == null) return;
            State(entity.Id, newValue);
        }
        
        public static void State(IComponent comp, Seltalia.Shared.DoorStateEn newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: State");
            if (comp == null || comp.Entity == null) return;
            State(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The value is forwarded as is.
        /// </summary>
        private static void State(int entityId, Seltalia.Shared.DoorStateEn newValue) {
            NOMServer.Instance.SetDirty(entityId, 50769, newValue);
        }
    }
}
