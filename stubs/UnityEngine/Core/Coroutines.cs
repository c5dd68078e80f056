// Stand-in for the Unity engine: coroutine and yield types; StandIn.Engine steps the coroutines each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Waiting;
		internal float m_WaitUntil;
		internal bool m_Done;

		internal Coroutine()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always true in this stub. In Unity, isDone turns true only once the operation has
		/// finished.
		/// </summary>
		public bool isDone { get { return true; } }
	}
}
