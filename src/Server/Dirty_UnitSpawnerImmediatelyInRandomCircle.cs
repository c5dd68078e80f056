using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_UnitSpawnerImmediatelyInRandomCircle
    {
        public Dirty_UnitSpawnerImmediatelyInRandomCircle() {}
        
        
        public static void SpawnArea(Entity entity, ArcSlice newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SpawnArea");
#endif
			if(entity == null)
				return;
            SpawnArea(entity.Id, newValue);
        }
        public static void SpawnArea(IComponent comp, ArcSlice newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: SpawnArea");
#endif
			if(comp == null || comp.Entity == null)
				return;
            SpawnArea(comp.Entity.Id, newValue);
        }
        static void SpawnArea(int entityId, ArcSlice newValue)
        {
            NOMServer.Instance.SetDirty<ArcSlice>(entityId, 5804, newValue);
        }
        
        
        public static void Offset(Entity entity, Pos newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Offset");
#endif
			if(entity == null)
				return;
            Offset(entity.Id, newValue);
        }
        public static void Offset(IComponent comp, Pos newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: Offset");
#endif
			if(comp == null || comp.Entity == null)
				return;
            Offset(comp.Entity.Id, newValue);
        }
        static void Offset(int entityId, Pos newValue)
        {
            NOMServer.Instance.SetDirty<Pos>(entityId, 28431, newValue);
        }
        
        
    }
}
