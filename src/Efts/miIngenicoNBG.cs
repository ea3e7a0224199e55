using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace TorraRo.Efts
{
    /// <summary>
    /// Driver of the NBG Ingenico terminal, over Ethernet only: one TCP connection to
    /// IPAddress:Port per operation, one message per line ending in "\n". Every message is
    /// slash-separated: the first field is the command letter, each further field a one-letter tag
    /// followed by its value. Amounts are in minor units.
    ///   Echo         ECR      "X/Hello from ECR" (miIngenicoNBGEchoRequest)
    ///                terminal "X/E&lt;echo text&gt;/I&lt;terminal id&gt;/V&lt;application version&gt;"
    ///   Transaction  ECR      miIngenicoNBGTransactionRequest.ToStringOutput(), e.g.
    ///                         "A/S42/F1234:978:2/D20240305140709/R1/H1/T1/G0:0:0:0/M0"
    ///                         (A sale, Z refund, V void; S session number; F amount:currency:exponent)
    ///                terminal first confirms what it took, "C/S&lt;session number&gt;/F&lt;amount&gt;",
    ///                         then answers the result "&lt;A|Z|V&gt;/S&lt;session number&gt;/R&lt;response code&gt;
    ///                         /F&lt;final amount&gt;:978:2/C&lt;masked card number&gt;/T&lt;card type&gt;/A&lt;auth code&gt;
    ///                         /N&lt;RRN&gt;/B&lt;batch&gt;/P&lt;STAN&gt;/Q&lt;acquirer id&gt;/O&lt;receipt number&gt;/I&lt;terminal id&gt;"
    ///                         Response code 00 is approved; a declined result may leave out the
    ///                         fields after F.
    /// </summary>
    internal class miIngenicoNBG : ImiEftMethods
    {
        private miEftPosSetting _Settings;

        public miIngenicoNBG(miEftPosSetting setting)
        {
            _Settings = setting;
        }

        public bool TestDevice(out string sError)
        {
            miIngenicoNBGEchoRequest request = new miIngenicoNBGEchoRequest();
            TcpClient client = Open(10000, out sError);
            if (client == null)
            {
                return false;
            }
            try
            {
                Dictionary<char, string> fields = Exchange(client, request.Echotext);
                miIngenicoNBGEchoResponse response = new miIngenicoNBGEchoResponse
                {
                    Echotext = Field(fields, 'E'),
                    Tid = Field(fields, 'I'),
                    AppVersion = Field(fields, 'V')
                };
                // The terminal answers the text after the command letter.
                if (response.Echotext == request.Echotext.Substring(2))
                {
                    return true;
                }
                sError = Resources.sEftUnableToCommunicate;
                miEftHelpers.AppendErrorLog("NBG-EchoError", request.Echotext + " -> " + response.Echotext);
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                miEftHelpers.AppendErrorLog("NBG-EchoError", ex.Message);
            }
            finally
            {
                client.Close();
            }
            return false;
        }

        public miEFTResult Sale(miEFTSaleRequest request)
        {
            return Transaction(miIngenicoNBGTransactionType.Sale, request.Amount, request.TransID, request.TimeOut);
        }

        public miEFTResult Refund(miEFTSaleRequest request)
        {
            return Transaction(miIngenicoNBGTransactionType.Refund, request.Amount, request.TransID, request.TimeOut);
        }

        /// <summary>
        /// Voids by session number: the caller's TransID is the one the original sale returned.
        /// The request format has no field for the RRN or the receipt number.
        /// </summary>
        public miEFTResult Cancel(miEFTCancelRequest request)
        {
            return Transaction(miIngenicoNBGTransactionType.Void, request.Amount, request.TransID, request.TimeOut);
        }

        private miEFTResult Transaction(miIngenicoNBGTransactionType transType, decimal amount, string transID, int timeOut)
        {
            miEFTResult res = new miEFTResult();
            miIngenicoNBGTransactionRequest request = new miIngenicoNBGTransactionRequest
            {
                TransType = transType,
                Amount = amount,
                TransID = miEftHelper.GenerateUniqueTrxId(transID),
                TimeOut = timeOut
            };
            res.TransID = request.TransID;
            string sError;
            TcpClient client = Open(request.TimeOut, out sError);
            if (client == null)
            {
                res.Error = sError;
                return res;
            }
            string message = request.ToStringOutput();
            try
            {
                Dictionary<char, string> fields = Exchange(client, message);
                miIngenicoNBGConfirmedResponse confirmed = new miIngenicoNBGConfirmedResponse
                {
                    SessionNumber = Field(fields, 'S'),
                    Amount = MinorUnits(Field(fields, 'F'))
                };
                // The amount is compared as sent, truncated to minor units.
                if (confirmed.SessionNumber != request.TransID || confirmed.Amount != Math.Truncate(request.Amount * 100m) / 100m)
                {
                    res.Error = Resources.sInvalidSessionNumberOrAmount;
                    miEftHelpers.AppendErrorLog($"NBG-{transType}ConfirmError", message + " -> S" + confirmed.SessionNumber + " F" + confirmed.Amount);
                    return res;
                }

                fields = Fields(ReadLine(client));
                miIngenicoNBGTransactionResponse response = new miIngenicoNBGTransactionResponse
                {
                    RspCode = Field(fields, 'R'),
                    AmountFinal = MinorUnits(Field(fields, 'F')),
                    CardPAN = Field(fields, 'C'),
                    CardType = Field(fields, 'T'),
                    AuthCode = Field(fields, 'A'),
                    RRN = Field(fields, 'N'),
                    BatchNo = Field(fields, 'B'),
                    STAN = Field(fields, 'P'),
                    AcqId = Field(fields, 'Q'),
                    RecptNo = Field(fields, 'O'),
                    Terminal = Field(fields, 'I')
                };
                res.Success = response.RspCode == "00";
                if (res.Success)
                {
                    res.TransDate = DateTime.Now;
                    res.Amount = response.AmountFinal;
                    res.CardPAN = response.CardPAN;
                    res.CardType = response.CardType;
                    res.AuthCode = response.AuthCode;
                    res.BatchNo = response.BatchNo;
                    res.Terminal = response.Terminal;
                    res.RecptNo = response.RecptNo;
                    res.RRN = response.RRN;
                }
                else
                {
                    // The code's own text where there is one, otherwise the code itself.
                    res.Error = Resources.ResourceManager.GetString("sIngenicoNBGRespCode" + response.RspCode, Resources.Culture) ?? response.RspCode;
                    miEftHelpers.AppendErrorLog($"NBG-{transType}ResponseError_{response.RspCode}", message);
                }
            }
            catch (Exception ex)
            {
                miEftHelpers.AppendErrorLog($"NBG-{transType}Error", ex.Message);
                res.Error = ex.Message;
            }
            finally
            {
                client.Close();
            }
            return res;
        }

        /// <summary>
        /// Returns null with the user-facing message in sError when the terminal cannot be reached.
        /// The timeout is in milliseconds for each read; 0 waits without limit.
        /// </summary>
        private TcpClient Open(int timeOut, out string sError)
        {
            sError = null;
            TcpClient client = new TcpClient();
            try
            {
                client.ReceiveTimeout = timeOut;
                client.Connect(_Settings.IPAddress, _Settings.Port);
            }
            catch (Exception ex)
            {
                client.Close();
                sError = Resources.sEftUnableToCommunicate;
                miEftHelpers.AppendErrorLog("NBG-ConnectError", ex.Message);
                return null;
            }
            return client;
        }

        private static Dictionary<char, string> Exchange(TcpClient client, string message)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(message + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
            return Fields(ReadLine(client));
        }

        /// <summary>
        /// Reads byte by byte up to "\n", so that nothing of the next message is taken.
        /// </summary>
        private static string ReadLine(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) != '\n')
            {
                if (b == -1)
                {
                    throw new IOException("No Response");
                }
                line.Append((char)b);
            }
            return line.ToString().TrimEnd('\r');
        }

        /// <summary>
        /// The tagged fields after the command letter, by tag.
        /// </summary>
        private static Dictionary<char, string> Fields(string line)
        {
            Dictionary<char, string> fields = new Dictionary<char, string>();
            string[] parts = line.Split('/');
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].Length > 0)
                {
                    fields[parts[i][0]] = parts[i].Substring(1);
                }
            }
            return fields;
        }

        private static string Field(Dictionary<char, string> fields, char tag)
        {
            string value;
            fields.TryGetValue(tag, out value);
            return value;
        }

        /// <summary>
        /// "1234:978:2" and "1234" both give 12.34.
        /// </summary>
        private static decimal MinorUnits(string amount)
        {
            return decimal.Divide(Convert.ToInt64(amount.Split(':')[0]), 100);
        }
    }
}
