using System;
using System.Data;
using System.IO;
using System.Text;
using FastReport;
using FastReport.Export.Text;
using TorraRo.FiscalFiles;

namespace TorraRo.Reports
{
    public class miDocReport
    {
        /// <summary>
        /// Prepares the caller's report with ds and writes its plain text, after the company's
        /// fiscal text, in ISO-8859-7 to a new file under Temp/FilesToSign. Returns that file's
        /// path, which the fiscal device's SignDocument reads.
        /// </summary>
        public string GetTextToSign(DataSet ds, string reportFRX, string companyFiscalText)
        {
            string reportText = null;
            using (Report report = new Report())
            {
                report.LoadFromString(reportFRX);
                report.RegisterData(ds);
                report.Prepare();
                using (MemoryStream ms = new MemoryStream())
                {
                    report.Export(new TextExport(), ms);
                    ms.Position = 0;
                    using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                    {
                        reportText = sr.ReadToEnd();
                    }
                }
            }

            // The company's fiscal text comes first, as the first lines of the text to sign.
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(companyFiscalText))
            {
                sb.AppendLine(companyFiscalText);
            }
            sb.Append(reportText);

            // Characters that ISO-8859-7 lacks are written as its replacement character.
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".txt";
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "FilesToSign", fileName);
            File.WriteAllText(filePath, sb.ToString(), Encoding.GetEncoding("iso-8859-7"));
            return filePath;
        }

        /// <summary>
        /// Prints the caller's report with ds to printerName without a dialog. The report
        /// parameters Signature and QRCode carry the signature results, when there are any.
        /// </summary>
        public void PrintSignedDocument(DataSet ds, string reportFRX, miSignResult results, string printerName)
        {
            using (Report report = new Report())
            {
                report.LoadFromString(reportFRX);
                report.RegisterData(ds);
                if (results != null)
                {
                    report.SetParameterValue("Signature", results.Signature);
                    report.SetParameterValue("QRCode", results.QRCode);
                }
                report.Prepare();
                report.PrintSettings.ShowDialog = false;
                report.PrintSettings.Printer = printerName;
                report.Print();
            }
        }
    }
}
