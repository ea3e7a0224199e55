/*
 * One Z report number with its issue date and status, as returned by GetZUploadInfos.
 */
using System;

namespace TorraRo.FiscalFiles
{
    public class miZUploadInfo
    {
        public int No { get; set; }
        public DateTime? IssueDate { get; set; }
        public short Status { get; set; } // 0 ReportIssued, 1 Uploaded
    }
}
