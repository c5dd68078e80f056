using System;
using System.Collections.Generic;
using System.Text;

namespace Seltalia.Shared
{
	/// <summary>
	/// A chainable rule tied to one activity. It runs as an invariant thought unless Every,
	/// WhenTriggered or WhenFinished moves it to the other list.
	/// </summary>
	public class Thought : IDisposable, IValidatableObject
	{
		[Persist]
		IActivity _activity;
		// Locked this counter for next event. Used for preventing events from being triggered.
		// This is used by disable thoughts semantics.
		[Persist]
		public int disableLockCount = 0; 

		[Persist]
		Func<bool> when;
		[Persist]
		Func<bool> unless;
		[Persist]
		bool whenFinished;
		[Persist]
		Func<BrainInstruction> _do;
		[Persist]
		float every;
		[Persist]
		bool stop;
		[Persist]
		bool abort;
		[Persist]
		bool once;
		[Persist]
		public bool manually;
		[Persist]
		string triggerName;
		/// <summary>
		/// Set only during PerformPeriodic, so a dispose from inside the periodic callback leaves
		/// the timer entry for its own Interval handling.
		/// </summary>
		bool currentlyInPeriodic = false;
		/// <summary>
		/// How many PerformManually timed events are still queued; dispose removes that many.
		/// </summary>
		int manuallySheduled = 0;
		[Persist]
		bool hidden;

		public Thought(IActivity activity)
		{
			this._activity = activity;
		}

		public IActivity activity
		{
			get
			{
				return _activity;
			}
		}

        public string TriggerName
        {
            get { return triggerName; }
        }

		public bool IsValid
		{
			get
			{
				// A disposed thought has a null activity, so this becomes false after Dispose.
				return this._activity != null && _activity.IsValid();
			}
		}

		/// <summary>
		/// Reads through the activity, so it throws once the activity is null after dispose.
		/// </summary>
		private ITimer Timer { get { return this._activity.Brain.Timer; } }

		/// <summary>
		/// Format a delegate so that we don't have Lambda-Infested-Monsters as "Method".
		/// </summary>
		public string FormatCallback<T>(Func<T> fn, object skipIfTarget)
		{
			// A callback that belongs to the activity, or a static method on the activity's own
			// type, prints only the method name.
			if (fn.Target == skipIfTarget)
				return fn.Method.Name;
			else if (fn.Target == null && skipIfTarget != null && skipIfTarget.GetType().Name == fn.Method.DeclaringType.Name)
				return fn.Method.Name;
			else
				return fn.Method.DeclaringType.Name + "." + fn.Method.Name;
		}

		/// <summary>
		/// Convert thought to something representable in humany-readable English.
		/// Hint: This function is executed deep in profiling :(
		/// </summary>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder();
			if (this.every != 0)
			{
				result.Append("every " + this.every + "s ");
			}
            if (!string.IsNullOrEmpty(triggerName))
            {
                result.Append("when ").Append(triggerName).Append(" ");
            }
            else if (this.manually)
            {
                result.Append("when triggered ");
            }
            if (this.whenFinished)
            {
                result.Append("when finished ");
            }
            if (this.when != null || this.unless != null)
            {
                Func<bool> cb = (this.when == null ? this.unless : this.when);
                result.Append(this.whenFinished ? "and " : (this.when == null ? "unless " : "when "));
                string fmtCallback = this.FormatCallback(cb, this.activity);
                // Conditions built by StopWhenInvalid or AbortWhenInvalid print as "<target> is
                // invalid" instead of the method name.
                if (fmtCallback == "Tester.Invalid" && cb.Target is Tester)
                    result.Append(((Tester)cb.Target).Target + " is invalid ");
                else
                    result.Append(fmtCallback).Append(" ");
            }
            if (this._do != null)
            {
                result.Append("do ").Append(this.FormatCallback(this._do, this.activity)).Append(" ");
            }
            if (this.abort)
            {
                result.Append(this._do == null ? "abort " : "and abort ");
            }
            else if (this.stop)
            {
                result.Append(this._do == null ? "stop " : "and stop ");
            }
            if (this.once)
            {
                result.Append("once ");
            }
            if (result.Length == 0)
            {
                return "Nothing";
            }
            // Capitalises the first word and trims the trailing space; for example "every 2s do
            // Foo " becomes "Every 2s do Foo".
            result[0] = char.ToUpper(result[0]);
            return result.ToString(0, result.Length - 1);
        }

        /// <summary>
        /// Perform a thought as soon as a condition is met.
        /// </summary>
        /// <param name="when">The condition - a function returning a boolean value whether to perform the thoughts "Do" function.</param>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought When(Func<bool> when)
        {
            LoggingBase<int>.Assert(this.unless == null, "Can't have When and Unless on a thought");
            this.when = when;
            return this;
        }

        /// <summary>
        /// Perform a thought as soon as a condition is unmet.
        /// </summary>
        /// <param name="unless">The condition - a function returning a boolean value whether to skip the thoughts "Do" function.</param>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Unless(Func<bool> unless)
        {
            LoggingBase<int>.Assert(this.when == null, "Can't have When and Unless on a thought");
            this.unless = unless;
            return this;
        }

        /// <summary>
        /// Perform the thought's "Do" function when the thought gets disposed together with its activity.
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought WhenFinished()
        {
            this.whenFinished = true;
            // WhenFinished thoughts run only on dispose, so they are moved off the invariant list
            // that is checked every update.
            return this.MakeOther();
        }

        /// <summary>
        /// Stop the current activity as soon as this thought is reached (and the conditions are met).
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Stop()
        {
            this.stop = true;
            return this;
        }
        
        /// <summary>
        /// Abort the current activity as soon as this thought is reached (and the conditions are met).
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Abort()
        {
            this.abort = true;
            return this;
        }

        /// <summary>
        /// As soon as this thought is "activated" by "When", "Every" or "Manually", execute this function.
        /// </summary>
        /// <param name="do">the function to execute.</param>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Do(Func<BrainInstruction> @do)
        {
            this._do = @do;
            return this;
        }

        /// <summary>
        /// Once the thought could be executed, disable it afterwards.
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Once()
        {
            this.once = true;
            return this;
        }
        
        /// <summary>
        /// Do a thought that ends the thinking until the next frame. Useful for wait conditions.
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought DoBrainWash()
        {
            // Returning NextFrame ends thinking for this frame, so later thoughts wait until the
            // next frame.
            return this.Do(this.BrainWash);
        }
        
        /// <summary>
        /// Execute the thought every time after X seconds. Those thoughts work asynchronously to main thoughts and
        /// must not be disabled (as they cause the brain destruction).
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Every(float every)
        {
            LoggingBase<int>.AssertC(this, !this.manually, "Cannot execute an manually thought every something!");
            this.every = every;
            // A positive interval registers a periodic timer and makes this an other thought; zero
            // or less removes the timer and returns the thought to the invariant list.
            if (every > 0)
            {
                this.Timer.Updater.AddPeriodicEvent(this.PerformPeriodic, every, _activity);
                this.MakeOther();
            }
            else
            {
                this.Timer.Updater.RemoveEvent(this.PerformPeriodic);
                // The thought is added to InvariantThoughts only if the remove succeeded, so it
                // cannot end up in both lists.
                if (this.activity.BrainData.OtherThoughts.Remove(this))
                    this.activity.BrainData.InvariantThoughts.Add(this);
            }
            return this;
        }
       
        private Thought MakeOther()
        {
            // Moves the thought only if it was an invariant; calling this twice does nothing more.
            if (this.activity.BrainData.InvariantThoughts.Remove(this))
                this.activity.BrainData.OtherThoughts.Add(this);
            return this;
        }

        /// <summary>
        /// Execute the thought whenever it gets triggered.
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought WhenTriggered(string triggerName=null)
        {
            this.manually = true;
            // The name is prefixed so ToString reads "when trigger X".
            if(triggerName != null)
                this.triggerName = "trigger " + triggerName;
            return MakeOther();
        }

		public Thought WhenEvent(EventRegistrar ev)
		{
			// The name is set after registering; WhenTriggered with no argument keeps it.
			ev.Register(Trigger);
            triggerName = "event " + ev.eventId;
			return WhenTriggered();
		}

		public Thought WhenEvent<T, P1>(EventRegistrar<T, P1> ev)
		{
			ev.Register0(Trigger);
            triggerName = "event " + ev.eventId;
			return WhenTriggered();
		}

		public Thought WhenEvent<T, P1, P2>(EventRegistrar<T, P1, P2> ev)
		{
			ev.Register0(Trigger);
            triggerName = "event " + ev.eventId;
			return WhenTriggered();
		}

		public Thought WhenEvent<T, P1, P2, P3>(EventRegistrar<T, P1, P2, P3> ev)
		{
			ev.Register0(Trigger);
            triggerName = "event " + ev.eventId;
			return WhenTriggered();
		}
        
        /// <summary>
        /// Don't log the thought when it gets performed.
        /// </summary>
        /// <returns>The thought to chain with other functions.</returns>
        public Thought Quiet()
        {
            this.hidden = true;
            return this;
        }






		#region Helper Checks
		/// <summary>
		/// A struct whose bound Invalid method lets ToString recognise these conditions and print
		/// the target.
		/// </summary>
		public struct Tester
		{
			public IValidatableObject Target;
			public bool Invalid()
			{
				return !Target.IsValid();
			}
		}

		public Thought StopWhenInvalid(IValidatableObject target)
		{
			return this.When(new Tester { Target = target }.Invalid).Stop();
		}

		public Thought AbortWhenInvalid(IValidatableObject target)
		{
			return this.When(new Tester { Target = target }.Invalid).Abort();
		}
		#endregion

		#region Brain Internal

		private void PerformPeriodic(float timeLeft, Updater.TimedEvent timedEvent)
		{
            // Every(0) already removed the timer, but an entry still in flight is shut down here
            // by setting its interval to zero.
            if (this.every == 0)
            {
                timedEvent.Interval = 0;
                return;
            }

			if (this._activity == null)
			{
				timedEvent.Interval = 0;
				return;
			}

			// A locked thought skips this tick but keeps its timer.
			if (disableLockCount > 0)
				return;

			currentlyInPeriodic = true;
			IBrain brain = this._activity.Brain;
			// The thinking flag is reset only if the brain survived the work.
			brain.thinking = true;
			bool handled = HandleWork();
			if (brain.IsValid()) brain.thinking = false;
			if (!_activity.IsValid())
				timedEvent.Interval = 0;
			currentlyInPeriodic = false;
			// With once set, the thought is disposed only after it actually acted; a failed
			// condition keeps it alive.
			if (once && handled)
				this.Dispose();
		}
		private void PerformManually(float timeLeft, Updater.TimedEvent timedEvent)
		{
			// Counted down first, so an early return still balances the increment in DoTrigger.
			manuallySheduled--;
			LoggingBase<int>.AssertC(this, manuallySheduled >= 0, "More manually event callbacks than we asked for.");
			if (!manually)
				return;
			if (this._activity == null)
				return;
			if (disableLockCount > 0)
				return;

			IBrain brain = this._activity.Brain;
			
			brain.thinking = true;
			bool handled = HandleWork();
			if (brain.IsValid()) brain.thinking = false;
			if (once && handled)
				this.Dispose();
		}

		private bool HandleWork()
		{
			bool result = false;
			IBrain brain = this._activity.Brain;
			try
			{
				result = DoHandleWork();
			}
			catch (Exception ex)
			{
				if (brain.IsValid()) brain.OnBrokenBrain();
				LoggingBase<int>.Error(brain, ex);
				// The brain is marked broken and the error logged, then the exception is rethrown
				// so callers still see the failure.
				throw;
			}
			finally
			{
			}
			return result;
		}

		private bool CheckWhen()
		{
			return this.when();
		}

		private bool CheckUnless()
		{
			return this.unless();
		}

		private bool DoHandleWork()
		{
			IActivity cactivity = this._activity;
			IBrain brain = this._activity.Brain;
			bool dioAbort;
			// Invariant thoughts go first; if one of them handled the work, this thought does
			// nothing and reports that it was not handled.
			if (brain.DoInvariantThoughts(this.activity, true, out dioAbort))
			{
				if (!dioAbort) brain.HandleWork();
				return false;
			}
			if (this._activity == null)
				return false;

			if (this.when != null && !CheckWhen())
				return false;
			if (this.unless != null && CheckUnless())
				return false;
			// The When or Unless callback may have disposed this thought or invalidated the
			// activity, so that is checked again before acting.
			if (this._activity == null || !cactivity.IsValid())
				return false;

			if (!hidden)
				activity.Brain.EvilLog("Thought: " + ToString(), this);

			BrainInstruction op = null;
			if (this._do != null)
				op = this._do();
			// An instruction from Do takes precedence over the Abort or Stop flags, and Abort wins
			// over Stop.
			if (op == null && this.abort)
				op = BrainInstruction.Abort(cactivity);
			if (op == null && this.stop)
				op = BrainInstruction.Stop(cactivity);
			if (op != null && cactivity.IsValid())
			{
				BrainImpl.CheckDeactivatePushThought(this, op);
				// If the instruction was not fully handled and the brain is still valid, the brain
				// continues its work.
				if (brain.HandleInstruction(op, cactivity, true))
					return true;
				if (!brain.IsValid())
					return true;
				brain.HandleWork();
			}
			return true;
		}

		public BrainInstruction PerformInvariantThoughtWork()
		{
			// Periodic, triggered, locked and WhenFinished thoughts never run on the invariant
			// pass.
			if (every != 0 || manually || disableLockCount > 0)
				return null;
			if (whenFinished) return null;
			if (this.when != null && !this.when())
				return null;
			if (this.unless != null && this.unless())
				return null;

			if (!hidden)
				activity.Brain.EvilLog("Thought: " + ToString());

			BrainInstruction op = null;
			if (this._do != null)
				op = this._do();
			if (op == null && this.abort)
				op = BrainInstruction.Abort(this._activity);
			if (op == null && this.stop)
				op = BrainInstruction.Stop(this._activity);
			// Once disposes even when op is null, unlike the periodic path.
			if (once)
				Dispose();
			return op;
		}
		#endregion

		internal void _DisposeWithoutUnregister()
		{
			if (this.every != 0)
			{
				// Inside its own periodic callback the timer entry is left in place;
				// PerformPeriodic sees the null activity and ends it instead.
				if (!currentlyInPeriodic)
					Timer.Updater.RemoveEvent(this.PerformPeriodic);
			}
			while (manuallySheduled > 0)
			{
				Timer.Updater.RemoveEvent(this.PerformManually);
				manuallySheduled--;
			}
			// The activity is cleared before the final Do runs, so IsValid is already false and a
			// second Dispose returns early.
			this._activity = null;
			// Do runs only if the When or Unless condition still allows it at dispose time.
			if (this.whenFinished && this._do != null)
			{
				// The conditions are valid?
				if (this.when == null || this.when())
				{
					if (this.unless == null || !this.unless())
					{
						// Do the thing that has been finished with
						BrainInstruction op = this._do();
						// Maybe the thing that has been done was a "Finish" - we CAN'T react to that, so just document it.
						if (op != null)
							LoggingBase<int>.Warn("Thought '{0}' of {1} returned non-null '{2}' on its Do() function. This is ignored for WhenFinished - thoughts", this, this.activity, op);
					}
				}
			}
			// Clearing Do releases the callback and makes sure it cannot run again.
			this._do = null;
		}

		public void Dispose()
		{
			// A thought with no activity has already been disposed, so repeated calls do nothing.
			if (this._activity == null) return;
			bool res = this._activity.IsValid();
			res = res && this._activity.Brain.IsValid();
			// If the activity or brain is already invalid, the thought is left as it is and not
			// unregistered.
			if (res)
			{
				this._activity.Brain.RemoveThought(this);
				this._DisposeWithoutUnregister();
				res = false;
			}
		}

        public void TriggerIfNotTriggered()
        {
            DoTrigger(true);
        }

        public void Trigger()
        {
            DoTrigger(false);
        }
        
		private void DoTrigger(bool onlyIfNotAlreadyTriggered)
		{
			if (!ValidateObjectExtension.IsValid(this) || !this._activity.IsValid())
			{
				LoggingBase<int>.AssertC(_activity, false, "Thought trigger of activity '{0}' was called on disposed thought '{1}'", this._activity, this);
				return;
			}

            // TriggerIfNotTriggered adds nothing while a trigger is still queued.
            if (onlyIfNotAlreadyTriggered && manuallySheduled > 0)
                return;

			LoggingBase<int>.AssertC(this.activity, manually, "Only Manually()-marked thoughts can be triggered.");
			// Triggering only queues work: a zero-delay timed event runs it through the updater,
			// not inside this call.
			Timer.Updater.AddTimedEvent(this.PerformManually, 0, this._activity);
			manuallySheduled++;
		}

		private BrainInstruction BrainWash()
		{
			return BrainInstruction.NextFrame();
		}
	}
}
