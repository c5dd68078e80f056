using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_TileArea
    {
        public Dirty_TileArea() {}
        
        
        public static void SamplePosition(Entity entity, Pos newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SamplePosition");
#endif
			if(entity == null)
				return;
            SamplePosition(entity.Id, newValue);
        }
        public static void SamplePosition(IComponent comp, Pos newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: SamplePosition");
#endif
			if(comp == null || comp.Entity == null)
				return;
            SamplePosition(comp.Entity.Id, newValue);
        }
        static void SamplePosition(int entityId, Pos newValue)
        {
            NOMServer.Instance.SetDirty<Pos>(entityId, 13030, newValue);
        }
        
        
        public static void Count(Entity entity, System.Int32 newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Count");
#endif
			if(entity == null)
				return;
            Count(entity.Id, newValue);
        }
        public static void Count(IComponent comp, System.Int32 newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Count");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Count(comp.Entity.Id, newValue);
        }
        static void Count(int entityId, System.Int32 newValue)
        {
            NOMServer.Instance.SetDirty<System.Int32>(entityId, 47548, newValue);
        }
        
        
        public static void Tiles(Entity entity, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Tiles");
#endif
			if(entity == null)
				return;
            Tiles(entity.Id, newValue);
        }
        public static void Tiles(IComponent comp, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Tiles");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Tiles(comp.Entity.Id, newValue);
        }
        static void Tiles(int entityId, System.Collections.Generic.List<SeltaliaAsync.Evil.Tile> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<SeltaliaAsync.Evil.Tile>>(entityId, 27698, newValue);
        }
        
        
    }
}
