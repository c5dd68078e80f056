using System;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_WorkerBuildGimmick
    {
        public Dirty_WorkerBuildGimmick() {}
        
        
        public static void BuildingGimmick(Entity entity, System.Boolean newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: BuildingGimmick");
#endif
			if(entity == null)
				return;
            BuildingGimmick(entity.Id, newValue);
        }
        public static void BuildingGimmick(IComponent comp, System.Boolean newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: BuildingGimmick");
#endif
			if(comp == null || comp.Entity == null)
				return;
            BuildingGimmick(comp.Entity.Id, newValue);
        }
        static void BuildingGimmick(int entityId, System.Boolean newValue)
        {
            NOMServer.Instance.SetDirty<System.Boolean>(entityId, 9644, newValue);
        }
        
        
        public static void CarryingAmount(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryingAmount");
#endif
			if(entity == null)
				return;
            CarryingAmount(entity.Id, newValue);
        }
        public static void CarryingAmount(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: CarryingAmount");
#endif
			if(comp == null || comp.Entity == null)
				return;
            CarryingAmount(comp.Entity.Id, newValue);
        }
        static void CarryingAmount(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 36942, newValue);
        }
        
        
    }
}
