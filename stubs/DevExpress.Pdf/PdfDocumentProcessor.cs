// Stand-in for the vendor's DevExpress.Pdf library, which cannot be had here: only the members
// that miTorraRoServiceHost.PrintPdfData and MainF call. LoadDocument keeps the bytes and refuses
// what is not a PDF; Print hands the document as it was given to the printer stand-in, one print
// job for each of the printer settings' copies.
using System;
using System.Drawing.Printing;
using System.IO;
using System.Text;

namespace DevExpress.Pdf
{
    public enum PdfPrintScaleMode { Fit }

    public class PdfDocument
    {
        public string Title { get; set; }
    }

    public class PdfPrinterSettings
    {
        public PdfPrinterSettings(PrinterSettings settings)
        {
            Settings = settings;
        }

        public PrinterSettings Settings { get; private set; }

        public PdfPrintScaleMode ScaleMode { get; set; }
    }

    public class PdfDocumentProcessor : IDisposable
    {
        private byte[] _Data;

        public PdfDocument Document { get; private set; }

        public void LoadDocument(string path)
        {
            Load(File.ReadAllBytes(path));
        }

        public void LoadDocument(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                Load(ms.ToArray());
            }
        }

        /// <summary>
        /// Prints to Settings.PrinterName under the name Settings.PrintFileName, else the title.
        /// </summary>
        public void Print(PdfPrinterSettings settings)
        {
            string fileName = settings.Settings.PrintFileName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Document.Title;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "document.pdf";
            }
            for (int i = 0; i < Math.Max((short)1, settings.Settings.Copies); i++)
            {
                PrinterStandIn.PrintedFiles.Write(settings.Settings.PrinterName, fileName, _Data);
            }
        }

        public void Dispose()
        {
        }

        private void Load(byte[] data)
        {
            // A PDF file starts with the header %PDF-, e.g. %PDF-1.4.
            if (data.Length < 5 || Encoding.ASCII.GetString(data, 0, 5) != "%PDF-")
            {
                throw new Exception("The document is not a PDF file.");
            }
            _Data = data;
            Document = new PdfDocument();
        }
    }
}
