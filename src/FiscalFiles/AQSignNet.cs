/*
 * Connects the ImiFiscalMethods operations to a signature device reached through one
 * SignatureManager: device checks, document signing, Z reports and uploads of Z and temporary
 * files. The constructor builds the manager from the settings, and most public methods first call
 * SelectDevice to open it, returning a failure value if that does not succeed. Manager replies
 * become bool or int results plus an sError text. Reply codes go through ReplyCodeToString, and
 * semicolon-separated upload errors go through GetUploadZFileErrorString. Failures are appended to
 * the shared log through miFiscalHelper. After a successful upload, GetTmpFilesPeriod writes the
 * device's last temporary-upload time and interval to the shared upload-info file.
 */
using nanoTaxDll.StatusManager;
using nanoTaxDll.SignatureManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace TorraRo.FiscalFiles
{
    public class AQSignNet : ImiFiscalMethods
    {
        /// <summary>
        /// All calls share this single manager, and SelectDevice calls Open on it again before each
        /// operation.
        /// </summary>
        private readonly SignatureManager _sign;
        private readonly miFiscalSetting _settings;

        public AQSignNet(miFiscalSetting settings)
        {
            _settings = settings;
            // AutoUploadSFile is a short, so any nonzero value becomes true here. IssueZReport
            // reads the same setting again to decide whether it checks the upload result.
            _sign = new SignatureManager(_settings.IPAddress, _settings.SignatureDirectory, _settings.GsisAesKey,
                _settings.GsisAddress, Convert.ToBoolean(_settings.AutoUploadSFile));
        }

        /// <summary>
        /// Succeeds only when the device opens and reports the configured serial. Missing Z files
        /// are downloaded only in that case.
        /// </summary>
        public bool InitDeviceParams(string info, out string sError)
        {
            sError = String.Empty;
            bool valid = ValidateSerial();
            if (valid)
                _sign.DownloadMissingZ();
            return valid;
        }

        /// <summary>
        /// Opens the device. When checkSignature is set and sTin is not null or empty, it also
        /// signs a test text. A null or empty TIN skips signing, and the method returns true once
        /// the device connects. The text is written to a timestamped file under Temp/FilesToSign in
        /// ISO-8859-7 and read back with the same encoding, the way SignDocument reads real
        /// documents.
        /// </summary>
        public bool TestDevice(bool checkSignature, string sTin, out string sError)
        {
            bool bRet = false;

            try
            {
                bRet = SelectDevice();
            }
            catch (Exception e)
            {
                sError = e.Message;
                return false;
            }
            
            // A false return from SelectDevice has already been logged there, so only the generic
            // connection message is returned.
            sError = bRet ? String.Empty : Resources.sConnectionError;
            if (!bRet)
                return false;

            // Test signing
            if (checkSignature && !string.IsNullOrEmpty(sTin))
            {
                string content = String.Format(NonResources.TestToSign, sTin, DateTime.Now.Date.ToString("dd/MM/yyyy"));
                // The timestamp has one-second resolution, so two tests in the same second append
                // to the same file.
                string fileName = "TestTextToSign_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".txt";
                var filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "FilesToSign", fileName);
                var iso = Encoding.GetEncoding("iso-8859-7");
                System.IO.File.AppendAllText(filePath, content, iso);

                // The net, VAT, tax and retention amounts keep their decimal default of zero.
                // GetEData therefore builds the receipt type "501$0.00$0.00" for this test line.
                var eLineObj = new miFiscalELine()
                {
                    TIN = sTin,
                    CustomerTIN = "000000000",
                    DocSeries = "ΤΕΣΤ",
                    DocNumber = "0",
                    OfficialDateTime = DateTime.Now.Date,
                    Currency = "€",
                    InvoiceType = "501"
                };

                var eData = GetEData(eLineObj);
                try
                {
                    var textToSign = System.IO.File.ReadAllText(filePath, Encoding.GetEncoding("iso-8859-7"));
                    var resp = _sign.RequestSignature(textToSign, eData);
                    // A null reply also fails here, because the null-conditional value is not
                    // equal to OK.
                    if (resp?.ReplyCode != ReplyCode.OK)
                    {
                        sError = ReplyCodeToString(resp?.ReplyCode);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Returns the full exception text, including the stack trace, whereas the
                    // catch around SelectDevice returns only the message.
                    sError = ex.ToString();
                    return false;
                }
            }
            
            return true;
        }

        // Checks un-downloaded Z files
        public bool CheckDeviceFiles(short? fromZ, short? toZ, out string sError)
        {
            _sign.DownloadMissingZ();
            
            sError = String.Empty;
            return true;
        }

        /// <summary>
        /// Returns true only when the device opens, the Z reply is OK, and either auto-upload is
        /// off or the reply marks the Z as uploaded. If the reply is OK and upload is on, but there
        /// is neither an upload nor an error text, the method returns false with an empty sError.
        /// The backup runs after the try block. It therefore happens for every OK reply when a
        /// backup directory is set, even if the upload part failed.
        /// </summary>
        public bool IssueZReport(out string sError)
        {
            sError = String.Empty;
            bool bRet = false;
            bool bBackup = false;
            if (!SelectDevice())
                return bRet;

            try
            {
                ZReply zObj = _sign.IssueZReport();
                if (zObj != null && zObj.Success == ReplyCode.OK)
                {
                    bBackup = !string.IsNullOrWhiteSpace(_settings.BackupDirectory);

                    if (_settings.AutoUploadSFile == 0)
                    {
                        bRet = true;
                    }
                    else
                    {
                        if (zObj.UploadedToEsent)
                        {
                            // Refreshes the stored temporary-upload time and interval from the
                            // device after a successful upload.
                            GetTmpFilesPeriod();
                            bRet = true;
                        }
                        else if (!string.IsNullOrEmpty(zObj.UploadToEsentError))
                        {
                            sError = zObj.UploadToEsentError;
                            miFiscalHelper.AppendErrorLog("IssueZReport", ((short)zObj.Success).ToString() + " - " + sError);
                        }
                    }
                }
                else
                {
                    sError = ReplyCodeToString(zObj.Success);
                    miFiscalHelper.AppendErrorLog("IssueZReport", ((short)zObj.Success).ToString() + " - " + sError);
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                miFiscalHelper.AppendErrorLog("IssueZReport", sError);
            }

            // Auto-Backup
            if (bBackup)
                _sign.Backup(_settings.BackupDirectory);

            return bRet;
        }

        /// <summary>
        /// Uploads every pending Z and joins the error text of each failed upload into sError, one
        /// per line. Returns true when at least one upload succeeded or nothing was pending, so a
        /// partial failure returns true with sError filled. It returns false only when every upload
        /// failed or an exception was thrown.
        /// </summary>
        public bool UploadSFile(out string sError, out string sInfo)
        {
            sError = String.Empty;
            sInfo = String.Empty;

            if (!SelectDevice())
                return false;

            var listRes = new List<UploadResult>();
            try
            {
                listRes = _sign.UploadAllZ().ToList();

                sError = String.Join(Environment.NewLine , listRes.Where(x => !x.Success).Select(x =>
                    {
                        string errorMessage = x.ErrorMessage;
                        // Semicolon-form errors carry codes in the second and third fields. For
                        // example, "x;3;12" gives error code 3, and 12 is the Z number placed in
                        // the sZAlreadySent text. The message needs at least three fields for
                        // these indexes.
                        if (errorMessage.Contains(";"))
                        {
                            string[] res = errorMessage.Split(';');
                            short resErr = Convert.ToInt16(res[1]);
                            short resZErr = Convert.ToInt16(res[2]);
                            string retVal = GetUploadZFileErrorString(resErr, resZErr);
                            miFiscalHelper.AppendErrorLog("UploadSReport", resErr.ToString() + " - " + retVal);
                            return retVal;
                        }
                        else
                        {
                            miFiscalHelper.AppendErrorLog("UploadSReport", errorMessage);
                            return errorMessage;
                        }
                    }));
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                miFiscalHelper.AppendErrorLog("UploadSReport", sError);
                return false;
            }

            var bSuccess = listRes.Any(x => x.Success) || listRes.Count == 0;
            if (listRes.Any(x => x.Success))
                GetTmpFilesPeriod();

            if (listRes.Count == 0)
            {
                sInfo = Resources.sNoSFilesToUpload;
            }

            return bSuccess;
        }

        /// <summary>
        /// Returns -1 only when the device cannot be opened. Otherwise it returns 1, with any
        /// upload or exception error in sError.
        /// </summary>
        public int UploadTmpFiles(out string sError)
        {
            sError = String.Empty;

            if (!SelectDevice())
                return -1;

            try
            {
                UploadTmpResult res = _sign.UploadTMP();
                if (!string.IsNullOrEmpty(res?.ErrMessage))
                {
                    var msg = res.ErrMessage;
                    // Uses the same semicolon layout as UploadSFile: second field is the error
                    // code, third is the Z number.
                    if (msg.Contains(";"))
                    {
                        string[] resAr = msg.Split(';');
                        short resErr = Convert.ToInt16(resAr[1]);
                        short resZErr = Convert.ToInt16(resAr[2]);
                        var retVal = GetUploadZFileErrorString(resErr, resZErr);
                        miFiscalHelper.AppendErrorLog("UploadTmpFiles", resErr.ToString() + " - " + retVal);
                        sError = retVal;
                    }
                    else
                    {
                        miFiscalHelper.AppendErrorLog("UploadTmpFiles", msg);
                        sError = msg;
                    }
                }
                else
                {
                    // On an error-free reply, the current time and the reply's interval in minutes
                    // replace the stored upload info.
                    miFiscalHelper.SaveTmpUploadInfo(new miFiscalTmpUploadInfo() { LastPost = DateTime.Now, Period = res.TmpUploadIntervalMinutes });
                }
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                miFiscalHelper.AppendErrorLog("UploadTmpFiles", sError);
            }

            return 1;
        }

        /// <summary>
        /// Overwrites the upload-info file with the device's last temporary-upload time and last
        /// known interval in minutes. Returns false only when the device cannot be opened.
        /// </summary>
        public bool GetTmpFilesPeriod()
        {
            if (!SelectDevice())
                return false;

            var currentInterval = _sign.GetLastKnownTmpIntervalMinutes();
            var tmpInfo = _sign.GetLastTMPInfo();
            miFiscalHelper.SaveTmpUploadInfo(new miFiscalTmpUploadInfo()
            { LastPost = tmpInfo.LastUploadTime, Period = currentInterval });
            return true;
        }

        /// <summary>
        /// Builds two entries from device state. The first is the last issued Z with its date and
        /// status 0, and the second is the last uploaded Z with status 1 and no date. For example,
        /// last Z 120 and last uploaded 118 give {No 120, Status 0} then {No 118, Status 1}.
        /// </summary>
        public List<miZUploadInfo> GetZUploadInfos(out string sError)
        {
            sError = String.Empty;

            int lastUploaded = _sign.GetLastUploadedZ();
            int lastZ = _sign.GetDeviceInfo().LastZ;
            DateTime lastZDate = _sign.GetDeviceInfo().LastZDate;

            return new List<miZUploadInfo>()
            {
                new miZUploadInfo()
                {
                    IssueDate = lastZDate,
                    No = lastZ,
                    Status = 0 //ReportIssued 
                },

                new miZUploadInfo()
                {
                    No = lastUploaded,
                    Status = 1 //Uploaded
                }
            };
        }
        /// <summary>
        /// Tries up to five times to sign the file's text, reading the file again with ISO-8859-7
        /// on each attempt, and stops at the first OK reply. On success, the signature, the QR code
        /// URL and the first three CreatedFiles entries fill the result. If every attempt fails,
        /// those fields stay null and sError holds the last attempt's error. If the device cannot
        /// be opened, the method returns an empty result and an empty error.
        /// </summary>
        public miSignResult SignDocument(string fileToSign, miFiscalELine eLineObj, out string sError)
        {
            miSignResult signRes = new miSignResult();
            sError = string.Empty;
            if (!SelectDevice())
                return signRes;

            // An exception only sets sError, so a throwing attempt is retried like a failed reply.
            for (int retryNo = 0; retryNo < 5; retryNo++)
            {
                try
                {
                    SignatureReply reply = null;
                    var eData = GetEData(eLineObj);
                    string textToSign = System.IO.File.ReadAllText(fileToSign, Encoding.GetEncoding("iso-8859-7"));
                    reply = _sign.RequestSignature(textToSign, eData);

                    if (reply != null && reply.ReplyCode == ReplyCode.OK)
                    {
                        signRes.Signature = reply.Signature;
                        signRes.QRCode = reply.QRCodeUrl;
                        signRes.Atxt = reply.CreatedFiles[0];
                        signRes.Btxt = reply.CreatedFiles[1];
                        signRes.Etxt = reply.CreatedFiles[2];
                        // Clears any error left by an earlier failed attempt.
                        sError = string.Empty;
                        break;
                    }

                    sError = ReplyCodeToString(reply?.ReplyCode);
                    // Each failed reply adds a numbered line to a .err file beside the input
                    // document.
                    miFiscalHelper.CreateFileSignError(fileToSign, retryNo, (short)reply.ReplyCode, sError);
                    miFiscalHelper.AppendErrorLog("SignDocument", sError);
                }
                catch (Exception ex)
                {
                    sError = ex.Message;
                }
            }

            return signRes;
        }

        /// <summary>
        /// Both a false return from Open and an exception are logged and become false, so callers
        /// only ever see a bool.
        /// </summary>
        private bool SelectDevice()
        {
            try
            {
                if (!_sign.Open())
                {
                    miFiscalHelper.AppendErrorLog("SelectDevice", "Cannot connect: " + _settings.SerialNo);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                miFiscalHelper.AppendErrorLog("SelectDevice", e.Message);
                return false;
            }
        }

        private bool ValidateSerial()
        {
            if (!SelectDevice())
                return false;

            // The comparison ignores case, so a device ID of "abc123" matches a configured
            // "ABC123".
            if (!String.Equals(_sign.GetDeviceInfo().DeviceID, _settings.SerialNo, StringComparison.OrdinalIgnoreCase))
            {
                miFiscalHelper.AppendErrorLog("ValidateSerial", "SerialNumbers do not match");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a reply code to a localized message. Null, OK and unlisted codes give null.
        /// Communication and port-connection errors share one message, and a port-configuration
        /// error gives the timeout message.
        /// </summary>
        private string ReplyCodeToString(ReplyCode? replyCode)
        {
            string sRet = null;
            if (replyCode != null)
                switch (replyCode)
                {
                    case ReplyCode.OK:
                        break;
                    case ReplyCode.PAPER_ENDED:
                        sRet = Resources.sPaperEnd;
                        break;
                    case ReplyCode.Z_PASS_24:
                        sRet = Resources.sZPass24;
                        break;
                    case ReplyCode.FISCAL_DISABLED:
                        sRet = Resources.sFiscalDisabled;
                        break;
                    case ReplyCode.COMMUNICATION_ERROR:
                    case ReplyCode.PORT_CONNECTION_ERROR:
                        sRet = Resources.sConnectionError;
                        break;
                    case ReplyCode.PORT_CONFIGURATION_ERROR:
                        sRet = Resources.sFiscalTimeout;
                        break;
                    case ReplyCode.WRONG_RECEIPT_TYPE:
                        sRet = Resources.sWrongReceiptType;
                        break;
                    case ReplyCode.WRONG_EDATA:
                        sRet = Resources.sWrongEData;
                        break;
                    case ReplyCode.BUSY:
                        sRet = Resources.sDeviceBusy;
                        break;
                    case ReplyCode.UNKNOWN:
                        sRet = Resources.sFiscalUnknownError;
                        break;
                }
            return sRet;
        }

        /// <summary>
        /// ReceiptType joins the invoice type, tax and retention with '$', writing the amounts in
        /// invariant two-decimal form. For example, type 501 with tax 0 and retention 1.5 gives
        /// "501$0.00$1.50". The series loses its spaces and dashes, so "A - 1" becomes "A1".
        /// </summary>
        private EData GetEData(miFiscalELine eLineObj)
        {
            string receiptType = eLineObj.InvoiceType + "$" + miFiscalHelper.NumToStrF(eLineObj.TaxValue) + 
                "$" + miFiscalHelper.NumToStrF(eLineObj.RetentionValue);

            string receiptSeriesType = eLineObj.DocSeries.Replace(" ", "").Replace("-", "");

            if (!String.IsNullOrEmpty(eLineObj.CanceledInvoiceType))
            {
                string canceledSeries = eLineObj.CanceledDocSeries.Replace(" ", "").Replace("-", "");
                // For a cancelling document, the cancelled type, the cancelled number and the
                // cleaned cancelled series are appended after '#' marks, e.g.
                // "A1#<type>#<number>#<series>".
                receiptSeriesType = receiptSeriesType + "#" + eLineObj.CanceledInvoiceType + "#" + eLineObj.CanceledDocNumber + "#" + canceledSeries;
            }

            var iso = Encoding.GetEncoding("iso-8859-7");
            // Converts the series from UTF-8 to ISO-8859-7 and back, so characters that code page
            // lacks are replaced before the data is sent.
            receiptSeriesType = iso.GetString(Encoding.Convert(Encoding.UTF8, iso, Encoding.UTF8.GetBytes(receiptSeriesType)));

            // CurrencyType is always "0", whatever Currency holds on the line. There are five net
            // categories but only four VAT categories.
            return new EData()
            {
                IssuerTIN = eLineObj.TIN,
                CustomerTIN = eLineObj.CustomerTIN,
                ReceiptSeriesType = receiptSeriesType,
                ReceiptType = receiptType,
                ReceiptNo = eLineObj.DocNumber,
                NetA = eLineObj.ANetValue,
                NetB = eLineObj.BNetValue,
                NetC = eLineObj.CNetValue,
                NetD = eLineObj.DNetValue,
                NetE = eLineObj.ENetValue,
                VAT_A = eLineObj.AVAT,
                VAT_B = eLineObj.BVAT,
                VAT_C = eLineObj.CVAT,
                VAT_D = eLineObj.DVAT,
                ReceiptTotal = eLineObj.Total,
                CurrencyType = "0"
            };
        }

        /// <summary>
        /// The second argument is the last uploaded Z, shown in messages 3, 4 and 5; unknown codes
        /// give an empty string.
        /// </summary>
        private string GetUploadZFileErrorString(int errorCode, int lastUploadedZ)
        {
            string sRet = String.Empty;
            switch (errorCode)
            {
                case 1:
                    sRet = Resources.sTxtFileWrongName;
                    break;
                case 2:
                    sRet = Resources.sWrongSerialNumber;
                    break;
                case 3:
                    sRet = String.Format(Resources.sZAlreadySent, lastUploadedZ);
                    break;
                // Codes 4 and 5 produce the same missing-previous-Z message.
                case 4:
                    sRet = String.Format(Resources.sMissingPrevZ, lastUploadedZ);
                    break;
                case 5:
                    sRet = String.Format(Resources.sMissingPrevZ, lastUploadedZ);
                    break;
                case 6:
                    sRet = Resources.sWrongEncryption;
                    break;
                case 7:
                    sRet = Resources.sSendDataError;
                    break;
            }

            return sRet;
        }
    }
}
