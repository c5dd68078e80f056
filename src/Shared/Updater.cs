/*
 * Runs game logic on its own clock, which only AdvanceTime moves forward. Timed events sit in a
 * priority queue keyed by their absolute EventTime, events already due when added go into
 * nextFrame, and IUpdate objects in everyFrame are updated once per call. Each AdvanceTime call
 * runs due queue events, then the previous frame's nextFrame events, then the updaters. Removals
 * write null into the lists instead of deleting, so loops already walking them keep valid indices.
 * Periodic events go back into the queue after each call until their Interval is zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;
using Logging = Seltalia.Shared.LogSystem.Logging;

namespace Seltalia.Shared
{
    public partial class Updater
    {
        /// <summary>
        /// Receives internalTime minus the event's EventTime, which is how late the call runs, plus
        /// the event itself.
        /// </summary>
        public delegate void TimedCallback(float timeLeft, TimedEvent timedEvent);
        
        /// <summary>
        /// Set when an updater slot is nulled; AdvanceTime then compacts everyFrame once, after its
        /// loop.
        /// </summary>
        private bool everyFrameDirty;

        [Hidden, Persist]
        private float internalTime;
        [Hidden, Persist]
        private PriorityQueueEx<float, TimedEvent> timedEvents = new PriorityQueueEx<float, TimedEvent>();
        /// <summary>
        /// Holds events added while already due; AdvanceTime swaps this list with oldNextFrame
        /// before running anything, so events added during a frame wait for the next call.
        /// </summary>
        [Hidden, Persist]
        private List<TimedEvent> nextFrame = new List<TimedEvent>();
        [Hidden, Persist]
        private List<TimedEvent> oldNextFrame = new List<TimedEvent>();
        [Hidden, Persist]
        private List<IUpdate> everyFrame = new List<IUpdate>();
        
        private TimedEvent currentTimedEvent;

        [NonSerialized] public bool useSpikeProfiler;

        /// <summary>
        /// Returns the live list, so edits made through it change what the scheduler runs.
        /// </summary>
        public List<TimedEvent> _Editor_GetNextFrame() => nextFrame;

        public PriorityQueueEx<float, TimedEvent> _Editor_GetTimedEvents() => timedEvents;

        /// <summary>
        /// Clears pending timed and next-frame events and restarts the clock at zero; registered
        /// updaters stay.
        /// </summary>
        public void Reset()
        {
            timedEvents.Clear();
            nextFrame.Clear();

            internalTime = 0f;
        }

        public void AdvanceTime(float deltaTime)
        {
            ProfilerShared.Start(ProfilerType.ServerGameLogic);

            internalTime += deltaTime;

            // Double-buffer swap: oldNextFrame now holds what was scheduled before this call, and
            // nextFrame is the list emptied by the previous call, ready for callbacks that
            // schedule more work.
            var temp = oldNextFrame;
            oldNextFrame = nextFrame;
            nextFrame = temp;
            
            // Periodic events are re-queued inside this loop, so a long step catches up: with
            // Interval 0.1, EventTime 0.1 and internalTime moving from 0 to 0.35, the callback
            // runs at 0.1, 0.2 and 0.3 and is left waiting at 0.4.
            while (!timedEvents.IsEmpty && timedEvents.Peek().Key <= internalTime)
            {
                var ev = timedEvents.DequeueValue();
                currentTimedEvent = ev;
                HandleCall(ev);
                currentTimedEvent = null;
            }

            if (oldNextFrame.Count > 0)
            {
                // Count is read on each pass, and entries nulled by RemoveEvent or RemoveAllEvents
                // during a callback are skipped by the null check.
                for (int i = 0; i < oldNextFrame.Count; i++)
                {
                    TimedEvent ev  = oldNextFrame[i];
                    if (ev != null)
                    {
                        oldNextFrame[i] = null;
                        currentTimedEvent = ev;
                        HandleCall(ev);
                        currentTimedEvent = null;
                    }
                }
                oldNextFrame.Clear();
            }
            // The count is captured up front, so updaters registered during the loop wait for the
            // next call, and an exception in one is logged without stopping the rest.
            for (int i = 0, s = everyFrame.Count; i < s; i++)
            {
                var everyFrameObj =  everyFrame[i];
                if (everyFrameObj != null)
                {
                    ProfilerShared.Start(ProfilerType.ServerGameLogic, everyFrameObj.GetType().Name);
                    try
                    {
                        everyFrameObj.Update();
                    }
                    catch (Exception ex)
                    {
                        Logging.Error(everyFrameObj, ex);
                    }

                    ProfilerShared.Stop(ProfilerType.ServerGameLogic, everyFrameObj.GetType().Name);
                }
            }
            if (everyFrameDirty)
            {
                everyFrame.RemoveAll(IsNull);
                everyFrameDirty = false;
            }
            ProfilerShared.Stop(ProfilerType.ServerGameLogic);
        }

        private static bool IsNull(IUpdate obj) => obj == null;

        /// <summary>
        /// Duplicates are not checked; the same object added twice is updated twice per call.
        /// </summary>
        public void RegisterUpdater(IUpdate u)
        {
            everyFrame.Add(u);
        }

        public void UnregisterUpdater(IUpdate u)
        {
            var index = everyFrame.IndexOf(u);
            if (index == -1)
                return;
            // Nulls the slot instead of removing it, because this may run from inside the update
            // loop; only the first occurrence is cleared.
            everyFrame[index] = null;
            everyFrameDirty = true;
        }

        /// <summary>
        /// Skipped events are not re-queued, so an invalid target also ends a periodic event.
        /// </summary>
        private void HandleCall(TimedEvent currentEvent)
        {
            //avoid "Invalid memory pointer was detected && Assertion failed on expression: 'IsIL2CPPPointerValid(pointer)'"
            if (currentEvent.Target != null && !currentEvent.Target.IsValid())
                return;

            //the target object on which this callback is called is not null and not valid => avoid calling the callback (entity is already destroyed)
            if (currentEvent.Callback.Target != null && currentEvent.Callback.Target is IValidatableObject && !((IValidatableObject)currentEvent.Callback.Target).IsValid())
                return;

            ProfilerShared.Start(ProfilerType.ServerGameLogic, currentEvent.Callback.Method.DeclaringType.Name + "." + currentEvent.Callback.Method.Name);
            try
            {
                // The first argument is how far the clock has passed the event's time, e.g. 0.25
                // for an event due at 0.1 that runs at 0.35.
                currentEvent.Callback(internalTime - currentEvent.EventTime, currentEvent);
            }
            catch (Exception ex)
            {
                Logging.Error(currentEvent.Target, ex);
            }

            ProfilerShared.Stop(ProfilerType.ServerGameLogic, currentEvent.Callback.Method.DeclaringType.Name + "." + currentEvent.Callback.Method.Name);

            Logging.Assert(currentEvent.Interval >= 0f, "Can't have an negative interval");
            // The interval is read after the callback returns, so a callback that cancels itself
            // through RemoveEvent or RemoveAllEvents, which set Interval to 0, is not rescheduled.
            if (currentEvent.Interval > 0f) // is periodic
            {
                // Advancing from the scheduled time rather than from internalTime keeps the period
                // fixed, and passing true sends the event to the queue even when it is already
                // due.
                currentEvent.EventTime += currentEvent.Interval;
                Enqueue(currentEvent, true);
            }
        }

        /// <summary>
        /// Calls RemoveEvent with the same callback before scheduling a new one-shot event.
        /// </summary>
        public TimedEvent SetTimedEvent(TimedCallback callback, float waitingPeriod)
        {
            RemoveEvent(callback);
            return AddTimedEvent(callback, waitingPeriod);
        }

        public TimedEvent AddNextFrame(TimedCallback callback)
        {
            return AddTimedEvent(callback, 0f);
        }

        public TimedEvent AddNextFrame(Action callback)
        {
            return AddTimedEvent(callback, 0f, null);
        }

        public TimedEvent AddTimedEvent(TimedCallback callback, float waitingPeriod)
        {
            return AddTimedEvent(callback, waitingPeriod, null);
        }

        /// <summary>
        /// The Action is wrapped in a SimpleActionWrapper to fit TimedCallback; without an explicit
        /// target, one is searched for in the action's closure.
        /// </summary>
        public TimedEvent AddTimedEvent(Action callback, float waitingPeriod, IValidatableObject target = null)
        {
            if (target == null)
            {
                target = FindObjectOfCallback(callback);
            }
            Logging.Assert(target != null, "Must specify a valid target for action {0}. (Could not auto-detect the target).", callback);
            TimedEvent timedEvent = AddTimedEvent((new SimpleActionWrapper(target, callback)).Callback, waitingPeriod, target);
            // Callback now points at the wrapper, so the original Action is stored separately on
            // the event.
            timedEvent.Action = callback;
            return timedEvent;
        }

        public TimedEvent AddTimedEvent(TimedCallback callback, float waitingPeriod, IValidatableObject target)
        {
            Logging.Assert(waitingPeriod >= 0f, "TimedEvent must not happen in the past");
            Logging.Assert(callback != null, "No callback to call.");
            Logging.Assert(target != null || FindObjectOfCallback(callback) != null, "Must specify a valid target. (Could not auto-detect the target).");
            // EventTime is absolute on the internal clock; a zero waiting period makes it equal
            // internalTime, which Enqueue routes to nextFrame.
            var timedEvent = new TimedEvent
            {
                EventTime = internalTime + waitingPeriod,
                Callback = callback,
                Target = target,
            };
            Enqueue(timedEvent, false);
            return timedEvent;
        }

        /// <summary>
        /// Tries to get the object of the provided delagate. If the object is null, maybe the callback is a function in the project.
        /// </summary>
        private IValidatableObject FindObjectOfCallback(Delegate callback)
        {
            // Static-method delegates have no Target and give null; a target that is itself
            // validatable is used directly.
            if (callback == null || callback.Target == null)
                return null;
            IValidatableObject validTarget = callback.Target as IValidatableObject;
            if (validTarget != null)
                return validTarget;

            //check if we deal with a compiler generated object
            if (callback.Target.GetType().GetCustomAttribute<CompilerGeneratedAttribute>() != null)
            {
                // A lambda's closure object is searched for the instance it captured.
                validTarget = RetrieveObjectFromDynamic(callback.Target.GetType(), callback.Target);
                Logging.Assert(validTarget!=null, "Could not get the Object-instance of the anonymous/lambda function. Please specify the target manually.");
            }
            return validTarget;
        }

        private IValidatableObject RetrieveObjectFromDynamic(Type type, object instance)
        {
            if (instance == null)
                return null;

            if (instance is IValidatableObject)
                return ((IValidatableObject)instance);

            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            foreach (FieldInfo fi in fields)
            {
                // A captured this field whose name ends in __this is taken when its type is
                // validatable; other closure-class fields are followed recursively, which covers
                // closures nested in outer scopes.
                if (fi.Name.EndsWith("__this") && typeof(IValidatableObject).IsAssignableFrom(fi.FieldType))
                    return (IValidatableObject)fi.GetValue(instance);
                else if (fi.FieldType.GetCustomAttribute<CompilerGeneratedAttribute>() != null)
                {
                    var result = RetrieveObjectFromDynamic(fi.FieldType, fi.GetValue(instance));
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        /// <summary>
        /// An event that is due now goes into nextFrame unless sheduleThisFrameIfNeeded is true; in
        /// that case the queue takes it, so when the call comes from AdvanceTime's queue loop, it
        /// can still run in this step.
        /// </summary>
        private void Enqueue(TimedEvent newEvent, bool sheduleThisFrameIfNeeded)
        {
            if (newEvent.EventTime <= internalTime && !sheduleThisFrameIfNeeded)
                nextFrame.Add(newEvent);
            else
                timedEvents.Enqueue(newEvent.EventTime, newEvent);
            
            // The target is filled in after queuing; HandleCall reads it only when the event
            // fires.
            if (newEvent.Target == null)
            {
                newEvent.Target = FindObjectOfCallback(newEvent.Callback);
            }
        }

        public TimedEvent AddPeriodicEvent(TimedCallback callback, float interval)
        {
            return AddPeriodicEvent(callback, interval, null);
        }

        public TimedEvent AddPeriodicEvent(TimedCallback callback, float interval, IValidatableObject target)
        {
            return AddPeriodicEvent(callback, interval, target, false);
        }

        /// <summary>
        /// With scatter, the first firing is shifted by RandomUtil.NextFloat(-interval/2,
        /// interval/2), e.g. interval 2 at time 10 gives 12 plus an offset drawn by NextFloat(-1,
        /// 1), and later firings keep that phase. Interval 0 makes a one-shot event.
        /// </summary>
        public TimedEvent AddPeriodicEvent(TimedCallback callback, float interval, IValidatableObject target, bool scatter)
        {
            Logging.Assert(interval >= 0f, "Period must not be negative. Interval of 0 means 'no period'.");
            Logging.Assert(callback != null, "No callback to call.");
            Logging.Assert(target != null || FindObjectOfCallback(callback) != null, "Must specify a valid target. (Could not auto-detect the target).");
            var timedEvent = new TimedEvent
            {
                EventTime = (this.internalTime + interval) + (scatter ? RandomUtil.NextFloat(-interval * 0.5f, interval * 0.5f) : 0.0f),
                Callback = callback,
                Interval = interval,
                Target = target,
            };
            Enqueue(timedEvent, false);
            return timedEvent;
        }

        /// <summary>
        /// Cancels one event only: if the running event matches, it is stopped by zeroing its
        /// Interval; otherwise the first match in the queue, then in nextFrame, then in
        /// oldNextFrame is removed or nulled.
        /// </summary>
        public void RemoveEvent(Action callback)
        {
            if (IsSimpleCallbackToAction(currentTimedEvent, callback))
            {
                currentTimedEvent.Interval = 0;
                return;
            }

            if(timedEvents.RemoveFirstWhere(kv => IsSimpleCallbackToAction(kv.Value, callback)))
                return;
            
            for (int i = 0; i < nextFrame.Count; i++)
            {
                if (nextFrame[i] != null && IsSimpleCallbackToAction(nextFrame[i], callback))
                {
                    nextFrame[i] = null;
                    return;
                }
            }

            for (int i = 0; i < oldNextFrame.Count; i++)
            {
                if (oldNextFrame[i] != null && IsSimpleCallbackToAction(oldNextFrame[i], callback))
                {
                    oldNextFrame[i] = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike RemoveEvent, this removes every event whose Target is this object, not just the
        /// first; matched list slots are nulled so AdvanceTime's loop stays valid.
        /// </summary>
        public void RemoveAllEvents(IValidatableObject target)
        {
            if (currentTimedEvent != null && currentTimedEvent.Target == target)
                currentTimedEvent.Interval = 0;
            timedEvents.RemoveWhere((kv) => kv.Value.Target == target);

            for (int i = 0; i < nextFrame.Count; i++)
            {
                if (nextFrame[i] != null && nextFrame[i].Target == target)
                {
                    nextFrame[i] = null;
                }
            }

            for (int i = 0; i < oldNextFrame.Count; i++)
            {
                if (oldNextFrame[i] != null && oldNextFrame[i].Target == target)
                {
                    oldNextFrame[i] = null;
                }
            }
        }

        /// <summary> This should rarely be called. It is used when params of <see cref="system.gameplay.combat.longterm.SomethingIsProjectile"/> might have changed somehow,
        /// or if some kind of other <see cref="Updater"/>  problem is desired to be fixed. </summary>
        public void ClearInvalidAll()
        {
            // Each list is walked backwards so RemoveAt does not skip the element shifted into the
            // freed slot; unlike in HandleCall, events with a null Target are dropped here.
            for (int i = everyFrame.Count - 1; i >= 0; i--)
            {
                if (everyFrame[i] == null || !everyFrame[i].IsValid())
                    everyFrame.RemoveAt(i);
            }

            for (int i = nextFrame.Count - 1; i >= 0; i--)
            {
                if (nextFrame[i] == null || nextFrame[i].Target == null || !nextFrame[i].Target.IsValid())
                    nextFrame.RemoveAt(i);
            }

            for (int i = oldNextFrame.Count - 1; i >= 0; i--)
            {
                if (oldNextFrame[i] == null || oldNextFrame[i].Target == null || !oldNextFrame[i].Target.IsValid())
                    oldNextFrame.RemoveAt(i);
            }

            var timedEventsToKeep = new PriorityQueueEx<float, TimedEvent>(timedEvents.Count);
            foreach (KeyValuePair<float, TimedEvent> kv in timedEvents)
            {
                if (kv.Value != null && kv.Value.Target != null && kv.Value.Target.IsValid())
                    timedEventsToKeep.Add(kv.Key, kv.Value);
            }

            //the original _timedEvents is mixed up, because it lost some of the nodes (the invalid ones)
            // there is nothing wrong with that, the nodes will still be checked against "valid" next time they fire
            // checking them earlier has no reason, as all the other array queues behave like that as well
            timedEvents = timedEventsToKeep;
        }

        /// <summary>
        /// Adapts a parameterless Action to TimedCallback; its validity is that of the target it
        /// was created with.
        /// </summary>
        public class SimpleActionWrapper : IValidatableObject , IValidatableObjectExplicit
        {
            private IValidatableObject target;
            internal Action action;

            public SimpleActionWrapper(IValidatableObject target, Action action)
            {
                this.target = target;
                this.action = action;
            }

            bool IValidatableObjectExplicit.IsValidExplicit()
            {
                return target.IsValid();
            }

            /// <summary>
            /// Ignores both arguments and just runs the action.
            /// </summary>
            public void Callback(float timeLeft, TimedEvent timedEvent)
            {
                action();
            }

        }

        /// <summary>
        /// One scheduled call; the same object is re-queued for each firing of a periodic event, so
        /// its fields can be changed between firings.
        /// </summary>
        public class TimedEvent
        {
            public Action Action;

            public float EventTime;
            public TimedCallback Callback;

            /// <summary>
            /// Zero for one-shot events; any positive value is the period added to EventTime after
            /// each call.
            /// </summary>
            public float Interval;

            public IValidatableObject Target;

            public object Cookie;
        }
    }
}
