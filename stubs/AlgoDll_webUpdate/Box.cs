// Stand-in for the vendor's AlgoDll_webUpdate COM component (ProgID "AlgoDll_webUpdate.Box"),
// which drives the Algobox signature device and cannot be had here. It has only the members that
// TorraRo's miAlgobox calls, and it plays the device itself; all its state lives on disk, because
// the program creates a new Box for every operation.
//
// - The device answers on a port "com<N>" with N > 0 or on an IP address; any other port gives
//   zNum 1 and "No answer from <port>". No traffic goes to a port or to the network.
// - 3rdParty/AlgoDll.ini beside the program (written by the program) holds
//   "<storage>$\;<backup>$\"; the first entry, with "$" standing for the serial number given to
//   activateApplication, is the device's storage folder. Without the ini or an activated serial
//   the device is not initialised: zNum 2 and "Device not initialised".
// - 3rdParty/AlgoDll.dat keeps the activated serial ("Serial=...") and the ministry keys
//   ("Key:<serial>=...").
// - Storage: <storage>/<Z as 0000>/ holds the documents signed in that Z period as
//   <doc as 0000>_a.txt (the document), _b.txt (the signature line) and _c.txt (the record); a
//   period is closed by its z.txt. The Z report also puts an S file <serial>_<Z>_s.txt in
//   <storage>/toSend; an upload moves it to <storage>/sent and logs it in sent/uploads.log.
//   It writes no S-file database toSend/sFilesDb.mdb, which the program's Upload info reads
//   through OLE DB (Jet); Mono has no Jet either, so under Linux that dialog stays empty.
// - Signature: SHA-1 (hex, upper case) of the document's bytes followed by the serial, the Z
//   number and the document number. The signature line is
//   "<signature> <doc> <Z> <yyyyMMddHHmm> <serial>".
// - zNum codes: 1 no answer, 2 not initialised, 3 unknown command, 4 file to sign not found,
//   5 Z not found, 6 signature mismatch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace AlgoDll_webUpdate
{
    public class Box
    {
        /// <summary>
        /// Minutes until the next TMP upload, as the server answers it.
        /// </summary>
        private const short TmpUploadPeriod = 60;

        public bool createTaxFiles { get; set; }
        public bool sendTaxFiles { get; set; }
        public string webServer { get; set; }
        public string QRServer { get; set; }
        public string sFieldDelimiter { get { return "/"; } }
        public string Atxt_File { get; private set; }
        public string Btxt_File { get; private set; }
        public string Ctxt_File { get; private set; }

        public MinistryKeys setMinistryKey
        {
            get { return new MinistryKeys(); }
        }

        public void activateApplication(string serialNo)
        {
            Dictionary<string, string> state = ReadState();
            state["Serial"] = serialNo;
            WriteState(state);
            Directory.CreateDirectory(StorageFolder(state));
        }

        public void SendCommand_(string port, string command, ref short zNum, ref string response, bool flag, string extra)
        {
            if (!Answers(port))
            {
                zNum = 1;
                response = "No answer from " + port;
            }
            else if (command != "t/")
            {
                zNum = 3;
                response = "Unknown command " + command;
            }
            else
            {
                string serialNo;
                ReadState().TryGetValue("Serial", out serialNo);
                zNum = 0;
                response = "OK " + serialNo;
            }
        }

        public void Sign_(string port, string fileName, ref short zNum, ref string response, bool flag, ref string qrCode, bool flag2)
        {
            Dictionary<string, string> state = ReadState();
            string folder = OpenDevice(port, state, ref zNum, ref response);
            if (folder == null)
            {
                return;
            }
            if (!File.Exists(fileName))
            {
                zNum = 4;
                response = "File not found " + fileName;
                return;
            }

            string serialNo = state["Serial"];
            int z = LastZ(folder) + 1;
            string zFolder = Path.Combine(folder, z.ToString("0000"));
            Directory.CreateDirectory(zFolder);
            int doc = Directory.GetFiles(zFolder, "*_b.txt").Length + 1;
            byte[] content = File.ReadAllBytes(fileName);
            string signature = Signature(content, serialNo, z.ToString("0000"), doc.ToString("0000"));
            string date = DateTime.Now.ToString("yyyyMMddHHmm");
            string line = string.Join(" ", signature, doc.ToString("0000"), z.ToString("0000"), date, serialNo);

            string name = Path.Combine(zFolder, doc.ToString("0000"));
            Atxt_File = name + "_a.txt";
            Btxt_File = name + "_b.txt";
            Ctxt_File = name + "_c.txt";
            File.WriteAllBytes(Atxt_File, content);
            File.WriteAllText(Btxt_File, line);
            File.WriteAllText(Ctxt_File, string.Join(sFieldDelimiter, serialNo, z, doc, date, Path.GetFileName(fileName), signature));

            zNum = 0;
            response = line;
            qrCode = QRServer + "?s=" + signature;
        }

        public void MakeZReport(string port, ref short zNum, ref string response, bool flag, string extra)
        {
            Dictionary<string, string> state = ReadState();
            string folder = OpenDevice(port, state, ref zNum, ref response);
            if (folder == null)
            {
                return;
            }

            string serialNo = state["Serial"];
            int z = LastZ(folder) + 1;
            string zFolder = Path.Combine(folder, z.ToString("0000"));
            Directory.CreateDirectory(zFolder);
            // The Z record seals the period with the hash of its signature lines.
            string[] lines = Directory.GetFiles(zFolder, "*_b.txt").OrderBy(f => f).Select(File.ReadAllText).ToArray();
            string record = string.Join(Environment.NewLine,
                "Serial=" + serialNo,
                "Z=" + z,
                "Date=" + DateTime.Now.ToString("yyyyMMddHHmm"),
                "Documents=" + lines.Length,
                "Hash=" + Signature(Encoding.ASCII.GetBytes(string.Join("\n", lines)), serialNo, z.ToString("0000"), ""));
            File.WriteAllText(Path.Combine(zFolder, "z.txt"), record);
            string toSend = Path.Combine(folder, "toSend");
            Directory.CreateDirectory(toSend);
            File.WriteAllText(Path.Combine(toSend, serialNo + "_" + z.ToString("0000") + "_s.txt"), record);

            zNum = 0;
            response = "Z " + z + ", " + lines.Length + " documents";
            if (sendTaxFiles)
            {
                response += ", upload " + updateServer(serialNo, true);
            }
        }

        public void CheckBoxSystem(string port, ref short zNum, ref string response, bool flag, string zRange)
        {
            Dictionary<string, string> state = ReadState();
            string folder = OpenDevice(port, state, ref zNum, ref response);
            if (folder == null)
            {
                return;
            }

            // An empty range checks the last files, those signed since the last Z report.
            int lastZ = LastZ(folder);
            int fromZ = lastZ + 1;
            int toZ = lastZ + 1;
            if (!string.IsNullOrEmpty(zRange))
            {
                string[] ends = zRange.Split('-');
                fromZ = int.Parse(ends[0]);
                toZ = int.Parse(ends[1]);
                if (toZ > lastZ)
                {
                    zNum = 5;
                    response = "Z " + Math.Max(fromZ, lastZ + 1) + " not found";
                    return;
                }
            }

            int count = 0;
            for (int z = fromZ; z <= toZ; z++)
            {
                string zFolder = Path.Combine(folder, z.ToString("0000"));
                if (!Directory.Exists(zFolder))
                {
                    continue;
                }
                foreach (string bFile in Directory.GetFiles(zFolder, "*_b.txt").OrderBy(f => f))
                {
                    string[] line = File.ReadAllText(bFile).Split(' ');
                    string aFile = bFile.Substring(0, bFile.Length - "_b.txt".Length) + "_a.txt";
                    if (!File.Exists(aFile) || Signature(File.ReadAllBytes(aFile), line[4], line[2], line[1]) != line[0])
                    {
                        zNum = 6;
                        response = "Signature mismatch " + aFile;
                        return;
                    }
                    count++;
                }
            }

            zNum = 0;
            response = count + " files verified";
        }

        public short updateServer(string serialNo, bool flag)
        {
            Dictionary<string, string> state = ReadState();
            string folder = StorageFolder(state);
            if (folder == null || state["Serial"] != serialNo)
            {
                return -2;
            }
            string toSend = Path.Combine(folder, "toSend");
            string[] sFiles = Directory.Exists(toSend) ? Directory.GetFiles(toSend, "*_s.txt") : new string[0];
            if (sFiles.Length == 0)
            {
                return -1;
            }
            if (string.IsNullOrEmpty(webServer))
            {
                return -3;
            }
            string key;
            if (!state.TryGetValue("Key:" + serialNo, out key) || string.IsNullOrEmpty(key))
            {
                return -4;
            }

            string sent = Path.Combine(folder, "sent");
            Directory.CreateDirectory(sent);
            foreach (string sFile in sFiles)
            {
                File.Move(sFile, Path.Combine(sent, Path.GetFileName(sFile)));
                File.AppendAllText(Path.Combine(sent, "uploads.log"), DateTime.Now.ToString("yyyyMMddHHmmss") + " " + webServer + " " + Path.GetFileName(sFile) + Environment.NewLine);
            }
            return 0;
        }

        public short updateServerTMP(string serialNo, bool flag, bool flag2)
        {
            Dictionary<string, string> state = ReadState();
            string folder = StorageFolder(state);
            if (folder == null || state["Serial"] != serialNo || string.IsNullOrEmpty(webServer))
            {
                return -1;
            }
            // The TMP file is encrypted with the ministry key, so without one it cannot be made.
            string key;
            if (!state.TryGetValue("Key:" + serialNo, out key) || string.IsNullOrEmpty(key))
            {
                return -61;
            }

            // The TMP file carries the signature lines of the open period.
            string zFolder = Path.Combine(folder, (LastZ(folder) + 1).ToString("0000"));
            string[] lines = Directory.Exists(zFolder) ? Directory.GetFiles(zFolder, "*_b.txt").OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
            string sent = Path.Combine(folder, "sent");
            Directory.CreateDirectory(sent);
            string tmpFile = serialNo + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_tmp.txt";
            File.WriteAllLines(Path.Combine(sent, tmpFile), lines);
            File.AppendAllText(Path.Combine(sent, "uploads.log"), DateTime.Now.ToString("yyyyMMddHHmmss") + " " + webServer + " " + tmpFile + Environment.NewLine);

            // svr.dat: the upload time as an OLE Automation date, then the period in minutes.
            byte[] svr = BitConverter.GetBytes(DateTime.Now.ToOADate()).Concat(BitConverter.GetBytes(TmpUploadPeriod)).ToArray();
            File.WriteAllBytes(Path.Combine(ThirdPartyFolder(), serialNo + "svr.dat"), svr);
            return TmpUploadPeriod;
        }

        private static string ThirdPartyFolder()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "3rdParty");
        }

        internal static Dictionary<string, string> ReadState()
        {
            var state = new Dictionary<string, string>();
            string stateFile = Path.Combine(ThirdPartyFolder(), "AlgoDll.dat");
            if (File.Exists(stateFile))
            {
                foreach (string line in File.ReadAllLines(stateFile))
                {
                    int i = line.IndexOf('=');
                    state[line.Substring(0, i)] = line.Substring(i + 1);
                }
            }
            return state;
        }

        internal static void WriteState(Dictionary<string, string> state)
        {
            File.WriteAllLines(Path.Combine(ThirdPartyFolder(), "AlgoDll.dat"), state.Select(kv => kv.Key + "=" + kv.Value));
        }

        /// <summary>
        /// The first folder of AlgoDll.ini with "$" as the serial, or null when the device is not
        /// initialised.
        /// </summary>
        private static string StorageFolder(Dictionary<string, string> state)
        {
            string ini = Path.Combine(ThirdPartyFolder(), "AlgoDll.ini");
            if (!File.Exists(ini) || !state.ContainsKey("Serial"))
            {
                return null;
            }
            string folder = File.ReadAllText(ini).Split(';')[0].Replace("$", state["Serial"]);
            return folder.Replace('\\', Path.DirectorySeparatorChar);
        }

        private string OpenDevice(string port, Dictionary<string, string> state, ref short zNum, ref string response)
        {
            if (!Answers(port))
            {
                zNum = 1;
                response = "No answer from " + port;
                return null;
            }
            string folder = StorageFolder(state);
            if (folder == null)
            {
                zNum = 2;
                response = "Device not initialised";
                return null;
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static bool Answers(string port)
        {
            int comNo;
            IPAddress address;
            if (port != null && port.StartsWith("com", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(port.Substring(3), out comNo) && comNo > 0;
            }
            return IPAddress.TryParse(port, out address);
        }

        /// <summary>
        /// The number of closed Z periods, i.e. the last Z report's number.
        /// </summary>
        private static int LastZ(string folder)
        {
            return Directory.GetDirectories(folder).Count(d => File.Exists(Path.Combine(d, "z.txt")));
        }

        private static string Signature(byte[] content, string serialNo, string z, string doc)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] data = content.Concat(Encoding.ASCII.GetBytes(serialNo + z + doc)).ToArray();
                return string.Concat(sha.ComputeHash(data).Select(b => b.ToString("X2")));
            }
        }
    }

    /// <summary>
    /// The setMinistryKey indexed property: the key set for a serial number is kept in the state.
    /// </summary>
    public class MinistryKeys
    {
        public string this[string serialNo]
        {
            set
            {
                Dictionary<string, string> state = Box.ReadState();
                state["Key:" + serialNo] = value;
                Box.WriteState(state);
            }
        }
    }
}
