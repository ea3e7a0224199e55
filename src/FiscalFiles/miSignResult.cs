/*
 * Holds what SignDocument produces: the signature, the QR code URL and the first three files
 * reported as created.
 */
namespace TorraRo.FiscalFiles
{
    public class miSignResult
    {
        public string Signature { get; set; }
        public string QRCode { get; set; }
        public string Atxt { get; set; }
        public string Btxt { get; set; }
        public string Etxt { get; set; }
    }
}
