using DevExpress.Pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace TorraRo.Service
{
    [miErrorHandler(typeof(miTorraRoServiceErrorHandler))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class miTorraRoServiceHost : ImiTorraRoService
    {
        private static Object _LockFiscal = new Object();
        private static Object _LockEft = new Object();

        public miTorraRoServiceResponse ExecuteCommand(string commandName, string args)
        {
            miTorraRoServiceResponse resp = new miTorraRoServiceResponse();
            if (string.IsNullOrEmpty(commandName))
            {
                return resp;
            }

            string[] objParams = miServiceHelper.JsonDeserializeObject<string[]>(args, null);
            if (commandName.ToUpper() == "HELLO")
            {
                resp.Result = Application.ProductVersion;
                resp.OK = true;
            }
            else if (commandName.ToUpper() == "PRINTFILE")
            {
                if (objParams == null || objParams.Length < 4)
                {
                    resp.Error = "Invalid arguments in PRINTFILE";
                    return resp;
                }
                byte[] filedata = Convert.FromBase64String(objParams[0]);
                string filename = objParams[1];
                short printChannel = Convert.ToInt16(objParams[2]);
                short copiesNo = Convert.ToInt16(objParams[3]);

                try
                {
                    PrintFile(filedata, filename, printChannel, copiesNo);
                    resp.OK = true;
                }
                catch (Exception e)
                {
                    resp.Error = e.Message;
                    resp.OK = false;
                }
            }
            else if (commandName.ToUpper() == "ZREPORT")
            {
                try
                {
                    IssueZReport();
                    resp.OK = true;
                }
                catch (Exception e)
                {
                    resp.Error = e.Message;
                    resp.OK = false;
                }
            }
            else if (commandName.ToUpper() == "PRINTDOC")
            {
                string reportFRX = null;
                DataSet ds = null;
                string cultureName = "en-US";
                short printChannel = -1;
                bool isFiscal = false;
                short numOfCopies = 1;
                string[] arrCopyDescr = null;

                string reprintReason = "";
                string signature = null;
                string qrCode = null;

                if (objParams == null || objParams.Length < 7)
                {
                    resp.Error = "Invalid arguments in PRINTDOC";
                    return resp;
                }
                ds = miServiceHelper.JsonDeserializeObject<DataSet>(objParams[0],
                    new List<Newtonsoft.Json.JsonConverter>() { new poDataTableConverter(), new poDataSetConverter() });
                reportFRX = objParams[1];
                cultureName = objParams[2];
                printChannel = Convert.ToInt16(objParams[3]);
                isFiscal = Convert.ToInt16(objParams[4]) == 1;
                numOfCopies = Convert.ToInt16(objParams[5]);
                arrCopyDescr = miServiceHelper.JsonDeserializeObject<string[]>(objParams[6], null);

                List<string> copies = new List<string>();
                for (int i = 0; i < numOfCopies; i++)
                {
                    string cpy = string.Empty;
                    if (arrCopyDescr != null && arrCopyDescr.Length > i)
                    {
                        cpy = arrCopyDescr[i];
                    }
                    copies.Add(cpy);
                }

                if (objParams.Length >= 8)
                {
                    reprintReason = Convert.ToString(objParams[7]);
                }
                if (objParams.Length == 10)
                {
                    signature = Convert.ToString(objParams[8]);
                    qrCode = Convert.ToString(objParams[9]);
                }

                SetCulture(cultureName);

                try
                {
                    resp.Result = PrintDocument(reportFRX, ds, printChannel, isFiscal, copies, reprintReason, signature, qrCode);
                    resp.OK = true;
                }
                catch (Exception e)
                {
                    resp.Error = e.Message;
                    resp.OK = false;
                }
            }
            else if (commandName.ToUpper() == "EFTSALE" || commandName.ToUpper() == "EFTREFUND")
            {
                if (objParams == null || objParams.Length < 1)
                {
                    resp.Error = "Invalid arguments in " + commandName;
                    return resp;
                }
                decimal amount = Convert.ToDecimal(objParams[0], CultureInfo.InvariantCulture);
                string transID = null;
                Efts.ProviderData providerData = null;
                if (objParams.Length >= 2)
                {
                    transID = Convert.ToString(objParams[1]);
                }
                if (objParams.Length >= 3)
                {
                    providerData = miServiceHelper.JsonDeserializeObject<Efts.ProviderData>(objParams[2], null);
                }
                int timeout = 180000;
                if (objParams.Length >= 4)
                {
                    timeout = Convert.ToInt32(objParams[3]);
                }
                try
                {
                    resp.Result = EftTran(commandName, amount, transID, providerData, timeout);
                    resp.OK = true;
                }
                catch (Exception e)
                {
                    resp.Error = e.Message;
                    resp.OK = false;
                }
            }
            else if (commandName.ToUpper() == "EFTCANCEL")
            {
                if (objParams == null || objParams.Length < 2)
                {
                    resp.Error = "Invalid arguments in EFTCANCEL";
                    return resp;
                }
                decimal amount = Convert.ToDecimal(objParams[0], CultureInfo.InvariantCulture);
                string transID = null;
                if (objParams.Length >= 2)
                {
                    transID = Convert.ToString(objParams[1]);
                }
                string rrn = null;
                string recptNo = null;
                int timeout = 180000;
                if (objParams.Length >= 3)
                {
                    rrn = Convert.ToString(objParams[2]);
                }
                if (objParams.Length >= 4)
                {
                    recptNo = Convert.ToString(objParams[3]);
                }
                if (objParams.Length >= 5)
                {
                    timeout = Convert.ToInt32(objParams[4]);
                }

                try
                {
                    resp.Result = EftCancel(amount, transID, rrn, recptNo, timeout);
                    resp.OK = true;
                }
                catch (Exception e)
                {
                    resp.Error = e.Message;
                    resp.OK = false;
                }
            }
            else if (commandName.ToUpper() == "PAIRINGREQUEST")
            {
                if (objParams == null || objParams.Length < 2)
                {
                    resp.Error = "Invalid arguments in PAIRINGREQUEST";
                    return resp;
                }
                int timeout = Convert.ToInt32(objParams[0]);
                string provider = Convert.ToString(objParams[1]);
                try
                {

                    // Αρχικοποίηση παραμέτρων
                    miTorraRoSetup setupStructure = miServiceHelper.GetSetup();

                    // validate dll request
                    if (setupStructure.EftSetup.Kind != Efts.miEftPosSetting.EftKind.EDPos)
                    {
                        resp.OK = false;
                        resp.Error = Resources.sEftDeviceOnlyEdps;
                        Efts.miEftHelpers.AppendErrorLog("EDPS-PAIRINGREQUEST", "EFT device not EDPS");
                        return resp;
                    }

                    SetCulture(setupStructure.LanguageCode);

                    Efts.miEDPos edp = new Efts.miEDPos(setupStructure.EftSetup);
                    string errorMessage = null;
                    resp.Result = edp.PairDevice(timeout, provider, out errorMessage);
                    if (string.IsNullOrEmpty(resp.Result))
                    {
                        resp.Error = errorMessage;
                        resp.OK = false;
                    }
                    else
                    {
                        resp.OK = true;
                    }
                }
                catch (Exception e)
                {
                    resp.Error = e.Message;
                    resp.OK = false;
                }
            }


            return resp;
        }

        private void SetCulture(string cultureName)
        {
            if (string.IsNullOrEmpty(cultureName))
            {
                return;
            }
            CultureInfo ci = new CultureInfo(cultureName);
            if (Thread.CurrentThread.CurrentCulture.Name != cultureName)
            {
                Thread.CurrentThread.CurrentCulture = ci;
            }
            if (Thread.CurrentThread.CurrentUICulture.Name != cultureName)
            {
                Thread.CurrentThread.CurrentUICulture = ci;
            }
        }

        private string PrintDocument(string reportFRX, DataSet ds, short printChannel, bool isFiscal, List<string> copies, string reprintReason, string signature, string qrCode)
        {
            string fiscalResults = string.Empty;

            // Λήψη χαρακτηριστικών λειτουργίας εφαρμογής από ρυθμίσεις
            miTorraRoSetup setupStructure = miServiceHelper.GetSetup();

            // Προσδιορισμός εκτυπωτή
            string printerName = null;
            if (printChannel >= 1 && printChannel <= 9)
            {
                miPrintingChannel pc = setupStructure.PrintingChannels.FirstOrDefault(p => p.ID == printChannel);
                if (pc != null)
                {
                    printerName = pc.PrinterName;
                }
                else
                {
                    throw new Exception(string.Format(Resources.sNoPrinterInChannel, printChannel));
                }
            }
            else
            {
                throw new Exception(Resources.sInvalidPrintChannel);
            }

            if (copies == null || copies.Count == 0)
            {
                throw new Exception(Resources.sInvalidCopiesNumber);
            }

            TorraRo.FiscalFiles.miSignResult signResults = null;
            if (!string.IsNullOrEmpty(signature))
            {
                signResults = new FiscalFiles.miSignResult();
                signResults.Signature = signature;
                signResults.QRCode = qrCode;
            }
            TorraRo.FiscalFiles.miSignResult results = null;
            TorraRo.Reports.miDocReport dr = new TorraRo.Reports.miDocReport();
            int copyCounter = 1;
            // The data's own description, kept for the copies that come without one.
            object dataCopyDescr = null;
            foreach (string copyDescr in copies)
            {
                if (!string.IsNullOrEmpty(copyDescr) || dataCopyDescr != null)
                {
                    dataCopyDescr = dataCopyDescr ?? ds.Tables["Company"].Rows[0]["CopyDescr"];
                    ds.Tables["Company"].Rows[0]["CopyDescr"] = string.IsNullOrEmpty(copyDescr) ? dataCopyDescr : copyDescr;
                }
                if (!string.IsNullOrEmpty(reprintReason))
                {
                    ds.Tables["Company"].Rows[0]["ReprintReason"] = reprintReason;
                }
                ds.Tables["Company"].Rows[0].EndEdit();
                ds.AcceptChanges();

                if (isFiscal)
                {
                    // Έλεγχος υποχρεωτικών στοιχείων στο αντικείμενο eLine
                    if (ds.ExtendedProperties == null || !ds.ExtendedProperties.ContainsKey("ELine") ||
                        string.IsNullOrEmpty(Convert.ToString(ds.ExtendedProperties["ELine"])))
                    {
                        throw new Exception(Resources.sNoELineData);
                    }
                    FiscalFiles.miFiscalELine eObj = miServiceHelper.JsonDeserializeObject<FiscalFiles.miFiscalELine>(
                        Convert.ToString(ds.ExtendedProperties["ELine"]),
                        null
                        );
                    if (copyCounter > 1 || !string.IsNullOrEmpty(reprintReason))
                    {
                        eObj.InvoiceType = "502";
                        eObj.ANetValue = 0;
                        eObj.BNetValue = 0;
                        eObj.CNetValue = 0;
                        eObj.DNetValue = 0;
                        eObj.ENetValue = 0;
                        eObj.AVAT = 0;
                        eObj.BVAT = 0;
                        eObj.CVAT = 0;
                        eObj.DVAT = 0;
                        eObj.Total = 0;
                    }
                    ValidateELineObject(eObj);

                    // Δημιουργία κειμένου υπογραφής
                    string signText = dr.GetTextToSign(ds, reportFRX, setupStructure.FiscalSetup.CompanyFiscalText);
                    string serializedObj = string.Empty;
                    // Υπογραφή
                    TorraRo.FiscalFiles.ImiFiscalMethods fiscalObj = TorraRo.FiscalFiles.miFiscalHelper.CreateFiscal(setupStructure.FiscalSetup);
                    lock (_LockFiscal)
                    {
                        results = fiscalObj.SignDocument(signText, eObj, out serializedObj);
                    }

                    // Αν η υπογραφή απέτυχε, η διαδικασία εκτύπωσης ματαιώνεται
                    if (results == null || string.IsNullOrEmpty(results.Signature))
                    {
                        throw new Exception(Resources.sErrorSignature + " " + serializedObj);
                    }
                }
                if (!isFiscal && signResults != null)
                {
                    results = signResults;
                }

                // Εκτύπωση παραστατικού
                dr.PrintSignedDocument(ds, reportFRX, results, printerName);

                // Επιστροφή αποτελεσμάτων υπογραφής
                if (isFiscal && results != null && copyCounter == 1 && string.IsNullOrEmpty(reprintReason))
                {
                    FiscalFiles.miFiscalResult fr = new FiscalFiles.miFiscalResult()
                    {
                        Signature = results.Signature,
                        QRCode = results.QRCode
                    };
                    fiscalResults = miServiceHelper.JsonSerializeObject(fr);
                }

                copyCounter++;
            }

            return fiscalResults;
        }

        private void ValidateELineObject(FiscalFiles.miFiscalELine eObj)
        {
            List<string> missingDataMessages = new List<string>();
            if (string.IsNullOrEmpty(eObj.TIN))
            {
                missingDataMessages.Add(Resources.sTin);
            }
            if (string.IsNullOrEmpty(eObj.InvoiceType))
            {
                missingDataMessages.Add(Resources.sGsisCode);
            }
            if (!string.IsNullOrEmpty(eObj.CanceledDocNumber) && string.IsNullOrEmpty(eObj.CanceledInvoiceType))
            {
                missingDataMessages.Add(Resources.sGsisCancelCode);
            }
            if (missingDataMessages.Count > 0)
            {
                throw new Exception(string.Format(Resources.sELineMissing, string.Join(", ", missingDataMessages)));
            }
        }

        private void IssueZReport()
        {
            // Λήψη χαρακτηριστικών λειτουργίας εφαρμογής από ρυθμίσεις
            miTorraRoSetup setupStructure = miServiceHelper.GetSetup();

            bool isSuccess = false;
            string errorMessage = string.Empty;
            // Δημιουργία αντικειμένου μεθόδων fiscal
            TorraRo.FiscalFiles.ImiFiscalMethods fiscalObj = TorraRo.FiscalFiles.miFiscalHelper.CreateFiscal(setupStructure.FiscalSetup);

            // Αρχικοποίηση localization αντικειμένων
            SetCulture(setupStructure.LanguageCode);

            lock (_LockFiscal)
            {
                isSuccess = fiscalObj.IssueZReport(out errorMessage);
            }

            if (!isSuccess)
            {
                throw new Exception(string.Format(Resources.sErrorZreport, errorMessage));
            }
        }

        private void PrintFile(byte[] filedata, string filename, short printChannel, short copiesNo)
        {
            miTorraRoSetup setupStructure = miServiceHelper.GetSetup();

            // Αρχικοποίηση localization αντικειμένων
            SetCulture(setupStructure.LanguageCode);

            // Προσδιορισμός εκτυπωτή
            string printerName = null;
            if (printChannel >= 1 && printChannel <= 9)
            {
                miPrintingChannel pc = setupStructure.PrintingChannels.FirstOrDefault(p => p.ID == printChannel);
                if (pc != null)
                {
                    printerName = pc.PrinterName;
                }
                else
                {
                    throw new Exception(string.Format(Resources.sNoPrinterInChannel, printChannel));
                }
            }
            else
            {
                throw new Exception(Resources.sInvalidPrintChannel);
            }

            if (!filename.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                filename += ".pdf";
            }
            PrintPdfData(filedata, filename, printerName, copiesNo);
        }

        public bool PrintPdfData(byte[] pdfData, string filename, string printerName, short copies)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return false;
            }

            // Create a PrinterSettings object and configure it to use the specified printer
            PrinterSettings printerSettings = new PrinterSettings();
            if (!string.IsNullOrEmpty(printerName))
            {
                // Mono keeps the name, then throws NullReferenceException for a printer that CUPS
                // does not list.
                try { printerSettings.PrinterName = printerName; } catch (NullReferenceException) { }
            }
            printerSettings.Copies = copies;

            // Use a using block to ensure resources are properly disposed of
            using (PdfDocumentProcessor documentProcessor = new PdfDocumentProcessor())
            {
                using (MemoryStream memoryStream = new MemoryStream(pdfData))
                {
                    documentProcessor.LoadDocument(memoryStream);
                    documentProcessor.Document.Title = filename;
                    PdfPrinterSettings pdfPrinterSettings = new PdfPrinterSettings(printerSettings);
                    pdfPrinterSettings.ScaleMode = PdfPrintScaleMode.Fit;
                    pdfPrinterSettings.Settings.PrintFileName = filename;
                    documentProcessor.Print(pdfPrinterSettings);

                    return true;
                }
            }
        }

        private string EftTran(string command, decimal amount, string transID, Efts.ProviderData providerData, int timeout)
        {
            TorraRo.Efts.miEFTResult response = new TorraRo.Efts.miEFTResult();

            // Λήψη χαρακτηριστικών λειτουργίας εφαρμογής από ρυθμίσεις
            miTorraRoSetup setupStructure = miServiceHelper.GetSetup();

            // Αρχικοποίηση localization αντικειμένων
            SetCulture(setupStructure.LanguageCode);

            // Δημιουργία αντικειμένου μεθόδων eft
            TorraRo.Efts.ImiEftMethods eftObj =
                TorraRo.Efts.miEftHelper.CreateEft(
                    setupStructure.EftSetup
                    );
            TorraRo.Efts.miEFTSaleRequest request = new TorraRo.Efts.miEFTSaleRequest()
            {
                TransID = transID,
                Amount = amount,
                ProviderData = providerData,
                TimeOut = timeout
            };
            lock (_LockEft)
            {
                if (command.ToUpper() == "EFTSALE")
                {
                    response = eftObj.Sale(request);
                }
                else if (command.ToUpper() == "EFTREFUND")
                {
                    response = eftObj.Refund(request);
                }
            }
            return miServiceHelper.JsonSerializeObject(response);
        }

        private string EftCancel(decimal amount, string transID, string rrn, string recptNo, int timeout)
        {
            TorraRo.Efts.miEFTResult response = new TorraRo.Efts.miEFTResult();

            // Λήψη χαρακτηριστικών λειτουργίας εφαρμογής από ρυθμίσεις
            miTorraRoSetup setupStructure = miServiceHelper.GetSetup();

            // Αρχικοποίηση localization αντικειμένων
            SetCulture(setupStructure.LanguageCode);

            // Δημιουργία αντικειμένου μεθόδων eft
            TorraRo.Efts.ImiEftMethods eftObj =
                TorraRo.Efts.miEftHelper.CreateEft(
                    setupStructure.EftSetup
                    );
            TorraRo.Efts.miEFTCancelRequest request = new TorraRo.Efts.miEFTCancelRequest()
            {
                TransID = transID,
                Amount = amount,
                Rrn = rrn,
                RecptNo = recptNo,
                TimeOut = timeout
            };
            lock (_LockEft)
            {
                response = eftObj.Cancel(request);
            }
            return miServiceHelper.JsonSerializeObject(response);
        }
    }
}
