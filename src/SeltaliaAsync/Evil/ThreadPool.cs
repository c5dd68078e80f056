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
	/// Runs jobs on worker threads, or at once while AsyncWorker is in debug sync mode.
	/// </summary>
	public class ThreadPool
	{
		public static readonly ThreadPool Instance = new ThreadPool();

		public void QueueAsyncExecution(WaitCallback job)
		{
			if (AsyncWorker.DEBUG_SYNC)
			{
				job(null);
				return;
			}
			System.Threading.ThreadPool.QueueUserWorkItem(job);
		}
	}
}
