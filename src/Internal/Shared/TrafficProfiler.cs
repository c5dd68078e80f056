/*
 * Measures network traffic per named key for three traffic kinds and appends a summary to a CSV
 * file roughly every five seconds. The static entry points look up the per-kind instance created
 * by Init and forward to it. AddTraffic accumulates bytes and call counts into items keyed by
 * string. Update is called once per frame and checks a five-second timer; when it fires,
 * WriteStuff ranks the changed items into a top-five list and writes rates per second and per
 * frame, then ResetStuff zeroes those items for the next window. The public calls are compiled in
 * only where TRAFFIC_PROFILER is defined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;


namespace Seltalia.Internal.Shared {
    public class TrafficProfiler : System.IDisposable {
        /// <summary>
        /// One slot per traffic kind, indexed by the enum value; LastDoNotUse only sizes the array.
        /// </summary>
        static TrafficProfiler[] instances = new TrafficProfiler[(int)TrafficType.LastDoNotUse];
        /// <summary>
        /// Measures the current averaging window and is restarted after each write.
        /// </summary>
        Stopwatch avrTimer = new Stopwatch();

        StreamWriter outStream;

        internal class TrafficItem {
            internal long bytes;
            internal long count;
            internal string key;
        }

        /// <summary>
        /// Items stay here across windows, so each key is created once; only their counters are
        /// zeroed.
        /// </summary>
        Dictionary<string, TrafficItem> allItems = new Dictionary<string, TrafficItem>();
        /// <summary>
        /// Items touched in the current window; only these are ranked, written and reset.
        /// </summary>
        HashSet<TrafficItem> changedItems = new HashSet<TrafficItem>();

        /// <summary>
        /// The five items with the most bytes in the window, largest first, with empty slots left
        /// null.
        /// </summary>
        TrafficItem[] sorted = new TrafficItem[5];
        /// <summary>
        /// First frame of the current window; it is 0 until the first write.
        /// </summary>
        int startFrameNr;


        public enum TrafficType {
            ServerToClientRpc = 0,
            ClientToServerRpc = 1,
            Synch = 2,
            LastDoNotUse
        }

        /// <summary>
        /// Because of Conditional, calls to this method are removed from callers compiled without
        /// TRAFFIC_PROFILER. A repeated Init for the same kind keeps the existing instance.
        /// </summary>
        [System.Diagnostics.Conditional("TRAFFIC_PROFILER")]
        public static void Init(TrafficType type) {
            int index = (int)type;
            if (instances.Length < index) {
                return;
            }

            if (instances[index] != null) {
                return;
            }

            instances[index] = new TrafficProfiler(type);
        }

        [System.Diagnostics.Conditional("TRAFFIC_PROFILER")]
        public static void DeInit(TrafficType type) {
            int index = (int)type;
            if (instances.Length < index) {
                return;
            }

            if (instances[index] == null) {
                return;
            }

            instances[index].Dispose();
            instances[index] = null;
        }

        /// <summary>
        /// Opens the kind's file in append mode with ReadWrite sharing, so output from earlier runs
        /// is kept and the file can be read while profiling; the window timer starts here.
        /// </summary>
        TrafficProfiler(TrafficType type) {
            string fileName = string.Empty;

            if (type == TrafficType.ServerToClientRpc) {
                fileName = "D:\\serverToClient.traffic.csv";
            } else if (type == TrafficType.ClientToServerRpc) {
                fileName = "D:\\clientToServer.traffic.csv";
            } else if (type == TrafficType.Synch) {
                fileName = "D:\\synch.traffic.csv";
            }

            outStream = new StreamWriter(File.Open(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            avrTimer.Start();
        }


        public void Dispose() {
            if (outStream != null) {
                outStream.Flush();
                outStream.Dispose();
            }
        }

        TrafficItem GetItem(string key) {
            TrafficItem item;
            if (!allItems.TryGetValue(key, out item)) {
                item = new TrafficItem();
                item.key = key;
                allItems.Add(key, item);
            }

            return item;
        }

        [System.Diagnostics.Conditional("TRAFFIC_PROFILER")]
        public static void AddTraffic(TrafficType type, string key, long bytes) {
            int index = (int)type;
            if (instances.Length < index) {
                return;
            }

            if (instances[index] == null) {
                return;
            }

            instances[index].AddTraffic(key, bytes);
        }

        [System.Diagnostics.Conditional("TRAFFIC_PROFILER")]
        public static void Update(TrafficType type, int currentFrameNr) {
            int index = (int)type;
            if (instances.Length < index) {
                return;
            }
            if (instances[index] == null) {
                return;
            }

            instances[index].Update(currentFrameNr);
        }

        void AddTraffic(string key, long bytes) {
            var item = GetItem(key);
            item.bytes += bytes;
            ++item.count;
            changedItems.Add(item);
        }

        void Update(int currentFrameNr) {
            // Example: if the timer shows 5012 ms at frame 300 with startFrameNr 1, frames 1 to
            // 300 are written, the counters are cleared and the next window starts at frame 301.
            if (avrTimer.ElapsedMilliseconds > 5000) {
                WriteStuff(currentFrameNr);
                ResetStuff();
                avrTimer.Reset();
                avrTimer.Start();
                startFrameNr = currentFrameNr + 1;
            }
        }

        private void ResetStuff() {
            foreach (var item in changedItems) {
                item.bytes = 0;
                item.count = 0;
            }

            changedItems.Clear();
            for (int i = 0; i < sorted.Length; ++i) {
                sorted[i] = null;
            }
        }

        /// <summary>
        /// Inserts into the descending top-five list: at the first slot whose item has fewer bytes,
        /// later entries shift right by one and the last one drops off. Example: [900, 500, 300,
        /// null, null] plus 600 gives [900, 600, 500, 300, null]. An item equal to an entry lands
        /// after it, and one smaller than all five entries of a full list is dropped.
        /// </summary>
        void TryAddSorted(TrafficItem item) {
            for (int i = 0; i < sorted.Length; ++i) {
                if (sorted[i] == null) {
                    sorted[i] = item;
                    break;
                }

                if (item.bytes > sorted[i].bytes) {

                    for (int j = sorted.Length - 1; j > i; --j) {
                        sorted[j] = sorted[j - 1];
                    }
                    sorted[i] = item;

                    break;
                }
            }
        }

        void WriteStuff(int currentFrameNr) {
            if (outStream == null) {
                return;
            }

            foreach (var item in changedItems) {
                if (item.count == 0) {
                    continue;
                }

                TryAddSorted(item);
            }


            // Window length in seconds and frame count as floats, used to turn byte totals into
            // rates.
            float time = avrTimer.ElapsedMilliseconds / 1000.0f;
            float frames = (currentFrameNr - startFrameNr);

            outStream.WriteLine("Frame #{0} to #{1} (avr of {2,3} frames in {3,3:0.0} seconds)",
                startFrameNr, currentFrameNr, frames, time);

            for (int i = 0; i < sorted.Length; ++i) {
                if (sorted[i] == null)
                    continue;

                // Bytes per second and bytes per frame are divided by 1024 to give kb; for
                // example, 51200 bytes in 5 s over 250 frames gives 10 kb/s and 0.2 kb per frame.
                outStream.WriteLine("  {0,7:##0.000} kb/s; per frame: {1,6:#0.000} kb in {2,6:###0.0} calls: {3}",
                    (sorted[i].bytes / time) / 1024.0f,
                    (sorted[i].bytes / frames) / 1024.0f,
                    sorted[i].count / frames,
                    sorted[i].key);
            }

            outStream.Flush();
        }
    }
}
