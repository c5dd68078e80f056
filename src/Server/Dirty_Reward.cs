/*
 * Reports a new float RewardAtServerTime for an entity to NOMServer.Instance. It accepts either
 * the Entity itself or one of its components, and both resolve to the entity id before the private
 * overload calls SetDirty.
 */
namespace Seltalia.Server
{
	public class Dirty_Reward
	{
		
		public static void RewardAtServerTime(Entity entity, float newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: RewardAtServerTime");
			if (entity == null) { return; }
			
			RewardAtServerTime(entity.Id, newValue);
		}

		public static void RewardAtServerTime(IComponent comp, float newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: RewardAtServerTime");
			if (comp == null || comp.Entity == null) { return; }
			
			RewardAtServerTime(comp.Entity.Id, newValue);
		}

		private static void RewardAtServerTime(int entityId, float newValue) {
			NOMServer.Instance.SetDirty(entityId, 53041, newValue);
		}
		
	}
}
