// SKELETON - to be filled in
using System;
using System.Collections.Generic;
using nanoTaxDll.StatusManager;

namespace nanoTaxDll.SignatureManager
{
    public enum ReplyCode : short
    {
        OK = 0, PAPER_ENDED, Z_PASS_24, FISCAL_DISABLED, COMMUNICATION_ERROR, PORT_CONNECTION_ERROR,
        PORT_CONFIGURATION_ERROR, WRONG_RECEIPT_TYPE, WRONG_EDATA, BUSY, UNKNOWN
    }

    public class EData
    {
        public string IssuerTIN { get; set; }
        public string CustomerTIN { get; set; }
        public string ReceiptSeriesType { get; set; }
        public string ReceiptType { get; set; }
        public string ReceiptNo { get; set; }
        public decimal NetA { get; set; }
        public decimal NetB { get; set; }
        public decimal NetC { get; set; }
        public decimal NetD { get; set; }
        public decimal NetE { get; set; }
        public decimal VAT_A { get; set; }
        public decimal VAT_B { get; set; }
        public decimal VAT_C { get; set; }
        public decimal VAT_D { get; set; }
        public decimal ReceiptTotal { get; set; }
        public string CurrencyType { get; set; }
    }

    public class SignatureReply
    {
        public ReplyCode ReplyCode { get; set; }
        public string Signature { get; set; }
        public string QRCodeUrl { get; set; }
        public List<string> CreatedFiles { get; set; }
    }

    public class SignatureManager
    {
        public SignatureManager(string ipAddress, string signatureDirectory, string aesKey, string gsisAddress, bool autoUpload) { }
        public bool Open() { throw new NotImplementedException(); }
        public void DownloadMissingZ() { throw new NotImplementedException(); }
        public SignatureReply RequestSignature(string text, EData eData) { throw new NotImplementedException(); }
        public ZReply IssueZReport() { throw new NotImplementedException(); }
        public void Backup(string folder) { throw new NotImplementedException(); }
        public IEnumerable<UploadResult> UploadAllZ() { throw new NotImplementedException(); }
        public UploadTmpResult UploadTMP() { throw new NotImplementedException(); }
        public int GetLastKnownTmpIntervalMinutes() { throw new NotImplementedException(); }
        public TmpInfo GetLastTMPInfo() { throw new NotImplementedException(); }
        public int GetLastUploadedZ() { throw new NotImplementedException(); }
        public DeviceInfo GetDeviceInfo() { throw new NotImplementedException(); }
    }
}
