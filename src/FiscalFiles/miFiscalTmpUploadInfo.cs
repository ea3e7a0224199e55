/*
 * Holds the last temporary-file upload time and the interval in minutes, stored as XML. Both are
 * null in a new instance.
 */
using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace TorraRo.FiscalFiles
{
    [Serializable]
    public class miFiscalTmpUploadInfo
    {
        public DateTime? LastPost { get; set; }
        public int? Period { get; set; }
    }
}
