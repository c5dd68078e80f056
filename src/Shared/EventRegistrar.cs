/*
 * Typed front end to EventManager.instance for events raised with two arguments. The constructor
 * resolves the id and sender through EventRegistrar.InitHelper. Each Register variant checks the
 * callback, then hands the manager the original callback together with an Action<P1, P2> built
 * from it. Raise forwards both arguments. Unregister passes only the original callback, the same
 * object each Register passes first. The _NonSerialized variants differ only by passing false
 * instead of true as the last argument to EventManager.Register.
 */
#define DEBUG
using System;
using System.Diagnostics;

namespace Seltalia.Shared
{
	/// <summary>
	/// A struct to register events. Use `new EventRegistrar&lt;T, P1, P2&gt;(sender, "eventName");` to retrieve an instance of it.
	/// With it, you can (un)register with `EventName.Register0/Register1/Register(strongTypedCallback)` and
	/// raise the event using `EventName.Raise(…)`
	/// </summary>
	/// <typeparam name="T">The type of the callback used e.g. <code>System.Action</code> or a custom delegate.</typeparam>
	/// <typeparam name="P1">The first parameter of the callback</typeparam>
	/// <typeparam name="P2">The second parameter of the callback</typeparam>
	public struct EventRegistrar<T, P1, P2>
	{
		/// <summary>
		/// Thought.WhenEvent reads this to label its thought as "event " followed by this id.
		/// </summary>
		public string eventId;
		IValidatableObject sender;

		public EventRegistrar(IValidatableObject sender, string eventName)
		{
			// A struct constructor must assign every field; InitHelper's out parameters assign
			// both eventId and sender.
			EventRegistrar.InitHelper(sender, eventName, out eventId, out this.sender);
		}

		public void Register0(Action callback)
		{
			// The callback must be non-null and its target either null, as for a static method, or
			// an IValidatableObject; that target is also passed to the manager as the owner.
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			// The adapter's Call matches Action<P1, P2>, so a parameterless callback can be
			// invoked with the event's two arguments, which it ignores.
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2>(new Action2To0Wrapper<P1,P2>(callback).Call), callback.Target as IValidatableObject, true);
		}

		public void Register1(Action<P1> callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2>(new Action2To1Wrapper<P1,P2>(callback).Call), callback.Target as IValidatableObject, true);
		}

		public void Register(T callback)
		{
			// T has no delegate constraint, so the cast uses as; a T that is not a delegate yields
			// null and fails the assertion.
			Delegate callback_ = callback as Delegate;
			LoggingBase<int>.AssertC(sender, callback_ != null && (callback_.Target == null || callback_.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback_ == null ? null : callback_.Target);
			// Rebinds the same target and method as an Action<P1, P2>; with throwOnBindFailure
			// true, a method whose parameters do not fit (P1, P2) throws instead of returning
			// null.
			EventManager.instance.Register(eventId, sender, callback, Delegate.CreateDelegate(typeof(Action<P1, P2>), callback_.Target, callback_.Method, true), callback_.Target as IValidatableObject, true);
		}

		public void Register0_NonSerialized(Action callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2>(new Action2To0Wrapper<P1,P2>(callback).Call), callback.Target as IValidatableObject, false);
		}

		public void Register1_NonSerialized(Action<P1> callback)
		{
			LoggingBase<int>.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, new Action<P1,P2>(new Action2To1Wrapper<P1,P2>(callback).Call), callback.Target as IValidatableObject, false);
		}

		public void Register_NonSerialized(T callback)
		{
			Delegate callback_ = callback as Delegate;
			LoggingBase<int>.AssertC(sender, callback_ != null && (callback_.Target == null || callback_.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback_ == null ? null : callback_.Target);
			EventManager.instance.Register(eventId, sender, callback, Delegate.CreateDelegate(typeof(Action<P1, P2>), callback_.Target, callback_.Method, true), callback_.Target as IValidatableObject, false);
		}

		public void Unregister(Action callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		public void Unregister(Action<P1> callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		public void Unregister(T callback)
		{
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		/// <summary>
		/// The debugger treats Raise as non-user code, so stepping goes from the caller directly
		/// into the handlers.
		/// </summary>
		[DebuggerNonUserCode]
		public void Raise(P1 param1, P2 param2)
		{
			EventManager.instance.Raise(eventId, sender, param1, param2);
		}
	}
}
