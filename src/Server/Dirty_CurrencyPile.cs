/*
 * Records changes to two float values and one int value of an entity through
 * NOMServer.Instance.SetDirty, each with a fixed key. Public overloads taking an Entity or an
 * IComponent assert and return on null, then pass the entity's id to a private int overload that
 * makes the call; nothing is cached between calls.
 */
namespace Seltalia.Server {
    public class Dirty_CurrencyPile {
        public Dirty_CurrencyPile() {
        }
        
        public static void Current(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Current");
            if (entity == null) return;
            Current(entity.Id, newValue);
        }
        
        /// <summary>
        /// Goes through the component's Entity, so the change is keyed by that entity's id; a null
        /// component or Entity ends the call after the assertion.
        /// </summary>
        public static void Current(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Current");
            if (comp == null || comp.Entity == null) return;
            Current(comp.Entity.Id, newValue);
        }
        
        private static void Current(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 31598, newValue);
        }
        
        public static void Capacity(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Capacity");
            if (entity == null) return;
            Capacity(entity.Id, newValue);
        }
        
        public static void Capacity(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Capacity");
            if (comp == null || comp.Entity == null) return;
            Capacity(comp.Entity.Id, newValue);
        }
        
        private static void Capacity(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 5477, newValue);
        }
        
        /// <summary>
        /// Same chain as Current and Capacity but carrying an int; the number is forwarded without
        /// any range check.
        /// </summary>
        public static void VisualVariation(Entity entity, int newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: VisualVariation");
            if (entity == null) return;
            VisualVariation(entity.Id, newValue);
        }
        
        public static void VisualVariation(IComponent comp, int newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: VisualVariation");
            if (comp == null || comp.Entity == null) return;
            VisualVariation(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Example: an entity with Id 40 and value 2 gives SetDirty(40, 23464, 2).
        /// </summary>
        private static void VisualVariation(int entityId, int newValue) {
            NOMServer.Instance.SetDirty(entityId, 23464, newValue);
        }
    }
}
