/*
 * A brain activity that walks a unit to a fixed position and heading and then keeps a special
 * looping animation playing there. Perform moves through the Mover when the spot is reachable and
 * otherwise waits. Once the unit is in place it pushes PlaySpecialLoopAnimation, which sets the
 * animation on push and clears it on pop.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	class IdlePlayAnimationAtLocation : ActivityFightAware, IActivityPerform, IBrainStartActivityDeactivatable
    {
        [Constant, Synch, Persist, SpecialAnimationName, Description("Name of the special animation to play.")]
        string animationName;

        [Persist]
        [Description("Location where the idle animation should be played. Leave empty for 'same as spawn location'")]
        PosHead idleLocation = PosHead.Zero;

        [Persist]
        bool disableWhenOwnerIsHuman;

        [Persist, Hidden]
        Mover.MovementData movementData = null;

        public IdlePlayAnimationAtLocation() {
        }

        public override void OnPush() {
            base.OnPush();
            // A zero location means the position and heading the unit has when the activity is
            // pushed.
            if (idleLocation == PosHead.Zero) {
                idleLocation = Entity.Location.location;
            }
            movementData = null;
        }

		public BrainInstruction Perform() {
            PosHead location = Entity.Location.location;
            // Both position and heading angle must match within 0.01 before the animation starts;
            // any larger difference triggers a move.
            if (!location.Position.InRange(idleLocation.Position, 0.01f) || !Utils.AlmostEquals(location.Heading.Angle, idleLocation.Heading.Angle, 0.01f)) {
                if (Entity.IsReachable(idleLocation.Position)) {
                    // A previous move that has not reported Success is dropped, and after two
                    // seconds new movement data is created so pathfinding starts again.
                    if (movementData != null && movementData.Status != Mover.Status.Success) {
                        movementData = null; // create new movement data so pathfinding is retriggert
                        return Wait(2.0f);
                    }

                    movementData = new Mover.MovementData()
                    {
                        Target = idleLocation,
                        HasTargetRotation = true
                    };
                    return Wait(Mover, movementData);
                }
                else {
                    return Wait(3.0f);
                }
            }

            // Waits on the pushed animation activity, so the animation keeps playing until that
            // activity is popped.
            return Wait(Entity.CmpOrAdd<PlaySpecialLoopAnimation>(), animationName);
		}

        public bool CanBeUsedAsStartActivity
        {
            get
            {
                // With disableWhenOwnerIsHuman set, a unit owned by a human cannot start with this
                // activity.
                if (disableWhenOwnerIsHuman) return !Entity.Owner.IsHuman();
                return true;
            }
        }

        public int ActivityPriority {
            get {
                return 15;
            }
        }
	}

    class PlaySpecialLoopAnimation : ActivityData<string> {
        public PlaySpecialLoopAnimation() { }

        public override void OnPush() {
            base.OnPush();
            Entity.ServerAnimation.SetSpecialAnimation(Data);
        }

        public override void OnPop() {
            base.OnPop();
            Entity.ServerAnimation.SetSpecialAnimation(null);
        }
    }
}
