namespace TorraRo.Efts
{
    /// <summary>
    /// Operations of a card terminal, created by miEftHelper.CreateEft from the saved Kind.
    /// </summary>
    public interface ImiEftMethods
    {
        bool TestDevice(out string sError);

        miEFTResult Sale(miEFTSaleRequest request);

        miEFTResult Refund(miEFTSaleRequest request);

        miEFTResult Cancel(miEFTCancelRequest request);
    }

    /// <summary>
    /// The ids are the ones the Setup connection combo saves.
    /// </summary>
    public enum miEftPosConnectionTypeEnum
    {
        Serial = 0,
        Ethernet = 1
    }

    public enum miIngenicoNBGTransactionType
    {
        Sale,
        Refund,
        Void
    }
}
