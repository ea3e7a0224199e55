/*
 * Static helpers shared by the fiscal classes. They choose the device class from the settings,
 * append to a log and to per-document error files under the application's Temp folder, keep the
 * temporary-upload info as XML, and format amounts with a dot and two decimals.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace TorraRo.FiscalFiles
{
    class miFiscalHelper
    {
        public const short FiscalKind_ALGOBOX = 1;
        public const short FiscalKind_DIGINET = 2;

        /// <summary>
        /// Kind 1 gives miAlgobox and 2 gives AQSignNet. Any other value throws, including the
        /// default -1 from miFiscalSetting.
        /// </summary>
        public static ImiFiscalMethods CreateFiscal(miFiscalSetting fiscalSettings)
        {
            ImiFiscalMethods fiscalObj = null;

            switch (fiscalSettings.Kind)
            {
                case FiscalKind_ALGOBOX:
                    fiscalObj = new miAlgobox(fiscalSettings);
                    break;
                case FiscalKind_DIGINET:
                    fiscalObj = new AQSignNet(fiscalSettings);
                    break;
                default:
                    throw (new Exception("TorraRo Client " + Resources.sNoFiscalKindDefined));
            }

            return fiscalObj;
        }

       
        public static void AppendErrorLog(string sMethod, string error)
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "FiscalLogs.dat");
            string errorTxt = error;
            // Every entry begins with a newline, so the file starts with an empty line and each
            // entry reads "<local time> [method] error".
            errorTxt = DateTime.Now.ToString("G") + " [" + sMethod + "] " + errorTxt;
            File.AppendAllText(fileName, Environment.NewLine + errorTxt);
        }

        /// <summary>
        /// Writes to a file next to the signed one with a .err extension. A newline is added only
        /// before retries after the first, so attempts 0 to 4 form five lines with no leading
        /// blank.
        /// </summary>
        public static void CreateFileSignError(string fileToSign, int retryNo, int errorCode, string errorString)
        {
            string errorFile = Path.ChangeExtension(fileToSign, ".err");

            string line = string.Format("Retry {0}: {1} - {2}", retryNo, errorCode, errorString);
            if (retryNo > 0)
                line = Environment.NewLine + line;

            File.AppendAllText(errorFile, line);
        }

        public static string TmpUploadFile
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "FiscalTmpUpload.dat");
            }
        }

        public static void SaveTmpUploadInfo(miFiscalTmpUploadInfo info)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(miFiscalTmpUploadInfo));
            // FileMode.Create replaces the whole file, so only the latest info is kept.
            using (FileStream outFile = new FileStream(TmpUploadFile, FileMode.Create))
            {
                serializer.Serialize(outFile, info);
            }
        }
        /// <summary>
        /// A missing file is created holding empty info. A file that cannot be read or deserialized
        /// yields empty info and is left unchanged on disk.
        /// </summary>
        public static miFiscalTmpUploadInfo GetTmpUploadInfo()
        {
            string sFileName = TmpUploadFile;
            miFiscalTmpUploadInfo info = null;
            XmlSerializer serializer = new XmlSerializer(typeof(miFiscalTmpUploadInfo));

            if (!File.Exists(sFileName))
            {
                info = new miFiscalTmpUploadInfo();
                using (FileStream outFile = new FileStream(sFileName, FileMode.Create))
                {
                    serializer.Serialize(outFile, info);
                }
            }
            else
            {
                try
                {
                    using (FileStream inFile = new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        info = (miFiscalTmpUploadInfo)serializer.Deserialize(inFile);
                        inFile.Close();
                    }
                }
                catch
                {
                    info = new miFiscalTmpUploadInfo();
                }
            }

            return info;
        }

        /// <summary>
        /// NumToStr and NumToStrF give the same text whatever the machine's culture, e.g. 3.4m
        /// becomes "3.40".
        /// </summary>
        public static string NumToStr(decimal value)
        {
            NumberFormatInfo numInfo = new NumberFormatInfo();
            numInfo.NumberDecimalSeparator = ".";

            return String.Format(numInfo, "{0:0.00}", value);
        }
        public static string NumToStrF(decimal value)
        {
            return value.ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
