/*
 * Queues log entries in a fixed ring of 1000 slots and drains them on a dedicated background
 * thread that passes each entry to a LogWriter. A caller fills the slot at nextWrite and then
 * advances nextWrite. The worker formats whatever is still missing in the slot at nextRead, writes
 * and resets it, then advances nextRead. Memory barriers keep slot contents ordered against the
 * counter updates. Subclasses supply the frame number, the pause hook and optionally the context
 * text. Dispose lets the worker drain the queue, waiting up to five seconds, then closes the
 * writer.
 */
using System;
using System.Threading;
using System.Text;
using System.Diagnostics;

namespace Seltalia.Shared {
	public abstract class LogBuffer : IDisposable, ILogging {
        /// <summary>
        /// Counted in 1 ms sleeps rather than measured time: a caller facing a full ring sleeps at
        /// most 1000 times, then drops its entry.
        /// </summary>
        private const int MaxBlockTimeInMs = 1000;

        private const int RingBufferSize = 1000;
        /// <summary>
        /// When true, context and message strings are built on the calling thread instead of lazily
        /// on the worker.
        /// </summary>
        protected readonly bool synchMessageFormat;

        private LogWriter writer;
        private Thread thread;

        public abstract int GetFrameCount();
        public abstract void PauseServer(string messageHeader, string message, string stacktrace);

        private volatile bool doUpdate;
        private volatile LogEntry[] allEntries;
        /// <summary>
        /// Both counters only grow; slot = counter % RingBufferSize, the ring is empty when they
        /// are equal, and the pending count is their difference.
        /// </summary>
        private long nextWrite;
        private long nextRead;

        public LogBuffer(string prefix, bool synchMessageFormat = false, bool deleteOld = false) {
            this.allEntries = new LogEntry[RingBufferSize];

            // The first buffer created fixes the shared folder name from the local time; later
            // buffers reuse it so all logs of a run share one folder.
            if (Utils.LogTimeFolder == null) {
                Utils.LogTimeFolder = String.Format("{0:yyyy.MM.dd-HH}h{0:mm}m{0:ss}s", DateTime.Now);
            }
            this.synchMessageFormat = synchMessageFormat;
            this.writer = new LogWriter(Utils.LogTimeFolder, prefix, deleteOld);

            // Queued before the worker starts, so it waits in the ring. GetFrameCount is virtual
            // and runs here from the base constructor, before any subclass constructor body.
            LogInfo(false, LogModuleEn.Engine, null, Utils.GetEnvironmentInformation(), null);

            this.doUpdate = true;
            this.thread = new Thread(this.ThreadRun);
            this.thread.Start();
        }

        public bool AlsoWriteToConsole {
            get { return this.writer != null && this.writer.AlsoWriteToConsole; }
            set {
                if (this.writer != null) {
                    this.writer.AlsoWriteToConsole = value;
                }
            }
        }

        public virtual void Dispose() {
            // Clearing doUpdate does not stop the worker at once; ThreadRun keeps going until the
            // ring is empty.
            this.doUpdate = false;
            if (this.thread != null) {
                this.thread.Join(5000);
                this.thread = null;
            }
            if (this.writer != null) {
                this.writer.Dispose();
                this.writer = null;
            }
        }

        private void ThreadRun() {
            // Any exception from writing drops that one entry through SkipCurrentEntry, so one bad
            // entry cannot stall the loop forever.
            while (this.doUpdate || !this.IsEmpty()) { // this.IsEmpty = make sure all entries are written to disk
                try {
                    this.WriteNextEntryToFile();
//logging is not always up and working so we have to ignore logging problems silently
                } catch {
                    this.SkipCurrentEntry();
                }
            }
        }

        private void SkipCurrentEntry() {
            if (this.IsEmpty()) {
                return;
            }
            // Only the worker thread advances nextRead, so the slot read here is still the failing
            // one.
            long slot = Interlocked.Read(ref this.nextRead) % RingBufferSize;
            allEntries[slot].Reset();
            Thread.MemoryBarrier();
            Interlocked.Increment(ref this.nextRead);
        }

        private bool IsFull() {
            long count = Interlocked.Read(ref this.nextWrite) - Interlocked.Read(ref this.nextRead);
            // Full at 999 pending entries, keeping one slot free. For example, with nextRead 5 and
            // nextWrite 1004 the ring is full, and slot 4 is the free one a caller may already be
            // filling.
            return count >= (RingBufferSize - 1);
        }

        private bool IsEmpty() {
            return Interlocked.Read(ref this.nextWrite) == Interlocked.Read(ref this.nextRead);
        }

        protected virtual void CreateContextString(ref LogEntry entry) {
            // Runs either on the caller or on the worker, so ContextObject.ToString must cope with
            // either thread.
            entry.ContextString = entry.ContextObject == null ? "<null>" : entry.ContextObject.ToString();
        }
        private void CreateMessageString(ref LogEntry entry) {
            entry.MessageString = "null";
            if (entry.Message != null) {
                // string.Format runs only when Args is non-null, so a message with braces but no
                // args is kept literally; a null Message becomes the text "null".
                entry.MessageString = entry.Args != null ? string.Format(entry.Message, entry.Args) : entry.Message;
            }
        }

        private void CreateStackString(ref LogEntry entry) {
            StringBuilder sb = new StringBuilder();
            if (entry.StackTrace != null) {
                for (int i = 0; i < entry.StackTrace.FrameCount; ++i) {
                    StackFrame stackFrame = entry.StackTrace.GetFrame(i);
                    // Each frame becomes a tab, Type.Method() in file:line, then a newline. File
                    // and line come from the trace captured with file info.
                    sb.AppendFormat("\t{0}.{1}() in {2}:{3}\n", stackFrame.GetMethod().DeclaringType.Name, stackFrame.GetMethod().Name, stackFrame.GetFileName(), stackFrame.GetFileLineNumber());
                }
            }
            entry.StackString = sb.ToString();
        }

        protected void AddLogInternal(bool doStackTrace, LogLevelEn logLevel, LogModuleEn module, object context, string message, object[] args = null) {
            // The slot is filled before the full check, because while the ring is full the slot at
            // nextWrite is the one free slot.
            long slot = Interlocked.Read(ref this.nextWrite) % RingBufferSize;
            Thread.MemoryBarrier();
            this.allEntries[slot].LogLevel = logLevel;
            this.allEntries[slot].Module = module;
            this.allEntries[slot].ContextObject = context;
            this.allEntries[slot].Message = message;
            this.allEntries[slot].Args = args;
            // The trace must be captured here on the calling thread; the worker's own stack would
            // be meaningless. It is turned into text later.
            this.allEntries[slot].StackTrace = !doStackTrace ? null : new StackTrace(true);
            this.allEntries[slot].FrameCount = GetFrameCount();
            this.allEntries[slot].TimeUTC = DateTime.UtcNow;

            bool pauseServer = !string.IsNullOrEmpty(Config.PauseServerOnLoggingSubstring);


            // streams needs to get the messages as soon as possible to find the message causing the crash
            // so format the string here if stream sync messages is active 
            // this.AlsoWriteToConsole is needed to log errors to console in projects who stream to another server
            // Debug.Log* is for Unity when Unitys console is shown
            if (this.synchMessageFormat || pauseServer || logLevel == LogLevelEn.Error || logLevel == LogLevelEn.Warn) {
                // Errors, warnings, synchronous buffers and pause checks get their text built now;
                // the worker then sees a non-null ContextString and skips formatting.
                CreateContextString(ref this.allEntries[slot]);
                CreateMessageString(ref allEntries[slot]);
                // Pauses when the message contains the configured substring, ignoring case, except
                // for messages starting with "Config loaded".
                if (pauseServer && allEntries[slot].MessageString.ContainsIgnoreCase(Config.PauseServerOnLoggingSubstring) && 
                    !allEntries[slot].MessageString.StartsWith("Config loaded")) {
                    CreateStackString(ref this.allEntries[slot]);
                    // Builds a header such as "12# 10:04:05.123 [Engine] Error> " from frame 12,
                    // the UTC time, module and level.
                    string messageHeader = String.Format("{1}# {0:HH}:{0:mm}:{0:ss}.{0:fff} [{2}] {3}> ",
                        this.allEntries[slot].TimeUTC, this.allEntries[slot].FrameCount, this.allEntries[slot].Module, this.allEntries[slot].LogLevel);
                    PauseServer(messageHeader + " " + this.allEntries[slot].ContextString, this.allEntries[slot].MessageString, this.allEntries[slot].StackString);
                }
            }
            int elapsedTime = 0;

            // spinlock
            while (this.IsFull()) {
                if (elapsedTime >= MaxBlockTimeInMs) {
                    // Returning without advancing nextWrite drops the entry; its slot contents are
                    // overwritten by the next caller.
                    return;  // tried to wait up to a second for slot to become free
                }
                Thread.Sleep(1);
                ++elapsedTime;
            }

            // MemoryBarrier avoids that Interlocked.Increment above and thus the nextRead fetching from the bg thread happens 
            // before the data is written above
            // https://stackoverflow.com/questions/1400251/locking-is-not-necessary-in-lock-free-containers-in-net-really
            Thread.MemoryBarrier();

            // Publishing the entry: only after this increment can the worker see the slot.
            Interlocked.Increment(ref this.nextWrite);
        }

        private void WriteNextEntryToFile() {
            // The slot is taken before waiting; it stays valid because only the worker advances
            // nextRead.
            long slot = Interlocked.Read(ref this.nextRead) % RingBufferSize;

            while (IsEmpty()) {
                if (!doUpdate) {
                    // Returns only when disposed and empty, which ends ThreadRun's loop.
                    return;
                }
                Thread.Sleep(1);
            }

            // MemoryBarrier avoids that nextRead is incremented after nextWrite gets incremented in another thread
            // but the content pointer does not hold the full new information in it already
            Thread.MemoryBarrier();
            
            // if we don't have synchronous message format and the message hasn't been created yet
            if (!this.synchMessageFormat && allEntries[slot].ContextString == null) {
                CreateContextString(ref allEntries[slot]);
                CreateMessageString(ref allEntries[slot]);
            }

            // The stack text is always rebuilt here, even when a pause already built it.
            CreateStackString(ref allEntries[slot]);

            // A null MessageString means the slot was never filled, so it is reported through Fail
            // instead of being written.
            if (allEntries[slot].MessageString == null) {
                LoggingBase<Seltalia.Server.IComponent>.Fail("Tried to write invalid log entry '{0}'. NextRead {1}, NextWrite {2}", slot, Thread.VolatileRead(ref this.nextRead), Thread.VolatileRead(ref this.nextWrite));
            } else if (this.writer != null) {
                this.writer.Write(ref this.allEntries[slot]);
            }
            // Reset clears ContextString so the lazy-format check above fires again when this slot
            // is reused; it also drops references to context objects and args.
            allEntries[slot].Reset();

            // MemoryBarrier avoids that Interlocked.Increment above and thus the reading in the main thread (via a lock) happens 
            // before the data is written above
            // https://stackoverflow.com/questions/1400251/locking-is-not-necessary-in-lock-free-containers-in-net-really
            Thread.MemoryBarrier();

            // Frees the slot for callers waiting in AddLogInternal.
            Interlocked.Increment(ref this.nextRead);
        }


        public void LogDebug(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
            AddLogInternal(doStackTrace, LogLevelEn.Debug, module, context, message, args);
        }

        public void LogInfo(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
            AddLogInternal(doStackTrace, LogLevelEn.Info, module, context, message, args);
        }

        public void LogWarning(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
            AddLogInternal(doStackTrace, LogLevelEn.Warn, module, context, message, args);
        }

        public void LogError(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
            AddLogInternal(doStackTrace, LogLevelEn.Error, module, context, message, args);
        }

        public void LogException(bool doStackTrace, LogModuleEn module, object context, Exception exception) {
            // Passes null args so braces in the exception text are not treated as format items; a
            // null exception throws on the caller's thread.
            AddLogInternal(doStackTrace, LogLevelEn.Error, module, context, exception.ToString(), null);
        }

        public void Assert(bool doStackTrace, LogModuleEn module, object context, bool condition, string message, object[] args) {
            if (!condition) {
                // Logs at Error level only when the condition is false; a passing assert queues
                // nothing.
                AddLogInternal(doStackTrace, LogLevelEn.Error, module, context, message, args);
            }
        }
    }

    /// <summary>
    /// A struct kept by value in the ring, which is why every helper takes ref allEntries[slot];
    /// working on a copy would lose the changes.
    /// </summary>
    public struct LogEntry {
        public LogLevelEn LogLevel;
        public LogModuleEn Module;
        public object ContextObject;
        public string Message;
        public object[] Args;
        public StackTrace StackTrace;
        public int FrameCount;
        public DateTime TimeUTC;
        public string ContextString;
        public string MessageString;
        public string StackString;

        public void Reset()
        {
            // LogLevel, Module, FrameCount and TimeUTC are left as they are because every new
            // entry overwrites them.
            ContextObject = null;
            Message = null;
            Args = null;
            StackTrace = null;
            ContextString = null;
            MessageString = null;
            StackString = null;
        }
    }
}
