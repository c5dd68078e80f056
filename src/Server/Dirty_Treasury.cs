using System;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_Treasury
    {
        public Dirty_Treasury() {}
        
        
        public static void CurrentGold(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentGold");
#endif
			if(entity == null)
				return;
            CurrentGold(entity.Id, newValue);
        }
        public static void CurrentGold(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: CurrentGold");
#endif
			if(comp == null || comp.Entity == null)
				return;
            CurrentGold(comp.Entity.Id, newValue);
        }
        static void CurrentGold(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 63182, newValue);
        }
        
        
        public static void GoldCapacity(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: GoldCapacity");
#endif
			if(entity == null)
				return;
            GoldCapacity(entity.Id, newValue);
        }
        public static void GoldCapacity(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: GoldCapacity");
#endif
			if(comp == null || comp.Entity == null)
				return;
            GoldCapacity(comp.Entity.Id, newValue);
        }
        static void GoldCapacity(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 6789, newValue);
        }
        
        
    }
}
