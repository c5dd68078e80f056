// Stand-in for the Unity engine (NavMeshAgent): an agent keeps whether it is stopped and moves nowhere.
// The editor stand-in reaches the engine's internals (persistent event listeners), as the real editor does.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]

namespace UnityEngine
{
	public sealed class NavMeshAgent : Behaviour
	{
		bool isStopped;

		public void Stop()
		{
			isStopped = true;
		}

		public void Resume()
		{
			isStopped = false;
		}
	}
}
