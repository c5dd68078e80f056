/*
 * Forwards new values for an entity's Trainee (a MonsterTraining) and IsActive (a bool) to
 * NOMServer.Instance.SetDirty. Each property follows one path: an Entity or IComponent overload
 * asserts and returns on null, then calls a private overload with the entity id. That private
 * overload passes the id, a fixed number and the value.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterInstructor  
    {  
        public Dirty_MonsterInstructor() {}  

		public static void Trainee (Entity entity, MonsterTraining newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: Trainee", new object[0]);
			if (entity == null)
				return;
			Trainee (entity.Id, newValue);
		}
				
		public static void Trainee (IComponent comp, MonsterTraining newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Trainee");
			if (comp == null || comp.Entity == null)
				return;
			Trainee (comp.Entity.Id, newValue);
		}

		private static void Trainee (int entityId, MonsterTraining newValue)
		{
			// The MonsterTraining reference is passed to SetDirty as given; unlike a null entity
			// or component, a null value is not rejected here.
			NOMServer.Instance.SetDirty<MonsterTraining> (entityId, 18833, newValue);
		}

		public static void IsActive (Entity entity, bool newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: IsActive", new object[0]);
			if (entity == null)
				return;
			IsActive (entity.Id, newValue);
		}
				
		public static void IsActive (IComponent comp, bool newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: IsActive");
			if (comp == null || comp.Entity == null)
				return;
			IsActive (comp.Entity.Id, newValue);
		}

		private static void IsActive (int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool> (entityId, 24839, newValue);
		}

    }  
}  
