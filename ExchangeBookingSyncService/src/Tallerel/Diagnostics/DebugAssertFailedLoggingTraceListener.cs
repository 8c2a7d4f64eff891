using System.Diagnostics;
using System.Linq;

namespace Tallerel.Diagnostics
{
    /// <summary>
    /// Writes failed Debug/Trace assertions to the log instead of showing a dialog, which a service
    /// has nobody to answer; other trace output is ignored.
    /// </summary>
    public class DebugAssertFailedLoggingTraceListener : TraceListener
    {
        private static readonly object SyncRoot = new object();

        /// <summary>Installs the listener once and turns off the assertion dialog.</summary>
        public static void Enable()
        {
            lock (SyncRoot)
            {
                foreach (var defaultListener in Trace.Listeners.OfType<DefaultTraceListener>())
                {
                    defaultListener.AssertUiEnabled = false;
                }

                if (!Trace.Listeners.OfType<DebugAssertFailedLoggingTraceListener>().Any())
                {
                    Trace.Listeners.Add(new DebugAssertFailedLoggingTraceListener());
                }
            }
        }

        public override void Fail(string message, string detailMessage)
        {
            Log.Error(TallerelLogEvents.DebugAssertFailed, "Assertion failed: " + message, new { Detail = detailMessage, StackTrace = new StackTrace(true).ToString() });
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }
    }
}
