// SKELETON - to be filled in
using System;

namespace TorraRo.Efts
{
    internal class miIngenicoNBG : ImiEftMethods
    {
        private miEftPosSetting _Settings;
        public miIngenicoNBG(miEftPosSetting setting) { _Settings = setting; }
        public bool TestDevice(out string sError) { throw new NotImplementedException(); }
        public miEFTResult Sale(miEFTSaleRequest request) { throw new NotImplementedException(); }
        public miEFTResult Refund(miEFTSaleRequest request) { throw new NotImplementedException(); }
        public miEFTResult Cancel(miEFTCancelRequest request) { throw new NotImplementedException(); }
    }
}
