// Stand-in for the Unity engine (UnityEngine.Events): events keep their listeners and Invoke calls them,
// persistent (editor-wired) listeners first, then the ones added at run time.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		/// <summary>
		/// Nothing here fills this list, so there are never persistent listeners. Unity fills it
		/// from the editor-wired, serialized calls.
		/// </summary>
		internal readonly List<Delegate> persistent = new List<Delegate>();
		internal readonly List<Delegate> runtime = new List<Delegate>();

		public int GetPersistentEventCount()
		{
			return persistent.Count;
		}

		public Object GetPersistentTarget(int index)
		{
			return persistent[index].Target as Object;
		}

		public void RemoveAllListeners()
		{
			runtime.Clear();
		}

		protected void AddDelegate(Delegate call)
		{
			if (call != null)
			{
				runtime.Add(call);
			}
		}

		protected void RemoveDelegate(Delegate call)
		{
			runtime.RemoveAll(d => d.Equals(call));
		}

		protected List<Delegate> Calls()
		{
			var calls = new List<Delegate>(persistent);
			calls.AddRange(runtime);
			return calls;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction call)
		{
			RemoveDelegate(call);
		}

		public void Invoke()
		{
			foreach (var d in Calls())
			{
				((UnityAction)d)();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (var d in Calls())
			{
				((UnityAction<T0>)d)(arg0);
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			AddDelegate(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			RemoveDelegate(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (var d in Calls())
			{
				((UnityAction<T0, T1>)d)(arg0, arg1);
			}
		}
	}
}
