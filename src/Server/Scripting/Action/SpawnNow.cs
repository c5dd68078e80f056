/*
 * Script action that spawns from a fixed unit spawner right away. When a selection group is set,
 * the Unit component of each entity in the First list of the spawn result is added to it.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Spawner")]
    public class SpawnNow : ScriptActionImmediate
    {
        [Persist, NoAllowNull, Constant]
        UnitSpawner spawner;

        [Persist, AllowNull, NoConstant]
        SelectionGroup spawnedSelectionGroup;

        public override void Perform(ScriptActivity parent)
        {
            var newEntities = spawner.Spawn();

            if (spawnedSelectionGroup != null)
            {
                for(int i=0;i<newEntities.First.Count; i++) 
                {
                    spawnedSelectionGroup.AddMember(newEntities.First[i].Cmp<Unit>());
                }
            }
        }

    }
}
