namespace Seltalia.Client
{
	/// <summary>
	/// The log the asynchronous tile and mesh workers write to; Logging points it at the main
	/// thread's log system when the editor loads.
	/// </summary>
	public static class AsyncLoggingForwarder
	{
		public static ILogging Logging;
	}
}
