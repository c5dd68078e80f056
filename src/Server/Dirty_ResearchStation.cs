/*
 * Reports a new CurrentlyResearching value, a ProducedResearchItem, for an entity to
 * NOMServer.Instance, reached from either an Entity or a component.
 */
namespace Seltalia.Server
{
	public class Dirty_ResearchStation
	{
		
		public static void CurrentlyResearching(Entity entity, ProducedResearchItem newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentlyResearching");
			if (entity == null) { return; }
			
			CurrentlyResearching(entity.Id, newValue);
		}

		public static void CurrentlyResearching(IComponent comp, ProducedResearchItem newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentlyResearching");
			// Only the holder is checked for null. A null newValue is not rejected and goes on to
			// SetDirty.
			if (comp == null || comp.Entity == null) { return; }
			
			CurrentlyResearching(comp.Entity.Id, newValue);
		}

		private static void CurrentlyResearching(int entityId, ProducedResearchItem newValue) {
			NOMServer.Instance.SetDirty(entityId, 26550, newValue);
		}
		
	}
}
