/*
 * Records a change to a list of Tile values on an entity by handing the entity's id, a fixed key
 * and the list to NOMServer.Instance.SetDirty. Public Entity and IComponent overloads assert on a
 * null owner and return before the private int overload runs.
 */
namespace Seltalia.Server {
    public class Dirty_DigManager {
        public Dirty_DigManager() {
        }
        
        public static void MarkedForDigging(Entity entity, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> newValue) {
            LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MarkedForDigging");
            if (entity == null) return;
            MarkedForDigging(entity.Id, newValue);
        }
        
        public static void MarkedForDigging(IComponent comp, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> newValue) {
            LoggingBase<IComponent>.Assert(comp, (comp != null && comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: MarkedForDigging");
            if (comp == null || comp.Entity == null) return;
            MarkedForDigging(comp.Entity.Id, newValue);
        }
        
        /// <summary>
        /// The list is not checked here, so a null or empty list is passed through.
        /// </summary>
        private static void MarkedForDigging(int entityId, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> newValue) {
            NOMServer.Instance.SetDirty(entityId, 16547, newValue);
        }
    }
}
