using System;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_Trap
    {
        public Dirty_Trap() {}
        
        
        public static void IsEnabled(Entity entity, System.Boolean newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsEnabled");
#endif
			if(entity == null)
				return;
            IsEnabled(entity.Id, newValue);
        }
        public static void IsEnabled(IComponent comp, System.Boolean newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: IsEnabled");
#endif
			if(comp == null || comp.Entity == null)
				return;
            IsEnabled(comp.Entity.Id, newValue);
        }
        static void IsEnabled(int entityId, System.Boolean newValue)
        {
            NOMServer.Instance.SetDirty<System.Boolean>(entityId, 12598, newValue);
        }
        
        
        public static void IsSomeoneAffected(Entity entity, RefCountedBool newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsSomeoneAffected");
#endif
			if(entity == null)
				return;
            IsSomeoneAffected(entity.Id, newValue);
        }
        public static void IsSomeoneAffected(IComponent comp, RefCountedBool newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: IsSomeoneAffected");
#endif
			if(comp == null || comp.Entity == null)
				return;
            IsSomeoneAffected(comp.Entity.Id, newValue);
        }
        static void IsSomeoneAffected(int entityId, RefCountedBool newValue)
        {
            NOMServer.Instance.SetDirty<RefCountedBool>(entityId, 19067, newValue);
        }
        
        
    }
}
