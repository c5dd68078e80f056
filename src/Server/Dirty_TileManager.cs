using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_TileManager
    {
        public Dirty_TileManager() {}
        
        
        public static void TileFieldFlags(Entity entity, System.Collections.Generic.List<System.Byte> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TileFieldFlags");
#endif
			if(entity == null)
				return;
            TileFieldFlags(entity.Id, newValue);
        }
        public static void TileFieldFlags(IComponent comp, System.Collections.Generic.List<System.Byte> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: TileFieldFlags");
#endif
			if(comp == null || comp.Entity == null)
				return;
            TileFieldFlags(comp.Entity.Id, newValue);
        }
        static void TileFieldFlags(int entityId, System.Collections.Generic.List<System.Byte> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<System.Byte>>(entityId, 16362, newValue);
        }
        
        
        public static void WallUpgrades(Entity entity, System.Collections.Generic.List<SubTileImprovementData> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: WallUpgrades");
#endif
			if(entity == null)
				return;
            WallUpgrades(entity.Id, newValue);
        }
        public static void WallUpgrades(IComponent comp, System.Collections.Generic.List<SubTileImprovementData> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: WallUpgrades");
#endif
			if(comp == null || comp.Entity == null)
				return;
            WallUpgrades(comp.Entity.Id, newValue);
        }
        static void WallUpgrades(int entityId, System.Collections.Generic.List<SubTileImprovementData> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<SubTileImprovementData>>(entityId, 52848, newValue);
        }
        
        
    }
}
