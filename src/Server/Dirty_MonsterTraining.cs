/*
 * Forwards new values for an entity's CurrentTotalTrainingTime (float) and CurrentTraining (a
 * MonsterTraining.TrainingOption) to NOMServer.Instance.SetDirty. The public overloads take an
 * Entity or an IComponent. They assert and return on null, then hand the entity id to private int
 * overloads. Each private overload calls SetDirty with its own number and the value typed as
 * given.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterTraining  
    {  
        public Dirty_MonsterTraining() {}  

		public static void CurrentTotalTrainingTime (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: CurrentTotalTrainingTime", new object[0]);
			if (entity == null)
				return;
			CurrentTotalTrainingTime (entity.Id, newValue);
		}
				
		public static void CurrentTotalTrainingTime (IComponent comp, float newValue)
		{
			// Short-circuit evaluation protects the second test; a null comp fails the first test,
			// and comp.Entity is never read.
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentTotalTrainingTime");
			if (comp == null || comp.Entity == null)
				return;
			CurrentTotalTrainingTime (comp.Entity.Id, newValue);
		}

		private static void CurrentTotalTrainingTime (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 63948, newValue);
		}

		public static void CurrentTraining (Entity entity, MonsterTraining.TrainingOption newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: CurrentTraining", new object[0]);
			if (entity == null)
				return;
			CurrentTraining (entity.Id, newValue);
		}
				
		public static void CurrentTraining (IComponent comp, MonsterTraining.TrainingOption newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentTraining");
			if (comp == null || comp.Entity == null)
				return;
			CurrentTraining (comp.Entity.Id, newValue);
		}

		private static void CurrentTraining (int entityId, MonsterTraining.TrainingOption newValue)
		{
			// The nested TrainingOption type is the type argument, so SetDirty is called with
			// MonsterTraining.TrainingOption, not with MonsterTraining.
			NOMServer.Instance.SetDirty<MonsterTraining.TrainingOption> (entityId, 16921, newValue);
		}

    }  
}  
