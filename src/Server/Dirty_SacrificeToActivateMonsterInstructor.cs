/*
 * Marks the Sacrifice flag of an entity as dirty on NOMServer.Instance. The Entity and component
 * overloads reject null input and reduce their argument to the id passed to the private overload.
 */
namespace Seltalia.Server
{
	public class Dirty_SacrificeToActivateMonsterInstructor
	{
		
		public static void Sacrifice(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Sacrifice");
			if (entity == null) { return; }
			
			Sacrifice(entity.Id, newValue);
		}

		public static void Sacrifice(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Sacrifice");
			if (comp == null || comp.Entity == null) { return; }
			
			Sacrifice(comp.Entity.Id, newValue);
		}

		private static void Sacrifice(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 18427, newValue);
		}
		
	}
}
