/*
 * Script action that picks one random living entity with a UnitSpawner from an entity list
 * variable and spawns from it. It can also add the new units to a selection group.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Spawner")]
    public class SpawnNowFromList : ScriptActionImmediate
    {
        [Persist, NoAllowNull, Constant]
        EntityListVariable spawners;

        [Persist, AllowNull, NoConstant]
        SelectionGroup spawnedSelectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            var entities = spawners.GetEntityList(parent.VariableContainer);
            var spawnerList = entities.Where(entity => Combat.IsAlive(entity) && entity.Has<UnitSpawner>());
            // When no listed entity is both alive and a spawner, nothing spawns and no warning is
            // given.
            if(spawnerList.Count() > 0) {
                var spawner = spawnerList.RandomItem().Cmp<UnitSpawner>();
                var newEntities = spawner.Spawn();

                if (spawnedSelectionGroup != null)
                {
                    for(int i=0;i<newEntities.First.Count; i++) {
                        spawnedSelectionGroup.AddMember(newEntities.First[i].Cmp<Unit>());
                    }
                }
            }
        }

    }
}
