/*
 * Marks an entity's integer Tier as dirty on NOMServer.Instance. The Entity and component
 * overloads drop null input and forward the entity id to the private overload that calls SetDirty.
 */
namespace Seltalia.Server
{
	public class Dirty_RingMenuItem
	{
		
		public static void Tier(Entity entity, int newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Tier");
			if (entity == null) { return; }
			
			Tier(entity.Id, newValue);
		}

		public static void Tier(IComponent comp, int newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Tier");
			if (comp == null || comp.Entity == null) { return; }
			
			Tier(comp.Entity.Id, newValue);
		}

		private static void Tier(int entityId, int newValue) {
			NOMServer.Instance.SetDirty(entityId, 12526, newValue);
		}
		
	}
}
