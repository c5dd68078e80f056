/*
 * Flags two boolean values of an entity, IsResearched and InResearch, as changed on
 * NOMServer.Instance. Each value has two public entry points, one taking an Entity and one a
 * component, and both reduce to an entity id and call a private overload. The two private
 * overloads differ only in the constant passed to SetDirty, so the two values never share one.
 */
namespace Seltalia.Server
{
	public class Dirty_ResearchItem
	{
		
		public static void IsResearched(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsResearched");
			if (entity == null) { return; }
			
			IsResearched(entity.Id, newValue);
		}

		public static void IsResearched(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: IsResearched");
			// A component whose Entity is null is skipped as well, because there is no id to
			// report.
			if (comp == null || comp.Entity == null) { return; }
			
			IsResearched(comp.Entity.Id, newValue);
		}

		private static void IsResearched(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 37604, newValue);
		}
		
		
		public static void InResearch(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: InResearch");
			if (entity == null) { return; }
			
			InResearch(entity.Id, newValue);
		}

		public static void InResearch(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: InResearch");
			if (comp == null || comp.Entity == null) { return; }
			
			InResearch(comp.Entity.Id, newValue);
		}

		private static void InResearch(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 10368, newValue);
		}
		
	}
}
