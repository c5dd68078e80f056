/*
 * Records a change to one Skill value of an entity by calling NOMServer.Instance.SetDirty with the
 * entity's id and a fixed key, reached only through public Entity or IComponent overloads that
 * drop null input.
 */
namespace Seltalia.Server {
    public class Dirty_DemigodBossFightActivity {
        public Dirty_DemigodBossFightActivity() {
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
        /// Keyed by the literal below, separately from any other AttackSkill setter.
        /// </summary>
        private static void AttackSkill(int entityId, Skill newValue) {
            NOMServer.Instance.SetDirty(entityId, 10382, newValue);
        }
    }
}
