using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics;

using Priority_Queue;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// <summary>
	/// Keeps a bounded in-memory history of debug log entries, each tagged with its owner's id,
	/// time and frame. The ConsoleUtils Log command reads it. Because of the Conditional attribute,
	/// calls only compile into DEBUG builds.
	/// </summary>
	public class EvilLog
	{
		// this is only saved on the server - if we want to dump the log also on the client we could implement it
		[NonSerialized]
		List<LogEntry> entries = new List<LogEntry>();

		public EvilLog() {}

		static EvilLog instance = new EvilLog();

		public struct LogEntry
		{
			public int ownerId;
			public float time;
			public int frame;
			public string fmt;
			public object[] parameter;
		}
		
		public static IList<LogEntry> Entries
		{
			get { return instance.entries; }
		}

		[Conditional("DEBUG")]
		public static void Log(Entity owner, string text, params object[] param)
		{
			instance._Log(owner, text, param);
		}

		[Conditional("DEBUG")]
		void _Log(Entity owner, string text, object[] param)
		{
			if (Config.BrainLog)
				LogSystem.Instance.LogDebug(Config.BrainLog_StackTrace, LogModuleEn.World, owner, text, param);

			// The entity-id filter limits only the stored history. Forwarding to LogSystem above
			// has already happened.
			if (Config.BrainLog_EntityIdOnly != 0) {
				if (owner == null || owner.Id != Config.BrainLog_EntityIdOnly)
					return;
			}


			var entry = new LogEntry() { ownerId = owner != null ? owner.Id : 0, time = AI.Time, frame = AI.FrameCount, fmt = text, parameter = param };
			
			entries.Add(entry);
			// Once the history is exceeded, the oldest half is dropped. Example: with
			// BrainLog_History 1000, entry 1001 leaves the 501 newest.
			if (entries.Count > Config.BrainLog_History)
			{
				entries = entries.Skip(Config.BrainLog_History / 2).ToList();
			}
		}
	}
}
