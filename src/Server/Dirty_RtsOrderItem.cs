/*
 * Marks an entity's Order value as dirty on NOMServer.Instance. It accepts an Entity or a
 * component and forwards the entity id to a private overload.
 */
namespace Seltalia.Server
{
	/// <summary>
	/// One enum property from Seltalia.Shared.
	/// </summary>
	public class Dirty_RtsOrderItem
	{
		
		public static void Order(Entity entity, Seltalia.Shared.OrderType newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Order");
			if (entity == null) { return; }
			
			Order(entity.Id, newValue);
		}

		public static void Order(IComponent comp, Seltalia.Shared.OrderType newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Order");
			if (comp == null || comp.Entity == null) { return; }
			
			Order(comp.Entity.Id, newValue);
		}

		private static void Order(int entityId, Seltalia.Shared.OrderType newValue) {
			// The OrderType argument is passed as given; this class does not check that it is a
			// defined member of the enum.
			NOMServer.Instance.SetDirty(entityId, 42992, newValue);
		}
		
	}
}
