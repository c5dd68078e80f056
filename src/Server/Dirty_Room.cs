/*
 * Reports changes to two float values of an entity, EfficiencyFactor and GoldCostPerTile, to
 * NOMServer.Instance. Both follow the same chain: the public Entity or component overload checks
 * for null and takes the entity id, and the private id overload calls SetDirty with the constant
 * for that value.
 */
namespace Seltalia.Server
{
	public class Dirty_Room
	{
		
		public static void EfficiencyFactor(Entity entity, float newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: EfficiencyFactor");
			if (entity == null) { return; }
			
			EfficiencyFactor(entity.Id, newValue);
		}

		public static void EfficiencyFactor(IComponent comp, float newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: EfficiencyFactor");
			if (comp == null || comp.Entity == null) { return; }
			
			EfficiencyFactor(comp.Entity.Id, newValue);
		}

		private static void EfficiencyFactor(int entityId, float newValue) {
			// The float is passed through without a range check, so zero, negative or NaN values
			// reach SetDirty as they are.
			NOMServer.Instance.SetDirty(entityId, 8651, newValue);
		}
		
		
		public static void GoldCostPerTile(Entity entity, float newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: GoldCostPerTile");
			if (entity == null) { return; }
			
			GoldCostPerTile(entity.Id, newValue);
		}

		public static void GoldCostPerTile(IComponent comp, float newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: GoldCostPerTile");
			if (comp == null || comp.Entity == null) { return; }
			
			GoldCostPerTile(comp.Entity.Id, newValue);
		}

		private static void GoldCostPerTile(int entityId, float newValue) {
			NOMServer.Instance.SetDirty(entityId, 63819, newValue);
		}
		
	}
}
