/*
 * Marks four values of an entity as changed on NOMServer.Instance: the float Capacity, the
 * HasWorkstations flag, the Workstations list and the SelectedWorkstation. Each value has an
 * Entity overload and a component overload, and both end the call on null input. Otherwise they
 * resolve the entity id and forward it to a private overload, whose only work is a SetDirty call
 * with a constant that no other value in this class uses.
 */
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class Dirty_RoomCollection
	{
		
		public static void Capacity(Entity entity, float newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Capacity");
			if (entity == null) { return; }
			
			Capacity(entity.Id, newValue);
		}

		public static void Capacity(IComponent comp, float newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Capacity");
			// The component overloads use comp.Entity.Id, so the change is recorded against the
			// entity the component belongs to, not against the component itself.
			if (comp == null || comp.Entity == null) { return; }
			
			Capacity(comp.Entity.Id, newValue);
		}

		private static void Capacity(int entityId, float newValue) {
			NOMServer.Instance.SetDirty(entityId, 53551, newValue);
		}
		
		
		public static void HasWorkstations(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: HasWorkstations");
			if (entity == null) { return; }
			
			HasWorkstations(entity.Id, newValue);
		}

		public static void HasWorkstations(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: HasWorkstations");
			if (comp == null || comp.Entity == null) { return; }
			
			HasWorkstations(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// HasWorkstations and Workstations are marked separately. Marking the list does not mark
		/// this flag, and marking this flag does not mark the list, so a caller changing both must
		/// call both methods.
		/// </summary>
		private static void HasWorkstations(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 24949, newValue);
		}
		
		
		public static void Workstations(Entity entity, List<Workstation> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Workstations");
			if (entity == null) { return; }
			
			Workstations(entity.Id, newValue);
		}

		public static void Workstations(IComponent comp, List<Workstation> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Workstations");
			if (comp == null || comp.Entity == null) { return; }
			
			Workstations(comp.Entity.Id, newValue);
		}

		private static void Workstations(int entityId, List<Workstation> newValue) {
			NOMServer.Instance.SetDirty(entityId, 50629, newValue);
		}
		
		
		public static void SelectedWorkstation(Entity entity, Workstation newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SelectedWorkstation");
			if (entity == null) { return; }
			
			SelectedWorkstation(entity.Id, newValue);
		}

		public static void SelectedWorkstation(IComponent comp, Workstation newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: SelectedWorkstation");
			if (comp == null || comp.Entity == null) { return; }
			
			SelectedWorkstation(comp.Entity.Id, newValue);
		}

		private static void SelectedWorkstation(int entityId, Workstation newValue) {
			// No check ties SelectedWorkstation to the Workstations list; any Workstation, or
			// null, is passed on.
			NOMServer.Instance.SetDirty(entityId, 17363, newValue);
		}
		
	}
}
