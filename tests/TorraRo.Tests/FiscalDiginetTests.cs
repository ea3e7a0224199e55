/*
 * Drives each fiscal job of the kind-2 device through the object miFiscalHelper.CreateFiscal
 * returns. It then checks the results by reading the returned values, the files written into the
 * setting's signature folder, and the TMP upload info file. NewSetting makes a new folder on every
 * call, so each test starts with no signed documents or Z files. FileToSign and ELine supply the
 * document and its electronic data for SignDocument. Order matters: a Z report must be issued
 * before GetZUploadInfos or UploadSFile have anything to show. The last tests reach the same
 * settings through the service command and the CheckParamsF dialog.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TorraRo.FiscalFiles;
using TorraRo.Service;
using Xunit;

namespace TorraRo.Tests
{
    /// <summary>
    /// The fiscal jobs on the Diginet device (kind 2), through miFiscalHelper.CreateFiscal and the
    /// service, with the device's stand-in keeping its state in a new signature folder.
    /// </summary>
    public class FiscalDiginetTests
    {
        /// <summary>
        /// Serial put in every setting by NewSetting; the InitDeviceParams cases compare against
        /// it, and the lower-case copy of it is expected to pass as well.
        /// </summary>
        private const string Serial = "DGN00000001";

        /// <summary>
        /// Prepares the temp area and creates a new folder for each call. SignatureDirectory gets
        /// the path with a trailing backslash, while sigDir is handed back without one for the
        /// Directory calls in the tests.
        /// </summary>
        private static miFiscalSetting NewSetting(out string sigDir)
        {
            TestFiles.PrepareTemp();
            sigDir = TestFiles.NewFolder();
            return new miFiscalSetting()
            {
                Kind = miFiscalHelper.FiscalKind_DIGINET,
                ConnectionType = miFiscalConnectionTypeEnum.Ethernet,
                IPAddress = "127.0.0.1",
                SerialNo = Serial,
                SignatureDirectory = sigDir + "\\",
                GsisAesKey = "0123456789ABCDEF",
                GsisAddress = "https://gsis.invalid/upload"
            };
        }

        private static string FileToSign(string text)
        {
            // The GUID name gives two calls with the same text two distinct input files, and the
            // .err file SignDocument writes for a failure lands beside this one.
            string file = Path.Combine(TestFiles.BaseDir, "Temp", "FilesToSign", Guid.NewGuid().ToString("N") + ".txt");
            // Written as iso-8859-7 so the Greek text survives; the test reads the _a copy back in
            // the same encoding and expects it unchanged.
            File.WriteAllText(file, text, Encoding.GetEncoding("iso-8859-7"));
            return file;
        }

        private static miFiscalELine ELine(string tin)
        {
            // Fixed e-data for one retail document, where only the issuer TIN varies; net 10 plus
            // VAT 2.4 gives the total of 12.4.
            return new miFiscalELine()
            {
                TIN = tin,
                CustomerTIN = "000000000",
                DocSeries = "ΑΛΠ",
                DocNumber = "15",
                InvoiceType = "11.1",
                OfficialDateTime = DateTime.Now,
                ANetValue = 10m,
                AVAT = 2.4m,
                Total = 12.4m
            };
        }

        /// <summary>
        /// Without the signature check no _a file may appear. With it, exactly one appears, and it
        /// must contain the TIN passed in, e.g. 123456789.
        /// </summary>
        [Theory]
        [InlineData(false, null)]
        [InlineData(true, "123456789")]
        public void TestDevice_ChecksCommunicationAndSignsTheTestDocument(bool checkSignature, string tin)
        {
            string sigDir;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(NewSetting(out sigDir));

            string sError;
            Assert.True(fiscal.TestDevice(checkSignature, tin, out sError), sError);
            Assert.Equal(String.Empty, sError);

            string[] aFiles = Directory.GetFiles(sigDir, "*_a.txt");
            Assert.Equal(checkSignature ? 1 : 0, aFiles.Length);
            if (checkSignature)
                Assert.Contains(tin, File.ReadAllText(aFiles[0], Encoding.GetEncoding("iso-8859-7")));
        }

        /// <summary>
        /// Two different failures, an address where nothing answers and the local address with the
        /// signature folder deleted, must both give the same connection error text.
        /// </summary>
        [Theory]
        [InlineData("10.0.0.9", false)]
        [InlineData("127.0.0.1", true)]
        public void TestDevice_UnreachableDeviceGivesConnectionError(string ipAddress, bool removeFolder)
        {
            string sigDir;
            miFiscalSetting setting = NewSetting(out sigDir);
            setting.IPAddress = ipAddress;
            if (removeFolder)
                Directory.Delete(sigDir);

            string sError;
            Assert.False(miFiscalHelper.CreateFiscal(setting).TestDevice(false, null, out sError));
            Assert.Equal(Resources.sConnectionError, sError);
        }

        /// <summary>
        /// A Z report is issued and its _z file deleted. InitDeviceParams with a matching serial
        /// must then succeed and write that file back. A wrong serial must fail and leave the file
        /// missing.
        /// </summary>
        [Theory]
        [InlineData(Serial, true)]
        [InlineData("dgn00000001", true)]
        [InlineData("DGN99999999", false)]
        public void InitDeviceParams_ChecksSerialThenRestoresMissingZFiles(string serialNo, bool expected)
        {
            string sigDir;
            miFiscalSetting setting = NewSetting(out sigDir);
            string sError;
            Assert.True(miFiscalHelper.CreateFiscal(setting).IssueZReport(out sError), sError);
            string zFile = Directory.GetFiles(sigDir, "*_z.txt").Single();
            File.Delete(zFile);

            setting.SerialNo = serialNo;
            // A new fiscal object is built from the changed setting, so the check runs against the
            // serial under test.
            Assert.Equal(expected, miFiscalHelper.CreateFiscal(setting).InitDeviceParams("0", out sError));
            Assert.Equal(expected, File.Exists(zFile));
        }

        [Fact]
        public void SignDocument_GivesSignatureQrCodeAndFiles()
        {
            string sigDir;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(NewSetting(out sigDir));
            string text = "ΑΠΟΔΕΙΞΗ ΛΙΑΝΙΚΗΣ 15\r\nΣΥΝΟΛΟ 12.40\r\n";

            string sError;
            miSignResult first = fiscal.SignDocument(FileToSign(text), ELine("123456789"), out sError);
            Assert.Equal(String.Empty, sError);
            // The signature must be exactly 40 upper-case hex characters, and the QR code an https
            // link that holds it.
            Assert.Matches("^[0-9A-F]{40}$", first.Signature);
            Assert.Contains(first.Signature, first.QRCode);
            Assert.StartsWith("https://", first.QRCode);
            Assert.Equal(text, File.ReadAllText(first.Atxt, Encoding.GetEncoding("iso-8859-7")));
            Assert.StartsWith(first.Signature, File.ReadAllText(first.Btxt));
            // The e-data line starts with issuer TIN, customer TIN, series, the type followed by
            // two $0.00 amounts, the document number and the net value, where 10m is printed as
            // 10.00.
            Assert.StartsWith("123456789;000000000;ΑΛΠ;11.1$0.00$0.00;15;10.00", File.ReadAllText(first.Etxt, Encoding.GetEncoding("iso-8859-7")));

            // The same document signed again is a new document of the device.
            miSignResult second = fiscal.SignDocument(FileToSign(text), ELine("123456789"), out sError);
            Assert.NotEqual(first.Signature, second.Signature);
            Assert.NotEqual(first.Atxt, second.Atxt);
        }

        [Fact]
        public void SignDocument_WithoutIssuerTinIsWrongEData()
        {
            string sigDir;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(NewSetting(out sigDir));
            string file = FileToSign("ΑΠΟΔΕΙΞΗ");

            string sError;
            miSignResult result = fiscal.SignDocument(file, ELine(""), out sError);
            Assert.Null(result.Signature);
            Assert.Equal(Resources.sWrongEData, sError);
            // Five tries, each one noted in the .err file beside the document.
            Assert.Equal(5, File.ReadAllLines(Path.ChangeExtension(file, ".err")).Length);
            Assert.Empty(Directory.GetFiles(sigDir, "*_a.txt"));
        }

        /// <summary>
        /// Two Z reports in a row: the first counts the two signed documents and the second counts
        /// none. zFiles[0] is the first report only if the file names sort in issue order.
        /// </summary>
        [Fact]
        public void IssueZReport_ClosesTheDayWithItsDocuments()
        {
            string sigDir;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(NewSetting(out sigDir));
            string sError;
            fiscal.SignDocument(FileToSign("A"), ELine("123456789"), out sError);
            fiscal.SignDocument(FileToSign("B"), ELine("123456789"), out sError);

            Assert.True(fiscal.IssueZReport(out sError), sError);
            Assert.True(fiscal.IssueZReport(out sError), sError);

            string[] zFiles = Directory.GetFiles(sigDir, "*_z.txt").OrderBy(x => x).ToArray();
            Assert.Equal(2, zFiles.Length);
            Assert.Contains("Documents=2", File.ReadAllLines(zFiles[0]));
            Assert.Contains("Documents=0", File.ReadAllLines(zFiles[1]));

            // Entry 0 carries the number of the latest Z issued (2 after two reports) and today's
            // issue date. Entry 1 carries the number uploaded so far, still 0 because nothing was
            // uploaded.
            var infos = fiscal.GetZUploadInfos(out sError);
            Assert.Equal(2, infos[0].No);
            Assert.Equal(0, infos[0].Status);
            Assert.Equal(DateTime.Today, infos[0].IssueDate.Value.Date);
            Assert.Equal(0, infos[1].No);
            Assert.Equal(1, infos[1].Status);
        }

        /// <summary>
        /// With AutoUploadSFile set, issuing a Z also uploads it. With a key, the call succeeds and
        /// the uploaded number moves to 1. With an empty key, the whole call returns false with an
        /// error and nothing counts as uploaded.
        /// </summary>
        [Theory]
        [InlineData("0123456789ABCDEF", true, 1)]
        [InlineData("", false, 0)]
        public void IssueZReport_AutoUploadNeedsTheKey(string aesKey, bool expected, int lastUploaded)
        {
            string sigDir;
            miFiscalSetting setting = NewSetting(out sigDir);
            setting.AutoUploadSFile = 1;
            setting.GsisAesKey = aesKey;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(setting);

            string sError;
            Assert.Equal(expected, fiscal.IssueZReport(out sError));
            Assert.Equal(expected, sError == String.Empty);
            Assert.Equal(lastUploaded, fiscal.GetZUploadInfos(out sError)[1].No);
        }

        /// <summary>
        /// With no Z issued, the upload still returns true but reports that no files wait. After
        /// two Z reports, one call uploads both and moves the uploaded number to 2.
        /// </summary>
        [Fact]
        public void UploadSFile_UploadsThePendingZ()
        {
            string sigDir;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(NewSetting(out sigDir));
            string sError, sInfo;
            Assert.True(fiscal.UploadSFile(out sError, out sInfo));
            Assert.Equal(Resources.sNoSFilesToUpload, sInfo);

            fiscal.IssueZReport(out sError);
            fiscal.IssueZReport(out sError);
            Assert.True(fiscal.UploadSFile(out sError, out sInfo));
            Assert.Equal(String.Empty, sError);
            Assert.Equal(2, fiscal.GetZUploadInfos(out sError)[1].No);
        }

        /// <summary>
        /// A null key makes the S-file upload fail with the wrong-encryption text and leaves the
        /// uploaded number at 0.
        /// </summary>
        [Fact]
        public void Uploads_WithoutKeyGiveWrongEncryption()
        {
            string sigDir;
            miFiscalSetting setting = NewSetting(out sigDir);
            setting.GsisAesKey = null;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(setting);
            string sError, sInfo;
            fiscal.IssueZReport(out sError);

            Assert.False(fiscal.UploadSFile(out sError, out sInfo));
            Assert.Equal(Resources.sWrongEncryption, sError);
            Assert.Equal(0, fiscal.GetZUploadInfos(out sError)[1].No);

            // The TMP upload's coded error is reported too, though the call itself answers 1.
            Assert.Equal(1, fiscal.UploadTmpFiles(out sError));
            Assert.Equal(Resources.sWrongEncryption, sError);
        }

        [Fact]
        public void TmpUpload_WritesFiscalTmpUploadDat()
        {
            string sigDir;
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(NewSetting(out sigDir));
            // Deleting the TMP upload file first means GetTmpUploadInfo reflects only what the
            // calls below write.
            File.Delete(miFiscalHelper.TmpUploadFile);

            // A new device counts its first period from now, so that MainF's TMP worker can wait.
            DateTime before = DateTime.Now.AddSeconds(-1);
            // The period query writes LastPost and Period into the TMP upload file that
            // GetTmpUploadInfo reads back.
            Assert.True(fiscal.GetTmpFilesPeriod());
            miFiscalTmpUploadInfo info = miFiscalHelper.GetTmpUploadInfo();
            Assert.InRange(info.LastPost.Value, before, DateTime.Now);
            Assert.Equal(60, info.Period);

            string sError;
            Assert.Equal(1, fiscal.UploadTmpFiles(out sError));
            Assert.Equal(String.Empty, sError);
            info = miFiscalHelper.GetTmpUploadInfo();
            Assert.InRange(info.LastPost.Value, before, DateTime.Now);
            Assert.Equal(60, info.Period);

            // Refreshed from the device, which recorded the upload.
            File.Delete(miFiscalHelper.TmpUploadFile);
            Assert.True(fiscal.GetTmpFilesPeriod());
            Assert.InRange(miFiscalHelper.GetTmpUploadInfo().LastPost.Value, before, DateTime.Now);
        }

        /// <summary>
        /// An unreachable device makes the TMP upload return -1, unlike the 1 returned both on
        /// success and on a coded error, and makes the period query return false.
        /// </summary>
        [Fact]
        public void TmpUpload_UnreachableDeviceGivesMinusOne()
        {
            string sigDir;
            miFiscalSetting setting = NewSetting(out sigDir);
            setting.IPAddress = "10.0.0.9";
            ImiFiscalMethods fiscal = miFiscalHelper.CreateFiscal(setting);

            string sError;
            Assert.Equal(-1, fiscal.UploadTmpFiles(out sError));
            Assert.False(fiscal.GetTmpFilesPeriod());
        }

        /// <summary>
        /// Runs ZREPORT through the service host with the setup saved to disk. The command succeeds
        /// and leaves one _z file only when the device answers.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("10.0.0.9", false)]
        public void Service_ZReportCommand(string ipAddress, bool expected)
        {
            // Both cultures are saved and restored in finally, so any culture the command sets on
            // this thread does not carry into later tests.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                string sigDir;
                miTorraRoSetup setup = new miTorraRoSetup() { LanguageCode = "en-US" };
                setup.FiscalSetup = NewSetting(out sigDir);
                setup.FiscalSetup.IPAddress = ipAddress;
                TestFiles.SaveSetup(setup);

                var resp = new miTorraRoServiceHost().ExecuteCommand("ZREPORT", "[]");
                Assert.Equal(expected, resp.OK);
                Assert.Equal(expected ? 1 : 0, Directory.GetFiles(sigDir, "*_z.txt").Length);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    

        [Theory]
        [InlineData("", DialogResult.Cancel)]
        [InlineData("123456789", DialogResult.OK)]
        public void CheckParamsF_SignatureTestNeedsTheTin(string tin, DialogResult expected)
        {
            // OK is pressed once the dialog shows; a message box that opens is closed and then the
            // dialog, which stayed open, is cancelled.
            string boxCaption = null;
            // The 200 ms timer fires on the UI thread inside the message loop that ShowDialog
            // runs, so it can act on the modal dialog.
            using (CheckParamsF dialog = new CheckParamsF())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer() { Interval = 200 })
            {
                dialog.GetSignature = true;
                dialog.CompanyTin = tin;
                // BeginInvoke defers the OK click until Shown has returned, so the dialog is fully
                // up before it is pressed; the timer starts at the same moment.
                dialog.Shown += (s, e) => dialog.BeginInvoke(new Action(() =>
                {
                    timer.Start();
                    dialog.AcceptButton.PerformClick();
                }));
                timer.Tick += (s, e) =>
                {
                    // Looks for a form owned by the dialog and records its caption before closing
                    // it. On a later tick with no such form, the dialog is cancelled.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Owner == dialog);
                    if (box != null)
                    {
                        boxCaption = box.Text;
                        box.Close();
                    }
                    else
                    {
                        dialog.CancelButton.PerformClick();
                    }
                };

                Assert.Equal(expected, dialog.ShowDialog());
                // With no TIN the box caption must be the trader-TIN text and the result Cancel.
                // With a TIN no box opens and OK stands.
                Assert.Equal(expected == DialogResult.Cancel ? Resources.sTraderTin : null, boxCaption);
            }
        }
    }
}
