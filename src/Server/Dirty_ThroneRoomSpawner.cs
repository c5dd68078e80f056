using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
namespace Seltalia.Server
{
    public class Dirty_ThroneRoomSpawner
    {
        public Dirty_ThroneRoomSpawner() {}
        
        
        public static void NextRespawnTime(Entity entity, System.Collections.Generic.List<System.Single> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: NextRespawnTime");
#endif
			if(entity == null)
				return;
            NextRespawnTime(entity.Id, newValue);
        }
        public static void NextRespawnTime(IComponent comp, System.Collections.Generic.List<System.Single> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: NextRespawnTime");
#endif
			if(comp == null || comp.Entity == null)
				return;
            NextRespawnTime(comp.Entity.Id, newValue);
        }
        static void NextRespawnTime(int entityId, System.Collections.Generic.List<System.Single> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<System.Single>>(entityId, 13497, newValue);
        }
        
        
        public static void MonsterTypes(Entity entity, System.Collections.Generic.List<System.String> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MonsterTypes");
#endif
			if(entity == null)
				return;
            MonsterTypes(entity.Id, newValue);
        }
        public static void MonsterTypes(IComponent comp, System.Collections.Generic.List<System.String> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: MonsterTypes");
#endif
			if(comp == null || comp.Entity == null)
				return;
            MonsterTypes(comp.Entity.Id, newValue);
        }
        static void MonsterTypes(int entityId, System.Collections.Generic.List<System.String> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<System.String>>(entityId, 6792, newValue);
        }
        
        
        public static void GlobalRespawnTimer(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: GlobalRespawnTimer");
#endif
			if(entity == null)
				return;
            GlobalRespawnTimer(entity.Id, newValue);
        }
        public static void GlobalRespawnTimer(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: GlobalRespawnTimer");
#endif
			if(comp == null || comp.Entity == null)
				return;
            GlobalRespawnTimer(comp.Entity.Id, newValue);
        }
        static void GlobalRespawnTimer(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 9545, newValue);
        }
        
        
        public static void GlobalNextRespawnTime(Entity entity, System.Single newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: GlobalNextRespawnTime");
#endif
			if(entity == null)
				return;
            GlobalNextRespawnTime(entity.Id, newValue);
        }
        public static void GlobalNextRespawnTime(IComponent comp, System.Single newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: GlobalNextRespawnTime");
#endif
			if(comp == null || comp.Entity == null)
				return;
            GlobalNextRespawnTime(comp.Entity.Id, newValue);
        }
        static void GlobalNextRespawnTime(int entityId, System.Single newValue)
        {
            NOMServer.Instance.SetDirty<System.Single>(entityId, 342, newValue);
        }
        
        
        public static void CurrentlyGlobalSpawningType(Entity entity, System.Int32 newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentlyGlobalSpawningType");
#endif
			if(entity == null)
				return;
            CurrentlyGlobalSpawningType(entity.Id, newValue);
        }
        public static void CurrentlyGlobalSpawningType(IComponent comp, System.Int32 newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: CurrentlyGlobalSpawningType");
#endif
			if(comp == null || comp.Entity == null)
				return;
            CurrentlyGlobalSpawningType(comp.Entity.Id, newValue);
        }
        static void CurrentlyGlobalSpawningType(int entityId, System.Int32 newValue)
        {
            NOMServer.Instance.SetDirty<System.Int32>(entityId, 44065, newValue);
        }
        
        
        public static void UseGlobalTimerBeforeSpawn(Entity entity, System.Boolean newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: UseGlobalTimerBeforeSpawn");
#endif
			if(entity == null)
				return;
            UseGlobalTimerBeforeSpawn(entity.Id, newValue);
        }
        public static void UseGlobalTimerBeforeSpawn(IComponent comp, System.Boolean newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: UseGlobalTimerBeforeSpawn");
#endif
			if(comp == null || comp.Entity == null)
				return;
            UseGlobalTimerBeforeSpawn(comp.Entity.Id, newValue);
        }
        static void UseGlobalTimerBeforeSpawn(int entityId, System.Boolean newValue)
        {
            NOMServer.Instance.SetDirty<System.Boolean>(entityId, 24504, newValue);
        }
        
        
        public static void ToBeSpawnedLater(Entity entity, System.Collections.Generic.List<System.Int32> newValue)
        {
#if DEBUG
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ToBeSpawnedLater");
#endif
			if(entity == null)
				return;
            ToBeSpawnedLater(entity.Id, newValue);
        }
        public static void ToBeSpawnedLater(IComponent comp, System.Collections.Generic.List<System.Int32> newValue)
        {
#if DEBUG
			Logging.Assert(comp, (comp != null ) && (comp.Entity != null), "Cannot SetDirty on a null comp/comp.Entity: ToBeSpawnedLater");
#endif
			if(comp == null || comp.Entity == null)
				return;
            ToBeSpawnedLater(comp.Entity.Id, newValue);
        }
        static void ToBeSpawnedLater(int entityId, System.Collections.Generic.List<System.Int32> newValue)
        {
            NOMServer.Instance.SetDirty<System.Collections.Generic.List<System.Int32>>(entityId, 40409, newValue);
        }
        
        
    }
}
