/*
 * Marks the RingMenu list of an entity as dirty on NOMServer.Instance, through an Entity or a
 * component that both reduce to the entity id.
 */
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class Dirty_RingMenuProviderManager
	{
		
		public static void RingMenu(Entity entity, List<EntityTemplate> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: RingMenu");
			if (entity == null) { return; }
			
			RingMenu(entity.Id, newValue);
		}

		public static void RingMenu(IComponent comp, List<EntityTemplate> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: RingMenu");
			if (comp == null || comp.Entity == null) { return; }
			
			RingMenu(comp.Entity.Id, newValue);
		}

		private static void RingMenu(int entityId, List<EntityTemplate> newValue) {
			// The method name and list type match the single-provider version, but the constant
			// here is its own, so SetDirty receives a different second argument than it does from
			// that version.
			NOMServer.Instance.SetDirty(entityId, 25585, newValue);
		}
		
	}
}
