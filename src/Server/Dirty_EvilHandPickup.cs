/*
 * Records changes to two bool values and one RefCountedBool value of an entity by calling
 * NOMServer.Instance.SetDirty with the entity's id, a fixed key per value and the new value. Each
 * value has public Entity and IComponent overloads that assert and return on null input and a
 * private int overload that makes the call. Nothing is stored between calls, and the three values
 * are set independently with no check between them.
 */
namespace Seltalia.Server {
    public class Dirty_EvilHandPickup {
        public Dirty_EvilHandPickup() {
        }
        
        public static void WaitBecauseEvilHandIsNear(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WaitBecauseEvilHandIsNear");
            if (entity == null) return;
            WaitBecauseEvilHandIsNear(entity.Id, newValue);
        }
        
        /// <summary>
        /// The change is keyed by the component's owning Entity; a missing Entity ends the call
        /// after the assertion.
        /// </summary>
        public static void WaitBecauseEvilHandIsNear(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: WaitBecauseEvilHandIsNear");
            if (comp == null || comp.Entity == null) return;
            WaitBecauseEvilHandIsNear(comp.Entity.Id, newValue);
        }
        
        private static void WaitBecauseEvilHandIsNear(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 33527, newValue);
        }
        
        public static void Carried(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Carried");
            if (entity == null) return;
            Carried(entity.Id, newValue);
        }
        
        public static void Carried(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Carried");
            if (comp == null || comp.Entity == null) return;
            Carried(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Reached only from the two public Carried overloads after their null checks.
        /// </summary>
        private static void Carried(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 20603, newValue);
        }
        
        public static void PreventPicking(Entity entity, RefCountedBool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PreventPicking");
            if (entity == null) return;
            PreventPicking(entity.Id, newValue);
        }
        
        public static void PreventPicking(IComponent comp, RefCountedBool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: PreventPicking");
            if (comp == null || comp.Entity == null) return;
            PreventPicking(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The RefCountedBool is forwarded as given; its count is neither read nor changed here.
        /// </summary>
        private static void PreventPicking(int entityId, RefCountedBool newValue) {
            NOMServer.Instance.SetDirty(entityId, 61560, newValue);
        }
    }
}
