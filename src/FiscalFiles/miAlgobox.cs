/*
 * Drives a fiscal signing device through a COM or .NET component that is bound at run time through
 * `dynamic`: device tests, document signing, Z reports, checks of stored fiscal files and uploads
 * to the tax server. The component's Type is looked up once, in TestDevice or InitDeviceParams,
 * and cached in a static field. One of those two must run first, because SelectDevice creates a
 * fresh component instance from that type for every operation. Each public operation pairs
 * SelectDevice with ReleaseDevice, which drops the instance. Device calls report failure through a
 * non-zero status passed back by ref, and that status is turned into error text and log entries.
 */
namespace TorraRo.FiscalFiles
{
    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;

    internal class miAlgobox : ImiFiscalMethods
    {
        /// <summary>
        /// Shared by all instances and set only by a lookup that succeeds. A failed lookup leaves
        /// it null, so the next TestDevice or InitDeviceParams call tries again.
        /// </summary>
        private static Type _AlgoBoxType;
        private miFiscalSetting _Settings;
        /// <summary>
        /// Holds the component instance only between SelectDevice and ReleaseDevice.
        /// UploadSFileCore and the device-calling methods use it without a null check.
        /// </summary>
        private dynamic _Box;

        public miAlgobox(miFiscalSetting setting)
        {
            _Settings = setting;
        }

        #region private methods

        /// <summary>
        /// Resolves the component by its ProgID. Where that cannot be done (no COM under Mono, or
        /// the component is not registered), the type of that name in the AlgoDll_webUpdate
        /// assembly beside the program is used; when that is missing too, the lookup throws.
        /// </summary>
        private static Type GetAlgoBoxType()
        {
            try
            {
                return Type.GetTypeFromProgID("AlgoDll_webUpdate.Box", true);
            }
            catch (Exception)
            {
                return Type.GetType("AlgoDll_webUpdate.Box, AlgoDll_webUpdate", true);
            }
        }

        /// <summary>
        /// Appends one record line to the file to sign, as a new line written in ISO-8859-7. The
        /// line is the field values joined by the component's delimiter, or by "/" when that
        /// delimiter is null or empty, and wrapped in "[&lt;]" and "[&gt;]". A null line object
        /// writes nothing.
        /// </summary>
        private void AppendClsRecordHeader(
            string fileToSign,
            miFiscalELine eLineObj,
            string sFieldDelimiter)
        {
            if (eLineObj == null) return;

            string line = "[<]{0}[>]";
            string sDelimiter = (string.IsNullOrEmpty(sFieldDelimiter) ? @"/" : sFieldDelimiter);

            List<string> lineValues = new List<string>();
            lineValues.Add(eLineObj.TIN);
            lineValues.Add(eLineObj.CustomerTIN);

            // Keeps an empty third field, so the fields after it stay at their fixed positions.
            string atk = string.Empty;
            lineValues.Add(atk);

            // The date is written as day, month, four-digit year, hour and minute with no
            // separators.
            lineValues.Add(eLineObj.OfficialDateTime.ToString("ddMMyyyyHHmm"));

            // Invoice type, tax value and retention value are packed into one field and separated
            // by "$".
            string sFP = eLineObj.InvoiceType + "$" + miFiscalHelper.NumToStrF(eLineObj.TaxValue) + "$" + miFiscalHelper.NumToStrF(eLineObj.RetentionValue);
            lineValues.Add(sFP);

            // Spaces and hyphens are removed from the series. For example, "A - 1" becomes "A1";
            // with canceled type "501", canceled number "12" and canceled series "B 2", the field
            // becomes "A1#501#12#B2".
            string series = eLineObj.DocSeries.Replace(" ", "").Replace("-", "");
            if (!string.IsNullOrEmpty(eLineObj.CanceledInvoiceType))
            {
                string cSeries = eLineObj.CanceledDocSeries.Replace(" ", "").Replace("-", "");
                series = $@"{series}#{eLineObj.CanceledInvoiceType}#{eLineObj.CanceledDocNumber}#{cSeries}";
            }

            Encoding encoding = Encoding.GetEncoding("iso-8859-7");
            // The series is round-tripped through ISO-8859-7 so that it holds only characters that
            // code page can encode. Any other character comes back as the encoder's replacement
            // character.
            series = encoding.GetString(Encoding.Convert(Encoding.UTF8, encoding, Encoding.UTF8.GetBytes(series)));
            lineValues.Add(series);

            lineValues.Add(eLineObj.DocNumber.ToString());

            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.ANetValue));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.BNetValue));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.CNetValue));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.DNetValue));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.ENetValue));

            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.AVAT));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.BVAT));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.CVAT));
            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.DVAT));

            lineValues.Add(miFiscalHelper.NumToStrF(eLineObj.Total));

            // An extra trailing "0" field is added only when the currency is exactly "€". Any
            // other currency leaves the line one field shorter.
            if (eLineObj.Currency == "€")
            {
                lineValues.Add("0");
            }

            string sLineValues = string.Join(sDelimiter, lineValues);
            line = string.Format(line, sLineValues);

            File.AppendAllText(fileToSign, Environment.NewLine + line, encoding);
        }

        #endregion
        
        #region tax core test, sign, etc...
        /// <summary>
        /// Produces a Z report through the device, creating tax files and sending them when
        /// AutoUploadSFile is 1. A non-zero status is logged and its message returned in sError.
        /// SelectDevice runs outside any try block, so an exception from it propagates to the
        /// caller.
        /// </summary>
        public bool IssueZReport(out string sError)
        {
            sError = string.Empty;
            SelectDevice();

            short zNum = 0;
            string sMessage = string.Empty;
            string port = this.GetAlgoPort();

            dynamic target = _Box;

            target.createTaxFiles = true;
            target.sendTaxFiles = this._Settings.AutoUploadSFile == 1;
            target.MakeZReport(port, ref zNum, ref sMessage, true, "");

            if (zNum != 0)
            {
                miFiscalHelper.AppendErrorLog("IssueZReport", $"{zNum} - {sMessage}");
                sError = sMessage;
            }

            // The temp-upload status file is read whether the report succeeded or not.
            if (_Settings.UploadStmpFile == 1)
            {
                GetTmpFilesPeriod();
            }

            ReleaseDevice();

            return zNum == 0;
        }

        /// <summary>
        /// Requires an instance already selected by the caller. It sends stored files without
        /// creating new ones, and maps a non-zero status through GetUploadErrorString.
        /// </summary>
        private short UploadSFileCore(out string sError)
        {
            sError = string.Empty;

            _Box.createTaxFiles = false;
            _Box.sendTaxFiles = true;
            short result = _Box.updateServer(_Settings.SerialNo, true);

            if (result != 0)
            {
                sError = GetUploadErrorString(result);
                miFiscalHelper.AppendErrorLog("UploadSReport", $"{result} - {sError}");
            }

            return result;
        }

        /// <summary>
        /// sInfo is always returned empty. Success means the upload status was 0.
        /// </summary>
        public bool UploadSFile(out string sError, out string sInfo)
        {
            sError = string.Empty;
            sInfo = string.Empty;

            SelectDevice();

            short retLevel = UploadSFileCore(out sError);
            ReleaseDevice();

            return retLevel == 0;
        }

        /// <summary>
        /// Uploads temporary files and returns the device's period number. A negative result is an
        /// error code that is mapped to text. A result of zero or more is saved together with the
        /// current local time as the last post.
        /// </summary>
        public int UploadTmpFiles(out string sError)
        {
            sError = string.Empty;

            SelectDevice();
            _Box.createTaxFiles = false;
            _Box.sendTaxFiles = true;
            short period = _Box.updateServerTMP(_Settings.SerialNo, true, false);

            if (period < 0)
            {
                sError = GetUploadTmpFilesErrorString(period);
                miFiscalHelper.AppendErrorLog("UploadTmpFiles", $"{period} - {sError}");
            }
            else
            {
                // save status
                var uploadInfo = new miFiscalTmpUploadInfo
                {
                    LastPost = DateTime.Now,
                    Period = period
                };
                miFiscalHelper.SaveTmpUploadInfo(uploadInfo);
            }
            ReleaseDevice();
            return period;
        }

        // get upload date & period from file
        public bool GetTmpFilesPeriod()
        {
            bool bResult = false;

            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "3rdParty", _Settings.SerialNo + "svr.dat");
            if (File.Exists(filePath))
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                try
                {
                    byte[] aDateTime = new byte[8];
                    Array.Copy(bytes, 0, aDateTime, 0, 8);
                    DateTime dt = DateTime.FromOADate(BitConverter.ToDouble(aDateTime, 0));

                    byte[] aPeriod = new byte[2];
                    Array.Copy(bytes, 8, aPeriod, 0, 2);
                    short period = BitConverter.ToInt16(aPeriod, 0);

                    // save status
                    var uploadInfo = new miFiscalTmpUploadInfo
                    {
                        LastPost = dt,
                        Period = period
                    };
                    miFiscalHelper.SaveTmpUploadInfo(uploadInfo);

                    bResult = true;
                }
                catch (Exception)
                {
                }
            }
            return bResult;
        }

        /// <summary>
        /// Lists the Z records stored in the Access database under
        /// SignatureDirectory\SerialNo\toSend. A missing folder or database gives an empty list
        /// with no error. An open or read failure puts the exception message in sError and returns
        /// the rows read before it.
        /// </summary>
        public List<miZUploadInfo> GetZUploadInfos(out string sError)
        {
            sError = string.Empty;
            var oList = new List<miZUploadInfo>();

            string folderPath = Path.Combine(_Settings.SignatureDirectory, _Settings.SerialNo, "toSend");
            if (!Directory.Exists(folderPath))
            {
                return oList;
            }

            string sDb = Path.Combine(folderPath, "sFilesDb.mdb");
            if (!File.Exists(sDb))
            {
                return oList;
            }


            string connString = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sDb;

            // OleDb binds "?" placeholders by position, so the parameter name below has no effect
            // on binding.
            string sql = "SELECT * FROM sFiles WHERE nEAFDSSSerialNumber=?";
            using (OleDbConnection connection = new OleDbConnection(connString))
            {
                OleDbCommand command = new OleDbCommand(sql, connection);
                // A null serial number is sent as an empty string, because a null parameter value
                // cannot be passed to OleDb.
                command.Parameters.AddWithValue("@serialNo", (object)this._Settings.SerialNo ?? string.Empty);
                try
                {
                    connection.Open();

                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var oEntity = new miZUploadInfo();
                            oEntity.No = Convert.ToInt32(reader["zNumber"]);
                            oEntity.IssueDate = Convert.ToDateTime(reader["issueDate"]);
                            oEntity.Status = Convert.ToInt16(reader["status"]);
                            oList.Add(oEntity);
                        }
                    }
                }
                catch (Exception exc)
                {
                    sError = exc.Message;
                }
            }
            return oList;
        }

        /// <summary>
        /// Creates a fresh component instance each time, so no component state carries over between
        /// operations. Server addresses are overridden only when the settings give non-empty
        /// values; otherwise the component keeps its own defaults. Fails when the type is still
        /// null.
        /// </summary>
        private void SelectDevice()
        {
            _Box = Activator.CreateInstance(_AlgoBoxType, true);

            var gsisAddress = this._Settings.GsisAddress;
            if (!string.IsNullOrEmpty(this._Settings.GsisAddress))
            {
                _Box.webServer = gsisAddress;
            }

            if (!string.IsNullOrEmpty(this._Settings.GsisQRAddress))
            {
                _Box.QRServer = this._Settings.GsisQRAddress;
            }
        }

        /// <summary>
        /// Sends the "t/" status command and, when checkSignature is set and a TIN is given, also
        /// signs a test file. The test file is made of the formatted test text followed by a record
        /// line with fixed values. The result reflects the status of the last command that ran, so
        /// a signing failure also returns false.
        /// </summary>
        public bool TestDevice(bool checkSignature, string sTin, out string sError)
        {
            sError = string.Empty;
            try
            {
                if (_AlgoBoxType == null)
                {
                    // The component's type is looked up once and cached in a static field shared
                    // by all instances. The lookup throws when neither the registered component
                    // nor its assembly beside the program is found, and that exception is turned
                    // into a message here.
                    _AlgoBoxType = GetAlgoBoxType();
                }
            }
            catch (Exception)
            {
                sError = Resources.sFiscalNotRegistered;
            }

            if (_AlgoBoxType == null)
            {
                return false;
            }

            try
            {
                this.SelectDevice();
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }

            string port = this.GetAlgoPort();

            short zNum = 0;
            string txtResp = string.Empty;

            dynamic target = _Box;
            // The component's status and response come back through the ref arguments. A non-zero
            // status ends the test before any signing is tried.
            target.SendCommand_(port, "t/", ref zNum, ref txtResp, true, "");

            if (zNum != 0)
            {
                this.ReleaseDevice();
                sError = txtResp;
                return false;
            }

            if (checkSignature && !string.IsNullOrEmpty(sTin))
            {
                target.createTaxFiles = true;
                target.sendTaxFiles = false;
                
                string sText = string.Format(NonResources.TestToSign, sTin, DateTime.Now.Date.ToString("dd/MM/yyyy"));
                // The timestamp down to seconds gives each test run its own file name.
                string signFile = "TestTextToSign_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".txt";
                string testTextFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "FilesToSign", signFile);
                Encoding encoding = Encoding.GetEncoding("iso-8859-7");
                File.AppendAllText(testTextFile, sText, encoding);

                miFiscalELine eLines = new miFiscalELine();
                eLines.TIN = sTin;
                eLines.CustomerTIN = "000000000";
                eLines.DocSeries = "ΤΕΣΤ";
                eLines.DocNumber = "0";
                eLines.OfficialDateTime = DateTime.Now.Date;
                eLines.Currency = "€";
                eLines.InvoiceType = "501";
                this.AppendClsRecordHeader(testTextFile, eLines, target.sFieldDelimiter);

                string lines = string.Empty;
                target.Sign_(port, testTextFile, ref zNum, ref txtResp, true, ref lines, false);

                if (zNum != 0)
                {
                    // Retry number 0 is recorded because the test signs only once.
                    SaveSignError(testTextFile, 0, zNum, txtResp);
                    sError = txtResp;
                }
                else
                {
                    string Atext = Convert.ToString(target.Atxt_File);
                    string Btext = Convert.ToString(target.Btxt_File);
                    string Ctext = Convert.ToString(target.Ctxt_File);
                }
            }

            this.ReleaseDevice();

            if (zNum != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always returns true with an empty error, whether or not an instance was held.
        /// </summary>
        public bool ReleaseDevice(out string sError)
        {
            sError = string.Empty;

            if (_Box != null)
            {
                _Box = null;
            }
            return true;
        }

        private void ReleaseDevice()
        {
            if (_Box != null)
            {
                _Box = null;
            }
        }

        /// <summary>
        /// A serial connection becomes "com" plus the port setting; for example, port 3 gives
        /// "com3". Any other connection type passes the IP address unchanged. Null settings give an
        /// empty string.
        /// </summary>
        private string GetAlgoPort()
        {
            string sPort = string.Empty;

            if (this._Settings == null)
            {
                return sPort;
            }

            if (this._Settings.ConnectionType == miFiscalConnectionTypeEnum.Serial)
            {
                sPort = "com" + this._Settings.Port;
            }
            else
            {
                sPort = this._Settings.IPAddress;
            }

            return sPort;
        }

        /// <summary>
        /// Runs the device's file check over a Z range. The range is passed as "from-to" only when
        /// both bounds are given, for example 5 and 9 give "5-9". Otherwise an empty string is
        /// passed.
        /// </summary>
        public bool CheckDeviceFiles(short? fromZ, short? toZ, out string sError)
        {
            sError = string.Empty;

            short zNum = 0;
            string sMessage = string.Empty;

            this.SelectDevice();
            dynamic target = _Box;
            string port = this.GetAlgoPort();
            string zRange = "";
            if (fromZ != null && toZ != null)
            {
                zRange = fromZ.ToString() + "-" + toZ.ToString();
            }

            target.createTaxFiles = true;
            target.sendTaxFiles = this._Settings.AutoUploadSFile == 1;
            target.CheckBoxSystem(port, ref zNum, ref sMessage, true, zRange);
            this.ReleaseDevice();

            if (zNum != 0)
            {
                sError = sMessage;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the component type if needed and writes AlgoDll.ini. It then activates the
        /// application for the serial number and stores the ministry AES key on the component. The
        /// component must be selected after the ini file is written.
        /// </summary>
        public bool InitDeviceParams(string info, out string sError)
        {
            sError = string.Empty;
            try
            {
                if (_AlgoBoxType == null)
                {
                    _AlgoBoxType = GetAlgoBoxType();
                }
            }
            catch (Exception)
            {
                sError = Resources.sFiscalNotRegistered;
            }

            if (_AlgoBoxType == null)
            {
                return false;
            }
            
            // The ini file holds two paths joined by ";", each with "$\" appended directly.
            // SignatureDirectory and BackupDirectory therefore need a trailing backslash. For
            // example, "d:\sig\" with no backup directory gives "d:\sig\$\;c:\bboxBackup\$\".
            string dllIni = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "3rdParty", "AlgoDll.ini");
            string dllPaths = @"c:\BBox\$\;c:\bboxBackup\";
            if (!string.IsNullOrEmpty(this._Settings.SignatureDirectory))
            {
                dllPaths = this._Settings.SignatureDirectory + @"$\;";
            }
            else
            {
                dllPaths = @"c:\BBox\$\;";
            }

            if (!string.IsNullOrEmpty(this._Settings.BackupDirectory))
            {
                dllPaths += this._Settings.BackupDirectory + @"$\";
            }
            else
            {
                dllPaths += @"c:\bboxBackup\$\";
            }

            File.WriteAllText(dllIni, dllPaths);

            this.SelectDevice();
            _Box.activateApplication(this._Settings.SerialNo);
            // setMinistryKey is an indexed property keyed by the serial number.
            _Box.setMinistryKey[_Settings.SerialNo] = _Settings.GsisAesKey;
            this.ReleaseDevice();

            return true;
        }

        /// <summary>
        /// Appends the record line once, then calls Sign_ up to five times until the status is 0.
        /// It waits 100 ms after each failure, and each failed attempt is written out with its
        /// index 0 to 4. On success the response message is the signature and the QR code comes
        /// back through the ref argument. Success is judged by a non-empty signature: otherwise
        /// sError gets the last failure message or the exception message, and the result's fields
        /// are left unset.
        /// </summary>
        public miSignResult SignDocument(string fileToSign, miFiscalELine eLineObj, out string sError)
        {
            miSignResult oResult = new miSignResult();
            sError = string.Empty;
            string sSignature = string.Empty;
            string Atxt = string.Empty;
            string Btxt = string.Empty;
            string Ctxt = string.Empty;
            string sQRCode = string.Empty;
            string sMessage = string.Empty;

            try
            {
                this.SelectDevice();

                dynamic target = _Box;
                target.createTaxFiles = true;
                target.sendTaxFiles = false;

                string port = this.GetAlgoPort();

                if (eLineObj != null)
                {
                    // Appended before the loop, so retries sign the same file without adding the
                    // record line again.
                    this.AppendClsRecordHeader(fileToSign, eLineObj, target.sFieldDelimiter);
                }

                for (int i = 0; i < 5; i++)
                {
                    short zNum = 0;
                    string sMessage2 = string.Empty;

                    // Cleared on every attempt, so only the message from the last failed attempt
                    // is kept.
                    sMessage = string.Empty;

                    target.Sign_(port, fileToSign, ref zNum, ref sMessage2, true, ref sQRCode, false);

                    if (zNum != 0)
                    {
                        SaveSignError(fileToSign, i, zNum, sMessage2);
                        sMessage = sMessage2;
                    }
                    else
                    {
                        sSignature = sMessage2;
                        Atxt = Convert.ToString(target.Atxt_File);
                        Btxt = Convert.ToString(target.Btxt_File);
                        Ctxt = Convert.ToString(target.Ctxt_File);
                    }

                    if (zNum == 0)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception exc)
            {
                sMessage = exc.Message;
            }
            finally
            {
                // Runs even when an exception is thrown, so no instance is held after signing.
                this.ReleaseDevice();
            }

            if (string.IsNullOrEmpty(sSignature))
            {
                sError = sMessage;
            }
            else
            {
                oResult.Signature = sSignature;
                oResult.QRCode = sQRCode;
                oResult.Atxt = Atxt;
                oResult.Btxt = Btxt;
                // The C text file content is returned in the result's Etxt field.
                oResult.Etxt = Ctxt;
            }

            return oResult;
        }

        /// <summary>
        /// Writes a per-attempt error file beside the document and a log entry under the name
        /// "SignDocument".
        /// </summary>
        private void SaveSignError(string fileToSign, int retryNo, short errorCode, string sError)
        {
            miFiscalHelper.CreateFileSignError(fileToSign, retryNo, errorCode, sError);
            miFiscalHelper.AppendErrorLog("SignDocument", sError);
        }

        /// <summary>
        /// Maps the status from a server update to a resource message. Codes that are not listed
        /// map to an empty string.
        /// </summary>
        private string GetUploadErrorString(int errorCode)
        {
            string sError = string.Empty;
            if (errorCode == -1)
            {
                sError = Resources.sGsisNoSFile;
            }
            else if (errorCode == -2)
            {
                sError = Resources.sGsisCannotUpdate;
            }
            else if (errorCode == -3)
            {
                sError = Resources.sGsisFailedConnect;
            }
            else if (errorCode == -4)
            {
                sError = Resources.sGsisInvalidKey;
            }
            else if (errorCode == -254)
            {
                sError = Resources.sGsisUpdateCancelled;
            }
            else if (errorCode == -253)
            {
                sError = Resources.sGsisZNumberNotFound;
            }

            return sError;
        }

        /// <summary>
        /// Maps negative results from a temp-file upload to resource messages. Codes that are not
        /// listed give an empty string.
        /// </summary>
        private string GetUploadTmpFilesErrorString(int errorCode)
        {
            string sError = string.Empty;
            if (errorCode == -1)
            {
                sError = Resources.sGsisTmpCannotUpdate;
            }
            else if (errorCode == -2)
            {
                sError = Resources.sGsisTmpFailedTmpFile;
            }
            else if (errorCode == -61)
            {
                sError = Resources.sGsisTmpFailedTmpEncFile;
            }
            else if (errorCode == -253)
            {
                sError = Resources.sGsisTmpNotFoundZ;
            }
            else if (errorCode == -254)
            {
                sError = Resources.sGsisTmpUserCancel;
            }
            else if (errorCode == -255)
            {
                sError = Resources.sGsisTmpReadAfter;
            }

            return sError;
        }

        #endregion
    }
}
