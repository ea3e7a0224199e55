// SKELETON - to be filled in
using System;

namespace AlgoDll_webUpdate
{
    public class Box
    {
        public bool createTaxFiles { get; set; }
        public bool sendTaxFiles { get; set; }
        public string webServer { get; set; }
        public string QRServer { get; set; }
        public string sFieldDelimiter { get { return "/"; } }
        public string Atxt_File { get; private set; }
        public string Btxt_File { get; private set; }
        public string Ctxt_File { get; private set; }
        public void SendCommand_(string port, string command, ref short zNum, ref string response, bool flag, string extra) { throw new NotImplementedException(); }
        public void Sign_(string port, string fileName, ref short zNum, ref string response, bool flag, ref string qrCode, bool flag2) { throw new NotImplementedException(); }
        public void MakeZReport(string port, ref short zNum, ref string response, bool flag, string extra) { throw new NotImplementedException(); }
        public void CheckBoxSystem(string port, ref short zNum, ref string response, bool flag, string zRange) { throw new NotImplementedException(); }
        public short updateServer(string serialNo, bool flag) { throw new NotImplementedException(); }
        public short updateServerTMP(string serialNo, bool flag, bool flag2) { throw new NotImplementedException(); }
        public void activateApplication(string serialNo) { throw new NotImplementedException(); }
        public MinistryKeys setMinistryKey { get { throw new NotImplementedException(); } }
    }

    public class MinistryKeys
    {
        public string this[string serialNo] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    }
}
