/*
 * Shared logging for the launcher. It writes messages and exceptions both to the Windows event log
 * and to Trace listeners, and RunAndCatch wraps an action so its exception is logged and reported
 * as false instead of thrown. Both writers swallow their own errors, so callers never see logging
 * fail.
 */
namespace eRODSLauncher
{
    using System;
    using System.Diagnostics;

    public static class Utility
    {
        /// <summary>
        /// One EventLog for the local machine with source ERODS, used by both log methods.
        /// </summary>
        private static EventLog log = new EventLog("ErodsEventLog", ".", "ERODS");

        public static void LogException(Exception ex, string message = "Exception")
        {
            try
            {
                var fullMessage = string.Format("{0}\n{1}", message, ex);
                // A message longer than 31839 characters keeps only its first 31839 before being
                // written.
                if (fullMessage.Length > 31839)
                {
                    fullMessage = fullMessage.Substring(0, 31839);
                }
                log.WriteEntry(fullMessage, EventLogEntryType.Error);
            }
            catch
            {
            }
            // A separate try, so trace output still happens when the event log write fails.
            try
            {
                Trace.TraceError("{0:HH:mm:ss.fff}::{1}: {2}", DateTime.Now, message, ex);
            }
            catch
            {
            }
        }

        public static void LogMessage(string message, EventLogEntryType messageType = EventLogEntryType.Information)
        {
            try
            {
                var logMessage = message;
                if (logMessage.Length > 31839)
                {
                    logMessage = logMessage.Substring(0, 31839);
                }
                log.WriteEntry(logMessage, messageType);
            }
            catch
            {
            }
            try
            {
                // Error and Warning map to the matching trace levels; any other entry type is
                // traced as information.
                if (messageType == EventLogEntryType.Error)
                {
                    Trace.TraceError("{0:HH:mm:ss.fff}::{1}", DateTime.Now, message);
                }
                else if (messageType == EventLogEntryType.Warning)
                {
                    Trace.TraceWarning("{0:HH:mm:ss.fff}::{1}", DateTime.Now, message);
                }
                else
                {
                    Trace.TraceInformation("{0:HH:mm:ss.fff}::{1}", DateTime.Now, message);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when task completes, or false after logging its exception with description
        /// as the heading; SetupLocalDB turns that into 0 or a status code.
        /// </summary>
        public static bool RunAndCatch(Action task, string description = "")
        {
            try
            {
                task();
                return true;
            }
            catch (Exception ex)
            {
                LogException(ex, description);
                return false;
            }
        }
    }

}
