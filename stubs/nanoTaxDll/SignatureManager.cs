// Stand-in for the vendor's nanoTaxDll library (Diginet signature device), which cannot be had here.
// The device keeps everything in the signature directory: device.ini holds its own settings (Serial,
// Address: the IP address it answers at) and device.dat its state (Z counter and date, documents signed
// since the last Z, last uploaded Z, TMP upload time and interval). A signature is the SHA-1 of the
// text and the EData; the A, B, E and Z files are written beside them. There is no network traffic:
// uploads to the tax authority are only recorded in device.dat.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using nanoTaxDll.StatusManager;

namespace nanoTaxDll.SignatureManager
{
    public enum ReplyCode : short
    {
        OK = 0, PAPER_ENDED, Z_PASS_24, FISCAL_DISABLED, COMMUNICATION_ERROR, PORT_CONNECTION_ERROR,
        PORT_CONFIGURATION_ERROR, WRONG_RECEIPT_TYPE, WRONG_EDATA, BUSY, UNKNOWN
    }

    public class EData
    {
        public string IssuerTIN { get; set; }
        public string CustomerTIN { get; set; }
        public string ReceiptSeriesType { get; set; }
        public string ReceiptType { get; set; }
        public string ReceiptNo { get; set; }
        public decimal NetA { get; set; }
        public decimal NetB { get; set; }
        public decimal NetC { get; set; }
        public decimal NetD { get; set; }
        public decimal NetE { get; set; }
        public decimal VAT_A { get; set; }
        public decimal VAT_B { get; set; }
        public decimal VAT_C { get; set; }
        public decimal VAT_D { get; set; }
        public decimal ReceiptTotal { get; set; }
        public string CurrencyType { get; set; }
    }

    public class SignatureReply
    {
        public ReplyCode ReplyCode { get; set; }
        public string Signature { get; set; }
        public string QRCodeUrl { get; set; }
        public List<string> CreatedFiles { get; set; }
    }

    public class SignatureManager
    {
        private const string QRAddress = "https://www1.aade.gr/tameiakes/myweb/q1.php";
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ss";

        private readonly string _IpAddress;
        private readonly string _Directory;
        private readonly string _AesKey;
        private readonly string _GsisAddress;
        private readonly bool _AutoUpload;

        public SignatureManager(string ipAddress, string signatureDirectory, string aesKey, string gsisAddress, bool autoUpload)
        {
            _IpAddress = ipAddress;
            _Directory = signatureDirectory == null ? null : signatureDirectory.TrimEnd('\\', '/');
            _AesKey = aesKey;
            _GsisAddress = gsisAddress;
            _AutoUpload = autoUpload;
        }

        /// <summary>
        /// The device answers only when its folder exists and the address asked is its own.
        /// </summary>
        public bool Open()
        {
            if (String.IsNullOrEmpty(_Directory) || !Directory.Exists(_Directory))
                return false;
            return ReadSettings()["Address"] == _IpAddress;
        }

        /// <summary>
        /// Writes again the Z files that are missing from the signature directory.
        /// </summary>
        public void DownloadMissingZ()
        {
            Dictionary<string, string> state = ReadState();
            string serial = ReadSettings()["Serial"];
            for (int z = 1; z <= Int32.Parse(state["LastZ"]); z++)
            {
                if (!File.Exists(ZFileName(serial, z, state["Z" + z])))
                    WriteZFile(serial, z, state["Z" + z]);
            }
        }

        public SignatureReply RequestSignature(string text, EData eData)
        {
            // The receipt type is the part before the first '$' (type$tax$retention).
            if (eData == null || String.IsNullOrEmpty(eData.IssuerTIN) || String.IsNullOrEmpty(eData.ReceiptType?.Split('$')[0]))
                return new SignatureReply() { ReplyCode = ReplyCode.WRONG_EDATA };

            Dictionary<string, string> state = ReadState();
            string serial = ReadSettings()["Serial"];
            int counter = Int32.Parse(state["Counter"]) + 1;
            string eLine = String.Join(";", eData.IssuerTIN, eData.CustomerTIN, eData.ReceiptSeriesType, eData.ReceiptType,
                eData.ReceiptNo, Num(eData.NetA), Num(eData.NetB), Num(eData.NetC), Num(eData.NetD), Num(eData.NetE),
                Num(eData.VAT_A), Num(eData.VAT_B), Num(eData.VAT_C), Num(eData.VAT_D), Num(eData.ReceiptTotal), eData.CurrencyType);

            Encoding iso = Encoding.GetEncoding("iso-8859-7");
            string signature;
            using (SHA1 sha = SHA1.Create())
            {
                signature = BitConverter.ToString(sha.ComputeHash(iso.GetBytes(text + eLine + serial + counter))).Replace("-", "");
            }

            DateTime now = DateTime.Now;
            string baseName = Path.Combine(_Directory, String.Format("{0}_{1:yyyyMMdd}_{2:0000}_{3:000000}", serial, now,
                Int32.Parse(state["LastZ"]) + 1, counter));
            List<string> files = new List<string>() { baseName + "_a.txt", baseName + "_b.txt", baseName + "_e.txt" };
            File.WriteAllText(files[0], text, iso);
            File.WriteAllText(files[1], signature + " " + serial + " " + counter.ToString("000000") + " " + now.ToString("yyyyMMddHHmm"), iso);
            File.WriteAllText(files[2], eLine, iso);

            state["Counter"] = counter.ToString();
            state["Documents"] = (Int32.Parse(state["Documents"]) + 1).ToString();
            state["DayTotal"] = Num(Decimal.Parse(state["DayTotal"], CultureInfo.InvariantCulture) + eData.ReceiptTotal);
            WriteValues("device.dat", state);

            return new SignatureReply()
            {
                ReplyCode = ReplyCode.OK,
                Signature = signature,
                QRCodeUrl = QRAddress + "?SIG=" + serial + counter.ToString("000000") + signature,
                CreatedFiles = files
            };
        }

        /// <summary>
        /// Closes the day: the next Z number, its file, and the day's documents start again. With
        /// autoUpload the Z (and any earlier one pending) is uploaded at once.
        /// </summary>
        public ZReply IssueZReport()
        {
            Dictionary<string, string> state = ReadState();
            string serial = ReadSettings()["Serial"];
            int z = Int32.Parse(state["LastZ"]) + 1;
            string date = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            state["Z" + z] = date + ";" + state["Documents"] + ";" + state["DayTotal"];
            state["LastZ"] = z.ToString();
            state["LastZDate"] = date;
            state["Documents"] = "0";
            state["DayTotal"] = Num(0);
            WriteZFile(serial, z, state["Z" + z]);

            ZReply reply = new ZReply() { Success = ReplyCode.OK };
            if (_AutoUpload)
            {
                int code = UploadErrorCode();
                if (code == 0)
                {
                    state["LastUploadedZ"] = z.ToString();
                    reply.UploadedToEsent = true;
                }
                else
                {
                    reply.UploadToEsentError = UploadErrorText(code);
                }
            }
            WriteValues("device.dat", state);
            return reply;
        }

        public void Backup(string folder)
        {
            string target = folder.TrimEnd('\\', '/');
            foreach (string file in Directory.GetFiles(_Directory))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
        }

        /// <summary>
        /// One result per Z not yet uploaded. A failure reads "0;code;last uploaded Z".
        /// </summary>
        public IEnumerable<UploadResult> UploadAllZ()
        {
            Dictionary<string, string> state = ReadState();
            List<UploadResult> results = new List<UploadResult>();
            int code = UploadErrorCode();
            for (int z = Int32.Parse(state["LastUploadedZ"]) + 1; z <= Int32.Parse(state["LastZ"]); z++)
            {
                if (code == 0)
                {
                    state["LastUploadedZ"] = z.ToString();
                    results.Add(new UploadResult() { Success = true });
                }
                else
                {
                    results.Add(new UploadResult() { Success = false, ErrorMessage = "0;" + code + ";" + state["LastUploadedZ"] });
                }
            }
            WriteValues("device.dat", state);
            return results;
        }

        /// <summary>
        /// A failure reads "0;code;last uploaded Z", as in UploadAllZ.
        /// </summary>
        public UploadTmpResult UploadTMP()
        {
            Dictionary<string, string> state = ReadState();
            int code = UploadErrorCode();
            if (code != 0)
                return new UploadTmpResult() { ErrMessage = "0;" + code + ";" + state["LastUploadedZ"] };

            state["TmpLastUpload"] = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            WriteValues("device.dat", state);
            return new UploadTmpResult() { TmpUploadIntervalMinutes = Int32.Parse(state["TmpInterval"]) };
        }

        public int GetLastKnownTmpIntervalMinutes()
        {
            return Int32.Parse(ReadState()["TmpInterval"]);
        }

        public TmpInfo GetLastTMPInfo()
        {
            return new TmpInfo() { LastUploadTime = ToDate(ReadState()["TmpLastUpload"]) };
        }

        public int GetLastUploadedZ()
        {
            return Int32.Parse(ReadState()["LastUploadedZ"]);
        }

        public DeviceInfo GetDeviceInfo()
        {
            Dictionary<string, string> state = ReadState();
            return new DeviceInfo()
            {
                DeviceID = ReadSettings()["Serial"],
                LastZ = Int32.Parse(state["LastZ"]),
                LastZDate = ToDate(state["LastZDate"]) ?? DateTime.MinValue
            };
        }

        private Dictionary<string, string> ReadSettings()
        {
            return ReadValues("device.ini", new Dictionary<string, string>()
            {
                { "Serial", "DGN00000001" },
                { "Address", "127.0.0.1" }
            });
        }

        /// <summary>
        /// A new device counts its first TMP period from the moment its state is made.
        /// </summary>
        private Dictionary<string, string> ReadState()
        {
            return ReadValues("device.dat", new Dictionary<string, string>()
            {
                { "LastZ", "0" },
                { "LastZDate", "" },
                { "Counter", "0" },
                { "Documents", "0" },
                { "DayTotal", Num(0) },
                { "LastUploadedZ", "0" },
                { "TmpLastUpload", DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture) },
                { "TmpInterval", "60" }
            });
        }

        /// <summary>
        /// Lines of name=value; a missing file is first written with the defaults.
        /// </summary>
        private Dictionary<string, string> ReadValues(string fileName, Dictionary<string, string> defaults)
        {
            if (!File.Exists(Path.Combine(_Directory, fileName)))
                WriteValues(fileName, defaults);

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(Path.Combine(_Directory, fileName)))
            {
                int pos = line.IndexOf('=');
                if (pos > 0)
                    values[line.Substring(0, pos)] = line.Substring(pos + 1);
            }
            return values;
        }

        private void WriteValues(string fileName, Dictionary<string, string> values)
        {
            File.WriteAllLines(Path.Combine(_Directory, fileName), values.Select(x => x.Key + "=" + x.Value));
        }

        /// <summary>
        /// The record of a Z is "date;documents;total".
        /// </summary>
        private string ZFileName(string serial, int z, string record)
        {
            DateTime date = DateTime.ParseExact(record.Split(';')[0], DateFormat, CultureInfo.InvariantCulture);
            return Path.Combine(_Directory, String.Format("{0}_{1:yyyyMMdd}_{2:0000}_z.txt", serial, date, z));
        }

        private void WriteZFile(string serial, int z, string record)
        {
            string[] parts = record.Split(';');
            File.WriteAllLines(ZFileName(serial, z, record), new string[]
            {
                "Serial=" + serial,
                "Z=" + z,
                "Date=" + parts[0],
                "Documents=" + parts[1],
                "Total=" + parts[2]
            });
        }

        /// <summary>
        /// 0 when an upload can go, else its error code: 6 no AES key to encrypt with, 7 no address
        /// to send to.
        /// </summary>
        private int UploadErrorCode()
        {
            if (String.IsNullOrEmpty(_AesKey))
                return 6;
            if (String.IsNullOrEmpty(_GsisAddress))
                return 7;
            return 0;
        }

        private string UploadErrorText(int code)
        {
            return code == 6 ? "No AES key: the data cannot be encrypted" : "No GSIS address: the data cannot be sent";
        }

        private static string Num(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static DateTime? ToDate(string value)
        {
            if (String.IsNullOrEmpty(value))
                return null;
            return DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture);
        }
    }
}
