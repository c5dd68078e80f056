/*
 * Runs a brain as a stack of activities, where the top activity is the one performed. Each DoWork
 * round first lets the top activity's invariant thoughts interrupt, then performs the activity and
 * applies the BrainInstruction it returns. The round ends when an instruction schedules the next
 * round through the timer, when the brain is marked dead, or when the stack empties. Init must run
 * first, since it stores the brain and timer that everything else uses. A brain swap requested
 * mid-round waits in upcomingNewBrain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = LoggingBase<object>;

namespace Seltalia.Shared {
	public sealed class BrainImpl : System.IDisposable {
		public ITimer timer;
		private IBrain brain;
		[NonSerialized] public IActivity _editor_BrainViewerSelected;

		[Persist, Description("Flag to indicate whether we are currently thinking (DoWork or any periodic thought)"), Hidden] public bool thinking;
		/// <summary>
		/// When this is true, no DoWork is expected to be pending, so SetNewBrain adds one without
		/// removing one first.
		/// </summary>
		[Persist, Description("Flag set when any activity or thought makes the brain 'dead' (means it does not need updates until futher notice from outside)"), Hidden] public bool mainActivityEventDisabled;
		/// <summary>
		/// SetNewBrain sets this during a round, and while it is set HandleInstruction ignores
		/// every instruction.
		/// </summary>
		[Persist, Hidden] private IActivity upcomingNewBrain;
		[Persist, Hidden] private object upcomingNewBrainParam;
		private int activitiesLeftThisFrame;

		public IEnumerable<IActivity> _editor_currentActivities { get { return currentActivities; }}
		[Persist, Hidden] public List<IActivity> currentActivities = new List<IActivity>();

		public IEnumerable<Thought> _editor_thoughts { get { return currentActivities.SelectMany(a => (a.BrainData.InvariantThoughts.Concat(a.BrainData.OtherThoughts))); }}

		public IActivity current { get {
			if(currentActivities.Count == 0) {
				return null;
			} else {
				return currentActivities[currentActivities.Count - 1];
			}
		}}

		//timer-frame
		private int activitiesLeftAtFrameNumber = -1;

		public void Init(IBrain brain, ITimer timer) {
			this.brain = brain;
			this.timer = timer;
			Restart();
		}

		/// <summary>
		/// The default activity is pushed only onto an empty stack, so a restored stack resumes as
		/// it is.
		/// </summary>
		public void Restart() {
            if (currentActivities.Count == 0) {
                var param = brain.GetCurrentDefaultActivity();
                if (param.First != null) {
                    //push default activity
                    Push(param.First, param.Second, BrainAbortAction.Continue);
                }
            }
			if (current != null) {
				DoWork();
			}
		}

		public void AddTimedEvent(float waitingPeriod) {
			timer.Updater.AddTimedEvent(DoWork, waitingPeriod, brain);
		}

		public void RemoveEvent() {
			timer.Updater.RemoveEvent(DoWork);
		}

        public bool IsPerforming(IActivity activity)
        {
            return current == activity;
        }

		/// <summary>
		/// On an exception the brain is marked dead, OnBrokenBrain sets up an abort of the current
		/// activity, and the exception is rethrown. The thinking flag is cleared either way.
		/// </summary>
		private void DoWork() {
			mainActivityEventDisabled = false;
			thinking = true;
			try {
				HandleWork();
			} catch(Exception) {
				mainActivityEventDisabled = true;
				OnBrokenBrain();
				throw;
			} finally {
				thinking = false;
			}
		}

		public void OnBrokenBrain() {
			if(current != null) {
				CreateThought(current).Every(1).Abort();
				Log("Brain crashed. Abort {0} in 1s", current);
			} else {
				Log("Brain crashed.");
			}
		}

		public void HandleWork() {
			var workName = brain.ProfilingName;
			ProfilerShared.Start(ProfilerType.ServerGameLogic, workName);
			try {
				DoHandleWork();
			} catch(Exception e) {
				Debug.Error(brain, e);
				throw;
			}
			ProfilerShared.Stop(ProfilerType.ServerGameLogic, workName);
		}

		/// <summary>
		/// A pending brain swap wins first and ends the round with a next-frame event. Next, an
		/// invariant thought that fires restarts the loop, or ends it when HandleInstruction ended
		/// the round. Only then is the top activity performed, and an empty stack breaks out of the
		/// loop.
		/// </summary>
		private void DoHandleWork() {
			while(true) {
				if(upcomingNewBrain != null) {
					IActivity newBrain = upcomingNewBrain;
					object newBrainParam = upcomingNewBrainParam;
					upcomingNewBrain = null;
					upcomingNewBrainParam = null;
					DoSetNewBrain(newBrain, newBrainParam);
					//wait for next frame
					AddTimedEvent(0);
					return;
				}

				bool disableOther;
				if(DoInvariantThoughts(current, false, out disableOther)) {
					if(disableOther) {
						return;
					}
					continue;
				}
				if(current != null) {
					BrainInstruction next = PerformCurrent();
					if(HandleInstruction(next, current, false)) {
						return;
					}
				} else {
					//no more behaviour
					break;
				}
			}

			Log("brain is dead");
		}

		/// <summary>
		/// The result is null when the brain became invalid during the activity's call, and
		/// HandleInstruction then returns true, which ends the round.
		/// </summary>
		private BrainInstruction PerformCurrent() {
			switch(current.BrainData.PerformType) {
			case ActivityPerformType.BrainDead:
				return BrainInstruction.BrainDead();
			case ActivityPerformType.Perform:
				var perform = ((IActivityPerform)current).Perform();
				if(!brain.IsValid()) {
					return null;
				}
				return perform;
			// The first call gets the sequence from PerformAll and recurses to take its first
			// item. Later calls advance the stored enumerator, and an exhausted or null sequence
			// becomes Stop. For example, a sequence of Wait then NextFrame yields Wait, NextFrame
			// and then Stop over three calls.
			case ActivityPerformType.PerformAll:
				if(current.BrainData.PerformAllEnumerator != null) {
					bool hasMore = current.BrainData.PerformAllEnumerator.MoveNext();
					if(!brain.IsValid()) {
						return null;
					}
					if(hasMore) {
						return current.BrainData.PerformAllEnumerator.Current;
					} else {
						current.BrainData.PerformedBefore = false;
						current.BrainData.PerformAllEnumerator = null;
						return BrainInstruction.Stop(current);
					}
				} else {
					if(!current.BrainData.PerformedBefore) {
						current.BrainData.PerformedBefore = true;
						var performAll = ((IActivityPerformAll)current).PerformAll();
						if(!brain.IsValid()) {
							return null;
						}
						if(performAll != null) {
							current.BrainData.PerformAllEnumerator = performAll.GetEnumerator();
							return PerformCurrent();
						} else {
							return BrainInstruction.Stop(current);
						}
					}
				}
				// Reached when PerformedBefore is set but no enumerator is stored; the null result
				// costs one activity step.
				break;
			}
			return null;
		}

		/// <summary>
		/// Only the first invariant thought, in list order, that returns an instruction is acted
		/// on. skipToNextFrame reports whether HandleInstruction ended the round.
		/// </summary>
		public bool DoInvariantThoughts(IActivity activity, bool removeDoWork, out bool skipToNextFrame) {
			skipToNextFrame = false;
			Debug.AssertC(this, activity != null && activity.BrainData != null, "Cannot do invariant thoughts on activity '{0}', braindata '{1}'. Brain: {2}", activity, activity == null ? null : activity.BrainData, brain);

			if(activity == null || activity.BrainData == null || !activity.BrainData.Running) {
				return false;
			}
			foreach(Thought t in activity.BrainData.InvariantThoughts) {
				if(t == null) {
					continue;
				}
				var next = t.PerformInvariantThoughtWork();
				if(next != null) {
					CheckDeactivatePushThought(t, next);
					if(HandleInstruction(next, t.activity, removeDoWork)) {
						skipToNextFrame = true;
					}
					return true;
				}
			}
			return false;
		}

		class EnableThoughtWrapper {
			public Thought thoughtToEnable;
			public Thought thoughtToDispose;
			public BrainInstruction EnableThought() {
				thoughtToDispose.Dispose();
				thoughtToEnable.disableLockCount--;
				return null;
			}
		}

		/// <summary>
		/// A Start from a thought not marked manually raises that thought's disableLockCount. The
		/// helper thought on the started activity lowers the count again and disposes itself when
		/// that activity finishes.
		/// </summary>
		public static void CheckDeactivatePushThought(Thought t, BrainInstruction next) {
			if(next.type != BrainInstruction.Type.Start) return;
			if(t.manually) return;
			t.disableLockCount++;
			EnableThoughtWrapper wrapper = new EnableThoughtWrapper();
			wrapper.thoughtToEnable = t;
			wrapper.thoughtToDispose = next.newActivity.Brain.CreateThought(next.newActivity).WhenFinished().Do(wrapper.EnableThought);
		}

		/// <summary>
		/// True means end the round, and false means DoHandleWork keeps looping. Paths that
		/// continue pass through DoActivityStep, which can still end the round once the frame
		/// budget runs out.
		/// </summary>
		public bool HandleInstruction(BrainInstruction next, IActivity fromActivity, bool removeDoWork) {
			if(BrainInstruction.CreateStackTrace) {
				if(next != null && next.DebugStackTrace != null) {
					Log("HandleInstruction: {0}", next);
				}
			}

			//Ignore instruction if we have a new brain
			if(upcomingNewBrain != null) {
				return true;
			}
			if(!brain.IsValid()) {
				return true;
			}
			if(next == null) {
				return DoActivityStep();
			}

			if(removeDoWork) {
				RemoveEvent();
			}

			switch(next.type) {
			case BrainInstruction.Type.Stop:
				Pop(next.oldActivity);
				return DoActivityStep();
			case BrainInstruction.Type.Abort:
				Log("Abort {0}", next.oldActivity);
				Pop(next.oldActivity);
				// Unwinds according to each uncovered activity's AbortAction: Continue keeps the
				// activity and flags LastActivityWasAborted, Stop pops it and ends, and Abort pops
				// it and goes on. For example, with A(Continue) under B(Abort) under an aborted C,
				// both C and B are popped and A resumes.
				while(current != null) {
					if(current.BrainData.AbortAction == BrainAbortAction.Continue) {
						current.BrainData.LastActivityWasAborted = true;
						break;
					} else if(current.BrainData.AbortAction == BrainAbortAction.Stop) {
						Pop(current);
						break;
					} else if(current.BrainData.AbortAction == BrainAbortAction.Abort) {
						Pop(current);
					} else {
						Debug.FailC(brain, "Unknown Abort Action " + current.BrainData.AbortAction);
						Pop(current);
					}
				}
				return DoActivityStep();
			case BrainInstruction.Type.Start:
				// Everything above the issuing activity is dropped first, so a lower activity's
				// thought replaces whatever was stacked on it.
				PopUntil(fromActivity);
				Push(next.newActivity, next.param, next.onAbort);
				return DoActivityStep();
			case BrainInstruction.Type.Wait: {
				PopUntil(fromActivity);
				mainActivityEventDisabled = false;
				AddTimedEvent(next.time);
				return true;
			}
			case BrainInstruction.Type.BrainDead: {
				PopUntil(fromActivity);
				// No event is scheduled, so the brain stays idle until DoWork is queued again, for
				// example by SetNewBrain.
				mainActivityEventDisabled = true;
				return true;
			}
			case BrainInstruction.Type.NextFrame:
				PopUntil(fromActivity);
				mainActivityEventDisabled = false;
				AddTimedEvent(0);
				return true;
			}
			return DoActivityStep();
		}

		private void PopUntil(IActivity activity) {
			while(current != activity && current != null) {
				DoPop();
			}
		}

		/// <summary>
		/// Allows 200 steps per timer frame, and the first step of a new frame refills the count.
		/// The 201st step in the same frame drives the count to -1, which queues the next frame,
		/// calls OnPingPongActivity and ends the round.
		/// </summary>
		private bool DoActivityStep() {
			if(activitiesLeftAtFrameNumber != timer.frameCount) {
				activitiesLeftAtFrameNumber = timer.frameCount;
				activitiesLeftThisFrame = 200;
			}
			activitiesLeftThisFrame--;
			if(activitiesLeftThisFrame < 0) {
				Log("Time's up! Check the log for ping-pong activities.");
				Debug.AssertC(brain, false, "Ping-Pong activity detected in brain " + brain);
				//wait for next frame
				mainActivityEventDisabled = false;
				AddTimedEvent(0);
				brain.OnPingPongActivity();
				return true;
			}
			return false;
		}

		/// <summary>
		/// onAbort is stored on the covered activity, and it later tells the Abort unwinding what
		/// to do with that activity.
		/// </summary>
		private void Push(IActivity a, object param, BrainAbortAction onAbort) {
			DebugUtils.Assert(a != null, "Trying to push null on activity stack");
			if(a == null) {
				return;
			}

			if(current != null) {
				current.BrainData.AbortAction = onAbort;
				current.BrainData.LastActivityWasAborted = false;
			}
			currentActivities.Add(a);
			Log(param == null ? "Push {0}" : "Push {0} with {1}", param == null ? new object[] { a } : new object[] { a, param });
			Debug.AssertC(brain, a.BrainData != null, "Activity {0} is not yet initialized and cannot be pushed on {1}", a, this);
			a.BrainData.Running = true;
			a.BrainData.PerformedBefore = false;
			a.BrainData.PerformAllEnumerator = null;
			a.BrainData.Parameter = param;
			var desc = a as IBrainDescription;
			if(desc != null) {
				brain.PushActivityInfo(desc.ActivityInfo);
			}
			a.OnPush();
		}

		/// <summary>
		/// Pops everything above a and then a itself; if a is not on the stack, the whole stack is
		/// emptied.
		/// </summary>
		private void Pop(IActivity a) {
			Debug.AssertC(brain, currentActivities.Contains(a), "Trying to Pop '{0}' which isn't the current activity", a);
			while(current != a && current != null) {
				DoPop();
			}
			if(current != null) {
				DoPop();
			}
		}

		/// <summary>
		/// OnPop runs while the parameter is still set. Counting down keeps the loops valid even if
		/// a disposal removes its thought from the list.
		/// </summary>
		private void DoPop() {
			IActivity a = current;
			Log("Pop {0}", a);
			a.BrainData.PerformedBefore = false;
			a.BrainData.PerformAllEnumerator = null;
			a.OnPop();
			a.BrainData.Parameter = null;
			a.BrainData.Running = false;
			if(a is IBrainDescription) {
				brain.PopActivityInfo();
			}
			currentActivities.RemoveAt(currentActivities.Count - 1);

			for(int i = a.BrainData.OtherThoughts.Count - 1; i >= 0; i--) {
				Thought t = a.BrainData.OtherThoughts[i];
				if(t != null) {
					t.Dispose();
				}
			}

			for(int i = a.BrainData.InvariantThoughts.Count - 1; i >= 0; i--) {
				Thought t = a.BrainData.InvariantThoughts[i];
				if(t != null) {
					t.Dispose();
				}
			}
		}

		/// <summary>
		/// New thoughts go to the invariant list, which DoInvariantThoughts checks while this
		/// activity is on top.
		/// </summary>
		public Thought CreateThought(IActivity activity) {
			Thought t = new Thought(activity);
			activity.BrainData.InvariantThoughts.Add(t);
			return t;
		}

		public void RemoveThought(Thought thought) {
			bool removed = thought.activity.BrainData.InvariantThoughts.Remove(thought);
			if(!removed) {
				removed = thought.activity.BrainData.OtherThoughts.Remove(thought);
			}
			Debug.AssertC(brain, removed, "Could not remove thought: {0}", thought);
		}

		/// <summary>
		/// A null activity means the brain's default, and the default's parameter applies only when
		/// param is null. Mid-round, the swap is deferred to the top of the DoHandleWork loop;
		/// otherwise the stack is replaced at once. In both cases one DoWork is queued for the next
		/// frame.
		/// </summary>
		public void SetNewBrain(IActivity activity, object param) {
			if(activity == null) {
				Pair<IActivity, object> pair = brain.GetCurrentDefaultActivity();
				activity = pair.First;
				if(param == null) {
					param = pair.Second;
				}
			}
			if(thinking) {
				upcomingNewBrain = activity;
				upcomingNewBrainParam = param;
				Log("request set brain to {0}", upcomingNewBrain);
				if(mainActivityEventDisabled) {
					AddTimedEvent(0);
					mainActivityEventDisabled = false;
				} else {
					RemoveEvent();
					AddTimedEvent(0);
				}
			} else {
				DoSetNewBrain(activity, param);

				//wait for next frame
				if(!mainActivityEventDisabled) {
					RemoveEvent();
				}
				AddTimedEvent(0);
				mainActivityEventDisabled = false;
			}
		}

		private void DoSetNewBrain(IActivity activity, object param) {
			Log("set new brain: {0}", activity);
			while(currentActivities.Count > 0) {
				DoPop();
			}
			Push(activity, param, BrainAbortAction.Continue);
		}

		/// <summary>
		/// Because of ConditionalAttribute, calls to Log and their arguments vanish from builds
		/// without the DEBUG symbol.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public void Log(string text, params object[] param) {
			brain.EvilLog(text, param);
		}

		public void Dispose() {
			ResetBrain();
		}

		/// <summary>
		/// Pops through DoPop, so every activity gets OnPop and has its thoughts disposed.
		/// </summary>
		public void ResetBrain() {
			while(currentActivities.Count > 0) {
				DoPop();
			}
		}
	}
}
