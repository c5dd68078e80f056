using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_TrapIndyBrain
    {
        public Dirty_TrapIndyBrain() {}
        
        
        public static void Moving(Entity entity, System.Boolean newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Moving");
#endif
			if(entity == null)
				return;
            Moving(entity.Id, newValue);
        }
        public static void Moving(IComponent comp, System.Boolean newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Moving");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Moving(comp.Entity.Id, newValue);
        }
        static void Moving(int entityId, System.Boolean newValue)
        {
            NOMServer.Instance.SetDirty<System.Boolean>(entityId, 37229, newValue);
        }
        
        
        public static void Collide(Entity entity, System.Boolean newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Collide");
#endif
			if(entity == null)
				return;
            Collide(entity.Id, newValue);
        }
        public static void Collide(IComponent comp, System.Boolean newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Collide");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Collide(comp.Entity.Id, newValue);
        }
        static void Collide(int entityId, System.Boolean newValue)
        {
            NOMServer.Instance.SetDirty<System.Boolean>(entityId, 43775, newValue);
        }
        
        
        public static void TodoRemoveMeCurrentServerPos(Entity entity, Pos newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TodoRemoveMeCurrentServerPos");
#endif
			if(entity == null)
				return;
            TodoRemoveMeCurrentServerPos(entity.Id, newValue);
        }
        public static void TodoRemoveMeCurrentServerPos(IComponent comp, Pos newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: TodoRemoveMeCurrentServerPos");
#endif
			if(comp == null || comp.Entity == null)
				return;
            TodoRemoveMeCurrentServerPos(comp.Entity.Id, newValue);
        }
        static void TodoRemoveMeCurrentServerPos(int entityId, Pos newValue)
        {
            NOMServer.Instance.SetDirty<Pos>(entityId, 10809, newValue);
        }
        
        
        public static void UnitsInside(Entity entity, System.Collections.Generic.List<Entity> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: UnitsInside");
#endif
			if(entity == null)
				return;
            UnitsInside(entity.Id, newValue);
        }
        public static void UnitsInside(IComponent comp, System.Collections.Generic.List<Entity> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: UnitsInside");
#endif
			if(comp == null || comp.Entity == null)
				return;
            UnitsInside(comp.Entity.Id, newValue);
        }
        static void UnitsInside(int entityId, System.Collections.Generic.List<Entity> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<Entity>>(entityId, 30348, newValue);
        }
        
        
    }
}
