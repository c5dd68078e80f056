using System;
using System.IO;

namespace Seltalia.Shared
{
	/// <summary>
	/// Writes the entries of one LogBuffer to &lt;logging path&gt;/&lt;folder&gt;/&lt;prefix&gt;.log, a
	/// header line per entry followed by its stack, and to the console if asked. With deleteOld the
	/// log folders of earlier runs are removed first.
	/// </summary>
	public class LogWriter : IDisposable
	{
		private StreamWriter stream;

		public bool AlsoWriteToConsole { get; set; }

		public LogWriter(string folder, string prefix, bool deleteOld)
		{
			string root = Utils.GetLoggingPath();
			if (deleteOld && Directory.Exists(root))
			{
				foreach (string old in Directory.GetDirectories(root))
				{
					if (Path.GetFileName(old) != folder)
						Directory.Delete(old, true);
				}
			}
			string path = Path.Combine(root, folder);
			Directory.CreateDirectory(path);
			stream = new StreamWriter(Path.Combine(path, prefix + ".log"), true);
			stream.AutoFlush = true;
		}

		public void Write(ref LogEntry entry)
		{
			string line = string.Format("{1}# {0:HH}:{0:mm}:{0:ss}.{0:fff} [{2}] {3}> {4} {5}",
				entry.TimeUTC, entry.FrameCount, entry.Module, entry.LogLevel, entry.ContextString, entry.MessageString);
			stream.WriteLine(line);
			stream.Write(entry.StackString);
			if (AlsoWriteToConsole)
				Console.WriteLine(line);
		}

		public void Dispose()
		{
			if (stream != null)
			{
				stream.Dispose();
				stream = null;
			}
		}
	}
}
