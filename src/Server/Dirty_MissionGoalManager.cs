/*
 * Sends a new MissionGoals list for one entity to NOMServer.Instance.SetDirty. An Entity or an
 * IComponent is accepted, checked for null and reduced to the entity id. The private int overload
 * then makes the single SetDirty call, with List<MissionGoal> as the type argument.
 */
using Seltalia.Shared;

namespace Seltalia.Server  
{  
    public class Dirty_MissionGoalManager  
    {  
        public Dirty_MissionGoalManager() {}  

		public static void MissionGoals (Entity entity, System.Collections.Generic.List<MissionGoal> newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: MissionGoals", new object[0]);
			if (entity == null)
				return;
			MissionGoals (entity.Id, newValue);
		}
				
		public static void MissionGoals (IComponent comp, System.Collections.Generic.List<MissionGoal> newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: MissionGoals");
			if (comp == null || comp.Entity == null)
				return;
			MissionGoals (comp.Entity.Id, newValue);
		}

		private static void MissionGoals (int entityId, System.Collections.Generic.List<MissionGoal> newValue)
		{
			// Only the entity and component are null-checked; newValue is not checked here, so a
			// null list reaches SetDirty as given.
			NOMServer.Instance.SetDirty<System.Collections.Generic.List<MissionGoal>> (entityId, 16276, newValue);
		}

    }  
}  
