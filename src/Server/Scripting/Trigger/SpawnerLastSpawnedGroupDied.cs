/*
 * Fires a script trigger without arguments when the last group spawned by a given
 * constant-interval spawner has died. Init first checks that the spawner has the
 * NotWhenLastSpawnIsAlive restriction and then subscribes to the spawner's event. DeInit
 * unsubscribes from the same spawner.
 */
using System.ComponentModel;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Spawner")]
    public class SpawnerLastSpawnedGroupDied : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull]
        private UnitSpawnerConstantInterval spawner;

        // === Methods ===

        // --- Constructor ---

        public SpawnerLastSpawnedGroupDied()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // Bit test on the restriction flags. For example, flags holding
            // NotWhenLastSpawnIsAlive plus other bits give a nonzero result and pass, while flags
            // without that bit give zero and the check fails.
            AssertC(parent, (spawner.SpawnRestrictions & UnitSpawnerConstantInterval.SpawnRestrictionsEn.NotWhenLastSpawnIsAlive) != 0,
                "Unit spawner {0} must have restriction 'NotWhenLastSpawnIsAlive' set", spawner);
            // Subscribing happens after the assertion, and whatever the assertion does, Init has
            // no early return before this line.
            spawner.OnLastSpawnGroupDied.Register(OnReset);
        }

        public override void DeInit()
        {
            spawner.OnLastSpawnGroupDied.Unregister(OnReset);
            base.DeInit();
        }

        private void OnReset()
        {
            // No triggering variables are passed, since the spawner is fixed in the configuration.
            DoTrigger();
        }
    }
}
