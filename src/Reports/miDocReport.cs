// SKELETON - to be filled in
using System;
using System.Data;
using TorraRo.FiscalFiles;

namespace TorraRo.Reports
{
    public class miDocReport
    {
        public string GetTextToSign(DataSet ds, string reportFRX, string companyFiscalText) { throw new NotImplementedException(); }
        public void PrintSignedDocument(DataSet ds, string reportFRX, miSignResult results, string printerName) { throw new NotImplementedException(); }
    }
}
