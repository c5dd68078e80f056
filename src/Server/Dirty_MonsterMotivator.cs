/*
 * Forwards new values for four properties of an entity to NOMServer.Instance.SetDirty:
 * PointsPerMinutePerkBonusFactor (float), CurrentMotivationVictim (an Entity), and
 * ActiveMotivating and ActiveWorking (both bool). Every property has the same three overloads. The
 * Entity and IComponent forms assert, return on null and resolve the entity id. A private int form
 * passes the id, its own fixed number and the value. The forms share no state; each call stands
 * alone.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterMotivator  
    {  
        public Dirty_MonsterMotivator() {}  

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
			NOMServer.Instance.SetDirty<float> (entityId, 13861, newValue);
		}

		/// <summary>
		/// Both parameters are of type Entity. The first selects whose property is set, and the
		/// second is the value sent. Only the first is null-checked, so a null newValue still
		/// reaches SetDirty.
		/// </summary>
		public static void CurrentMotivationVictim (Entity entity, Entity newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: CurrentMotivationVictim", new object[0]);
			if (entity == null)
				return;
			CurrentMotivationVictim (entity.Id, newValue);
		}
				
		public static void CurrentMotivationVictim (IComponent comp, Entity newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentMotivationVictim");
			// comp must be tested first. The short-circuit && keeps comp.Entity from being read on
			// a null comp.
			if (comp == null || comp.Entity == null)
				return;
			CurrentMotivationVictim (comp.Entity.Id, newValue);
		}

		private static void CurrentMotivationVictim (int entityId, Entity newValue)
		{
			// The type argument is Entity, so the Entity object itself, not its Id, is what
			// reaches SetDirty.
			NOMServer.Instance.SetDirty<Entity> (entityId, 49732, newValue);
		}

		public static void ActiveMotivating (Entity entity, bool newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: ActiveMotivating", new object[0]);
			if (entity == null)
				return;
			ActiveMotivating (entity.Id, newValue);
		}
				
		public static void ActiveMotivating (IComponent comp, bool newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ActiveMotivating");
			if (comp == null || comp.Entity == null)
				return;
			ActiveMotivating (comp.Entity.Id, newValue);
		}

		private static void ActiveMotivating (int entityId, bool newValue)
		{
			// ActiveMotivating and ActiveWorking take the same bool type but pass different
			// numbers, so calling one never stands in for the other.
			NOMServer.Instance.SetDirty<bool> (entityId, 32969, newValue);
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
			NOMServer.Instance.SetDirty<bool> (entityId, 62328, newValue);
		}

    }  
}  
