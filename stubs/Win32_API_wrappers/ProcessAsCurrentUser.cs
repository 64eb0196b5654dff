// Stand-in for the Windows wrapper that starts a program in the signed-in user's session through
// the Windows session API, which no machine here has. It starts the program directly, in the
// service's own session.
using System;
using System.Diagnostics;

namespace Win32_API_wrappers
{
    public static class ProcessAsCurrentUser
    {
        /// <summary>
        /// Starts the program at path without a shell. Returns false, with the reason written to
        /// the event log, when it can't be started.
        /// </summary>
        public static bool CreateUserProcess(EventLog eventLog, string path)
        {
            try
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = false });
                return true;
            }
            catch (Exception e)
            {
                eventLog.WriteEntry("Can't start " + path + ": " + e.Message, EventLogEntryType.Error);
                return false;
            }
        }
    }
}
