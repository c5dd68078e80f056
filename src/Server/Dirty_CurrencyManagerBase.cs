/*
 * Records a change to one float value of an entity by calling NOMServer.Instance.SetDirty with the
 * entity's id and a fixed key, after the public Entity or IComponent overload has rejected null
 * input.
 */
namespace Seltalia.Server {
    public class Dirty_CurrencyManagerBase {
        public Dirty_CurrencyManagerBase() {
        }
        
        public static void CarryMax(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryMax");
            if (entity == null) return;
            CarryMax(entity.Id, newValue);
        }
        
        public static void CarryMax(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: CarryMax");
            if (comp == null || comp.Entity == null) return;
            CarryMax(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The only place here that calls SetDirty; both public overloads funnel into it.
        /// </summary>
        private static void CarryMax(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 39946, newValue);
        }
    }
}
