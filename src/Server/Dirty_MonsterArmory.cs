/*
 * Forwards new values for two properties of an entity to NOMServer.Instance.SetDirty: the float
 * PointsPerMinutePerkBonusFactor and the bool ActiveWorking. Each property has three overloads.
 * The Entity and IComponent forms assert, return early on null and pass only the entity id to a
 * private int form. That private form alone calls SetDirty, with a number of its own.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterArmory  
    {  
        public Dirty_MonsterArmory() {}  

		public static void PointsPerMinutePerkBonusFactor (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: PointsPerMinutePerkBonusFactor", new object[0]);
			if (entity == null)
				return;
			PointsPerMinutePerkBonusFactor (entity.Id, newValue);
		}
				
		public static void PointsPerMinutePerkBonusFactor (IComponent comp, float newValue)
		{
			// comp is tested before comp.Entity, so the && short-circuits; with a null comp,
			// Entity is never read and no NullReferenceException can occur.
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PointsPerMinutePerkBonusFactor");
			if (comp == null || comp.Entity == null)
				return;
			PointsPerMinutePerkBonusFactor (comp.Entity.Id, newValue);
		}

		private static void PointsPerMinutePerkBonusFactor (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 62092, newValue);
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
			// This is a different number from the one PointsPerMinutePerkBonusFactor passes, so
			// the two private methods are separate calls, not aliases.
			NOMServer.Instance.SetDirty<bool> (entityId, 8241, newValue);
		}

    }  
}  
