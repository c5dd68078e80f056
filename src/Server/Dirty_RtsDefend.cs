/*
 * Marks the Holded flag of an entity as dirty on NOMServer.Instance. It takes either the Entity or
 * one of its components and reduces both to the entity id before the private overload calls
 * SetDirty.
 */
namespace Seltalia.Server
{
	public class Dirty_RtsDefend
	{
		
		public static void Holded(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Holded");
			if (entity == null) { return; }
			
			Holded(entity.Id, newValue);
		}

		public static void Holded(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Holded");
			if (comp == null || comp.Entity == null) { return; }
			
			Holded(comp.Entity.Id, newValue);
		}

		private static void Holded(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 13605, newValue);
		}
		
	}
}
