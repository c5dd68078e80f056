/*
 * Records changes to one bool and two int values of an entity through NOMServer.Instance.SetDirty,
 * each under a fixed integer key. Every value has an Entity overload and an IComponent overload
 * that assert and return on null, then forward the entity's id to a private int overload that does
 * the call. No state is kept and values are never compared with earlier ones.
 */
namespace Seltalia.Server {
    public class Dirty_CrystalMiningWorkstation {
        public Dirty_CrystalMiningWorkstation() {
        }
        
        /// <summary>
        /// Checks the entity, then forwards its id; a null entity is asserted on and the call ends
        /// without marking anything.
        /// </summary>
        public static void HasReadyToFetchCurrency(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: HasReadyToFetchCurrency");
            if (entity == null) return;
            HasReadyToFetchCurrency(entity.Id, newValue);
        }
        
        public static void HasReadyToFetchCurrency(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: HasReadyToFetchCurrency");
            if (comp == null || comp.Entity == null) return;
            HasReadyToFetchCurrency(comp.Entity.Id, newValue);
        }
        
        private static void HasReadyToFetchCurrency(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 40662, newValue);
        }
        
        /// <summary>
        /// The int is passed on as is; no bounds are checked here, so a negative or zero priority
        /// reaches SetDirty unchanged.
        /// </summary>
        public static void UiPriority(Entity entity, int newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: UiPriority");
            if (entity == null) return;
            UiPriority(entity.Id, newValue);
        }
        
        public static void UiPriority(IComponent comp, int newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: UiPriority");
            if (comp == null || comp.Entity == null) return;
            UiPriority(comp.Entity.Id, newValue);
        }
        
        private static void UiPriority(int entityId, int newValue) {
            NOMServer.Instance.SetDirty(entityId, 59625, newValue);
        }
        
        public static void MaxWorkingUnits(Entity entity, int newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MaxWorkingUnits");
            if (entity == null) return;
            MaxWorkingUnits(entity.Id, newValue);
        }
        
        public static void MaxWorkingUnits(IComponent comp, int newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: MaxWorkingUnits");
            if (comp == null || comp.Entity == null) return;
            MaxWorkingUnits(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Example: MaxWorkingUnits on an entity with Id 7 and value 3 ends as SetDirty(7, 30801,
        /// 3).
        /// </summary>
        private static void MaxWorkingUnits(int entityId, int newValue) {
            NOMServer.Instance.SetDirty(entityId, 30801, newValue);
        }
    }
}
