/*
 * Marks an entity's Levels list or its integer Level as changed on NOMServer.Instance. Each value
 * goes through the same chain: a public Entity or component overload checks for null and extracts
 * the entity id, and then a private id overload calls SetDirty with a constant that belongs to
 * that value alone.
 */
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class Dirty_ResearchItemBuff
	{
		
		public static void Levels(Entity entity, List<ResearchItemBuff.LevelInfo> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Levels");
			if (entity == null) { return; }
			
			Levels(entity.Id, newValue);
		}

		public static void Levels(IComponent comp, List<ResearchItemBuff.LevelInfo> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Levels");
			if (comp == null || comp.Entity == null) { return; }
			
			Levels(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// SetDirty receives the list itself. An empty list is passed on like any other, because no
		/// check on the list is made here.
		/// </summary>
		private static void Levels(int entityId, List<ResearchItemBuff.LevelInfo> newValue) {
			NOMServer.Instance.SetDirty(entityId, 15164, newValue);
		}
		
		
		public static void Level(Entity entity, int newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Level");
			if (entity == null) { return; }
			
			Level(entity.Id, newValue);
		}

		public static void Level(IComponent comp, int newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Level");
			if (comp == null || comp.Entity == null) { return; }
			
			Level(comp.Entity.Id, newValue);
		}

		private static void Level(int entityId, int newValue) {
			NOMServer.Instance.SetDirty(entityId, 51223, newValue);
		}
		
	}
}
