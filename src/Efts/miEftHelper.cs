/*
 * Static helpers for the EFT layer: choosing the terminal implementation from the configured kind,
 * formatting amounts, supplying a transaction id, and building the provider signature input that
 * miEDPos sends.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;
namespace TorraRo.Efts
{
    internal class miEftHelper
    {
        /// <summary>
        /// Returns a new instance for the CardLink, IngenicoNBG and EDPos kinds; any other kind
        /// throws with the resource message.
        /// </summary>
        public static ImiEftMethods CreateEft(miEftPosSetting eftSettings)
        {
            ImiEftMethods eft;                        
            switch (eftSettings.Kind)
            {
                case miEftPosSetting.EftKind.CardLink:
                    eft = new miCardlink(eftSettings);
                    break;
                case miEftPosSetting.EftKind.IngenicoNBG:
                    eft = new miIngenicoNBG(eftSettings);
                    break;
                case miEftPosSetting.EftKind.EDPos:
                    eft = new miEDPos(eftSettings);
                    break;
                default:
                    throw new Exception(@"TorraRo Client " + Resources.sNoEftKindDefined);
            }

            return eft;
        }

        public static string NumToStr(decimal value)
        {
            const string decimalSeparator = ".";
            NumberFormatInfo nfi = new NumberFormatInfo
            {
                NumberDecimalSeparator = decimalSeparator
            };
            // Always uses '.' and two decimals whatever the culture: 6.989 gives "6.99" and 5
            // gives "5.00".
            return string.Format(nfi, @"{0:0.00}", value);
        }

        /// <summary>
        /// Keeps a non-empty id; null or empty gets a new GUID as 32 hex digits without hyphens.
        /// </summary>
        public static string GenerateUniqueTrxId(String transID)
        {
            var trxId = transID;
            if(string.IsNullOrEmpty(trxId))
            {
                Guid transId = Guid.NewGuid();
                trxId = transId.ToString("N");
            }
            return trxId;
        }


        public static string GetProviderInput(miEFTSaleRequest eftSaleRequest)
        {
            string result = null;
            if (eftSaleRequest.ProviderData != null)
            {
                // Eight semicolon-separated fields, with TotalAmount in fourth and seventh place
                // and a 14-digit timestamp; the amounts use the current culture's formatting.
                // Without provider data the method returns null.
                result = $"{eftSaleRequest.ProviderData.Uid};" +
                    $"{eftSaleRequest.ProviderData.Mark};" +
                    $"{eftSaleRequest.ProviderData.SignatureTimestamp.ToString("yyyyMMddHHmmss")};" +
                    $"{eftSaleRequest.ProviderData.TotalAmount};" +
                    $"{eftSaleRequest.ProviderData.NetAmount};" +
                    $"{eftSaleRequest.ProviderData.VatAmount};" +
                    $"{eftSaleRequest.ProviderData.TotalAmount};" +
                    $"{eftSaleRequest.ProviderData.TerminalID}";
            }
            return result;
        }
    }
}
