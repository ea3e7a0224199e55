// Stand-in for the printers, which cannot be had here: nothing prints, so each print job is
// written as one file into Printed/<printer name>/ beside the program (a PDF as it was given, a
// report as its text). The report and PDF stand-ins hand their print jobs to it.
using System;
using System.IO;
using System.Threading;

namespace PrinterStandIn
{
    public static class PrintedFiles
    {
        private static int _JobNo;

        /// <summary>
        /// Writes one print job and returns the path of the file written. The name starts with a
        /// timestamp and a job number, so a later job never overwrites an earlier one.
        /// </summary>
        public static string Write(string printerName, string fileName, byte[] data)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printed", ValidName(printerName));
            Directory.CreateDirectory(folder);
            string jobName = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Interlocked.Increment(ref _JobNo).ToString("0000") + "-" + ValidName(fileName);
            string path = Path.Combine(folder, jobName);
            File.WriteAllBytes(path, data);
            return path;
        }

        private static string ValidName(string name)
        {
            string result = name ?? string.Empty;
            // Windows' invalid characters too, so a printer such as \\server\printer is one folder.
            foreach (char c in "\\/:*?\"<>|".ToCharArray())
            {
                result = result.Replace(c, '_');
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                result = result.Replace(c, '_');
            }
            return result;
        }
    }
}
