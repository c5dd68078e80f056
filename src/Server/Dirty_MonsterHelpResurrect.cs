/*
 * Forwards new values for PointsPerMinutePerkBonusFactor (float) and ActiveWorking (bool) of one
 * entity to NOMServer.Instance.SetDirty. For each property, callers may pass the Entity or any of
 * its components. The public overloads guard against null and resolve the entity id. The private
 * int overload makes the SetDirty call with its own fixed number and the value.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterHelpResurrect  
    {  
        public Dirty_MonsterHelpResurrect() {}  

		public static void PointsPerMinutePerkBonusFactor (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: PointsPerMinutePerkBonusFactor", new object[0]);
			// This check does not rely on the assertion: when entity is null and execution gets
			// past AssertC, it returns before entity.Id is read, and SetDirty is not called.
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
			NOMServer.Instance.SetDirty<float> (entityId, 48378, newValue);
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
			// The numbers used here differ from those in the other classes with the same property
			// names, so the calls are not shared between classes.
			NOMServer.Instance.SetDirty<bool> (entityId, 13315, newValue);
		}

    }  
}  
