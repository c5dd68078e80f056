/*
 * Sends a new RemainingMana float for one entity to NOMServer.Instance.SetDirty. The caller passes
 * either the Entity or one of its components. Each public path asserts and returns on null before
 * the private overload forwards the id, its fixed number and the value.
 */
namespace Seltalia.Server  
{  
    public class Dirty_ManaCrystal  
    {  
        public Dirty_ManaCrystal() {}  

		public static void RemainingMana (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: RemainingMana", new object[0]);
			if (entity == null)
				return;
			RemainingMana (entity.Id, newValue);
		}
				
		public static void RemainingMana (IComponent comp, float newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: RemainingMana");
			if (comp == null || comp.Entity == null)
				return;
			RemainingMana (comp.Entity.Id, newValue);
		}

		private static void RemainingMana (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 32862, newValue);
		}

    }  
}  
