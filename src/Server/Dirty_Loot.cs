/*
 * Sends a new Current float for one entity to NOMServer.Instance.SetDirty. Both public overloads
 * check their argument for null, then reduce it to an entity id and pass it to the private int
 * overload, which makes the one SetDirty call in this class.
 */
namespace Seltalia.Server  
{  
    public class Dirty_Loot  
    {  
        public Dirty_Loot() {}  

		public static void Current (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: Current", new object[0]);
			if (entity == null)
				return;
			Current (entity.Id, newValue);
		}
				
		public static void Current (IComponent comp, float newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Current");
			if (comp == null || comp.Entity == null)
				return;
			Current (comp.Entity.Id, newValue);
		}

		private static void Current (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 22579, newValue);
		}

    }  
}  
