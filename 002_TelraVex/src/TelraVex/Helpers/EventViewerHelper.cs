/*
 * Writes messages to the Windows Application event log under the "TelraVex" source, at information
 * or error level.
 */
using System;
using System.Diagnostics;

namespace TelraVex.Helpers
{
    public class EventViewerHelper
    {
        private static void WriteEntry(string message, EventLogEntryType eventLogEntryType)
        {
            // Any failure, such as lacking rights to create the source, is swallowed, so logging
            // never interrupts the caller.
            try
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "TelraVex";
                    eventLog.WriteEntry(message, eventLogEntryType);
                }
            }
            catch (Exception)
            {
                //ignore any exceptions here
            }
        }

        public static void WriteInformation(string message)
        {
            WriteEntry(message, EventLogEntryType.Information);
        }

        public static void WriteError(string message)
        {
            WriteEntry(message, EventLogEntryType.Error);
        }
    }
}
