/*
 * Holds a signature together with a QR code value.
 */
using System;

namespace TorraRo.FiscalFiles
{
    [Serializable]
    public class miFiscalResult
    {
        public string Signature { get; set; }
        public string QRCode { get; set; }
    }
}
