/*
 * Forwards new values for PointsPerMinutePerkBonusFactor (float) and ActiveWorking (bool) of one
 * entity to NOMServer.Instance.SetDirty. The Entity and IComponent overloads are guard layers:
 * they assert, return on null and pass the id on. The private int overloads are the only members
 * that call SetDirty, each with its own number.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterProductionBase  
    {  
        public Dirty_MonsterProductionBase() {}  

		public static void PointsPerMinutePerkBonusFactor (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: PointsPerMinutePerkBonusFactor", new object[0]);
			if (entity == null)
				return;
			PointsPerMinutePerkBonusFactor (entity.Id, newValue);
		}
				
		public static void PointsPerMinutePerkBonusFactor (IComponent comp, float newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PointsPerMinutePerkBonusFactor");
			if (comp == null || comp.Entity == null)
				return;
			PointsPerMinutePerkBonusFactor (comp.Entity.Id, newValue);
		}

		private static void PointsPerMinutePerkBonusFactor (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 35452, newValue);
		}

		public static void ActiveWorking (Entity entity, bool newValue)
		{
			// The assertion reports the null, and the check below it makes the method return
			// rather than read entity.Id.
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
			// Because the public overloads return early on null, this method is reached only with
			// the Id of a non-null entity.
			NOMServer.Instance.SetDirty<bool> (entityId, 59969, newValue);
		}

    }  
}  
