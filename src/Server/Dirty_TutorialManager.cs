using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_TutorialManager
    {
        public Dirty_TutorialManager() {}
        
        
        public static void TutorialMarkerDynamicTarget(Entity entity, Entity newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TutorialMarkerDynamicTarget");
#endif
			if(entity == null)
				return;
            TutorialMarkerDynamicTarget(entity.Id, newValue);
        }
        public static void TutorialMarkerDynamicTarget(IComponent comp, Entity newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: TutorialMarkerDynamicTarget");
#endif
			if(comp == null || comp.Entity == null)
				return;
            TutorialMarkerDynamicTarget(comp.Entity.Id, newValue);
        }
        static void TutorialMarkerDynamicTarget(int entityId, Entity newValue)
        {
            NOMServer.Instance.SetDirty<Entity>(entityId, 40217, newValue);
        }
        
        
        public static void TutorialMarkerFlags(Entity entity, System.Collections.Generic.List<System.String> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TutorialMarkerFlags");
#endif
			if(entity == null)
				return;
            TutorialMarkerFlags(entity.Id, newValue);
        }
        public static void TutorialMarkerFlags(IComponent comp, System.Collections.Generic.List<System.String> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: TutorialMarkerFlags");
#endif
			if(comp == null || comp.Entity == null)
				return;
            TutorialMarkerFlags(comp.Entity.Id, newValue);
        }
        static void TutorialMarkerFlags(int entityId, System.Collections.Generic.List<System.String> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<System.String>>(entityId, 45552, newValue);
        }
        
        
    }
}
