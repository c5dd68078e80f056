/*
 * Registers to an event on the UnitSpawner type, so one instance of this trigger hears every
 * spawner.
 */
using System.ComponentModel;

namespace Seltalia.Server.Scripting.Trigger
{
    /// <summary>
    /// Triggers if ANY spawner spawns
    /// also fills triggering vars of entity & raid
    /// </summary>
    [Description("Global spawner trigger, triggers if /any/ spawner spawns, only if spawns is not empty, fills TriggeringEntity and TriggeringRaid")]
    [Category("Spawner")]
    public class SpawnerGlobalTrigger : ScriptTrigger
    {
        // === Methods ===

        // --- Constructor ---

        public SpawnerGlobalTrigger()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This handler receives spawns from all spawners.
            UnitSpawner.SpawnedGlobal.Register(OnSpawned);
        }

        public override void DeInit()
        {
            UnitSpawner.SpawnedGlobal.Unregister(OnSpawned);
            base.DeInit();
        }

        /// <summary>
        /// The handler reads only the spawner and the raid from the event.
        /// </summary>
        private void OnSpawned(UnitSpawner unitSpawner, Raid unitRaid)
        {
            // The spawner's own entity is passed as the triggering entity, not one of the spawned
            // units.
            var triggeringEntity = new TriggeringEntity(unitSpawner.Entity);
            var triggeringRaid = new TriggeringRaid(unitRaid);
            // The triggering entity is passed first and the triggering raid second.
            DoTrigger(triggeringEntity, triggeringRaid);
        }
    }
}
