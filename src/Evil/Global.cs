namespace Evil
{
	/// <summary>
	/// Log calls of code outside an entity or component context; they go to LoggingBase&lt;int&gt;.
	/// </summary>
	public static class Global
	{
		public static void Info(string format, params object[] args)
		{
			LoggingBase<int>.Info(format, args);
		}

		public static void Assert(bool condition, string message)
		{
			LoggingBase<int>.Assert(condition, message);
		}
	}
}
