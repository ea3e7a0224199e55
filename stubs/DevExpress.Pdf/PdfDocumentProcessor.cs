// SKELETON - to be filled in
using System;
using System.Drawing.Printing;
using System.IO;

namespace DevExpress.Pdf
{
    public enum PdfPrintScaleMode { ActualSize, Fit, CustomScale }

    public class PdfDocument
    {
        public string Title { get; set; }
    }

    public class PdfPrinterSettings
    {
        public PdfPrinterSettings(PrinterSettings settings) { Settings = settings; }
        public PrinterSettings Settings { get; private set; }
        public PdfPrintScaleMode ScaleMode { get; set; }
    }

    public class PdfDocumentProcessor : IDisposable
    {
        public PdfDocument Document { get; private set; }
        public void LoadDocument(string path) { throw new NotImplementedException(); }
        public void LoadDocument(Stream stream) { throw new NotImplementedException(); }
        public void Print(PdfPrinterSettings settings) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}
