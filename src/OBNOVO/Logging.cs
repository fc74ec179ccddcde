/*
 * Formats an exception as one timestamped line and appends it to log.txt on a pool task; a shared
 * lock stops concurrent appends from interleaving, and I/O or access errors are dropped inside the
 * task.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace OBNOVO
{
    /// <summary>
    /// Appends caught exceptions to log.txt in the application data folder, off the calling thread.
    /// </summary>
    public static class Logging
    {
        public enum LogType
        {
            Error = 0,
            Information = 1,
            Warning = 2
        }

        private static readonly object fileLock = new object();

        public static string LogFilePath => Path.Combine(Globals.getAppDataDirectory(), "log.txt");

        /// <summary>
        /// An int outside 0-2 is logged as its number.
        /// </summary>
        public static Task WriteLogAsync(Exception ex, int logType = 0) => WriteLogAsync(ex, (LogType)logType);

        public static Task WriteLogAsync(Exception ex, LogType logType)
        {
            // Formatted before Task.Run, so the timestamp marks the report, not the write.
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}{3}", DateTime.Now, logType, ex, Environment.NewLine);
            return Task.Run(() =>
            {
                try
                {
                    lock (fileLock) File.AppendAllText(LogFilePath, line);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            });
        }
    }
}
