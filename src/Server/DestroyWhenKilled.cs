/*
 * Removes the entity after death, using TimeUntilDespawn as the delay. Entities with a brain do
 * this in PerformAll as their died activity. Brainless entities do it through a timed event hooked
 * to Died. A negative delay keeps the entity.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using UnityObject = UnityEngine.Object;

namespace Seltalia.Server 
{
    /// <summary>
    /// This Activity is special as other Activities can let the entity die.
    /// This Activity does not listen to the Death-Event but after the Activity is Terminating.
    /// </summary>
	[Description("Destroy (despawn) the gameobject when the combatant dies in combat.")]
    [EvilRequireComponent(typeof(Combat))]
    public class DestroyWhenKilled : Activity, IActivityPriorized, IActivityPerformAll, IBrainDiedActivity {
        [Persist] public float TimeUntilDespawn = 0.0f;

        public int ActivityPriority {
            get {
                return 0;
            }
        }

        public IEnumerable<BrainInstruction> PerformAll() {
			// A revive stops this activity before the despawn wait ends.
			if(Combat!=null)
				Thought.WhenEvent(Combat.Revived).Stop();
            // With a negative delay the activity keeps yielding BrainDead and never reaches
            // Destroy.
            while (TimeUntilDespawn < 0.0f) {
                yield return BrainDead();
            }

            yield return Wait(TimeUntilDespawn);
            World.Destroy(this);
        }

        public override void OnEndCreate(bool isNewCreated) {
            base.OnEndCreate(isNewCreated);
            // Entities with a brain are left to PerformAll, so only brainless new entities hook
            // Died.
            if (isNewCreated && Entity.Brain == null) {
                Entity.Combat.Died.Register0(OnDied);
            }
        }

        void OnDied() {
            if (TimeUntilDespawn >= 0.0f)
                AI.Updater.AddTimedEvent(Despawn, TimeUntilDespawn);
        }

        void Despawn(float timeLeft, Updater.TimedEvent timedEvent) {
            World.Destroy(this);
        }
    }
}
