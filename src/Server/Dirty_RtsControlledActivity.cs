/*
 * Flags an entity's IsControllable boolean as changed on NOMServer.Instance. The Entity and
 * component overloads stop on null input and pass the entity id to the private overload that calls
 * SetDirty.
 */
namespace Seltalia.Server
{
	public class Dirty_RtsControlledActivity
	{
		
		public static void IsControllable(Entity entity, bool newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsControllable");
			if (entity == null) { return; }
			
			IsControllable(entity.Id, newValue);
		}

		public static void IsControllable(IComponent comp, bool newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: IsControllable");
			if (comp == null || comp.Entity == null) { return; }
			
			IsControllable(comp.Entity.Id, newValue);
		}

		private static void IsControllable(int entityId, bool newValue) {
			NOMServer.Instance.SetDirty(entityId, 20467, newValue);
		}
		
	}
}
