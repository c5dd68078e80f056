/*
 * Drives the entity toward a target Location, optionally at a formation offset from it, until it
 * is within Data.Distance. OnPush sets up thoughts for the reached and no-path triggers, for an
 * invalid target and for immobilization, then requests a path. Perform rechecks distance, region
 * and reachability each tick and repaths when the target drifts. OnTargetReached, the nav agent's
 * callback, fires the triggers. Data.Status reports the outcome, and OnPop removes any catch-up
 * speed boost.
 */
using System;
using System.Text;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[AutoAddComponent(typeof(ServerNavAgent))]
	[Hidden]
	public class Follower : ActivityData<Follower.MovementData>, IActivityPerform
	{
		#region Types
		[Serializable]
		public class MovementData
		{
			public Location Target;
			public float Distance;
			public Pos FormationDelta;
			public Follower.Status Status;
            public bool NoAbortOnImmobilized;

			public MovementData(Location target) {
				Target = target;
				Distance = 0;
			}

			public MovementData(Location target, float distance)
			{
				Target = target;
				Distance = distance;
			}

			public MovementData(Location target, Pos formationDelta)
			{
				Target = target;
				Distance = 0;
				FormationDelta = formationDelta;
			}

			public override string ToString()
			{
				StringBuilder info = new StringBuilder(Target.ToString());
				if (Distance > 0)
					info.Append(" at ").Append(Distance);
				return info.ToString();
			}
		}

		public enum Status
		{
			Initializing,
			Following,
			Aborted,
			NoPath,
			Success
		}

		#endregion

		#region Prefs & Members

		public Follower()
		{
		}

		/// <summary>
		/// With a formation offset, the offset is applied through the target's location. The
		/// target's own position is used when that spot is unreachable.
		/// </summary>
		Pos TargetPosition {
			get {
				if (Data.FormationDelta == Pos.Zero)
					return Data.Target.location.Position;
				Pos relative = Data.Target.location * Data.FormationDelta;
				if (!Entity.IsReachable(Data.Target.location.Position, relative)) {
					// must have just been removed
					return Data.Target.location.Position;
				}
				return relative;
			}
		}

        [NonSerialized]
        ServerNavAgent agent;
        [NonSerialized]
        private Thought targetReachedThought;
        [NonSerialized]
        private Thought targetNotReachableThought;

        [Persist, Hidden] Pos lastSeenTargetPosition;

        [Persist, Hidden] bool appliedCatchupSpeedFactor = false;

        [Persist] [Description("Factor to multiply on speed if units need to catchup with follower.")]
        float catchupSpeedFactor = 1.2f;

		#endregion

		#region Activity

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
            agent = Entity.Cmp<ServerNavAgent>();
		}

		public override void OnPush() {
			base.OnPush();
			Assert(Data != null, "You must provide an Follower.Data information structure");
			Data.Status = Status.Initializing;
            // OnTargetReached triggers these two thoughts: reaching the target stops the activity,
            // and a missing path aborts it.
            targetReachedThought = Thought.WhenTriggered("TargetReached").Stop();
            targetNotReachableThought = Thought.WhenTriggered("TargetNotReachable").Abort();
            Thought.AbortWhenInvalid(Data.Target);
            // The target's validity is checked once now and then every 0.6 seconds.
            Thought.Every(0.6f).AbortWhenInvalid(Data.Target);
			Repath();

            if (Data.NoAbortOnImmobilized) {
				Thought.WhenEvent(Mover.Immobilized.OnActivated).Stop();
            }
            else {
                Thought.WhenEvent(Mover.Immobilized.OnActivated).Abort();
            }
		}

		public BrainInstruction Perform() {
			if (Mover.Immobilized)
				return Abort("Immobilized");

			Pos targetPos = TargetPosition;
			float sqrDis = targetPos.DistanceSq(Entity.Location.Position);
			// Squared distances are compared. For example, Distance 2 succeeds at a squared
			// distance of 4 or less.
			if (sqrDis <= Data.Distance*Data.Distance) {
				Data.Status = Status.Success;
				Log("Follower stop: I'm at {2}, he's at {3}, {0}<={1}", sqrDis, Data.Distance*Data.Distance, Entity.Location.Position, targetPos);
				return Stop();
			}

			if (!IsInSameRegion()) {
				Log("Follow to other region (target at {0})", targetPos);
				// Across regions the entity simply moves toward the target, and the mover's
				// thought stops that move once both share a region.
				Mover.Thought.Every(0.9f).When(IsInSameRegion).Stop();
				return Move(targetPos);
			}
            else if (!Entity.IsReachable(targetPos))
            {
				Log("Abort Follow because target {0} is not reachable", targetPos);
                return Abort();
            }

			if (Data.FormationDelta != Pos.Zero) {
				// The boost starts beyond 5 units (squared 25) and ends within 1.5 units (squared
				// 2.25). The gap keeps the speed factor from toggling every tick.
				if (sqrDis > 5 * 5 && !appliedCatchupSpeedFactor) {
					appliedCatchupSpeedFactor = true;
					Mover.SpeedFactor *= catchupSpeedFactor;
				}
				else if (sqrDis <= 1.5f * 1.5f && appliedCatchupSpeedFactor) {
					appliedCatchupSpeedFactor = false;
					Mover.SpeedFactor /= catchupSpeedFactor;
				}
			}

			// Repaths when the target is no longer within 3 of where the last path aimed, or when
			// the agent has stopped moving.
			if (!targetPos.InRange(lastSeenTargetPosition, 3) || agent.Movement == 0) {
				// TargetPosition changed a bit: repath
				Repath();
            }

			return Wait();
		}

        private bool IsInSameRegion()
        {
			return Entity.Region == ServerUtils.GetRegion(Data.Target);
        }

        public override void OnPop() {
			// Only unfinished states become Aborted. Success or NoPath set earlier are kept.
			if (Data.Status == Status.Following || Data.Status == Status.Initializing)
				Data.Status = Status.Aborted;
            targetNotReachableThought = targetReachedThought = null;
            agent.StopMoving();
			base.OnPop();

			if (appliedCatchupSpeedFactor) {
				Mover.SpeedFactor /= catchupSpeedFactor;
				appliedCatchupSpeedFactor = false;
			}
		}
        void OnTargetReached(bool targetReached) {
            // Callbacks that arrive after the reached thought has ended are ignored.
            if (!targetReachedThought.IsValid())
                return;
            Pos targetPos = TargetPosition;
			// Being within range counts as success even when the agent reports failure. Otherwise
			// a failed path means NoPath, and a completed path that falls short triggers a repath.
			if (targetPos.InRange(Entity.Location.Position, Data.Distance))
            {
				Data.Status = Status.Success;
				targetReachedThought.Trigger();
            }
            else if (!targetReached)
            {
				Data.Status = Status.NoPath;
                targetNotReachableThought.Trigger();
            }
            else {
                Repath();
            }
        }

		void Repath() {
			Log("Repath");
			lastSeenTargetPosition = TargetPosition;

            Region thisRegion = Entity.Region;
            // No path is requested for a target in another region, because Perform moves the
            // entity there instead. None is requested without a cost field either.
            if (Region.GetRegion(lastSeenTargetPosition) != thisRegion)
                return;
            ICostField costField = ServerUtils.GetCostField(Entity);
            if (costField == null) return;
            agent.Move(lastSeenTargetPosition, costField, Data.Distance, OnTargetReached, Pos.Zero,1.0f);
        }

		#endregion
	}
}
