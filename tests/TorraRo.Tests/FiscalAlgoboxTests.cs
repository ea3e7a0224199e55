/*
 * Runs the kind 1 device through miFiscalHelper.CreateFiscal and ImiFiscalMethods: NewSetting
 * builds a setting with a random serial and fresh signature and backup folders, InitDevice calls
 * InitDeviceParams and fails the test on any error, and Sign writes a text under Temp/FilesToSign
 * and signs that file. Tests then follow the storage folder (signature folder plus serial) through
 * numbered Z periods, the toSend and sent folders, AlgoDll.ini and the per-serial svr.dat under
 * 3rdParty, and the service's ZREPORT command. The last test checks the Z range parsing of
 * VerifyFilesF by itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TorraRo.FiscalFiles;
using TorraRo.Service;
using Xunit;

namespace TorraRo.Tests
{
    /// <summary>
    /// The Algobox device (kind 1) through miAlgobox and the AlgoDll_webUpdate stand-in.
    /// </summary>
    public class FiscalAlgoboxTests
    {
        /// <summary>
        /// Set as the GsisAddress of each new setting and looked for in the sent/uploads.log line.
        /// </summary>
        private const string GsisAddress = "https://gsis.test/upload";

        private static miFiscalSetting NewSetting()
        {
            TestFiles.PrepareTemp();
            // The ini and svr.dat files are expected under 3rdParty of BaseDir, so that folder is
            // created before any device writes there.
            Directory.CreateDirectory(Path.Combine(TestFiles.BaseDir, "3rdParty"));
            // Both folders mix a "/" with a trailing backslash; the ini test expects them written
            // exactly as given.
            string folder = TestFiles.NewFolder();
            // An 8-hex-digit upper-case serial gives each test its own storage folder and svr.dat
            // name; tests that clear GsisAesKey expect the key errors.
            return new miFiscalSetting
            {
                Kind = 1,
                ConnectionType = miFiscalConnectionTypeEnum.Serial,
                Port = 1,
                SerialNo = "ALG" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper(),
                SignatureDirectory = folder + "/sig\\",
                BackupDirectory = folder + "/bak\\",
                GsisAddress = GsisAddress,
                GsisAesKey = "0123456789ABCDEF"
            };
        }

        /// <summary>
        /// The device's storage folder for the setting: SignatureDirectory/serial.
        /// </summary>
        private static string Storage(miFiscalSetting setting)
        {
            // TrimEnd removes only trailing backslashes, so "x/sig\" becomes "x/sig" before the
            // serial is joined on.
            return Path.Combine(setting.SignatureDirectory.TrimEnd('\\'), setting.SerialNo);
        }

        private static ImiFiscalMethods InitDevice(miFiscalSetting setting)
        {
            ImiFiscalMethods device = miFiscalHelper.CreateFiscal(setting);
            string sError;
            Assert.True(device.InitDeviceParams("0", out sError), sError);
            return device;
        }

        private static miSignResult Sign(ImiFiscalMethods device, string text, miFiscalELine eLine)
        {
            // Each text gets a fresh GUID file name, since SignDocument takes the path of a file
            // rather than the text.
            string file = Path.Combine(TestFiles.BaseDir, "Temp", "FilesToSign", Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, text);
            string sError;
            miSignResult result = device.SignDocument(file, eLine, out sError);
            // Success is judged by a null or empty sError, because SignDocument returns a result
            // and not a flag.
            Assert.True(string.IsNullOrEmpty(sError), sError);
            return result;
        }

        private static void ZReport(ImiFiscalMethods device)
        {
            string sError;
            Assert.True(device.IssueZReport(out sError), sError);
        }

        [Fact]
        public void InitDeviceParamsWritesTheIniAndTestDeviceSignsATestDocument()
        {
            miFiscalSetting setting = NewSetting();
            ImiFiscalMethods device = InitDevice(setting);

            // Each folder is followed by "$\" and the two are joined by ";", e.g.
            // "x/sig\$\;x/bak\$\".
            string ini = File.ReadAllText(Path.Combine(TestFiles.BaseDir, "3rdParty", "AlgoDll.ini"));
            Assert.Equal(setting.SignatureDirectory + "$\\;" + setting.BackupDirectory + "$\\", ini);

            string sError;
            // With true and a TIN the test document is signed as the first of period 0001, and its
            // a-file, read in ISO-8859-7, holds the TIN and a record starting with a customer TIN
            // of nine zeros.
            Assert.True(device.TestDevice(true, "123456789", out sError), sError);
            string aFile = Path.Combine(Storage(setting), "0001", "0001_a.txt");
            string signed = File.ReadAllText(aFile, Encoding.GetEncoding("iso-8859-7"));
            Assert.Contains("123456789", signed);
            Assert.Contains("[<]123456789/000000000//", signed);
        }

        [Theory]
        [InlineData(miFiscalConnectionTypeEnum.Serial, 3, null, null)]
        [InlineData(miFiscalConnectionTypeEnum.Serial, 0, null, "No answer from com0")]
        [InlineData(miFiscalConnectionTypeEnum.Ethernet, 0, "192.168.1.20", null)]
        public void TestDeviceAnswersOnlyOnAPortOfTheDevice(miFiscalConnectionTypeEnum connection, short port, string ip, string expectedError)
        {
            // InitDevice runs with the original setting; the connection fields change afterwards
            // on the same object, and a new device is created from it.
            miFiscalSetting setting = NewSetting();
            InitDevice(setting);
            setting.ConnectionType = connection;
            setting.Port = port;
            setting.IPAddress = ip;

            string sError;
            bool ok = miFiscalHelper.CreateFiscal(setting).TestDevice(false, null, out sError);

            Assert.Equal(expectedError == null, ok);
            // A device that answers leaves sError empty rather than null, while serial port 0 must
            // fail with "No answer from com0".
            Assert.Equal(expectedError ?? string.Empty, sError);
        }

        [Fact]
        public void SignDocumentReturnsSignatureQrAndFilesWithTheRecordHeader()
        {
            miFiscalSetting setting = NewSetting();
            ImiFiscalMethods device = InitDevice(setting);
            miFiscalELine eLine = new miFiscalELine
            {
                TIN = "111111111",
                CustomerTIN = "222222222",
                DocSeries = "A - 1",
                DocNumber = "17",
                OfficialDateTime = new DateTime(2024, 3, 5, 14, 7, 0),
                InvoiceType = "173",
                ANetValue = 10m,
                AVAT = 2.4m,
                Total = 12.4m,
                Currency = "€"
            };

            miSignResult first = Sign(device, "receipt one", eLine);
            // The second call reuses the same text but passes no ELine, and still gets the next
            // counter.
            miSignResult second = Sign(device, "receipt one", null);

            // The signature is split on spaces: a 40-hex-digit value first, then two 0001 counters
            // and the serial as the fifth field; the fourth field is not checked.
            string[] line = first.Signature.Split(' ');
            Assert.Matches("^[0-9A-F]{40}$", line[0]);
            Assert.Equal(new[] { "0001", "0001", setting.SerialNo }, new[] { line[1], line[2], line[4] });
            Assert.Equal(setting.GsisQRAddress + "?s=" + line[0], first.QRCode);
            Assert.Equal(first.Signature, File.ReadAllText(first.Btxt));
            // The a-file ends with the record built from the ELine: both TINs, the date as
            // ddMMyyyyHHmm (050320241407), the invoice type, the series "A - 1" reduced to "A1",
            // the number and the amounts with two decimals.
            Assert.EndsWith("[<]111111111/222222222//050320241407/173$0.00$0.00/A1/17/10.00/0.00/0.00/0.00/0.00/2.40/0.00/0.00/0.00/12.40/0[>]", File.ReadAllText(first.Atxt));
            Assert.Contains(line[0], File.ReadAllText(first.Etxt));
            // The counter is part of the signature, so the same text signs differently.
            Assert.StartsWith("0002", Path.GetFileName(second.Atxt));
            Assert.NotEqual(line[0], second.Signature.Split(' ')[0]);
        }

        [Fact]
        public void CheckDeviceFilesVerifiesTheLastFilesAndARangeAndFindsATamperedFile()
        {
            miFiscalSetting setting = NewSetting();
            ImiFiscalMethods device = InitDevice(setting);
            miSignResult inZ1 = Sign(device, "doc 1", null);
            // Doc 1 falls in Z period 1; after the Z report doc 2 opens period 2, which has no Z
            // yet, so a range up to 2 fails with "Z 2 not found".
            ZReport(device);
            Sign(device, "doc 2", null);
            string sError;

            Assert.True(device.CheckDeviceFiles(null, null, out sError), sError);
            Assert.True(device.CheckDeviceFiles(1, 1, out sError), sError);
            Assert.False(device.CheckDeviceFiles(1, 2, out sError));
            Assert.Equal("Z 2 not found", sError);

            // Appending to doc 1's a-file leaves the null range passing, since that check covers
            // the last files only, while the range 1..1 fails and names the changed file.
            File.AppendAllText(inZ1.Atxt, "changed");
            Assert.True(device.CheckDeviceFiles(null, null, out sError), sError);
            Assert.False(device.CheckDeviceFiles(1, 1, out sError));
            Assert.Equal("Signature mismatch " + inZ1.Atxt, sError);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void IssueZReportClosesThePeriodAndUploadsTheSFileWhenSet(short autoUpload, bool sFileWaits)
        {
            miFiscalSetting setting = NewSetting();
            // AutoUploadSFile 0 leaves the s-file of period 2 waiting in toSend, while 1 moves it
            // to sent; two Z reports in a row give period 1 with both documents and an empty
            // period 2.
            setting.AutoUploadSFile = autoUpload;
            ImiFiscalMethods device = InitDevice(setting);
            Sign(device, "doc 1", null);
            Sign(device, "doc 2", null);

            ZReport(device);
            ZReport(device);

            string storage = Storage(setting);
            Assert.Contains("Documents=2", File.ReadAllText(Path.Combine(storage, "0001", "z.txt")));
            Assert.Contains("Documents=0", File.ReadAllText(Path.Combine(storage, "0002", "z.txt")));
            string sFile = setting.SerialNo + "_0002_s.txt";
            Assert.Equal(sFileWaits, File.Exists(Path.Combine(storage, "toSend", sFile)));
            Assert.Equal(!sFileWaits, File.Exists(Path.Combine(storage, "sent", sFile)));
        }

        [Fact]
        public void ServiceZReportIssuesAZOnTheSavedDevice()
        {
            miFiscalSetting setting = NewSetting();
            InitDevice(setting);
            TestFiles.SaveSetup(new miTorraRoSetup { LanguageCode = "en-US", FiscalSetup = setting });

            // ZREPORT takes an empty argument array and uses the fiscal setup saved just before
            // it.
            miTorraRoServiceResponse resp = new miTorraRoServiceHost().ExecuteCommand("ZREPORT", "[]");
            Assert.True(resp.OK, resp.Error);
            Assert.True(File.Exists(Path.Combine(Storage(setting), "0001", "z.txt")));

            // Port 0 makes the device fail, and the service wraps the device's text in
            // sErrorZreport.
            setting.Port = 0;
            TestFiles.SaveSetup(new miTorraRoSetup { LanguageCode = "en-US", FiscalSetup = setting });
            resp = new miTorraRoServiceHost().ExecuteCommand("ZREPORT", "[]");
            Assert.False(resp.OK);
            Assert.Equal(string.Format(Resources.sErrorZreport, "No answer from com0"), resp.Error);
        }

        [Fact]
        public void UploadSFileSendsTheWaitingSFilesOnce()
        {
            miFiscalSetting setting = NewSetting();
            ImiFiscalMethods device = InitDevice(setting);
            ZReport(device);
            string sError;
            string sInfo;

            // The first upload sends the s-file of Z 1 and logs the address and the file name; a
            // second call finds none left and answers sGsisNoSFile.
            Assert.True(device.UploadSFile(out sError, out sInfo), sError);
            string log = File.ReadAllText(Path.Combine(Storage(setting), "sent", "uploads.log"));
            Assert.Contains(GsisAddress + " " + setting.SerialNo + "_0001_s.txt", log);

            Assert.False(device.UploadSFile(out sError, out sInfo));
            Assert.Equal(Resources.sGsisNoSFile, sError);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void UploadSFileErrorsAreMappedToTheirText(bool withAddress, bool withKey)
        {
            miFiscalSetting setting = NewSetting();
            // The key is cleared before InitDevice, the address only afterwards, so each case
            // lacks one value: no address gives sGsisFailedConnect, no key gives sGsisInvalidKey.
            if (!withKey)
            {
                setting.GsisAesKey = null;
            }
            ImiFiscalMethods device = InitDevice(setting);
            ZReport(device);
            setting.GsisAddress = withAddress ? GsisAddress : null;
            string sError;
            string sInfo;

            Assert.False(device.UploadSFile(out sError, out sInfo));
            Assert.Equal(withAddress ? Resources.sGsisInvalidKey : Resources.sGsisFailedConnect, sError);
        }

        [Fact]
        public void UploadTmpFilesWritesSvrDatAndTheUploadState()
        {
            miFiscalSetting setting = NewSetting();
            ImiFiscalMethods device = InitDevice(setting);
            string svrDat = Path.Combine(TestFiles.BaseDir, "3rdParty", setting.SerialNo + "svr.dat");
            // The upload state file is deleted first, so the period read back comes from this
            // upload alone.
            File.Delete(miFiscalHelper.TmpUploadFile);
            string sError;

            // A successful upload returns the interval in minutes, 60 here; svr.dat is 10 bytes,
            // an OLE Automation date as a double in the first 8 and the interval as a short in the
            // last 2.
            Assert.Equal(60, device.UploadTmpFiles(out sError));
            byte[] svr = File.ReadAllBytes(svrDat);
            Assert.Equal(10, svr.Length);
            Assert.InRange(DateTime.FromOADate(BitConverter.ToDouble(svr, 0)), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal(60, BitConverter.ToInt16(svr, 8));
            Assert.Equal(60, miFiscalHelper.GetTmpUploadInfo().Period);

            setting.GsisAesKey = null;
            device = InitDevice(setting);
            // Without a key the call returns -61 with sGsisTmpFailedTmpEncFile instead of an
            // interval.
            Assert.Equal(-61, device.UploadTmpFiles(out sError));
            Assert.Equal(Resources.sGsisTmpFailedTmpEncFile, sError);
        }

        [Fact]
        public void GetTmpFilesPeriodReadsSvrDat()
        {
            miFiscalSetting setting = NewSetting();
            ImiFiscalMethods device = miFiscalHelper.CreateFiscal(setting);
            string svrDat = Path.Combine(TestFiles.BaseDir, "3rdParty", setting.SerialNo + "svr.dat");
            DateTime posted = new DateTime(2024, 3, 5, 14, 7, 0);
            // A valid 10-byte svr.dat from the date and a 15-minute period; a missing file or one
            // cut to 9 bytes must be rejected before it is read.
            byte[] svr = BitConverter.GetBytes(posted.ToOADate()).Concat(BitConverter.GetBytes((short)15)).ToArray();

            Assert.False(device.GetTmpFilesPeriod());
            File.WriteAllBytes(svrDat, svr.Take(9).ToArray());
            Assert.False(device.GetTmpFilesPeriod());
            File.WriteAllBytes(svrDat, svr);
            Assert.True(device.GetTmpFilesPeriod());

            // What GetTmpFilesPeriod read comes back from GetTmpUploadInfo: LastPost from the date
            // and Period from the short.
            miFiscalTmpUploadInfo info = miFiscalHelper.GetTmpUploadInfo();
            Assert.Equal(posted, info.LastPost);
            Assert.Equal(15, info.Period);
        }

        /// <summary>
        /// Both bounds are trimmed, so " 2" and "3 " pass; an empty from-bound, a non-number, zero,
        /// or a from-bound above the to-bound each give their resource text and leave both outputs
        /// null.
        /// </summary>
        [Theory]
        [InlineData("", "3", "sFromToZNotDefined")]
        [InlineData("x", "3", "sInvalidZNumber")]
        [InlineData("0", "3", "sInvalidZNumber")]
        [InlineData("5", "3", "sToZGreaterFromZ")]
        [InlineData(" 2", "3 ", null)]
        public void VerifyFilesRangeIsChecked(string sFromZ, string sToZ, string expectedResource)
        {
            short? fromZ;
            short? toZ;
            string sError = VerifyFilesF.CheckZRange(sFromZ, sToZ, out fromZ, out toZ);

            Assert.Equal(expectedResource == null ? null : Resources.ResourceManager.GetString(expectedResource, Resources.Culture), sError);
            Assert.Equal(expectedResource == null ? (short?)2 : null, fromZ);
            Assert.Equal(expectedResource == null ? (short?)3 : null, toZ);
        }
    }
}
