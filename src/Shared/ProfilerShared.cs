using System;
using System.Collections.Generic;
using System.Diagnostics;
using Seltalia.Internal.Shared;

namespace Seltalia.Shared
{
    /// <summary>
    /// One counter per ProfilerType (Internal/Shared's DebugCounter family), started with Init and
    /// fed with Start/Stop pairs. Update closes a frame; once a second a counter with SendStats
    /// yields its averages and peaks, which SendInfos hands to SendInfoAction (the client's
    /// profiler display). BeginSample/EndSample forward to Unity's profiler when the client has
    /// hooked UnityBeginSample/UnityEndSample.
    /// </summary>
    public static class ProfilerShared
    {
        private static readonly DebugCounter[] counters = new DebugCounter[(int)ProfilerType.Count];
        private static readonly DebugCounter.CounterSendInfo[] pending = new DebugCounter.CounterSendInfo[(int)ProfilerType.Count];
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static event Action<string> UnityBeginSample;
        public static event Action UnityEndSample;
        public static event Action<int, ProfilerType, List<DebugCounter.CounterSendInfoItem>> SendInfoAction;

        public static void Init(ProfilerType type)
        {
            DeInit(type);
            string name = type.ToString();
            DebugCounter counter;
            switch (type)
            {
                case ProfilerType.ServerMainLoop: counter = new ServerMainLoopCounter(type); break;
                case ProfilerType.ServerGameLogic: counter = new GameLogicCounter(type); break;
                case ProfilerType.ServerTraffic:
                case ProfilerType.ClientTraffic: counter = new TrafficCounter(type, name); break;
                case ProfilerType.AsyncTime: counter = new AsyncTimeCounter(type, name); break;
                default: counter = new TimeCounter(type, name); break;
            }
            lock (counters)
                counters[(int)type] = counter;
        }

        public static void DeInit(ProfilerType type)
        {
            DebugCounter counter;
            lock (counters)
            {
                counter = counters[(int)type];
                counters[(int)type] = null;
                pending[(int)type] = null;
            }
            if (counter != null)
                counter.Dispose();
        }

        private static DebugCounter Get(ProfilerType type)
        {
            lock (counters)
                return counters[(int)type];
        }

        /// <summary>Starts timing the whole of the type's counter.</summary>
        public static void Start(ProfilerType type)
        {
            Start(type, null);
        }

        /// <summary>Starts timing key; without Init nothing is measured.</summary>
        public static void Start(ProfilerType type, string key)
        {
            var counter = Get(type) as TimeCounter;
            if (counter == null)
                return;
            // server and client threads may time the same type
            lock (counter)
                counter.Start(key);
        }

        public static void Stop(ProfilerType type)
        {
            Stop(type, null);
        }

        public static void Stop(ProfilerType type, string key)
        {
            var counter = Get(type) as TimeCounter;
            if (counter == null)
                return;
            lock (counter)
                counter.Stop(key);
        }

        /// <summary>Closes the counter's frame; a finished one-second sample is kept for SendInfos.</summary>
        public static void Update(ProfilerType type)
        {
            var counter = Get(type);
            if (counter == null)
                return;
            DebugCounter.CounterSendInfo info;
            lock (counter)
                info = counter.Update((int)(clock.ElapsedMilliseconds / 1000));
            if (info != null && counter.SendStats)
            {
                lock (counters)
                    pending[(int)type] = info;
            }
        }

        /// <summary>Hands the latest sample of every counter to SendInfoAction.</summary>
        public static void SendInfos()
        {
            var toSend = new List<DebugCounter.CounterSendInfo>();
            lock (counters)
            {
                for (int i = 0; i < pending.Length; i++)
                {
                    if (pending[i] != null)
                        toSend.Add(pending[i]);
                    pending[i] = null;
                }
            }
            var action = SendInfoAction;
            if (action == null)
                return;
            foreach (var info in toSend)
                action(info.SampleNr, info.Type, info.Infos);
        }

        public static void ManualPrintAll(ProfilerType type)
        {
            var counter = Get(type);
            if (counter != null)
                counter.PrintFrameAll();
        }

        public static void Reset(ProfilerType type)
        {
            var counter = Get(type);
            if (counter != null)
                counter.ResetFrame();
        }

        public static void BeginSample(string name)
        {
            var begin = UnityBeginSample;
            if (begin != null)
                begin(name);
        }

        public static void EndSample()
        {
            var end = UnityEndSample;
            if (end != null)
                end();
        }
    }
}
