using System;
using System.Threading;

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// Global switch of the background work: in debug sync mode every queued job runs at once on
	/// the calling thread.
	/// </summary>
	public static class AsyncWorker
	{
		static volatile bool debugSync;

		public static bool DEBUG_SYNC
		{
			get { return debugSync; }
		}

		public static void SetDebugSync(bool sync)
		{
			debugSync = sync;
		}
	}

	/// <summary>
	/// Profiler hooks for work done off the main thread: called with the job's name when it starts
	/// and when it stops.
	/// </summary>
	public static class ProfilerAsync
	{
		public static event Action<string> AsyncStartAction;
		public static event Action<string> AsyncStopAction;

		internal static void Run(WaitCallback job, object state)
		{
			string name = job.Method.Name;
			var start = AsyncStartAction;
			if (start != null) start(name);
			try
			{
				job(state);
			}
			finally
			{
				var stop = AsyncStopAction;
				if (stop != null) stop(name);
			}
		}
	}

	/// <summary>
	/// Runs jobs on worker threads, or at once while AsyncWorker is in debug sync mode.
	/// </summary>
	public class ThreadPool
	{
		public static readonly ThreadPool Instance = new ThreadPool();

		public void QueueAsyncExecution(WaitCallback job)
		{
			if (AsyncWorker.DEBUG_SYNC)
			{
				ProfilerAsync.Run(job, null);
				return;
			}
			System.Threading.ThreadPool.QueueUserWorkItem(state => ProfilerAsync.Run(job, state));
		}
	}
}
