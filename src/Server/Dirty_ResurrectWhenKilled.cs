/*
 * Marks two values of an entity as changed on NOMServer.Instance: the EvilShrine kept as
 * ResurrectionSpot and the PlaySpawnAfterResurrect flag. Every public overload turns its Entity or
 * component into an entity id and hands it to a private overload, and each private overload calls
 * SetDirty with its own constant.
 */
namespace Seltalia.Server
{
	public class Dirty_ResurrectWhenKilled
	{
		
		public static void ResurrectionSpot(Entity entity, EvilShrine newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ResurrectionSpot");
			if (entity == null) { return; }
			
			ResurrectionSpot(entity.Id, newValue);
		}

		public static void ResurrectionSpot(IComponent comp, EvilShrine newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ResurrectionSpot");
			if (comp == null || comp.Entity == null) { return; }
			
			ResurrectionSpot(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// The shrine argument is passed on as received. A null shrine is not checked here, so it
		/// reaches SetDirty.
		/// </summary>
		private static void ResurrectionSpot(int entityId, EvilShrine newValue) {
			NOMServer.Instance.SetDirty(entityId, 43263, newValue);
		}
		
		
		public static void PlaySpawnAfterResurrect(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PlaySpawnAfterResurrect");
			if (entity == null) { return; }
			
			PlaySpawnAfterResurrect(entity.Id, newValue);
		}

		public static void PlaySpawnAfterResurrect(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PlaySpawnAfterResurrect");
			if (comp == null || comp.Entity == null) { return; }
			
			PlaySpawnAfterResurrect(comp.Entity.Id, newValue);
		}

		private static void PlaySpawnAfterResurrect(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 41558, newValue);
		}
		
	}
}
