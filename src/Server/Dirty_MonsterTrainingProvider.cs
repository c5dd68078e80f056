/*
 * Sends a new RingMenu list of EntityTemplate values for one entity to
 * NOMServer.Instance.SetDirty. The Entity and IComponent overloads check for null and reduce the
 * argument to the entity id. The private int overload makes the SetDirty call.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterTrainingProvider  
    {  
        public Dirty_MonsterTrainingProvider() {}  

		public static void RingMenu (Entity entity, System.Collections.Generic.List<EntityTemplate> newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: RingMenu", new object[0]);
			if (entity == null)
				return;
			RingMenu (entity.Id, newValue);
		}
				
		public static void RingMenu (IComponent comp, System.Collections.Generic.List<EntityTemplate> newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: RingMenu");
			if (comp == null || comp.Entity == null)
				return;
			RingMenu (comp.Entity.Id, newValue);
		}

		private static void RingMenu (int entityId, System.Collections.Generic.List<EntityTemplate> newValue)
		{
			// The list is not null-checked here; whatever reference the caller passed reaches
			// SetDirty.
			NOMServer.Instance.SetDirty<System.Collections.Generic.List<EntityTemplate>> (entityId, 22232, newValue);
		}

    }  
}  
