/*
 * Starts the desktop application once per install directory, using a named mutex as the guard.
 * With a /FISCALINIT argument it first tries to initialise the configured fiscal device, then
 * shows the main form.
 */
using System;
using System.Threading;

namespace TorraRo
{
    internal static class Program
    {
        /// <summary>
        ///   The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Backslashes are swapped because a mutex name treats them as a namespace separator;
            // C:\App\ becomes C:|App|.
            string baseDir = AppDomain
                             .CurrentDomain
                             .BaseDirectory
                             .Replace("\\", "|");

            // Copies in different folders can run side by side, but a second start from the same
            // folder is refused.
            string mutexName = $"TorraRo ({baseDir})";

            using (Mutex mutex = new Mutex(false, mutexName))
            {
                // A zero timeout checks ownership without waiting; if another process holds the
                // mutex, this one exits.
                if (!mutex.WaitOne(0, false))
                    return;

                // Инициализира се ФУ
                if (args != null &&
                    args.Length >= 1 &&
                    args[0].ToUpper() == "/FISCALINIT")
                {
                    try
                    {
                        // Any exception until the init call is caught below, and startup
                        // continues.
                        miTorraRoSetup setup = miServiceHelper.GetSetup();

                        bool ethernetOk = !string.IsNullOrEmpty(setup.FiscalSetup.SerialNo) &&
                            setup.FiscalSetup.ConnectionType == FiscalFiles.miFiscalConnectionTypeEnum.Ethernet &&
                            !string.IsNullOrEmpty(setup.FiscalSetup.IPAddress);

                        bool usbOk = setup.FiscalSetup.ConnectionType == FiscalFiles.miFiscalConnectionTypeEnum.Serial &&
                            setup.FiscalSetup.Port > 0;

                        // Initialisation runs only for a complete configuration: Ethernet needs a
                        // serial number and IP address, Serial needs a port above zero.
                        if (ethernetOk || usbOk)
                        {
                            FiscalFiles.ImiFiscalMethods fiscal =
                                FiscalFiles.miFiscalHelper.CreateFiscal(setup.FiscalSetup);

                            string str = null;
                            fiscal.InitDeviceParams("0", out str);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

                Reports.miReportHelper.InitReportSettings();

                // Run blocks until the main form closes, so the mutex stays held for the whole
                // session.
                System.Windows.Forms.Application.Run(new MainF());
            }
        }
    }
}
