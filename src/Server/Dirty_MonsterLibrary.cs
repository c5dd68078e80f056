/*
 * Forwards new values for PointsPerMinutePerkBonusFactor (float) and ActiveWorking (bool) of one
 * entity to NOMServer.Instance.SetDirty. Public overloads take an Entity or an IComponent. They
 * return early on null, and they hand the entity id to private int overloads. Only the private
 * overloads talk to NOMServer.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterLibrary  
    {  
        public Dirty_MonsterLibrary() {}  

		public static void PointsPerMinutePerkBonusFactor (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: PointsPerMinutePerkBonusFactor", new object[0]);
			if (entity == null)
				return;
			PointsPerMinutePerkBonusFactor (entity.Id, newValue);
		}
				
		public static void PointsPerMinutePerkBonusFactor (IComponent comp, float newValue)
		{
			// The Entity overload calls AssertC with an empty argument array. This one calls
			// Assert, with one condition covering both comp and its Entity, so a single message
			// serves either null case.
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PointsPerMinutePerkBonusFactor");
			if (comp == null || comp.Entity == null)
				return;
			PointsPerMinutePerkBonusFactor (comp.Entity.Id, newValue);
		}

		private static void PointsPerMinutePerkBonusFactor (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 62655, newValue);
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
			NOMServer.Instance.SetDirty<bool> (entityId, 1438, newValue);
		}

    }  
}  
