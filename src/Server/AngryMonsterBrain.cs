using Seltalia.Shared;

namespace Seltalia.Server {
    /// <summary>
    /// Used as angry monster brain for unit fleeing from player after being attacked.
    /// </summary>
    [Hidden]
    public class AngryMonsterBrain : Activity, IActivityPriorized, IBrainStartActivity {
        public AngryMonsterBrain() {
        }

        public int ActivityPriority {
            get {
                return 150;
            }
        }

        public override void OnPush() {
            // Each attack received stops current movement and flees to a free spot near the unit.
            Thought.WhenEvent<Combat.AttackReceivedFn, Combat.DamageData, Combat>(Combat.AttackReceived)
                .Do(OnGotAttacked);
        }

        BrainInstruction OnGotAttacked() {
            Mover.Thought.Every(0.5f).Stop();
            // Choose a random point within a 1-radius circle around current position
            var randomEscapePoint = ServerUtils.GetFreeSpot(ArcSlice.FromCircle(1), Entity.Owner, Entity.Location.Position);
            return MoveIfPossible(randomEscapePoint);
        }
    }
}
