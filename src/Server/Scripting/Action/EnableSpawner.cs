/*
 * Script action that switches a fixed unit spawner on or off by setting the enabled flag on the
 * UnitSpawnerTiming component of the spawner's entity. The flag defaults to true.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Spawner")]
    public class EnableSpawner : ScriptActionImmediate
    {
        [Persist, NoAllowNull, Constant]
        UnitSpawner spawner;

        [Persist, Constant]
        bool enabled = true;

        public override void Perform(ScriptActivity parent)
        {
            spawner.Entity.Cmp<UnitSpawnerTiming>().SetSpawnerEnabled(enabled);
        }
    }
}
