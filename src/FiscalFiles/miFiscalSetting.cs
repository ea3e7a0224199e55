/*
 * Device and tax-service settings, serialized to XML with one element per property.
 * miFiscalHelper.CreateFiscal and AQSignNet read them.
 */
using System;
using System.Xml.Serialization;

namespace TorraRo.FiscalFiles
{
    [Serializable]
    public class miFiscalSetting
    {
        [XmlElement]
        public short Kind { get; set; }
        [XmlElement]
        public string SerialNo { get; set; } 
        [XmlElement]
        public string ActivationKey { get; set; } 
        [XmlElement]
        public miFiscalConnectionTypeEnum ConnectionType { get; set; }
        [XmlElement]
        public short Port { get; set; }
        [XmlElement]
        public string IPAddress { get; set; }
        [XmlElement]
        public string BackupDirectory { get; set; }
        [XmlElement]
        public string SignatureDirectory { get; set; }
        [XmlElement]
        public string CompanyFiscalText { get; set; }
        [XmlElement]
        public string GsisAesKey { get; set; }
        [XmlElement]
        public string GsisAddress { get; set; }
        [XmlElement]
        public short GsisPort { get; set; }
        /// <summary>
        /// Used as a flag: 0 means off and any other value means on.
        /// </summary>
        [XmlElement]
        public short AutoUploadSFile { get; set; }
        [XmlElement]
        public string GsisQRAddress { get; set; }
        [XmlElement]
        public short UploadStmpFile { get; set; }

        /// <summary>
        /// Kind starts at -1, which CreateFiscal rejects until a real kind is set. AutoUploadSFile
        /// 0 becomes false in AQSignNet and makes IssueZReport accept an OK Z without checking the
        /// upload.
        /// </summary>
        public miFiscalSetting()
        {
            this.Kind = -1;
            this.ConnectionType = miFiscalConnectionTypeEnum.Ethernet; 
            this.AutoUploadSFile = 0;
            this.GsisQRAddress = "https://www1.aade.gr/tameiakes/myweb/q1.php";
            this.UploadStmpFile = 0;
        }
    }
}
