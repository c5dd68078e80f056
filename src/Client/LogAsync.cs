/*
 * Sets up the shared ring-buffer logger under the prefix "async", with messages formatted on the
 * calling thread, frame count -1, empty context text and a pause hook that does nothing.
 */
using Seltalia.Shared;

namespace Seltalia.Client {
	public class LogAsync : LogBuffer {
        public LogAsync() : base("async", true, false) { }

        public override void Dispose() {
            base.Dispose();
        }

        public override int GetFrameCount() {
            return -1;
        }

        public override void PauseServer(string messageHeader, string message, string stacktrace) {
        }

        protected override void CreateContextString(ref LogEntry entry) {
            entry.ContextString = string.Empty;
        }

    }
}
