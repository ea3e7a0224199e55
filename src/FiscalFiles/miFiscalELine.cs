/*
 * Carries one document's data for signing: issuer and customer TINs, series and number, an
 * optional cancelled-document reference, tax and retention, and net and VAT totals per category.
 * GetEData copies these into the device request. A non-empty CanceledInvoiceType makes it append
 * the cancelled series and number.
 */
using System;

namespace TorraRo.FiscalFiles
{
    [Serializable]
    public class miFiscalELine
    {
        public string TIN { get; set; }
        public string CustomerTIN { get; set; }
        public string CustomerCard { get; set; }
		public DateTime OfficialDateTime { get; set; }
        public string InvoiceType { get; set; } // 501
        public string DocSeries { get; set; }
        public string DocNumber { get; set; }
		public string CanceledInvoiceType { get; set; } 
		public string CanceledDocSeries { get; set; }
		public string CanceledDocNumber { get; set; }
		public string VATExemptionArticle { get; set; }
		public decimal TaxValue { get; set; }
		public decimal RetentionValue { get; set; }
		public decimal ANetValue { get; set; }
		public decimal BNetValue { get; set; }
		public decimal CNetValue { get; set; }
        public decimal DNetValue { get; set; }
        public decimal ENetValue { get; set; }
        public decimal AVAT { get; set; }
        public decimal BVAT { get; set; }
        public decimal CVAT { get; set; }
        public decimal DVAT { get; set; }
        public decimal Total { get; set; }
        public string Currency { get; set; }
    }
}
