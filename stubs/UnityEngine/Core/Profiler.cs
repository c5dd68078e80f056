// Stand-in for the Unity engine: the (5.3) Profiler records nothing; memory figures come from the runtime.
namespace UnityEngine
{
	/// <summary>
	/// The memory getters all read the runtime's managed heap total, apart from the two that return
	/// a fixed 0.
	/// </summary>
	public sealed class Profiler
	{
		public static bool supported { get { return false; } }
		public static bool enabled { get; set; }
		public static bool enableBinaryLog { get; set; }
		public static string logFile { get; set; } = "";

		public static void BeginSample(string name)
		{
		}

		public static void BeginSample(string name, Object targetObject)
		{
		}

		public static void EndSample()
		{
		}

		public static int GetRuntimeMemorySize(Object o)
		{
			return 0;
		}

		public static uint GetMonoUsedSize()
		{
			return (uint)System.GC.GetTotalMemory(false);
		}

		public static uint GetMonoHeapSize()
		{
			return (uint)System.GC.GetTotalMemory(false);
		}

		public static uint GetTotalAllocatedMemory()
		{
			return (uint)System.GC.GetTotalMemory(false);
		}

		public static uint GetTotalReservedMemory()
		{
			return (uint)System.GC.GetTotalMemory(false);
		}

		public static uint GetTotalUnusedReservedMemory()
		{
			return 0;
		}
	}
}
