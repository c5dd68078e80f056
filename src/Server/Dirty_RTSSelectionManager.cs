/*
 * Reports a changed StoredSelectionEntries list for one entity to NOMServer.Instance. The Entity
 * and IComponent overloads each stop early on null input, resolve an entity id, and forward it to
 * the private id overload, which is the only place SetDirty is called.
 */
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class Dirty_RTSSelectionManager
	{
		
		public static void StoredSelectionEntries(Entity entity, List<Seltalia.Shared.RTSSelectionEntry> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: StoredSelectionEntries");
			if (entity == null) { return; }
			
			StoredSelectionEntries(entity.Id, newValue);
		}

		public static void StoredSelectionEntries(IComponent comp, List<Seltalia.Shared.RTSSelectionEntry> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: StoredSelectionEntries");
			if (comp == null || comp.Entity == null) { return; }
			
			StoredSelectionEntries(comp.Entity.Id, newValue);
		}

		private static void StoredSelectionEntries(int entityId, List<Seltalia.Shared.RTSSelectionEntry> newValue) {
			// The numeric argument is fixed, so every caller of this class reaches SetDirty with
			// the same second argument and only the id and list vary.
			NOMServer.Instance.SetDirty(entityId, 48067, newValue);
		}
		
	}
}
