using System;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_UndeadCommonBrainData
    {
        public Dirty_UndeadCommonBrainData() {}
        
        
        public static void Resting(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Resting");
#endif
			if(entity == null)
				return;
            Resting(entity.Id, newValue);
        }
        public static void Resting(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Resting");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Resting(comp.Entity.Id, newValue);
        }
        static void Resting(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 58680, newValue);
        }
        
        
        public static void RestingPoints(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: RestingPoints");
#endif
			if(entity == null)
				return;
            RestingPoints(entity.Id, newValue);
        }
        public static void RestingPoints(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: RestingPoints");
#endif
			if(comp == null || comp.Entity == null)
				return;
            RestingPoints(comp.Entity.Id, newValue);
        }
        static void RestingPoints(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 25659, newValue);
        }
        
        
    }
}
