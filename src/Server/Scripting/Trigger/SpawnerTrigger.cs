/*
 * Fires a script trigger each time one configured unit spawner spawns, and passes the resulting
 * raid to the script. A flag can suppress firing when the raid is null or has no members. Init and
 * DeInit subscribe to and unsubscribe from that one spawner's event.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Spawner")]
    public class SpawnerTrigger : ScriptTrigger
    {
        // === Members ===

        [Persist, NoAllowNull]
        private UnitSpawner spawner;

        /// <summary>
        /// When true, spawns that produced no raid members are ignored.
        /// </summary>
        [Persist]
        private bool onlyTriggerIfActuallySpawnedSomething;

        // === Methods ===

        // --- Constructor ---

        public SpawnerTrigger()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // Only this spawner's event is heard, unlike a subscription to an event on the type.
            spawner.Spawned.Register(OnSpawned);
        }

        public override void DeInit()
        {
            spawner.Spawned.Unregister(OnSpawned);
            base.DeInit();
        }

        /// <summary>
        /// The raid decides whether anything spawned; the spawns list is not read here.
        /// </summary>
        private void OnSpawned(List<Entity> spawns, Raid unitRaid)
        {
            // The nested checks act as one condition. For example, with the flag on, a raid with
            // zero members returns early, while a raid with one member fires.
            if(onlyTriggerIfActuallySpawnedSomething)
                if (unitRaid == null || unitRaid.Members.Any() == false)
                    return;

            // With the flag off, the raid is wrapped as given, even when it is null or empty.
            var triggeringRaid = new TriggeringRaid(unitRaid);

            DoTrigger(triggeringRaid);
        }
    }
}
