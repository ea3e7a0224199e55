using System;
using System.IO;

namespace TorraRo.Service
{
    /// <summary>
    /// The service's error log, Temp\ServiceLogs.dat beside the fiscal and EFT logs.
    /// </summary>
    internal static class miLoggingHelper
    {
        /// <summary>
        /// Past this size the log is moved to ServiceLogs.old, replacing the previous one.
        /// </summary>
        private const long MaxLogFileSize = 5 * 1024 * 1024;

        public static string LogFile
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "ServiceLogs.dat");
            }
        }

        /// <summary>
        /// One timestamped line an entry, with the caller's address in brackets when known.
        /// </summary>
        public static void AppendLog(string message, string remoteEndPoint)
        {
            string line = DateTime.Now.ToString("G");
            if (!String.IsNullOrEmpty(remoteEndPoint))
            {
                line += " [" + remoteEndPoint + "]";
            }
            File.AppendAllText(LogFile, line + " " + message + Environment.NewLine);
        }

        public static void CheckLogFileSize()
        {
            FileInfo fiLog = new FileInfo(LogFile);
            if (fiLog.Exists && fiLog.Length > MaxLogFileSize)
            {
                string oldFile = Path.ChangeExtension(LogFile, ".old");
                File.Delete(oldFile);
                fiLog.MoveTo(oldFile);
            }
        }
    }
}
