using System.Collections.Generic;
using Seltalia.Internal.Shared;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// On-screen profiler: shows the counters the server's (and an in-process server's) profiler
	/// sends, the flow field count, and the log entry the server paused on. ShowProfiler turns the
	/// display on.
	/// </summary>
	[RPCClientClass]
	public class ProfilerClient : MonoBehaviour
	{
		public static ProfilerClient Instance { get; private set; }

		public bool ShowProfiler;

		readonly Dictionary<ProfilerType, List<DebugCounter.CounterSendInfoItem>> counters = new Dictionary<ProfilerType, List<DebugCounter.CounterSendInfoItem>>();
		int flowFieldCount;
		string logEntry;

		void Awake()
		{
			Instance = this;
		}

		void OnDestroy()
		{
			if (Instance == this)
				Instance = null;
		}

		public static void UnityBeginSample(string name)
		{
			Profiler.BeginSample(name);
		}

		public static void UnityEndSample()
		{
			Profiler.EndSample();
		}

		/// <summary>Shows the log entry the server stopped at.</summary>
		public void SetOnScreenLogEntry(string messageHeader, string message, string stacktrace)
		{
			logEntry = messageHeader + "\n" + message + "\n" + stacktrace;
			ShowProfiler = true;
		}

		[RPCTarget(SpecialRPC.ProfilerAddCounterItem)]
		public static void AddCounterItem(int sampleNr, ProfilerType type, List<DebugCounter.CounterSendInfoItem> items)
		{
			if (Instance != null)
				Instance.counters[type] = items;
		}

		[RPCTarget]
		static void SetFlowFieldCount(int counter)
		{
			if (Instance != null)
				Instance.flowFieldCount = counter;
		}

		void OnGUI()
		{
			if (!ShowProfiler)
				return;
			float y = 10f;
			foreach (var pair in counters)
			{
				GUI.Label(new Rect(10f, y, 600f, 20f), pair.Key.ToString());
				y += 20f;
				foreach (var item in pair.Value)
				{
					GUI.Label(new Rect(20f, y, 600f, 20f), string.Format("{0}: {1:0.00} (max {2:0.00})", item.Key, item.Avr, item.Max));
					y += 20f;
				}
			}
			GUI.Label(new Rect(10f, y, 600f, 20f), "Flow fields: " + flowFieldCount);
			if (logEntry != null)
				GUI.Label(new Rect(10f, y + 20f, 800f, 200f), logEntry);
		}
	}
}
