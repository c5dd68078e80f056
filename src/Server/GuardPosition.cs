/*
 * Keeps a unit tied to a guard point. While the activity runs, a thought checks every 0.7 s
 * whether the unit, or in combat its whole raid, has drifted too far. If so, the unit leaves
 * combat, is barred from starting fights and walks back. Perform turns fighting back on and
 * returns BrainDead.
 */
namespace Seltalia.Server {
	using Seltalia.Shared;

	[ExpectedSceneChanged]
	[Description("Guards a specific point. Attack enemies in aggro-range or when group member is attacked. Returns to guard point when out of combat or all group members are too far from guard point.")]
	public class GuardPosition : ActivityFightAware, IActivityPerform, IActivityPriorized, IBrainStartActivity {
		public override void OnPush() {
			base.OnPush();

			InitGuardPoint();

			Thought
				.Every(0.7f)
				.When(GroupTooFarFromGuardPoint)
				.Do(ReturnToGuardPoint);
		}

		void InitGuardPoint() {
			// A zero GuardPoint counts as unset and is filled once from the current position, so a
			// persisted point survives later pushes.
			if(GuardPoint == Pos.Zero) {
				GuardPoint = Entity.Location.Position;
			}
		}

		bool GroupTooFarFromGuardPoint() {
			if(!Entity.IsReachable(GuardPoint))
				return false;
			// Out of combat, even a 0.2 m drift sends the unit back to its exact spot.
			if(!Combat.HasEnemies) {
				return Entity.Location.Position.Distance(GuardPoint) > 0.2f;
			}

			var group = Entity.Cmp<Raid>();
			if(group == null)
				return TooFarFromGuardPoint();
			// In combat, one raid member that runs GuardPosition, can reach this unit's guard
			// point and is still within its own allowed distance keeps the whole group fighting.
			foreach (var member in group.Members) {
				var o = member.Entity.Cmp<GuardPosition>();
				if(o != null && o.Running && o.Entity.IsReachable(GuardPoint) && !o.TooFarFromGuardPoint())
					return false;
			}

			return true;
		}

		bool TooFarFromGuardPoint() {
			// Example: a setting of 0 falls back to Combat.ExtendedAggroRange, while 12 allows 12
			// m.
			var allowedDist = AllowedDistanceFromGuardPoint <= 0 ? Combat.ExtendedAggroRange : AllowedDistanceFromGuardPoint;
			var pos = Entity.Location.Position;
			return !pos.InRange(GuardPoint, allowedDist);
		}

		BrainInstruction ReturnToGuardPoint() {
			// Starting fights is blocked before leaving combat and moving back; Perform lifts the
			// block again.
			Fight.AllowToStartFight = false;
			Combat.LeaveFightWithEveryone();
			return MoveIfPossible(GuardPoint);
		}

		[ExpectedSceneChanged]
		[Persist]
		[Description("If not set (0,0) use the position of the unit at first start of this brain.")]
		public Pos GuardPoint;

		[ExpectedSceneChanged]
		[Persist]
		[Description("Allowed distance in m that this unit will move away from its guard point. <= 0 means 'extended aggro distance' (usually 30m)")]
		public float AllowedDistanceFromGuardPoint;

		public BrainInstruction Perform() {
			Fight.AllowToStartFight = true;
			return BrainDead();
		}

		public int ActivityPriority { get { return 50; } }
	}
}
