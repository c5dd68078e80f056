/*
 * Records a change to one Skill value of an entity through NOMServer.Instance.SetDirty, using a
 * fixed key; public Entity and IComponent overloads check for null and pass the id on.
 */
namespace Seltalia.Server {
    public class Dirty_DesmodiFight {
        public Dirty_DesmodiFight() {
        }
        
        public static void AttackSkill(Entity entity, Skill newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AttackSkill");
            if (entity == null) return;
            AttackSkill(entity.Id, newValue);
        }
        
        public static void AttackSkill(IComponent comp, Skill newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: AttackSkill");
            if (comp == null || comp.Entity == null) return;
            AttackSkill(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The key differs from the one the demigod AttackSkill setter uses, so the two stay
        /// separate.
        /// </summary>
        private static void AttackSkill(int entityId, Skill newValue) {
            NOMServer.Instance.SetDirty(entityId, 61522, newValue);
        }
    }
}
