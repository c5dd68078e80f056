/*
 * Forwards new values for four movement properties of an entity to NOMServer.Instance.SetDirty:
 * Speed (a Mover.SpeedEn), BaseSpeed and MaxSpeed (both float), and Immobilized (a
 * RefCountedBool). Each property has three overloads. The Entity and IComponent forms assert,
 * return on null and pass the entity id to a private int form. That private form calls SetDirty
 * with the property's type as the type argument and its own fixed number.
 */
namespace Seltalia.Server  
{  
    public class Dirty_Mover  
    {  
        public Dirty_Mover() {}  

		public static void Speed (Entity entity, Mover.SpeedEn newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: Speed", new object[0]);
			if (entity == null)
				return;
			Speed (entity.Id, newValue);
		}
				
		public static void Speed (IComponent comp, Mover.SpeedEn newValue)
		{
			// comp is tested before comp.Entity, so a null comp short-circuits the && and the
			// Entity property is never read.
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Speed");
			if (comp == null || comp.Entity == null)
				return;
			Speed (comp.Entity.Id, newValue);
		}

		private static void Speed (int entityId, Mover.SpeedEn newValue)
		{
			// The type argument is the nested enum Mover.SpeedEn, not float, so this call differs
			// from BaseSpeed and MaxSpeed in type as well as in number.
			NOMServer.Instance.SetDirty<Mover.SpeedEn> (entityId, 3738, newValue);
		}

		public static void BaseSpeed (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: BaseSpeed", new object[0]);
			if (entity == null)
				return;
			BaseSpeed (entity.Id, newValue);
		}
				
		public static void BaseSpeed (IComponent comp, float newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: BaseSpeed");
			if (comp == null || comp.Entity == null)
				return;
			BaseSpeed (comp.Entity.Id, newValue);
		}

		private static void BaseSpeed (int entityId, float newValue)
		{
			// BaseSpeed and MaxSpeed both pass a float; only their numbers, 20681 and 5648,
			// separate the two calls.
			NOMServer.Instance.SetDirty<float> (entityId, 20681, newValue);
		}

		public static void MaxSpeed (Entity entity, float newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: MaxSpeed", new object[0]);
			if (entity == null)
				return;
			MaxSpeed (entity.Id, newValue);
		}
				
		public static void MaxSpeed (IComponent comp, float newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: MaxSpeed");
			if (comp == null || comp.Entity == null)
				return;
			MaxSpeed (comp.Entity.Id, newValue);
		}

		private static void MaxSpeed (int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float> (entityId, 5648, newValue);
		}

		public static void Immobilized (Entity entity, RefCountedBool newValue)
		{
			LoggingBase<IComponent>.AssertC (entity, entity != null, "Cannot SetDirty on a null entity: Immobilized", new object[0]);
			if (entity == null)
				return;
			// The null check covers only the entity. The RefCountedBool value is passed on
			// unchecked.
			Immobilized (entity.Id, newValue);
		}
				
		public static void Immobilized (IComponent comp, RefCountedBool newValue)
		{
			LoggingBase<IComponent>.Assert (comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Immobilized");
			if (comp == null || comp.Entity == null)
				return;
			Immobilized (comp.Entity.Id, newValue);
		}

		private static void Immobilized (int entityId, RefCountedBool newValue)
		{
			// The RefCountedBool object is forwarded as given, with RefCountedBool as SetDirty's
			// type argument.
			NOMServer.Instance.SetDirty<RefCountedBool> (entityId, 64418, newValue);
		}

    }  
}  
