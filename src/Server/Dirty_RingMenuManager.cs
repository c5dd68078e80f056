/*
 * Reports changes to three list-valued properties of an entity to NOMServer.Instance: Items, a
 * list of RingMenuItem, and Blacklist and AlreadyResearched, both lists of EntityTemplate. Each
 * property has an Entity overload and a component overload that return early on null input and
 * otherwise pass the entity id to a private overload. Blacklist and AlreadyResearched share a
 * parameter type but not a constant, so the method name that is called decides which value is
 * marked.
 */
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class Dirty_RingMenuManager
	{
		
		public static void Items(Entity entity, List<RingMenuItem> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Items");
			if (entity == null) { return; }
			
			Items(entity.Id, newValue);
		}

		public static void Items(IComponent comp, List<RingMenuItem> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Items");
			if (comp == null || comp.Entity == null) { return; }
			
			Items(comp.Entity.Id, newValue);
		}

		private static void Items(int entityId, List<RingMenuItem> newValue) {
			// The list is not inspected, so a null or empty list reaches SetDirty as given.
			NOMServer.Instance.SetDirty(entityId, 38544, newValue);
		}
		
		
		public static void Blacklist(Entity entity, List<EntityTemplate> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Blacklist");
			if (entity == null) { return; }
			
			Blacklist(entity.Id, newValue);
		}

		public static void Blacklist(IComponent comp, List<EntityTemplate> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Blacklist");
			if (comp == null || comp.Entity == null) { return; }
			
			Blacklist(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// Passing an EntityTemplate list to the wrong one of Blacklist and AlreadyResearched still
		/// compiles, because their signatures match. Only the constant tells the two apart.
		/// </summary>
		private static void Blacklist(int entityId, List<EntityTemplate> newValue) {
			NOMServer.Instance.SetDirty(entityId, 61421, newValue);
		}
		
		
		public static void AlreadyResearched(Entity entity, List<EntityTemplate> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AlreadyResearched");
			if (entity == null) { return; }
			
			AlreadyResearched(entity.Id, newValue);
		}

		public static void AlreadyResearched(IComponent comp, List<EntityTemplate> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AlreadyResearched");
			if (comp == null || comp.Entity == null) { return; }
			
			AlreadyResearched(comp.Entity.Id, newValue);
		}

		private static void AlreadyResearched(int entityId, List<EntityTemplate> newValue) {
			NOMServer.Instance.SetDirty(entityId, 51394, newValue);
		}
		
	}
}
