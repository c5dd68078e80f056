/*
 * Marks the ShowVisualization and Ready flags of an entity as dirty on NOMServer.Instance. For
 * each flag, the Entity and component overloads validate their argument and forward the entity id
 * to a private overload, which passes a flag-specific constant to SetDirty. Calling through a
 * component therefore marks the entity that owns it.
 */
namespace Seltalia.Server
{
	public class Dirty_RestingPlace
	{
		
		public static void ShowVisualization(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ShowVisualization");
			// After the assertion, a null entity ends the call here, so SetDirty is not reached.
			if (entity == null) { return; }
			
			ShowVisualization(entity.Id, newValue);
		}

		public static void ShowVisualization(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ShowVisualization");
			if (comp == null || comp.Entity == null) { return; }
			
			ShowVisualization(comp.Entity.Id, newValue);
		}

		private static void ShowVisualization(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 7314, newValue);
		}
		
		
		public static void Ready(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Ready");
			if (entity == null) { return; }
			
			Ready(entity.Id, newValue);
		}

		public static void Ready(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Ready");
			if (comp == null || comp.Entity == null) { return; }
			
			Ready(comp.Entity.Id, newValue);
		}

		private static void Ready(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 4494, newValue);
		}
		
	}
}
