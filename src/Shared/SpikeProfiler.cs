/*
 * Records nested timed sections and writes the whole tree to a log file when an outermost section
 * runs longer than a threshold. Start pushes an entry onto flat static buffers, storing its index
 * on a stack and its start as a negative tick count. Stop pops the entry and adds the current
 * ticks, so the entry then holds its duration. When the stack empties, DumpToFile writes the
 * entries if the root exceeded the threshold, and the buffer is reused for the next root. All
 * state is static and unlocked; a null timer makes Start and Stop return at once, and calls must
 * be balanced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Seltalia.Server;



namespace Seltalia.Shared {
    public class SpikeProfiler {
        /// <summary>
        /// Milliseconds per Stopwatch tick; with a frequency of 10,000,000 ticks per second this is
        /// 0.0001.
        /// </summary>
        static float tickToMs = 1000.0f / Stopwatch.Frequency;

        /// <summary>
        /// One timed section: tick holds the negative start time while the section is open and its
        /// duration once stopped, and depth is the nesting level at Start.
        /// </summary>
        struct ProfilerItem {
            public object context;
            public object key;
            public object param;
            public long tick;
            public short depth;
        }


        static ProfilerItem[] data;
        /// <summary>
        /// Indices into data of the sections still open, innermost last.
        /// </summary>
        static int[] stack;
        static char[] spaces;
        static short stackCount;
        static int dataCount;
        static int stackMax;
        /// <summary>
        /// GC counts at the end of the last root section, compared in DumpToFile to report
        /// collections since then.
        /// </summary>
        static int lastGc0;
        static int lastGc1;

        static Stopwatch timer;
        static FileStream fileStream;
        static StreamWriter outStream;

        static long dumpThresholdTicks;

        /// <summary>
        /// Given in seconds; DumpToFile hides entries shorter than this and sums them into one
        /// line.
        /// </summary>
        public static float HideThreshold;


        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void Init() {
        }


        /// <summary>
        /// Drops the buffers and the timer, after which Start and Stop return early, then flushes
        /// and closes the output; a failure while closing is logged rather than thrown.
        /// </summary>
        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void DeInit() {
            timer = null;
            data = null;
            stack = null;
            spaces = null;

            if (outStream != null) {
                try {
                    outStream.Flush();
                    outStream.Dispose();
                    outStream = null;
                } catch (Exception ex) {
                    Log.Error(ex);
                }
            }
        }


        /// <summary>
        /// Converts seconds to and from Stopwatch ticks; for example, 0.05 at 10,000,000 ticks per
        /// second stores 500,000.
        /// </summary>
        public static float DumpThreshold {
            set {
                dumpThresholdTicks = (long)(value * Stopwatch.Frequency);
            }
            get {
                return (float)dumpThresholdTicks / Stopwatch.Frequency;
            }
        }

        /// <summary>
        /// Doubles the stack while it is under the configured maximum; otherwise it only logs
        /// through Log.Fail. Start re-checks the timer after this call and stops there if it has
        /// been cleared.
        /// </summary>
        static void ResizeStack() {
            if (stackCount < Config.ProfilerMaxStackSize) {
                Array.Resize(ref stack, 2 * stackCount);
                if (outStream != null) {
                    outStream.WriteLine("(!) Increased stack size to: {0}", stack.Length);
                }
            } else {
                Log.Fail("Max stack size reached, disabling SpikeProflier. Stack/Data count: {0}; {1}", stackCount, dataCount);
            }
        }

        static void ResizeData() {
            if (dataCount < Config.ProfilerMaxDataSize) {
                Array.Resize(ref data, 2 * dataCount);
                if (outStream != null) {
                    outStream.WriteLine("(!) Increased data size to: {0}", data.Length);
                }
            } else {
                Log.Fail("Max data size reached, disabling SpikeProflier. Stack/Data count: {0}; {1}", stackCount, dataCount);
            }
        }


        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void Start(string name) {
        }


        static int totalStartCounter;
        static long totalStartTime;
        static long totalStopTime;

        /// <summary>
        /// The first check rejects counts out of range, such as those left by a Stop without a
        /// matching Start or by a resize that did not grow the buffer.
        /// </summary>
        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void Start(object context, object key, object param) {
            if (timer == null) {
                return;
            }

            if (stackCount < 0 || stackCount >= stack.Length || dataCount < 0 || dataCount >= data.Length) {
                Log.Fail("Unmatched SpikeProfiler Start/Stop calls, disabling SpikeProflier. Stack/Data count: {0}; {1}", stackCount, dataCount);
                return;
            }

            // Subtracting now and adding the ticks again at the end accumulates the time spent
            // inside Start itself, which is reported every tenth dump.
            totalStartTime -= timer.ElapsedTicks;
            ++totalStartCounter;

            stack[stackCount] = dataCount;
            data[dataCount].context = context;
            data[dataCount].key = key;
            data[dataCount].param = param;
            data[dataCount].tick = -timer.ElapsedTicks;
            data[dataCount].depth = stackCount;

            ++stackCount;
            ++dataCount;

            // The buffers grow as soon as they become full, so the next Start either finds a free
            // slot or fails the range check.
            if (stackCount == stack.Length) {
                ResizeStack();
                if (timer == null) {
                    return;
                }
            }

            if (dataCount == data.Length) {
                ResizeData();
                if (timer == null) {
                    return;
                }
            }

            totalStartTime += timer.ElapsedTicks;
        }


        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void Stop() {

            if (timer == null) {
                return;
            }


            totalStopTime -= timer.ElapsedTicks;

            --stackCount;



            if (stackCount < 0) {
                Log.Fail("Unmatched SpikeProfiler Start/Stop calls, disabling SpikeProflier. Stack/Data count: {0}; {1}", stackCount, dataCount);
                return;
            }

            // ProfilerItem is a struct, so the copy must be written back or the duration would be
            // lost.
            var itemIndex = stack[stackCount];
            var item = data[itemIndex];
            item.tick += timer.ElapsedTicks;
            data[itemIndex] = item;

            totalStopTime += timer.ElapsedTicks;

            // At depth 0 the root is stored in data[0], since dataCount is reset after each root;
            // its duration decides whether to dump.
            if (stackCount == 0) {
                if (data[0].tick > dumpThresholdTicks) {
                    DumpToFile();
                }

                dataCount = 0;
                lastGc0 = GC.CollectionCount(0);
                lastGc1 = GC.CollectionCount(1);
            }

        }

        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void StopStart(object context, object key, object param) {

        }

        /// <summary>
        /// Clears both counters without touching the stored entries.
        /// </summary>
        [System.Diagnostics.Conditional("SPIKE_PROFILER")]
        public static void Reset() {
            stackCount = 0;
            dataCount = 0;
        }


        static int totalDumpCounter;
        static long totalDumpTime;

        /// <summary>
        /// Writes one line per entry, indented two spaces per depth level, then a GC note and,
        /// every tenth call, the average overhead of dumping, Start and Stop in microseconds.
        /// </summary>
        static void DumpToFile() {
            if (outStream == null) {
                return;
            }

            totalDumpTime -= timer.ElapsedTicks;

            float hiddenSum = 0;
            int hiddenCount = 0;
            for (var i = 0; i < dataCount; ++i) {
                var ms = data[i].tick * tickToMs;
                // HideThreshold is in seconds, so it is scaled to ms here; with a value of 0.001,
                // an entry of 0.4 ms goes into the hidden sum.
                if (ms < HideThreshold * 1000) {
                    hiddenSum += ms;
                    ++hiddenCount;
                    continue;
                }
                outStream.Write("[{0,9:###,##0.00} ms] ", data[i].tick * tickToMs);

                var spaceCount = 2 * data[i].depth;
                // Entries deeper than the spaces buffer can indent are capped at its full length.
                if (spaceCount >= spaces.Length) {
                    outStream.Write(spaces);
                } else {
                    outStream.Write(spaces, 0, spaceCount);
                }

                string contextStr = LogServer.GetContextStringOfObject(data[i].context);
                outStream.WriteLine("{0}.{1} {2}", data[i].key, data[i].param, contextStr);
            }
            if (hiddenCount > 0) {
                outStream.WriteLine("[{0,9:###,##0.00} ms] total in {1} hidden lines (each line was below {2} ms)", hiddenSum, hiddenCount, HideThreshold * 1000);
            }


            var gc = GC.CollectionCount(0);
            var gc1 = GC.CollectionCount(1);
            if (gc - lastGc0 > 0 || gc1 - lastGc1 > 0) {
                outStream.WriteLine("*** GC collection occured: {0}; {1} times since last frame ({2}; {3} total)", gc - lastGc0, gc1 - lastGc1, gc, gc1);
            }
            outStream.WriteLine();

            totalDumpTime += timer.ElapsedTicks;
            if (++totalDumpCounter % 10 == 0) {
                // Ticks times tickToMs gives ms, and times 1000 gives µs; for example, 20,000
                // ticks over 10 dumps at 0.0001 ms per tick is 200 µs each.
                outStream.WriteLine("DumpToFile:    {0,7:##0.000} µs ({1} ms in {2} calls)", 1000 * tickToMs * totalDumpTime / totalDumpCounter, totalDumpTime * tickToMs, totalDumpCounter);
                outStream.WriteLine("StartOverhead: {0,7:##0.000} µs ({1} ms in {2} calls)", 1000 * tickToMs * totalStartTime / totalStartCounter, totalStartTime * tickToMs, totalStartCounter);
                outStream.WriteLine("StopOverhead:  {0,7:##0.000} µs ({1} ms in {2} calls)", 1000 * tickToMs * totalStopTime / totalStartCounter, totalStopTime * tickToMs, totalStartCounter);
                outStream.WriteLine();
            }

            outStream.Flush();
        }

        /// <summary>
        /// Logs every entry through Log.Debug with its duration, then the time spent logging.
        /// </summary>
        private static void DumpToDebugDefalut() {
            var overhead = -timer.ElapsedTicks;

            for (var i = 0; i < dataCount; ++i) {
                Log.Debug("[{0,9:###,##0.00} ms] {1} {2}", data[i].tick * tickToMs, data[i].key, data[i].param);
            }

            overhead += timer.ElapsedTicks;
            Log.Debug("  [{0,9:###,##0.00} ms] DumpData, max data/stack: {1}; {2}", overhead * tickToMs, dataCount, stackMax);
        }
    }
}
