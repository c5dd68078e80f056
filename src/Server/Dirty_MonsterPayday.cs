/*
 * Forwards new values for an entity's EffectiveSalary (float) and FetchGoldVariation (string) to
 * NOMServer.Instance.SetDirty. The public overloads accept an Entity or one of its components.
 * They stop on null, then call private int overloads with the entity id. Each private overload
 * passes its own fixed number with the value.
 */
namespace Seltalia.Server  
{  
    public class Dirty_MonsterPayday  
    {  
        public Dirty_MonsterPayday() {}  

		public static void EffectiveSalary (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: EffectiveSalary", new object[0]);
			if (entity == null)
				return;
			EffectiveSalary (entity.Id, newValue);
		}
				
		public static void EffectiveSalary (IComponent comp, float newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: EffectiveSalary");
			if (comp == null || comp.Entity == null)
				return;
			EffectiveSalary (comp.Entity.Id, newValue);
		}

		private static void EffectiveSalary (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 51857, newValue);
		}

		public static void FetchGoldVariation (Entity entity, string newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: FetchGoldVariation", new object[0]);
			if (entity == null)
				return;
			FetchGoldVariation (entity.Id, newValue);
		}
				
		public static void FetchGoldVariation (IComponent comp, string newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: FetchGoldVariation");
			// When the component or its Entity is null, nothing is sent; the caller gets no error
			// value back, only the assertion.
			if (comp == null || comp.Entity == null)
				return;
			FetchGoldVariation (comp.Entity.Id, newValue);
		}

		private static void FetchGoldVariation (int entityId, string newValue)
		{
			// The string is not checked here; null or empty values reach SetDirty as given.
			NOMServer.Instance.SetDirty<string> (entityId, 43193, newValue);
		}

    }  
}  
