// SKELETON - to be filled in
namespace TorraRo.Reports
{
    internal static class miReportHelper
    {
        public static void InitReportSettings() { }
    }
}
