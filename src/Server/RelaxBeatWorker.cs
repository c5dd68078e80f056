/*
 * Relax activity in which the monster walks to a worker of the same owner and scares it to lower
 * boredom. A thought started on push checks every 0.44 s for a beatable target and stops the
 * activity if none remains, until the monster arrives. After following to within 1.5 units, it
 * plays a beat or attack animation and applies the scare and the boredom decrease at the
 * animation's effect time. It then waits out the rest of the animation.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;
using Thought = Seltalia.Shared.Thought;

namespace Seltalia.Server
{
	public class RelaxBeatWorker : RelaxActivity, IActivityPerformAll, IBrainDescription
	{
		[Hidden] [Persist]
		private GetBeaten bestWorkerToBeatUp;
		[Persist] [Hidden] [Synch]
		private GetBeaten currentlyBeatingUpWorker;
		[Persist] [Synch] [Hidden]
		private string currentlyBeatingUpWorkerAnimationId;
		[Persist] [Hidden]
		private Thought nobodyToScareThought;
		[Persist]
		private float decreaseBoredomPerWorkerBeaten = 20;

		public RelaxBeatWorker()
		{
		}

		#region Activity implementation

		public override float BasePriority
		{
			get { return Constants.Instance.PriorityBeatWorker; }
		}

		public GetBeaten CurrentlyBeatingUpWorker
		{
			get { return currentlyBeatingUpWorker; }
			set { ServerUtils.Set(this, 34377, ref currentlyBeatingUpWorker, value); }
		}

		#endregion

		public override float EffectivePriority
		{
			get
			{
				// Stricter than the base: the monster must be cooling down with boredom above the
				// floor, and a reachable target must exist. NobodyToBeatUp also stores that target
				// for PerformAll.
				if (NoBoredom() || !Data.CoolingDownFromBoredom) return 0;
				if (NobodyToBeatUp()) return 0;
				return base.EffectivePriority;
			}
		}

		public override void OnPush()
		{
			base.OnPush();
			nobodyToScareThought = Thought.Every(0.44f).When(NobodyToBeatUp).Stop();
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			// Follows the target cached by NobodyToBeatUp; the periodic thought stops the activity
			// if the target becomes invalid on the way.
			yield return Wait(Follower, new Follower.MovementData(bestWorkerToBeatUp.Entity.Location, 1.5f), BrainAbortAction.Abort);
			// Once the monster has arrived, the periodic check is disposed, so the beating is no
			// longer interrupted.
			if (nobodyToScareThought != null) nobodyToScareThought.Dispose();
			nobodyToScareThought = null;

			CurrentlyBeatingUpWorker = bestWorkerToBeatUp;
			Log("Scare worker: {0}", bestWorkerToBeatUp);
			var clip = this.Entity.ServerAnimation.GetRandomAnimation("beat_worker", false);
			if (clip == null)
			{
				clip = this.Entity.ServerAnimation.GetRandomAnimation("attack", true);
				// Only the fallback attack clip's id is written to the synced field.
				if (clip != null) ServerUtils.Set(this, 56758, ref currentlyBeatingUpWorkerAnimationId, clip.Clip);
			}

			float total = clip == null ? 0f : clip.EffectiveLength;
			float startEffect;
			// A missing clip or zero speed gives 2 s total with the effect at 1 s. An effect time
			// of -1 means no OnEffect event, so the midpoint is used; a 3 s clip hits at 1.5 s.
			if (total <= 0f || clip.Speed == 0f)
			{
				total = 2f;
				startEffect = 1f;
			}
			else
			{
				startEffect = clip.GetEffectiveEventTime("OnEffect");
				if (startEffect == -1f) startEffect = total / 2f;
			}

			yield return Wait(startEffect);
			bestWorkerToBeatUp.Scare(Entity);
			// Lowers boredom by decreaseBoredomPerWorkerBeaten (20), passing BoredomDecreaseUntil
			// as the floor.
			Data.DecreaseBoredom(decreaseBoredomPerWorkerBeaten, BoredomDecreaseUntil);

			yield return Wait(total - startEffect);
		}

		public override void OnPop()
		{
			base.OnPop();
			CurrentlyBeatingUpWorker = null;
			bestWorkerToBeatUp = null;
			nobodyToScareThought = null;
		}

		/// <summary>
		/// A target must be valid, beatable, owned by the same player and reachable.
		/// </summary>
		private bool CanBeatup(GetBeaten w)
		{
			if (!w.IsValid()) return false;
			if (!w.CanBeBeaten) return false;
			if (w.Entity.Owner != Entity.Owner) return false;
			if (!Entity.IsReachable(w.Entity.Location.Position)) return false;
			return true;
		}

		private bool NobodyToBeatUp()
		{
			// Keeps the current target while it stays usable; otherwise it picks the nearest
			// usable one and reports true when none exists.
			if (CanBeatup(bestWorkerToBeatUp)) return false;
			bestWorkerToBeatUp = FindNearest(World.CmpList<GetBeaten>(Entity.Owner).Where(CanBeatup));
			return bestWorkerToBeatUp == null;
		}

		#region IBrainDescription implementation

		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo() {
					ActivityDescription = Loca.activity_beat_worker,
					ActivityType = ActivityTypeEn.Relax_BeatWorker
				};
			}
		}

		#endregion
	}
}
