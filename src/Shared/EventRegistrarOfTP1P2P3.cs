/*
 * Typed front end to EventManager.instance for events raised with three arguments. The constructor
 * resolves the id and sender through EventRegistrar.InitHelper. Register0, Register1 and Register2
 * wrap callbacks that take none, one or two of the leading arguments in Action3To0/1/2 wrappers.
 * Register rebinds a full-signature callback directly. Each variant passes the manager both the
 * original callback and the three-argument delegate. The _NonSerialized variants differ only by
 * passing false rather than true as the final argument.
 */
#define DEBUG
using System;
using System.Diagnostics;

namespace Seltalia.Shared
{
    /// <summary>
    /// A struct to register events. Use `new EventRegistrar&lt;T, P1, P2, P3&gt;(sender, "eventName");` to retrieve an instance of it.
    /// With it, you can (un)register with `EventName.Register0/Register1/Register2/Register(strongTypedCallback)` and
    /// raise the event using `EventName.Raise(…)`
    /// </summary>
    /// <typeparam name="T">The type of the callback used e.g. <code>System.Action</code> or a custom delegate.</typeparam>
    /// <typeparam name="P1">The first parameter of the callback</typeparam>
    /// <typeparam name="P2">The second parameter of the callback</typeparam>
    /// <typeparam name="P3">The third parameter of the callback</typeparam>
    public struct EventRegistrar<T, P1, P2, P3>
    {
		/// <summary>
		/// Copied by Thought.WhenEvent into the trigger name, so a thought registered on this event
		/// prints as "event " plus this id.
		/// </summary>
		public string eventId;
		IValidatableObject sender;

		public EventRegistrar(IValidatableObject sender, string eventName)
		{
			// Both fields are assigned through out parameters, which satisfies the rule that a
			// struct constructor assign every field.
			EventRegistrar.InitHelper(sender, eventName, out eventId, out this.sender);
		}

		public void Register0(Action callback)
		{
			// Thought.WhenEvent registers its Trigger method here; that passes the check because
			// Thought implements IValidatableObject.
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			// Action3To0Wrapper.Call takes all three arguments and calls the parameterless
			// callback, so the manager can invoke it like any other subscriber.
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2,P3>(new Action3To0Wrapper<P1,P2,P3>(callback).Call), callback.Target as IValidatableObject, true);
		}

		public void Register1(Action<P1> callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			// The wrapper keeps only the first argument; for Raise(a, b, c) the callback receives
			// a.
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2,P3>(new Action3To1Wrapper<P1,P2,P3>(callback).Call), callback.Target as IValidatableObject, true);
		}

		public void Register2(Action<P1, P2> callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			// Action3To2Wrapper forwards the first two arguments; for Raise(a, b, c) the callback
			// receives (a, b) and c is dropped.
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2,P3>(new Action3To2Wrapper<P1,P2,P3>(callback).Call), callback.Target as IValidatableObject, true);
		}

		public void Register(T callback)
		{
			// T is unconstrained, so as is used; a T that is not a delegate becomes null and fails
			// the assertion below.
			Delegate callback_ = callback as Delegate;
			LoggingBase<int>.AssertC(sender, callback_ != null && (callback_.Target == null || callback_.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback_ == null ? null : callback_.Target);
			// Example: with T as a delegate type over a method taking (int, string, float) and
			// P1..P3 set to int, string, float, the method binds as an Action<int, string, float>
			// on the same target. A method taking only (int, string) fails to bind, and because
			// throwOnBindFailure is true, CreateDelegate throws.
			EventManager.instance.Register(eventId, sender, callback, Delegate.CreateDelegate(typeof(Action<P1, P2, P3>), callback_.Target, callback_.Method, true), callback_.Target as IValidatableObject, true);
		}

		public void Register0_NonSerialized(Action callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			// Same wrapping as Register0; the only difference is false as the last argument to
			// EventManager.Register.
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2,P3>(new Action3To0Wrapper<P1,P2,P3>(callback).Call), callback.Target as IValidatableObject, false);
		}

		public void Register1_NonSerialized(Action<P1> callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2,P3>(new Action3To1Wrapper<P1,P2,P3>(callback).Call), callback.Target as IValidatableObject, false);
		}

		public void Register2_NonSerialized(Action<P1, P2> callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2,P3>(new Action3To2Wrapper<P1,P2,P3>(callback).Call), callback.Target as IValidatableObject, false);
		}

		public void Register_NonSerialized(T callback)
		{
			Delegate callback_ = callback as Delegate;
			LoggingBase<int>.AssertC(sender, callback_ != null && (callback_.Target == null || callback_.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback_ == null ? null : callback_.Target);
			EventManager.instance.Register(eventId, sender, callback, Delegate.CreateDelegate(typeof(Action<P1, P2, P3>), callback_.Target, callback_.Method, true), callback_.Target as IValidatableObject, false);
		}

		/// <summary>
		/// Each overload passes the original callback as given and builds no wrapper, so the
		/// manager receives the same object that Register put first.
		/// </summary>
		public void Unregister(Action callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		public void Unregister(Action<P1> callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		public void Unregister(Action<P1, P2> callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		public void Unregister(T callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		/// <summary>
		/// Marked as non-user code, so stepping in the debugger moves from the caller into the
		/// handlers.
		/// </summary>
		[DebuggerNonUserCode]
		public void Raise(P1 param1, P2 param2, P3 param3)
		{
			EventManager.instance.Raise(eventId, sender, param1, param2, param3);
		}
   }
}
