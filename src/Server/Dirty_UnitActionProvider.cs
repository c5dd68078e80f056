using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_UnitActionProvider
    {
        public Dirty_UnitActionProvider() {}
        
        
        public static void RingMenu(Entity entity, System.Collections.Generic.List<EntityTemplate> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: RingMenu");
#endif
			if(entity == null)
				return;
            RingMenu(entity.Id, newValue);
        }
        public static void RingMenu(IComponent comp, System.Collections.Generic.List<EntityTemplate> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: RingMenu");
#endif
			if(comp == null || comp.Entity == null)
				return;
            RingMenu(comp.Entity.Id, newValue);
        }
        static void RingMenu(int entityId, System.Collections.Generic.List<EntityTemplate> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<EntityTemplate>>(entityId, 29010, newValue);
        }
        
        
    }
}
