using System;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_TreasureManager
    {
        public Dirty_TreasureManager() {}
        
        
        public static void Gold(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Gold");
#endif
			if(entity == null)
				return;
            Gold(entity.Id, newValue);
        }
        public static void Gold(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Gold");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Gold(comp.Entity.Id, newValue);
        }
        static void Gold(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 65168, newValue);
        }
        
        
        public static void Capacity(Entity entity, System.Single newValue)
        {
 #if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Capacity");
#endif
			if(entity == null)
				return;
           Capacity(entity.Id, newValue);
        }
        public static void Capacity(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Capacity");
#endif
			if(comp == null || comp.Entity == null)
				return;
           Capacity(comp.Entity.Id, newValue);
        }
        static void Capacity(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 64234, newValue);
        }
        
        
        public static void CarryMax(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryMax");
#endif
			if(entity == null)
				return;
            CarryMax(entity.Id, newValue);
        }
        public static void CarryMax(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: CarryMax");
#endif
			if(comp == null || comp.Entity == null)
				return;
            CarryMax(comp.Entity.Id, newValue);
        }
        static void CarryMax(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 53369, newValue);
        }
        
        
    }
}
