/*
 * Lets objects register and raise named events through one shared IEventManager. An event id is
 * the sender's type name, a dot and the event name, or just the bare name when there is no sender.
 * The generic registrar adapts callbacks to the Action<P1> shape it raises with, using wrapper
 * classes that drop the parameters a callback does not take. _SetInstance must be called before
 * any registrar is used, because every call goes straight to the instance.
 */
using System;
using System.Diagnostics;
using Object = UnityEngine.Object;
using Debug = LoggingBase<object>;

namespace Seltalia.Shared {
	public class EventAttribute : Attribute {
	}

	public static class EventManager {
		private static IEventManager _instance;
		
		public static void _SetInstance(IEventManager i) {
			_instance = i;
		}
		
		public static IEventManager instance {
			get {
				return _instance;
			}
		}
		
		#region Member Classes
		/// <summary>
		/// A mutable flag handed to vetoable handlers, so a handler can report a veto back to the
		/// code that raised the event.
		/// </summary>
		public class Veto {
			public bool vetoed;
		}
		#endregion

		#region Delegates
		public delegate void Owner(OwnerEn owner);
		public delegate void SenderOnly<T>(T sender);
		public delegate void SenderVetoable<T>(T sender, Veto veto);
		#endregion
	}
	
	public struct EventRegistrar {
		public string eventId;
		IValidatableObject sender;
		
		public EventRegistrar(IValidatableObject sender, string eventId) {
			this.sender = sender;
			// For example, a sender of type Door with id Opened gives Door.Opened, while without a
			// sender the id stays Opened.
			this.eventId = (sender == null ? string.Empty : sender.GetType().Name + ".") + eventId;
		}

		public void Register0(Action callback) {
			Register(callback);
		}

		/// <summary>
		/// Asserts that the sender is still valid and that the callback is static or targets an
		/// IValidatableObject, and that target is passed to the manager. The callback is passed
		/// both as itself and as the function to call, because no adapting is needed.
		/// </summary>
		public void Register(Action callback) {
			Debug.AssertC(sender, sender == null || sender.IsValid(), "Cannot create registrar for event {1}. Sender {0} is already destroyed.", sender, eventId);
			Debug.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, callback, callback.Target as IValidatableObject, true);
		}

		public void Register0_NonSerialized(Action callback) {
			Register_NonSerialized(callback);
		}

		/// <summary>
		/// Same as Register, except that the final argument to the manager is false.
		/// </summary>
		public void Register_NonSerialized(Action callback) {
			Debug.AssertC(sender, sender == null || sender.IsValid(), "Cannot create registrar for event {1}. Sender {0} is already destroyed.", sender, eventId);
			Debug.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, callback, callback.Target as IValidatableObject, false);
		}

		public void Unregister(Action callback) {
			Debug.AssertC(sender, sender == null || sender.IsValid(), "Cannot create registrar for event {1}. Sender {0} is already destroyed.", sender, eventId);
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		[DebuggerNonUserCode]
		public void Raise() {
			EventManager.instance.Raise(eventId, sender);
		}

		/// <summary>
		/// Builds the id with the same rule as the non-generic constructor, for use by the generic
		/// registrar's constructor.
		/// </summary>
		internal static void InitHelper(IValidatableObject sender, string eventName, out string eventId, out IValidatableObject senderR) {
			eventId = (sender == null ? string.Empty : sender.GetType().Name + ".") + eventName;
			senderR = sender;
		}
	}
	
	/// <summary>
	/// Pairs the callback as registered with the delegate that is actually invoked.
	/// </summary>
	public abstract class ActionXToXWrapper {
		public abstract Delegate CallbackAsDelegate { get; }
		public abstract Delegate CallFunction { get; }
	}

	/// <summary>
	/// Adapts a parameterless callback to Action&lt;P1&gt;, ignoring the argument.
	/// </summary>
	public class Action1To0Wrapper<P1> : ActionXToXWrapper {
		Action callback;

		public Action1To0Wrapper(Action c) {
			callback = c;
		}

		public void Call(P1 p1) {
			callback();
		}

		public override Delegate CallbackAsDelegate {
			get {
				return callback;
			}
		}

		public override Delegate CallFunction {
			get {
				return (Action<P1>)Call;
			}
		}
	}

	public struct EventRegistrar<T, P1> {
		public string eventId;
		IValidatableObject sender;

		public EventRegistrar(IValidatableObject sender, string eventName) {
			EventRegistrar.InitHelper(sender, eventName, out eventId, out this.sender);
		}

		public void Register0(Action callback) {
			Debug.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			// The manager gets the caller's callback along with an Action<P1> that calls it
			// without the event argument.
			EventManager.instance.Register(eventId, sender, callback, (Action<P1>)new Action1To0Wrapper<P1>(callback).Call, callback.Target as IValidatableObject, true);
		}

		public void Register(T callback) {
			Delegate c = callback as Delegate;
			Debug.AssertC(sender, c != null && (c.Target == null || c.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", c == null ? null : c.Target);
			// Rebinds T's target and method as Action<P1>, and Delegate.CreateDelegate throws when
			// the method's signature cannot bind to Action<P1>.
			EventManager.instance.Register(eventId, sender, callback, Delegate.CreateDelegate(typeof(Action<P1>), c.Target, c.Method), c.Target as IValidatableObject, true);
		}

		public void Register0_NonSerialized(Action callback) {
			Debug.AssertC(sender, callback != null && (callback.Target == null || callback.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", callback == null ? null : callback.Target);
			EventManager.instance.Register(eventId, sender, callback, (Action<P1>)new Action1To0Wrapper<P1>(callback).Call, callback.Target as IValidatableObject, false);
		}

		/// <summary>
		/// Same as Register, but passes false as the final argument.
		/// </summary>
		public void Register_NonSerialized(T callback) {
			Delegate c = callback as Delegate;
			Debug.AssertC(sender, c != null && (c.Target == null || c.Target is IValidatableObject), "Target of callback {0} must be static or an IValidatableObject", c == null ? null : c.Target);
			EventManager.instance.Register(eventId, sender, callback, Delegate.CreateDelegate(typeof(Action<P1>), c.Target, c.Method), c.Target as IValidatableObject, false);
		}

		public void Unregister(Action callback) {
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		public void Unregister(T callback) {
			EventManager.instance.Unregister(eventId, sender, callback);
		}

		[DebuggerNonUserCode]
		public void Raise(P1 param1) {
			EventManager.instance.Raise(eventId, sender, param1);
		}
	}

	/// <summary>
	/// Adapts a one-argument callback to Action&lt;P1, P2&gt; by dropping the second argument.
	/// </summary>
	public class Action2To1Wrapper<P1, P2> : ActionXToXWrapper {
		private Action<P1> callback;

		public Action2To1Wrapper(Action<P1> c) {
			callback = c;
		}

		public void Call(P1 p1, P2 p2) {
			callback(p1);
		}

		public override Delegate CallbackAsDelegate {
			get {
				return callback;
			}
		}

		public override Delegate CallFunction {
			get {
				return (Action<P1, P2>)Call;
			}
		}
	}

	/// <summary>
	/// Adapts a parameterless callback to Action&lt;P1, P2&gt;, ignoring both arguments.
	/// </summary>
	public class Action2To0Wrapper<P1, P2> : ActionXToXWrapper {
		private Action callback;

		public Action2To0Wrapper(Action c) {
			callback = c;
		}

		public void Call(P1 p1, P2 p2) {
			callback();
		}

		public override Delegate CallbackAsDelegate {
			get {
				return callback;
			}
		}

		public override Delegate CallFunction {
			get {
				return (Action<P1, P2>)Call;
			}
		}
	}
}
