using System.Collections.Generic;

namespace TorraRo.FiscalFiles
{
    /// <summary>
    /// Operations of a fiscal signature device, created by miFiscalHelper.CreateFiscal from the
    /// saved Kind.
    /// </summary>
    public interface ImiFiscalMethods
    {
        bool InitDeviceParams(string info, out string sError);

        bool TestDevice(bool checkSignature, string sTin, out string sError);

        bool CheckDeviceFiles(short? fromZ, short? toZ, out string sError);

        bool IssueZReport(out string sError);

        bool UploadSFile(out string sError, out string sInfo);

        int UploadTmpFiles(out string sError);

        bool GetTmpFilesPeriod();

        List<miZUploadInfo> GetZUploadInfos(out string sError);

        miSignResult SignDocument(string fileToSign, miFiscalELine eLineObj, out string sError);
    }

    /// <summary>
    /// The ids are the ones the Setup connection combo saves.
    /// </summary>
    public enum miFiscalConnectionTypeEnum
    {
        Serial = 0,
        Ethernet = 1
    }
}
