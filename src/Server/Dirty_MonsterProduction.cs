/*
 * Forwards new values for PointsPerMinutePerkBonusFactor (float) and ActiveWorking (bool) of one
 * entity to NOMServer.Instance.SetDirty. Callers choose an Entity or an IComponent overload. Both
 * check for null and reduce the argument to the entity id. The matching private int overload then
 * sends the id, a fixed number and the value. No state is kept between calls.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterProduction  
    {  
        public Dirty_MonsterProduction() {}  

		public static void PointsPerMinutePerkBonusFactor (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: PointsPerMinutePerkBonusFactor", new object[0]);
			if (entity == null)
				return;
			PointsPerMinutePerkBonusFactor (entity.Id, newValue);
		}
				
		public static void PointsPerMinutePerkBonusFactor (IComponent comp, float newValue)
		{
			// The order matters: comp != null comes first, so comp.Entity is evaluated only for a
			// non-null comp.
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PointsPerMinutePerkBonusFactor");
			if (comp == null || comp.Entity == null)
				return;
			PointsPerMinutePerkBonusFactor (comp.Entity.Id, newValue);
		}

		private static void PointsPerMinutePerkBonusFactor (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 45581, newValue);
		}

		public static void ActiveWorking (Entity entity, bool newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: ActiveWorking", new object[0]);
			if (entity == null)
				return;
			ActiveWorking (entity.Id, newValue);
		}
				
		public static void ActiveWorking (IComponent comp, bool newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ActiveWorking");
			if (comp == null || comp.Entity == null)
				return;
			ActiveWorking (comp.Entity.Id, newValue);
		}

		private static void ActiveWorking (int entityId, bool newValue)
		{
			// Each private overload here has a number different from the same-named members of the
			// other classes, so these calls remain distinct.
			NOMServer.Instance.SetDirty<bool> (entityId, 35472, newValue);
		}

    }  
}  
