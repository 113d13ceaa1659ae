using System.Diagnostics;

namespace Jalnovik.EDS.ExcelAddIn.Commons
{
    /// <summary>
    /// Logging facade of the add-in; writes to System.Diagnostics.Trace.
    /// </summary>
    public static class EdsLoggers
    {
        /// <summary>
        /// Logs an error (a message or an exception) to the named logger.
        /// </summary>
        /// <param name="showMessage">in the add-in the message is also shown to the user; this library only logs it</param>
        public static void Error(string loggerName, object message, bool showMessage = false)
        {
            Trace.TraceError("[{0}] {1}", loggerName, message);
        }
    }
}
