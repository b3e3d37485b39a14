using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace ERODS.Util
{
    /// <summary>
    /// Logging helpers like the launcher's, and the text wrapping of the alerts. Logging swallows
    /// its own failures.
    /// </summary>
    public static class Utility
    {
        private const int MaxEventLogMessage = 31839;

        private static EventLog log = new EventLog("ErodsEventLog", ".", "ERODS");

        public static void LogException(Exception ex, string message = "Exception")
        {
            LogMessage(string.Format("{0}\n{1}", message, ex), EventLogEntryType.Error);
        }

        public static void LogMessage(string message, EventLogEntryType messageType = EventLogEntryType.Information)
        {
            try
            {
                log.WriteEntry(message.Length > MaxEventLogMessage ? message.Substring(0, MaxEventLogMessage) : message, messageType);
            }
            catch
            {
            }
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff}::{1}", DateTime.Now, message), messageType.ToString());
        }

        /// <summary>
        /// Returns false and logs under the description instead of throwing.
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

        /// <summary>
        /// Alert content that wraps long text instead of widening the dialog.
        /// </summary>
        public static object WrapText(string text)
        {
            return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 };
        }
    }
}
