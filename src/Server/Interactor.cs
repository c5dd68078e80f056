/*
 * Walks the entity to an Interactable and triggers it. While the entity is farther than the
 * interactable's distance, it waits on a Mover request. Once in range it calls InteractWith,
 * raises OnAfterInteraction and stops. A failed move aborts the activity.
 */
using Seltalia.Shared;

namespace Seltalia.Server {
    public class Interactor : ActivityData<Interactable>, IActivityPerform {
        Mover.MovementData movementData;

        public EventRegistrar OnAfterInteraction {
            get { return new EventRegistrar(this, "OnAfterInteraction"); }
        }

        public override void OnPush() {
            base.OnPush();
            movementData = null;
            Thought.StopWhenInvalid(Data);
        }

        public BrainInstruction Perform() {
            if (movementData != null && movementData.IsFailure)
                return Abort();

            if (Pos.Distance(Entity.Location.Position, Data.Entity.Location.Position) > Data.InteractDistance) {
                // Aiming at 96 percent of the distance lands the mover inside the range checked
                // above, for example 2.4 out of 2.5.
                return Wait(Mover, movementData = new Mover.MovementData()
                    {
                        Target = Data.Entity.Location.location,
                        Distance = Data.InteractDistance * 0.96f
                    });
            }
            Data.InteractWith(this);
            OnAfterInteraction.Raise();
            return Stop();
        }
    }
}
