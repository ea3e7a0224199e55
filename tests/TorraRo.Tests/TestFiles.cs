using System;
using System.IO;
using Xunit;

// The tests share TorraRo.cfg and the Temp folder beside the program, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorraRo.Tests
{
    /// <summary>
    /// The folders and settings file that the program keeps beside itself.
    /// </summary>
    internal static class TestFiles
    {
        public static string BaseDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// Makes Temp and Temp/FilesToSign, as MainF does when it loads.
        /// </summary>
        public static void PrepareTemp()
        {
            Directory.CreateDirectory(Path.Combine(BaseDir, "Temp", "FilesToSign"));
        }

        /// <summary>
        /// Saves the given settings as TorraRo.cfg, where the service and the devices read them.
        /// </summary>
        public static void SaveSetup(miTorraRoSetup setup)
        {
            PrepareTemp();
            miServiceHelper.SaveSetup(setup);
        }

        /// <summary>
        /// A new empty folder under the system's temp folder.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "TorraRoTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
