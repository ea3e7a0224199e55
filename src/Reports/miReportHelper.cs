namespace TorraRo.Reports
{
    internal static class miReportHelper
    {
        /// <summary>
        /// The report engine's settings for printing from the service, where nobody is at the
        /// screen: no progress windows. Print dialogs are turned off on each report's
        /// PrintSettings.
        /// </summary>
        public static void InitReportSettings()
        {
            FastReport.Utils.Config.ReportSettings.ShowProgress = false;
        }
    }
}
