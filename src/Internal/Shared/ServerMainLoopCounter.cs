/*
 * Profiling counters that accumulate timed or counted values per named key, roll them into
 * per-sample averages and maxima, and package them for sending to clients. TimeCounter measures
 * Stopwatch tick spans between Start and Stop and passes them to DebugCounter.AddCounter, which
 * keeps a CounterItem per key plus a sum entry for a null key. Callers call Update once per frame
 * with a sample number; when that number changes, averages are computed, a CounterSendInfo is
 * built and the average and maximum tallies reset. Optional CSV writers put the same values into
 * files under a counter directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Seltalia.Shared;

namespace Seltalia.Internal.Shared
{
    public class ServerMainLoopCounter : TimeCounter
    {
        #region Init
        /// <summary>
        /// With Threshold 0, any key whose scaled average or maximum is positive goes into sent
        /// stats; the three keys are registered up front so they hold their place in key order
        /// before any timing.
        /// </summary>
        public ServerMainLoopCounter(ProfilerType type) : base(type, "server.mainloop")
        {
            SendStats = true;
            Threshold = 0;
            
            RegisterKey("Game Logic");
            RegisterKey("Physics");
            RegisterKey("Network");
        }
        #endregion
    }

    public class GameLogicCounter : TimeCounter
    {
        #region Init
        public GameLogicCounter(ProfilerType type) : base(type, "server.gamelogic")
        {
            SendStats = true;
            // Keys whose scaled average and maximum both stay at or below 0.5 are left out of the
            // sent stats.
            Threshold = 0.5f;
        }
        #endregion
    }

    public class TrafficCounter : DebugCounter 
    {
        #region Init
        /// <summary>
        /// Passing false for perFrameAvr makes averages divide by elapsed whole seconds instead of
        /// by frames.
        /// </summary>
        public TrafficCounter(ProfilerType type, string name) : base(type, name, false)
        {
        }
        #endregion
    }

    public class TimeCounter : DebugCounter
    {
        /// <summary>
        /// Start tick for the null-key measurement, so only one such measurement can be open at a
        /// time.
        /// </summary>
        private long sumTimer;

        private Stopwatch profileTimer = new Stopwatch();
        /// <summary>
        /// Start tick per key; each Start overwrites it, so nested starts on the same key keep only
        /// the latest.
        /// </summary>
        private Dictionary<string, long> allTimers = new Dictionary<string, long>();

        #region Init

        public TimeCounter(ProfilerType type, string name) : base(type, name, true)
        {
            profileTimer.Start();
            // Replaces the base divisor with ticks per millisecond, so reported values are
            // milliseconds; with a 10,000,000 Hz Stopwatch the divisor is 10,000.
            ScaleDivisor = Stopwatch.Frequency/1000.0f;
        }

        #endregion

        #region Functions

        public virtual void Start(string key)
        {
            // A null key times the sum entry; a named key is registered first so it has a
            // CounterItem and a column.
            if (key == null)
                sumTimer = profileTimer.ElapsedTicks;
            else
            {
                RegisterKey(key);
                allTimers[key] = profileTimer.ElapsedTicks;
            }
        }

        public virtual void Stop(string key)
        {
            long time = profileTimer.ElapsedTicks;

            long startTime = 0;
            // A named key with no prior Start throws KeyNotFoundException. Example: a start at
            // tick 1,000 and a stop at 21,000 adds 20,000 ticks, reported as 2 ms at 10,000 ticks
            // per ms.
            if (key == null || !allTimers.TryGetValue(key, out startTime))
            {
                startTime = sumTimer;
                
                if(key != null)
                    throw new KeyNotFoundException("Timer stop for unknown key: " + key);
            }

            AddCounter(key, (time - startTime));
        }

        #endregion
    }

    public class DebugCounter : IDisposable
    {
        #region Packages/Members

        /// <summary>
        /// Frame fields are cleared on every Update, while the Avr fields and Max are cleared only
        /// when the sample number changes.
        /// </summary>
        public class CounterItem
        {
            public uint FrameCount = 0;
            public long FrameValue = 0;

            public uint AvrCount = 0;
            public long AvrValue = 0;
            public long Max = 0;

            #region Functions

            public void AddCounter(long value)
            {
                ++FrameCount;
                ++AvrCount;

                FrameValue += value;
                AvrValue += value;

                if (value > Max)
                    Max = value;
            }

            #endregion
        }

        public struct CounterSendInfoItem
        {
            #region Init

            public CounterSendInfoItem(string key, float avr, float max)
            {
                Key = key;
                Avr = avr;
                Max = max;
            }

            #endregion

            #region Members

            public string Key;
            public float Avr;
            public float Max;

            #endregion
        }

        public class CounterSendInfo
        {
            #region Init

            public CounterSendInfo(int sampleNr, ProfilerType type)
            {
                SampleNr = sampleNr;
                Type = type;
            }

            #endregion

            #region Members

            public int SampleNr;
            public ProfilerType Type;
            public List<CounterSendInfoItem> Infos = new List<CounterSendInfoItem>();

            #endregion
        }

        /// <summary>
        /// Profiler category copied into each CounterSendInfo.
        /// </summary>
        ProfilerType type;

        // settings
        public bool WriteFrame = false;
        public bool WriteAvr = false;
        public bool WriteMax = false;
        public bool SendStats = false;

        // file settings
        private System.IO.FileStream frameFileStream;
        private System.IO.StreamWriter frameOutStream;

        private System.IO.FileStream avrFileStream;
        private System.IO.StreamWriter avrOutStream;

        private System.IO.FileStream maxFileStream;
        private System.IO.StreamWriter maxOutStream;

        // store counter
        long avrFrameCounter = 0;
        /// <summary>
        /// Tally for values added with a null key; it is reported first in sent stats and is never
        /// stored in allCounters.
        /// </summary>
        CounterItem sumCounter = new CounterItem();
        Dictionary<string, CounterItem> allCounters = new Dictionary<string, CounterItem>();
        /// <summary>
        /// Registration order of keys, which fixes CSV column order and the order of entries in
        /// sent stats and PrintFrameAll.
        /// </summary>
        List<string> counterKeys = new List<string>();

        /// <summary>
        /// Sample number at the last rollover; Update compares the caller's number with it.
        /// </summary>
        int currentSampleNr = 0;

        Stopwatch avrTimer = new Stopwatch();
        long SampleTimeMS = 250;
        public float ScaleDivisor = 1;
        /// <summary>
        /// Compared against scaled values in SendStatsToClients.
        /// </summary>
        public float Threshold = 0.1f;

        #endregion

        #region Init

        public DebugCounter(ProfilerType type, string name, bool perFrameAvr, float scaleDivisor = 1)
        {

            this.type = type;
            Name = name;
            PerFrameAvr = perFrameAvr;
            ScaleDivisor = scaleDivisor;

            // Started here so the first per-second average measures from construction.
            avrTimer.Start();

            if (WriteFrame || WriteAvr || WriteMax)
            {
                if (!System.IO.Directory.Exists("counter"))
                {
                    LoggingBase<int>.Fail("write counter to hard drive not supported atm...");
                }
            }

            if (WriteFrame)
            {
                frameFileStream = System.IO.File.Open("counter/" + name + ".frame.csv", System.IO.FileMode.Create);
                frameOutStream = new System.IO.StreamWriter(frameFileStream);
            }

            if (WriteAvr)
            {
                avrFileStream = System.IO.File.Open("counter/" + name + ".avr.csv", System.IO.FileMode.Create);
                avrOutStream = new System.IO.StreamWriter(avrFileStream);
            }

            if (WriteMax)
            {
                maxFileStream = System.IO.File.Open("counter/" + name + ".max.csv", System.IO.FileMode.Create);
                maxOutStream = new System.IO.StreamWriter(avrFileStream);
            }
        }

        #endregion

        #region Porps

        public string Name { get; private set; }

        public bool PerFrameAvr { get; private set; }

        #endregion

        #region IDisposable

        /// <summary>
        /// Flushes each writer before closing its FileStream; streams that were never opened are
        /// null and skipped.
        /// </summary>
        public void Dispose()
        {
            if (frameFileStream != null)
            {
                frameOutStream.Flush();
                frameFileStream.Close();
            }

            if (avrFileStream != null)
            {
                avrOutStream.Flush();
                avrFileStream.Close();
            }

            if (maxFileStream != null)
            {
                maxOutStream.Flush();
                maxFileStream.Close();
            }
        }

        #endregion

        #region "Functions"

        public void RegisterKey(string key)
        {
            if (key != null)
                GetCounterItem(key);
        }

        /// <summary>
        /// Creates the item on first use and appends the key to counterKeys, then rewrites the CSV
        /// header so it lists the new column.
        /// </summary>
        private CounterItem GetCounterItem(string key)
        {
            CounterItem item;
            if (!allCounters.TryGetValue(key, out item))
            {
                item = new CounterItem();
                allCounters.Add(key, item);
                counterKeys.Add(key);

                WriteHeader();
            }

            return item;
        }

        /// <summary>
        /// A null key goes to sumCounter; any other key is created on demand, so adding a value
        /// also registers its key.
        /// </summary>
        public virtual void AddCounter(string key, long value)
        {
            if (key == null)
                sumCounter.AddCounter(value);
            else
            {
                CounterItem item = GetCounterItem(key);
                item.AddCounter(value);
            }
        }

        protected void CalculateAvr()
        {
            // avrTimer is restarted when an interval closes, so the seconds form divides by the
            // time since the last sample.
            long div = PerFrameAvr ? avrFrameCounter : (avrTimer.ElapsedMilliseconds / 1000);
            if (div == 0) 
                div = 1;

            // Integer division truncates, so an AvrCount of 5 over 3 frames becomes 1; Max is left
            // undivided.
            sumCounter.AvrCount = (uint)(sumCounter.AvrCount / div);
            sumCounter.AvrValue /= div;

            foreach (CounterItem item in allCounters.Values)
            {
                item.AvrCount = (uint)(item.AvrCount / div);
                item.AvrValue /= div;
            }
        }

        /// <summary>
        /// Only named items are cleared; sumCounter's Frame fields are not reset here.
        /// </summary>
        private void ResetFrameCounters()
        {
            foreach (CounterItem item in allCounters.Values)
            {
                item.FrameCount = 0;
                item.FrameValue = 0;
            }
        }

        /// <summary>
        /// Runs right after stats are built, so Max covers one sample interval.
        /// </summary>
        private void ResetAvrCounters()
        {
            sumCounter.AvrCount = 0;
            sumCounter.AvrValue = 0;
            sumCounter.Max = 0;

            foreach (CounterItem item in allCounters.Values)
            {
                item.AvrCount = 0;
                item.AvrValue = 0;
                item.Max = 0;
            }
        }

        /// <summary>
        /// Each non-null key adds two columns, "&lt;key&gt; #" for the count and "&lt;key&gt; V"
        /// for the value.
        /// </summary>
        private void WriteHeader(System.IO.StreamWriter outStream)
        {
            if (outStream == null)
                return;

            outStream.Write("prefix,frame #");

            foreach (string key in counterKeys)
            {
                if (key == null)
                    continue;
                
                outStream.Write(",");
                outStream.Write(key);
                outStream.Write(" #,");
                outStream.Write(key);
                outStream.Write(" V");
            }

            outStream.WriteLine();
        }

        private void WriteHeader()
        {
            WriteHeader(frameOutStream);
            WriteHeader(avrOutStream);
        }

        /// <summary>
        /// A row is the name and sample number, then the count and scaled value for the sum and for
        /// each key in counterKeys order.
        /// </summary>
        private void WriteFrameCounters()
        {
            if (!WriteFrame || frameOutStream == null)
                return;

            frameOutStream.Write(Name);
            frameOutStream.Write(",");
            frameOutStream.Write(currentSampleNr);
            frameOutStream.Write(",");
            frameOutStream.Write(sumCounter.FrameCount);
            frameOutStream.Write(",");
            frameOutStream.Write(sumCounter.FrameValue / ScaleDivisor);

            foreach (string key in counterKeys)
            {
                if (key == null)
                    continue;
                
                CounterItem item = allCounters[key];
                frameOutStream.Write(",");
                frameOutStream.Write(item.FrameCount);
                frameOutStream.Write(",");
                frameOutStream.Write(item.FrameValue / ScaleDivisor);
            }

            frameOutStream.WriteLine();
        }

        private void WriteAvrCounters()
        {
            if (!WriteAvr || avrOutStream == null)
                return;

            avrOutStream.Write(Name);
            avrOutStream.Write(",");
            avrOutStream.Write(currentSampleNr);
            frameOutStream.Write(",");
            frameOutStream.Write(sumCounter.AvrCount);
            frameOutStream.Write(",");
            frameOutStream.Write(sumCounter.AvrValue / ScaleDivisor);

            foreach (string key in counterKeys)
            {
                if (key == null)
                    continue;
                
                CounterItem item = allCounters[key];
                avrOutStream.Write(",");
                avrOutStream.Write(item.AvrCount);
                avrOutStream.Write(",");
                avrOutStream.Write(item.AvrValue / ScaleDivisor);
            }

            avrOutStream.WriteLine();
            avrOutStream.Flush();
        }

        private void WriteMaxCounters()
        {
            if (!WriteMax || maxOutStream == null)
                return;

            maxOutStream.Write(Name);
            maxOutStream.Write(",");
            maxOutStream.Write(currentSampleNr);
            frameOutStream.Write(",");
            frameOutStream.Write(sumCounter.Max / ScaleDivisor);

            foreach (string key in counterKeys)
            {
                if (key == null)
                    continue;
                
                CounterItem item = allCounters[key];
                maxOutStream.Write(",");
                maxOutStream.Write(item.Max / ScaleDivisor);
            }

            maxOutStream.WriteLine();
            maxOutStream.Flush();
        }

        /// <summary>
        /// The first entry always carries the sum with a null Key, whatever the Threshold; named
        /// keys follow only when either scaled value exceeds Threshold.
        /// </summary>
        private CounterSendInfo SendStatsToClients()
        {
            CounterSendInfo cSendInfo = new CounterSendInfo(currentSampleNr, type);
            float avr = sumCounter.AvrValue / ScaleDivisor;
            float max = sumCounter.Max / ScaleDivisor;
            cSendInfo.Infos.Add(new CounterSendInfoItem(null, avr, max));

            foreach (string key in counterKeys)
            {
                if (key == null)
                    continue;
                
                CounterItem item = allCounters[key];
                avr = item.AvrValue / ScaleDivisor;
                max = item.Max / ScaleDivisor;

                if (max > this.Threshold || avr > this.Threshold)
                {
                    cSendInfo.Infos.Add(new CounterSendInfoItem(key, avr, max));
                }
            }

            return cSendInfo;
        }

        /// <summary>
        /// Counts a frame, then writes and clears frame tallies; returns null unless this call
        /// closes an interval. skipUnity leaves out the ProfilerShared sample markers.
        /// </summary>
        public virtual CounterSendInfo Update(int currentSampleNr, bool skipUnity = false)
        {
            if (!skipUnity)
            {
                ProfilerShared.BeginSample("DebugCounter.Update");
            }
            ++avrFrameCounter;

            WriteFrameCounters();
            ResetFrameCounters();

            CounterSendInfo cSendInfo = null;
            // Any change counts, not only an increase; since the stored number starts at 0, the
            // first interval closes on the first call with a nonzero number.
            if (this.currentSampleNr != currentSampleNr)
            {
                CalculateAvr();

                cSendInfo = SendStatsToClients();

                WriteAvrCounters();
                ResetAvrCounters();
                avrFrameCounter = 0;
                avrTimer.Reset();
                avrTimer.Start();

                this.currentSampleNr = currentSampleNr;
            }

            if (!skipUnity)
            {
                ProfilerShared.EndSample();
            }
            
            return cSendInfo;
        }

        public void ResetFrame()
        {
            ResetFrameCounters();
        }

        /// <summary>
        /// Sorts by FrameValue descending: the larger value returns -1 and so comes first.
        /// </summary>
        private int sortFunc(Pair<string, CounterItem> a, Pair<string, CounterItem> b)
        {
            if (a.Second.FrameValue == b.Second.FrameValue)
                return 0;

            return a.Second.FrameValue <= b.Second.FrameValue ? 1 : -1;
        }

        public void PrintFrameAll()
        {
            foreach (string key in counterKeys)
            {
                CounterItem value = allCounters[key];
                // The ms label holds only when ScaleDivisor converts to milliseconds, as
                // TimeCounter's does.
                LoggingBase<int>.Debug("{0,9:###,##0.0} ms; {1,4} calls: {2}", value.FrameValue / ScaleDivisor, value.FrameCount, key);
            }
        }

        public void PrintFrameSorted(int count)
        {
            List<Pair<string, CounterItem>> sortedList = new List<Pair<string, CounterItem>>();

            foreach (KeyValuePair<string, CounterItem> pair in allCounters)
            {
                sortedList.Add(pair.Key, pair.Value);
            }
            sortedList.Sort(sortFunc);

            foreach (Pair<string, CounterItem> pair in sortedList)
            {
                // Decrementing before the check prints at most count entries; a count of 0 or less
                // prints none.
                if (--count < 0)
                    break;

                LoggingBase<int>.Debug("{0,9:###,##0.0} ms; {1,4} calls: {2}", pair.Second.FrameValue / ScaleDivisor, pair.Second.FrameCount, pair.First);
            }
        }
        #endregion
    }
}
