using System;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_TrollRockThrowerFight
    {
        public Dirty_TrollRockThrowerFight() {}
        
        
        public static void IsSieged(Entity entity, System.Boolean newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsSieged");
#endif
			if(entity == null)
				return;
            IsSieged(entity.Id, newValue);
        }
        public static void IsSieged(IComponent comp, System.Boolean newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: IsSieged");
#endif
			if(comp == null || comp.Entity == null)
				return;
            IsSieged(comp.Entity.Id, newValue);
        }
        static void IsSieged(int entityId, System.Boolean newValue)
        {
            NOMServer.Instance.SetDirty<System.Boolean>(entityId, 30428, newValue);
        }
        
        
        public static void MinimumRangeWhenSieged(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MinimumRangeWhenSieged");
#endif
			if(entity == null)
				return;
            MinimumRangeWhenSieged(entity.Id, newValue);
        }
        public static void MinimumRangeWhenSieged(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: MinimumRangeWhenSieged");
#endif
			if(comp == null || comp.Entity == null)
				return;
            MinimumRangeWhenSieged(comp.Entity.Id, newValue);
        }
        static void MinimumRangeWhenSieged(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 11483, newValue);
        }
        
        
    }
}
