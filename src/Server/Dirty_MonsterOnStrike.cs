/*
 * Forwards new values for an entity's StrikeOnPosition (bool) and Reason (an AnimationPropsEn) to
 * NOMServer.Instance.SetDirty. For each property, the Entity and IComponent overloads assert and
 * return early on null. They then pass the entity id to a private overload, which makes the
 * SetDirty call with its fixed number. The using directive brings in the namespace that
 * AnimationPropsEn is resolved from.
 */
using Seltalia.Shared;

namespace Seltalia.Server  
{  
    public class Dirty_MonsterOnStrike  
    {  
        public Dirty_MonsterOnStrike() {}  

		public static void StrikeOnPosition (Entity entity, bool newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: StrikeOnPosition", new object[0]);
			if (entity == null)
				return;
			StrikeOnPosition (entity.Id, newValue);
		}
				
		public static void StrikeOnPosition (IComponent comp, bool newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: StrikeOnPosition");
			if (comp == null || comp.Entity == null)
				return;
			StrikeOnPosition (comp.Entity.Id, newValue);
		}

		private static void StrikeOnPosition (int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool> (entityId, 51421, newValue);
		}

		public static void Reason (Entity entity, AnimationPropsEn newValue)
		{
			// If entity is null, the method returns after the assertion, so no call reaches
			// NOMServer.
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: Reason", new object[0]);
			if (entity == null)
				return;
			Reason (entity.Id, newValue);
		}
				
		public static void Reason (IComponent comp, AnimationPropsEn newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Reason");
			if (comp == null || comp.Entity == null)
				return;
			Reason (comp.Entity.Id, newValue);
		}

		private static void Reason (int entityId, AnimationPropsEn newValue)
		{
			// SetDirty receives AnimationPropsEn as its type argument, and the value is forwarded
			// unchanged.
			NOMServer.Instance.SetDirty<AnimationPropsEn> (entityId, 10599, newValue);
		}

    }  
}  
