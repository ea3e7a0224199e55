// Stand-in for the vendor's nanoTaxDll library (Diginet signature device), which cannot be had here:
// the replies of the device's Z report, upload and info calls, as SignatureManager fills them.
using System;
using nanoTaxDll.SignatureManager;

namespace nanoTaxDll.StatusManager
{
    public class ZReply
    {
        public ReplyCode Success { get; set; }
        public bool UploadedToEsent { get; set; }
        public string UploadToEsentError { get; set; }
    }

    public class UploadResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class UploadTmpResult
    {
        public string ErrMessage { get; set; }
        public int TmpUploadIntervalMinutes { get; set; }
    }

    public class TmpInfo
    {
        public DateTime? LastUploadTime { get; set; }
    }

    public class DeviceInfo
    {
        public string DeviceID { get; set; }
        public int LastZ { get; set; }
        public DateTime LastZDate { get; set; }
    }
}
