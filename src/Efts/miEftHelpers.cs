/*
 * Appends timestamped error entries to one log file.
 */
using System;
using System.IO;

namespace TorraRo.Efts
{
    internal static class miEftHelpers
    {
        internal static void AppendErrorLog(string sMethod, string error)
        {
            // The log sits in a Temp folder under the application base directory; AppendAllText
            // creates the file but not that folder.
            string sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "EftPos.log");
            var errToWrite = error;
            errToWrite = DateTime.Now.ToString("G") + " [" + sMethod + "] " + errToWrite;
            File.AppendAllText(sPath, Environment.NewLine + errToWrite);
        }
    }
}
