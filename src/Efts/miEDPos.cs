/*
 * Drives a payment terminal over TCP by exchanging JSON messages: sale, refund and cancel
 * transactions, a ping used as the device test, and pairing. Each public operation calls Open on
 * the shared TcpClient, then sends one request and reads replies through GetPosResponse. Once
 * connected, it ends with Close in a finally block. Because every operation uses the one client
 * field, calls on one instance depend on running one at a time. Transaction replies without a
 * response code are skipped as in-progress messages, and an invalid ECR reference number makes the
 * request go out again with a fresh number. Outcomes are mapped into miEFTResult, with failures
 * written to the error log and returned as text in Error.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TorraRo.Efts
{
    public class miEDPos : ImiEftMethods
    {
        /// <summary>
        /// Holds the connection settings; Open reads IPAddress and Port from it.
        /// </summary>
        private miEftPosSetting _settings;
        /// <summary>
        /// The one connection shared by every operation; Open replaces it with a new instance when
        /// connecting raises ObjectDisposedException.
        /// </summary>
        private TcpClient _client = new TcpClient();
        /// <summary>
        /// Seeded from the low 16 bits of the clock ticks, so the seed lies between 0 and 65535;
        /// GenerateUniqueRefNo draws every reference number from it.
        /// </summary>
        private Random random = new Random((int)DateTime.Now.Ticks & 0x0000FFFF);

        public miEDPos(miEftPosSetting settings)
        {
            _settings = settings;
        }

        public miEFTResult Sale(miEFTSaleRequest request)
        {
            // Sales and refunds share InitTransaction and differ only in the transaction type
            // sent.
            return InitTransaction(request, miEPPosTnxTypeEnum.Sale);
        }

        /// <summary>
        /// Unlike InitTransaction, this sends the receipt number of the transaction to cancel and
        /// no provider or signature fields.
        /// </summary>
        public miEFTResult Cancel(miEFTCancelRequest request)
        {
            // Any TransID the caller set is replaced by a new GUID, which is copied into the
            // result only on success.
            request.TransID = Guid.NewGuid().ToString();

            var res = new miEFTResult();
            string statusMessage = null;

            // The amount is scaled to minor units and truncated, not rounded: 6.989 becomes 698.9
            // and then 698, so the result later reports 6.98.
            var posReq = new miEDPosTransactionRequest
            {
                Amount = Convert.ToInt64(Math.Truncate(request.Amount * 100)),
                TxnType = miEPPosTnxTypeEnum.Cancel,
                EcrRefNo = GenerateUniqueRefNo(),
                ReceiptNumber = request.RecptNo
            };

            // A failed connect returns before the try block, so Close is not called and Success is
            // never set.
            if (!Open(out statusMessage))
            {
                res.Error = statusMessage;
                return res;
            }

            miEDPosTransactionResponse posRes = null;
            try
            {
                // The check treats any reply whose txn part has no rc as in progress, so reading
                // goes on until a message carries a response code or the read times out.
                posRes = GetPosResponse<miEDPosTransactionRequest, miEDPosTransactionResponse>(request.TimeOut, posReq, response => response.TxnData?.ResponseCode == null);
               int i = 0;
                // The rc test is evaluated first, so i only advances when the code is
                // TXN_ECRREFNO_INVALID: the tests 0<3, 1<3 and 2<3 pass and 3<3 fails, giving at
                // most three resends and four requests in all.
                while(posRes?.TxnData?.ResponseCode == miEDPosRCEnum.TXN_ECRREFNO_INVALID && i++ < 3)
                {
                    posReq.EcrRefNo = GenerateUniqueRefNo();
                    // Open connects again only if the client no longer reports a connection.
                    if (!Open(out statusMessage))
                    {
                        //Unable to connect to eft pos
                        res.Error = statusMessage;
                        return res;
                    }
                    posRes = GetPosResponse<miEDPosTransactionRequest, miEDPosTransactionResponse>(request.TimeOut, posReq, response => response.TxnData?.ResponseCode == null);
                }
                // Only OK counts as success; a declined code, an invalid reference number still
                // present after the resends, or a missing rc all fail.
                res.Success = posRes?.TxnData?.ResponseCode == miEDPosRCEnum.OK;
                if (res.Success)
                {
                    res.Terminal = posRes.Eid;
                    res.TransDate = DateTime.Now;
                    // Reports the truncated minor units back in major units, so 698 gives 6.98.
                    res.Amount = decimal.Divide(posReq.Amount, 100);
                    res.CardPAN = posRes.TxnData.CardNo;
                    res.CardType = posRes.TxnData.CardType;
                    res.AuthCode = posRes.TxnData.AuthId;
                    res.BatchNo = posRes.TxnData.BatchNumber;
                    res.RecptNo = posRes.TxnData.ReceiptNumber;
                    res.RRN = posRes.TxnData.Rrno;
                }
                else
                {
                    // Error holds the rc name, such as TXN_DECLINED, or "No Response" when the
                    // reply has no code.
                    res.Error = posRes.TxnData?.ResponseCode?.ToString() ?? "No Response";
                    // Logs the caller's cancel request rather than the terminal's reply, with null
                    // fields left out.
                    miEftHelpers.AppendErrorLog("EDPS-CancelError", JsonConvert.SerializeObject(request, GetJsonSerializerSettings()));
                }
            }
            catch (IOException posE)
            {
                // Both the terminal closing the stream before a final reply and a read timeout on
                // the network stream arrive here.
                miEftHelpers.AppendErrorLog("EDPS-CancelIOException", posE.Message);
                res.Error = posE.Message;
            }
            catch (Exception ex)
            {
                miEftHelpers.AppendErrorLog("EDPS-Cancel", ex.Message);
                res.Error = ex.Message;
            }
            finally
            {
                // Runs on every path after a successful connect, including the early return from
                // inside the resend loop.
                Close();
            }
            if(res.Success)
            {
                // The new GUID is handed back only with a successful result.
                res.TransID = request.TransID;
            }
            return res;
        }

        public miEFTResult Refund(miEFTSaleRequest request)
        {
            return InitTransaction(request, miEPPosTnxTypeEnum.Refund);
        }

        private int GenerateUniqueRefNo()
        {
            // The method is synchronized by the Thread.Sleep so there should not be any duplicate numbers per PC
            Thread.Sleep(20);
            // Returns a value from 1 to 999999 inclusive, after a 20 ms pause.
            return random.Next(1, 1000000);
        }

        /// <summary>
        /// Builds and sends a Sale or Refund; besides the amount and a reference number, it adds
        /// the provider id, signature input and signature when the request carries provider data.
        /// </summary>
        private miEFTResult InitTransaction(miEFTSaleRequest request, miEPPosTnxTypeEnum txnType)
        {
            request.TransID = Guid.NewGuid().ToString();

            var res = new miEFTResult();
            string statusMessage = null;

            var posReq = new miEDPosTransactionRequest
            {
                Amount = Convert.ToInt64(Math.Truncate(request.Amount * 100)),
                EcrRefNo = GenerateUniqueRefNo(),
                TxnType = txnType
            };

            // The provider fields are sent only with provider data; Input is the semicolon-joined
            // string built by miEftHelper.GetProviderInput.
            if (request.ProviderData != null)
            {
                posReq.ProviderId = request.ProviderData.ProviderId;
                posReq.Input = miEftHelper.GetProviderInput(request);
                posReq.Signature = request.ProviderData.Signature;
            }

            if (!Open(out statusMessage))
            {
                res.Error = statusMessage;
                return res;
            }

            miEDPosTransactionResponse posRes = null;
            try
            {
                posRes = GetPosResponse<miEDPosTransactionRequest, miEDPosTransactionResponse>(request.TimeOut, posReq, response => response.TxnData?.ResponseCode == null);
                int i = 0;
                // Same resend rule as in Cancel: at most three resends, each with a new reference
                // number.
                while (posRes?.TxnData?.ResponseCode == miEDPosRCEnum.TXN_ECRREFNO_INVALID && i++ < 3)
                {
                    posReq.EcrRefNo = GenerateUniqueRefNo();
                    if (!Open(out statusMessage))
                    {
                        //Unable to connect to eft pos
                        res.Error = statusMessage;
                        return res;
                    }
                    posRes = GetPosResponse<miEDPosTransactionRequest, miEDPosTransactionResponse>(request.TimeOut, posReq, response => response.TxnData?.ResponseCode == null);
                }
                res.Success = posRes?.TxnData?.ResponseCode == miEDPosRCEnum.OK;
                if (res.Success)
                {
                    res.Terminal = posRes.Eid;
                    res.TransDate = DateTime.Now;
                    res.Amount = decimal.Divide(posReq.Amount, 100);
                    res.CardPAN = posRes.TxnData.CardNo;
                    res.CardType = posRes.TxnData.CardType;
                    res.AuthCode = posRes.TxnData.AuthId;
                    res.ExtraAuthCode = null;
                    res.BatchNo = posRes.TxnData.BatchNumber;
                    res.RecptNo = posRes.TxnData.ReceiptNumber;
                    res.RRN = posRes.TxnData.Rrno;
                    // Returns the signature that was sent in the request, not a value from the
                    // terminal.
                    res.Signature = posReq.Signature;
                    // Joins bid, rrno and authId with hyphens, so bid "7", rrno "123" and authId
                    // "456" give "7-123-456".
                    res.SignatureTransId = $"{posRes.TxnData.Bid}-{posRes.TxnData.Rrno}-{posRes.TxnData.AuthId}";
                }
                else
                {
                    statusMessage = posRes.TxnData?.ResponseCode?.ToString() ?? "No Response";
                    res.Error = statusMessage;
                    // The log tag carries type and code, for example
                    // EDPS-InitTransactionSaleResponseError_TXN_DECLINED, followed by the sent
                    // request without its null fields.
                    miEftHelpers.AppendErrorLog($"EDPS-InitTransaction{txnType}ResponseError_{statusMessage}", JsonConvert.SerializeObject(posReq, GetJsonSerializerSettings()));
                }
            }
            catch (IOException posE)
            {
                miEftHelpers.AppendErrorLog($"EDPS-InitTransaction{txnType}IOException", posE.Message);
                res.Error = posE.Message;
            }
            catch(Exception ex)
            {
                miEftHelpers.AppendErrorLog($"EDPS-InitTransaction{txnType}Error", ex.Message);
                res.Error = ex.Message;
            }
            finally
            {
                Close();
            }
            if (res.Success)
            {
                res.TransID = request.TransID;
            }
            return res;
        }

        private JsonSerializerSettings GetJsonSerializerSettings()
        {
            // Leaves null properties out of the JSON, so unset optional request fields such as
            // tipAmount are not sent at all.
            return new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        }

        /// <summary>
        /// Sends one JSON message, then reads the terminal's messages one JSON document at a time,
        /// however the writes split or join them. Reading stops at the first message the
        /// in-progress check rejects. With no check supplied, the first message is returned. The
        /// terminal closing the connection before that is an IOException.
        /// </summary>
        private TResponse GetPosResponse<TRequest, TResponse>(int timeOut, TRequest request, Func<TResponse, bool> inProgressCheckFunc = null) where TRequest : miEDPosRequest
        {
            if (inProgressCheckFunc == null)
            {
                inProgressCheckFunc = response => false;
            }
            // Needs a public parameterless constructor; the first deserialized message replaces
            // this default.
            TResponse res = Activator.CreateInstance<TResponse>();
            using (var stream = _client.GetStream())
            {
                // The timeout is in milliseconds; TestPing passes 10000.
                stream.ReadTimeout = timeOut;

                string json = JsonConvert.SerializeObject(request, GetJsonSerializerSettings());
                byte[] byteStreamOut = Encoding.UTF8.GetBytes(json);
                // The request goes out as raw UTF-8 JSON with no delimiter or length prefix.
                stream.Write(byteStreamOut, 0, byteStreamOut.Length);

                // SupportMultipleContent lets the reader move from one JSON document to the next
                // on the same stream.
                JsonTextReader responseReader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8)) { SupportMultipleContent = true };
                JsonSerializer responseSerializer = JsonSerializer.Create(GetJsonSerializerSettings());
                do
                {
                    if (!responseReader.Read())
                    {
                        throw new IOException("No Response");
                    }
                    // Deserialize consumes the current document, leaving the reader ready for the
                    // next Read.
                    res = responseSerializer.Deserialize<TResponse>(responseReader);

                } while (inProgressCheckFunc(res));
                stream.Close();

                return res;
            }
        }

        public bool TestDevice(out string sError)
        {
            sError = null;
            // The device test is a ping.
            return TestPing(out sError);
        }

        /// <summary>
        /// Returns the tid from the terminal's pairing reply, or null when connecting fails or any
        /// exception occurs, with the message in sError.
        /// </summary>
        public string PairDevice(int timeout, string provider, out string sError)
        {
            if (!Open(out sError)) { return null; }

            try
            {
                var req = new miEDPosPairingRequest { IsProvider = provider };

                // No in-progress check is given, so the first reply is used.
                var posRes = GetPosResponse<miEDPosPairingRequest, miEDPosPairingResponse>(timeout, req);
                return posRes?.Tid;
            }
            catch (Exception e)
            {
                sError = e.Message;
                miEftHelpers.AppendErrorLog("EDPS-PairDeviceError", sError);
                return null;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Returns true only when the ping reply carries rc OK; a connect failure or exception
        /// gives false with the message in sError.
        /// </summary>
        private bool TestPing(out string sError)
        {
            sError = null;

            if (!Open(out sError)) { return false; }

            try
            {
                var req = new miEDPosPingRequest();

                var timeout = 10000; //10sec

                var posRes = GetPosResponse<miEDPosPingRequest, miEDPosPingResponse>(timeout, req);
                return posRes?.ResponseCode == miEDPosRCEnum.OK;
            }
            catch (Exception e)
            {
                sError = e.Message;
                miEftHelpers.AppendErrorLog("EDPS-PingError", sError);
                return false;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Returns true at once when the client already reports a connection; otherwise it
        /// connects, and on failure returns false with a message for the user.
        /// </summary>
        private bool Open(out string sError)
        {
            sError = null;

            if (!_client.Connected)
            {
                try
                {
                    // 180000 ms is three minutes; GetPosResponse then sets the stream's own
                    // ReadTimeout for each request.
                    _client.ReceiveTimeout = 180000;
                    _client.Connect(_settings.IPAddress, _settings.Port);
                }
                catch (ObjectDisposedException)
                {
                    //If eft pos send disposed resource when trying to reconnect dispose all and re init
                    _client = new TcpClient();
                    // The new client connects through this same method, so a failure gives false
                    // with the message, as for the first client.
                    return Open(out sError);
                }
                catch (Exception ex)
                {
                    // The user gets a resource string; the exception text only reaches the log.
                    sError = Resources.sEftUnableToCommunicate;
                    miEftHelpers.AppendErrorLog($"EDPS-ConnectError", ex.Message);
                    return false;
                }
            }
            return true;

        }

        private void Close()
        {
            // Every operation in this class pairs its successful Open with this call in a finally
            // block.
            _client.Close();
        }
    }

    /// <summary>
    /// Writes true as "T" and false as "F", the printer-state values the terminal expects, and
    /// reads them back.
    /// </summary>
    public class BooleanConverter : JsonConverter<bool>
    {
        public override bool ReadJson(JsonReader reader, Type objectType, bool existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Only the exact string "T" reads as true; "F", any other text and a null token read
            // as false.
            return (string)reader.Value == "T";
        }

        public override void WriteJson(JsonWriter writer, bool value, JsonSerializer serializer)
        {
            if(value)
            {
                writer.WriteValue("T");
            } else
            {
                writer.WriteValue("F");
            }
        }
    }


    /// <summary>
    /// Base of every outgoing message; each subclass constructor sets msgType so the terminal knows
    /// the request kind, and GetPosResponse accepts only these types.
    /// </summary>
    public class miEDPosRequest
    {
        [JsonProperty("msgType")]
        public string MsgType { get; set; }
    }

    public class miEDPosPingRequest : miEDPosRequest
    {
        public miEDPosPingRequest()
        {
            MsgType = "PingRequest";
        }
    }

    /// <summary>
    /// A missing rc, or any code other than OK, makes TestPing return false.
    /// </summary>
    public class miEDPosPingResponse
    {
        [JsonProperty("rc")]
        [JsonConverter(typeof(StringEnumConverter))]
        public miEDPosRCEnum? ResponseCode { get; set; }
    }

    public class miEDPosPairingRequest : miEDPosRequest
    {
        public miEDPosPairingRequest()
        {
            MsgType = "PairingRequest";
        }

        [JsonProperty("ecrId")]
        public string EcrId { get; set; }

        /// <summary>
        /// Carries the provider argument of PairDevice unchanged as text.
        /// </summary>
        [JsonProperty("isProvider")]
        public string IsProvider { get; set; }
    }

    public class miEDPosPairingResponse
    {
        /// <summary>
        /// The value PairDevice returns.
        /// </summary>
        [JsonProperty("tid")]
        public string Tid { get; set; }
    }

    public class miEDPosTransactionRequest : miEDPosRequest
    {
        public miEDPosTransactionRequest()
        {
            MsgType = "TransactionRequest";
        }

        /// <summary>
        /// Payment frontend unique transaction reference number, maximum allowed.
        /// online transaction reference number length is 10.
        /// </summary>
        [JsonProperty("ecrRefNo")]
        [MaxLength(10)]
        public int EcrRefNo { get; set; }

        /// <summary>
        /// Receipt number, for applicable transaction types.
        /// </summary>
        [JsonProperty("receipt")]
        public string ReceiptNumber { get; set; }

        /// <summary>
        /// Transaction type.
        /// </summary>
        [JsonProperty("txnType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public miEPPosTnxTypeEnum TxnType { get; set; }

        /// <summary>
        /// Transaction amount of the primary denomination of the currency. For example:
        /// ·         6.98 euros are passed 698.
        /// </summary>
        [JsonProperty("amount")]
        public long Amount { get; set; }

        /// <summary>
        /// Tip amount.
        /// </summary>
        [JsonProperty("tipAmount")]
        public long? TipAmount { get; set; }

        /// <summary>
        /// Number of installments.
        /// </summary>
        [JsonProperty("installments")]
        public string Installments { get; set; }

        /// <summary>
        /// Post dating.
        /// </summary>
        [JsonProperty("postdating")]
        public string PostDating { get; set; }

        /// <summary>
        /// Flexible installments.
        /// </summary>
        [JsonProperty("instPart")]
        public string InstPart { get; set; }

        /// <summary>
        /// Cashier identifier, for applicable transaction types.
        /// </summary>
        [JsonProperty("cashier")]
        public string Cashier { get; set; }

        /// <summary>
        /// Authorization code.
        /// </summary>
        [JsonProperty("authId")]
        public string AuthId { get; set; }

        /// <summary>
        /// State of printer in system frontend, T for active and F for inactive.
        /// </summary>
        [JsonProperty("lpr")]
        [JsonConverter(typeof(BooleanConverter))]
        public bool? Print { get; set; }

        /// <summary>
        /// Transaction ticket referenced in a previous transaction step.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        /// Contains the ID of the provider of an invoice or a receipt.
        /// </summary>
        [JsonProperty("providerId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// Concatenation of all required values for the field "signatureData".
        /// </summary>
        [JsonProperty("input")]
        public string Input { get; set; }

        /// <summary>
        /// Signature calculated from input.
        /// </summary>
        [JsonProperty("signature")]
        public string Signature { get; set; }
    }

    /// <summary>
    /// Only eid and the txn part feed the results built above; loy and emv are deserialized but not
    /// read by those methods.
    /// </summary>
    public class miEDPosTransactionResponse
    {
        /// <summary>
        /// Read back as a string, while the request sends the same field as an int.
        /// </summary>
        [JsonProperty("ecrRefNo")]
        public string EcrRefNo { get; set; }

        [JsonProperty("eid")]
        public string Eid { get; set; }

        [JsonProperty("txn")]
        public miTxn TxnData { get; set; }

        [JsonProperty("loy")]
        public miEDPosLoyalty LoyaltyData { get; set; }

        [JsonProperty("emv")]
        public miEDPosEmv EmvData { get; set; }
    }



    public class miTxn
    {
        /// <summary>
        /// Receipt number, for applicable transaction types.
        /// </summary>
        [JsonProperty("receipt")]
        public string ReceiptNumber { get; set; }

        /// <summary>
        /// Response code of the user transaction.
        /// </summary>
        [JsonProperty("rc")]
        [JsonConverter(typeof(StringEnumConverter))]
        public miEDPosRCEnum? ResponseCode { get; set; }

        [JsonProperty("batchNo")]
        public string BatchNumber { get; set; }

        [JsonProperty("ts")]
        public string Ts { get; set; }

        /// <summary>
        /// Retrieval Reference Number
        /// </summary>
        [JsonProperty("rrno")]
        public string Rrno { get; set; }

        [JsonProperty("authId")]
        public string AuthId { get; set; }

        /// <summary>
        /// With no JsonProperty, Json.NET binds this by property name and matches
        /// case-insensitively on read, so a "bid" field fills it.
        /// </summary>
        public string Bid { get; set; }

        [JsonProperty("ota")]
        public string Ota { get; set; }

        [JsonProperty("cardNo")]
        public string CardNo { get; set; }

        [JsonProperty("cardHolder")]
        public string CardHolder { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }

        [JsonProperty("trm")]
        public string Trm { get; set; }
    }

    public class miEDPosLoyalty
    {
        /// <summary>
        /// An rc or scheme name not in the enum makes StringEnumConverter raise a serialization
        /// error, which the callers catch as a general exception.
        /// </summary>
        [JsonProperty("loyScheme")]
        [JsonConverter(typeof(StringEnumConverter))]
        public miEPPosLoySchEnum LoyScheme { get; set; }

        [JsonProperty("loyRC")]
        public string LoyRC { get; set; }

        [JsonProperty("awardedPoints")]
        public string AwardedPoints { get; set; }

        [JsonProperty("consumedPoints")]
        public string ConsumedPoints { get; set; }

        [JsonProperty("balance")]
        public string Balance { get; set; }

        [JsonProperty("promoCode")]
        public string PromoCode { get; set; }

        [JsonProperty("merchantPoints")]
        public string MerchantPoints { get; set; }

        [JsonProperty("masterMerchantPoints")]
        public string MasterMerchantPoints { get; set; }

        [JsonProperty("adjustedAmount")]
        public string AdjustedAmount { get; set; }
    }

    public class miEDPosEmv
    {
        [JsonProperty("aid")]
        public string AID { get; set; }

        [JsonProperty("app")]
        public string Label { get; set; }

        [JsonProperty("tc")]
        public string TcAc { get; set; }
    }
}

namespace TorraRo.Efts
{
    /// <summary>
    /// Sent by name, for example "Refund", and also built into the log tags of InitTransaction.
    /// </summary>
    public enum miEPPosTnxTypeEnum
    {
        Sale,
        Refund,
        Cancel
    }

    /// <summary>
    /// Response codes of the terminal, sent by name in "rc".
    /// </summary>
    public enum miEDPosRCEnum
    {
        /// <summary>
        /// The only code treated as success.
        /// </summary>
        OK,
        TXN_DECLINED,
        /// <summary>
        /// Makes Cancel and InitTransaction send the request again with a new reference number.
        /// </summary>
        TXN_ECRREFNO_INVALID
    }

    public enum miEPPosLoySchEnum
    {
        NONE
    }
}
