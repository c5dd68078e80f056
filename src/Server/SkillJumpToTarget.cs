/*
 * Rushes the skill master in a straight line to the skill's target position with a temporary speed
 * boost. Casting waits until the nav agent reports arrival, the master enters close combat with
 * the target unit, or a time limit based on distance and max speed passes. Unregister undoes the
 * setup: it drops the close-combat subscription, stops the nav agent and divides the speed factor
 * back, and appliedSpeedup makes sure the boost is removed at most once.
 */
using System;
using Seltalia;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillJumpToTarget : SkillComponent
	{
		[Persist, Hidden] CloseCombatTracker cctracker;

		[Persist, Hidden] bool targetReached;

		[Persist, Hidden] bool appliedSpeedup;

		[Persist] float speedupFactor = 3;

		[Persist, Hidden] float maxJumpTime;

		public override void OnStartCasting ()
		{
			var navAgent = Skill.Master.Cmp <ServerNavAgent>();
			if (navAgent == null) {
				Fail ("Skill master does not have a ServerNavAgent");
				return;
			}


			if (Skill.Data.Target != null && Skill.Data.Target.Combat != null) {
				cctracker = Skill.Master.Cmp <CloseCombatTracker>();
				if (cctracker != null)
					cctracker.OnEnterCloseCombat.Register_NonSerialized (OnEnterCloseCombat);
			}
			var mover = Skill.Master.Cmp <Mover> ();
			if (mover != null) {
				mover.SpeedFactor *= speedupFactor;
			}
			// Set even when there is no Mover; Unregister then divides the factor only if a Mover
			// exists.
			appliedSpeedup = true;
			navAgent.MoveDirectLine (Skill.Data.Position, 0, OnTargetReached);

			// Example: a distance of 12 with MaxSpeed 4 gives a limit 3 seconds from now; a
			// MaxSpeed below 1 counts as 1.
			maxJumpTime = AI.Time + Skill.Master.Location.Position.Distance (Skill.Data.Position) / Math.Max (1, Skill.Mover.MaxSpeed);
		}

		public override BrainInstruction OnCasting ()
		{
			// Past the time limit, casting ends even if the target was not reached.
			if (AI.Time > maxJumpTime)
				return null;

			if (targetReached) return null;
			return Skill.Wait ();
		}

		public override void OnEnd ()
		{
			Unregister ();
			maxJumpTime = 0;
		}

		void Unregister()
		{
			if (cctracker != null)
				cctracker.OnEnterCloseCombat.Unregister (OnEnterCloseCombat);
			cctracker = null;
			var navAgent = Skill.Master.Cmp <ServerNavAgent>();
			navAgent.StopMoving ();
			navAgent.SetServerPositionForFastLerp (Skill.Master.Location.Position);
			if (appliedSpeedup) {
				appliedSpeedup = false;
				var mover = Skill.Master.Cmp <Mover> ();
				if (mover != null) {
					mover.SpeedFactor /= speedupFactor;
				}
			}
		}

		void OnTargetReached (bool targetReached)
		{
			// Called both from the nav agent callback and from close combat, so the flag is set
			// whatever the argument is.
			this.targetReached = true;
			Skill.Thought.WhenTriggered ().DoBrainWash ().Trigger ();
			Log ("SkillJumpToTarget.OnTargetReached");
			Unregister ();
		}

		void OnEnterCloseCombat (Combat other)
		{
			if (Skill.Data.Target.IsValid()) {
				// Only close combat with the skill's own target counts as arrival.
				if (other == Skill.Data.Target.Combat) {
					OnTargetReached (true);
				}
			}
		}
	}
}
