/*
 * Marks ten values of an entity as changed by calling NOMServer.Instance.SetDirty with the
 * entity's id, a fixed integer key for that value, and the new value. Each value has three
 * overloads that chain into one another: a public one taking an Entity, a public one taking an
 * IComponent whose owning Entity is used, and a private one taking the raw int id, which is the
 * only one that calls SetDirty. The public overloads assert on a null entity or component and then
 * return, so SetDirty is not reached for it. No state is kept, and the new value is never compared
 * with an earlier one.
 */
namespace Seltalia.Server {
    public class Dirty_Combat {
        public Dirty_Combat() {
        }
        
        /// <summary>
        /// Entry point when the caller holds the Entity itself; it only validates the entity and
        /// hands its Id to the private int overload below.
        /// </summary>
        public static void Health(Entity entity, float newValue) {
            // The message names the value being set, so a failed assertion shows which setter got
            // the null.
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Health");
            // This check is what keeps entity.Id from being read on a null reference, even when
            // the assertion above does not stop the call.
            if (entity == null) return;
            Health(entity.Id, newValue);
        }
        
        /// <summary>
        /// Entry point for code that holds a component rather than its entity; the change is
        /// recorded against the component's owning Entity, not the component.
        /// </summary>
        public static void Health(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Health");
            // The order matters: comp is tested first, so comp.Entity is only read once comp is
            // known to be non-null, and a component with no Entity is dropped too.
            if (comp == null || comp.Entity == null) return;
            Health(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Private so that outside code must go through an Entity or IComponent and their null
        /// checks. Example: a component whose Entity has Id 12, called with 75f, ends here as
        /// SetDirty(12, 51862, 75f).
        /// </summary>
        private static void Health(int entityId, float newValue) {
            // The key is a literal tied to this value; both public Health overloads reach SetDirty
            // with it, so changing it here changes it for every caller.
            NOMServer.Instance.SetDirty(entityId, 51862, newValue);
        }
        
        /// <summary>
        /// Same three-step chain as Health, carrying a bool; false is passed on just like true, so
        /// clearing the flag is recorded as a change as well.
        /// </summary>
        public static void Alive(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Alive");
            if (entity == null) return;
            Alive(entity.Id, newValue);
        }
        
        public static void Alive(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Alive");
            if (comp == null || comp.Entity == null) return;
            Alive(comp.Entity.Id, newValue);
        }
        
        private static void Alive(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 57683, newValue);
        }
        
        public static void Armor(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Armor");
            if (entity == null) return;
            Armor(entity.Id, newValue);
        }
        
        public static void Armor(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Armor");
            if (comp == null || comp.Entity == null) return;
            Armor(comp.Entity.Id, newValue);
        }
        
        private static void Armor(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 43461, newValue);
        }
        
        public static void MaxHealth(Entity entity, float newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MaxHealth");
            if (entity == null) return;
            MaxHealth(entity.Id, newValue);
        }
        
        public static void MaxHealth(IComponent comp, float newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: MaxHealth");
            if (comp == null || comp.Entity == null) return;
            MaxHealth(comp.Entity.Id, newValue);
        }
        
        private static void MaxHealth(int entityId, float newValue) {
            NOMServer.Instance.SetDirty(entityId, 36454, newValue);
        }
        
        /// <summary>
        /// RefCountedBool is handed to SetDirty as the caller supplies it; this layer neither reads
        /// nor changes its count.
        /// </summary>
        public static void Ignored(Entity entity, RefCountedBool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Ignored");
            if (entity == null) return;
            Ignored(entity.Id, newValue);
        }
        
        public static void Ignored(IComponent comp, RefCountedBool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Ignored");
            if (comp == null || comp.Entity == null) return;
            Ignored(comp.Entity.Id, newValue);
        }
        
        private static void Ignored(int entityId, RefCountedBool newValue) {
            NOMServer.Instance.SetDirty(entityId, 64472, newValue);
        }
        
        public static void IsInvisible(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsInvisible");
            if (entity == null) return;
            IsInvisible(entity.Id, newValue);
        }
        
        public static void IsInvisible(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: IsInvisible");
            if (comp == null || comp.Entity == null) return;
            IsInvisible(comp.Entity.Id, newValue);
        }
        
        private static void IsInvisible(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 19881, newValue);
        }
        
        public static void IsGhost(Entity entity, bool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsGhost");
            if (entity == null) return;
            IsGhost(entity.Id, newValue);
        }
        
        public static void IsGhost(IComponent comp, bool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: IsGhost");
            if (comp == null || comp.Entity == null) return;
            IsGhost(comp.Entity.Id, newValue);
        }
        
        private static void IsGhost(int entityId, bool newValue) {
            NOMServer.Instance.SetDirty(entityId, 22155, newValue);
        }
        
        /// <summary>
        /// Follows the same Entity, IComponent and int chain as Ignored, only with a different key
        /// in the private overload.
        /// </summary>
        public static void Stunned(Entity entity, RefCountedBool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Stunned");
            if (entity == null) return;
            Stunned(entity.Id, newValue);
        }
        
        public static void Stunned(IComponent comp, RefCountedBool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Stunned");
            if (comp == null || comp.Entity == null) return;
            Stunned(comp.Entity.Id, newValue);
        }
        
        private static void Stunned(int entityId, RefCountedBool newValue) {
            NOMServer.Instance.SetDirty(entityId, 28057, newValue);
        }
        
        public static void WeaponDrawn(Entity entity, RefCountedBool newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WeaponDrawn");
            if (entity == null) return;
            WeaponDrawn(entity.Id, newValue);
        }
        
        public static void WeaponDrawn(IComponent comp, RefCountedBool newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: WeaponDrawn");
            if (comp == null || comp.Entity == null) return;
            WeaponDrawn(comp.Entity.Id, newValue);
        }
        
        private static void WeaponDrawn(int entityId, RefCountedBool newValue) {
            NOMServer.Instance.SetDirty(entityId, 1780, newValue);
        }
        
        /// <summary>
        /// The parameter is the Aspect type from the Seltalia.Shared namespace, written fully so it
        /// resolves to that type from this namespace.
        /// </summary>
        public static void Vulnerabilities(Entity entity, Seltalia.Shared.Aspect newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Vulnerabilities");
            if (entity == null) return;
            Vulnerabilities(entity.Id, newValue);
        }
        
        public static void Vulnerabilities(IComponent comp, Seltalia.Shared.Aspect newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Vulnerabilities");
            if (comp == null || comp.Entity == null) return;
            Vulnerabilities(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// Last link of the Vulnerabilities chain; like every private overload here it does no
        /// checks of its own and relies on the public overloads for them.
        /// </summary>
        private static void Vulnerabilities(int entityId, Seltalia.Shared.Aspect newValue) {
            NOMServer.Instance.SetDirty(entityId, 36640, newValue);
        }
    }
}
