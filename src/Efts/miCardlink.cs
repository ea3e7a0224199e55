/*
 * Drives a card terminal through a native library to run a sale, a full void or a refund, and maps
 * each outcome onto a miEFTResult. Each operation packs its inputs into a request object made of
 * StringBuilder fields and pre-sizes a matching response object. It then opens the connection from
 * the stored miEftPosSetting in SelectDevice, makes one native call, and releases the library with
 * destroy in a finally block. No connection is kept between calls, so every operation sets up and
 * tears down the library itself. A transaction succeeds only when the native call returns true and
 * the response code reads exactly "00"; otherwise the result's Error holds the code and message,
 * or a communication error.
 */
using System;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;

namespace TorraRo.Efts
{
	/// <summary>
	/// Implements ImiEftMethods for one terminal. Its only instance state is the settings passed to
	/// the constructor plus fixed serial-line parameters, so an instance holds no open handle
	/// between calls.
	/// </summary>
	internal class miCardlink : ImiEftMethods
	{
		/// <summary>
		/// Relative path to the native library, resolved against the process's DLL search path, for
		/// the DllImport attributes below.
		/// </summary>
		private const string CardlinkDLL = "3rdParty\\EcrDll.dll";

		/// <summary>
		/// Serial line speed handed to comInit10. Nothing shown assigns it from settings, so serial
		/// connections use 9600.
		/// </summary>
		private short _BaudRate = 9600;

		/// <summary>
		/// Left at its default, Parity.None, which SelectDevice casts to its numeric value 0 for
		/// comInit10.
		/// </summary>
		private Parity _Parity;

		/// <summary>
		/// Cast to its numeric value before the call, which is 1 for StopBits.One.
		/// </summary>
		private StopBits _StopBits = StopBits.One;

		private int _DataBits = 8;

		/// <summary>
		/// SelectDevice reads this on every transaction to choose serial or Ethernet and to supply
		/// the COM port or the host and port.
		/// </summary>
		private miEftPosSetting _Settings;

		/// <summary>
		/// Input fields for sale10, passed by ref in declaration order. sessionID, msgType,
		/// msgCode, msgOpt and tlvData carry fixed presets, and Sale sets amount and uniqueTxnId.
		/// roomNumber, checkoutDate, agreementNum, agreementDate, organizationCode and
		/// go4moreProducts are not assigned here, so they go to the native call as null.
		/// </summary>
		internal class CardlinkeSaleRequest
		{
			internal StringBuilder sessionID = new StringBuilder("000");

			internal StringBuilder msgType = new StringBuilder("200");

			/// <summary>
			/// The three request classes differ in this preset: "00" here, "04" in the full void
			/// request and "20" in the refund request.
			/// </summary>
			internal StringBuilder msgCode = new StringBuilder("00");

			/// <summary>
			/// Sale replaces this Guid default with the id from miEftHelper.GenerateUniqueTrxId,
			/// and the result's TransID reports that replacement.
			/// </summary>
			internal StringBuilder uniqueTxnId = new StringBuilder(Guid.NewGuid().ToString("N"));

			internal StringBuilder amount;

			internal StringBuilder msgOpt = new StringBuilder("0000");

			internal StringBuilder roomNumber;

			internal StringBuilder checkoutDate;

			internal StringBuilder agreementNum;

			internal StringBuilder agreementDate;

			internal StringBuilder organizationCode;

			/// <summary>
			/// Sent together with its current length, so tlvDataLen is 3 for this preset.
			/// </summary>
			internal StringBuilder tlvData = new StringBuilder("123");

			internal StringBuilder go4moreProducts;
		}

		/// <summary>
		/// Output buffers for sale10. Each field starts as spaces of a fixed width: 2 for the
		/// response code, 60 for the message and 1000 for TLV data. A field the native call leaves
		/// untouched reads back as those spaces, and Sale relies on this to detect that no reply
		/// arrived.
		/// </summary>
		internal class CardlinkSaleResponse
		{
			internal StringBuilder sessionIdResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder msgTypeResp = new StringBuilder(new string(' ', 3));

			internal StringBuilder msgCodeResp = new StringBuilder(new string(' ', 2));

			/// <summary>
			/// Compared with exactly "00" to decide success. If it still holds two spaces after the
			/// call, trimming leaves it empty and the result reports the communication error
			/// instead of a code.
			/// </summary>
			internal StringBuilder respCodeResp = new StringBuilder(new string(' ', 2));

			internal StringBuilder respMessageResp = new StringBuilder(new string(' ', 60));

			internal StringBuilder cardTypeResp = new StringBuilder(new string(' ', 16));

			internal StringBuilder accNumResp = new StringBuilder(new string(' ', 23));

			internal StringBuilder refNumResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder authCodeResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder batchNumResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder amountResp = new StringBuilder(new string(' ', 13));

			internal StringBuilder msgOptResp = new StringBuilder(new string(' ', 4));

			internal StringBuilder tipAmountResp = new StringBuilder(new string(' ', 10));

			internal StringBuilder foreignAmountResp = new StringBuilder(new string(' ', 13));

			internal StringBuilder foreignCurrencyCodeResp = new StringBuilder(new string(' ', 3));

			internal StringBuilder exchangeRateInclMarkupResp = new StringBuilder(new string(' ', 9));

			internal StringBuilder dccMarkupPercentageResp = new StringBuilder(new string(' ', 8));

			internal StringBuilder dccExchangeDateOfRatetResp = new StringBuilder(new string(' ', 4));

			internal StringBuilder eftTidResp = new StringBuilder(new string(' ', 12));

			internal StringBuilder tlvDataResp = new StringBuilder(new string(' ', 1000));

			internal StringBuilder go4moreProductsResp = new StringBuilder(new string(' ', 300));
		}

		/// <summary>
		/// Input fields for fullVoid10. Unlike the sale and refund requests, it carries refNum,
		/// which Cancel fills from the original transaction's Rrn. pan, expirationDate, cvv2cvc2,
		/// token and orgCategory stay as empty builders rather than null.
		/// </summary>
		internal class CardlinkeFullVoidRequest
		{
			internal StringBuilder sessionID = new StringBuilder("000");

			internal StringBuilder msgType = new StringBuilder("200");

			internal StringBuilder msgCode = new StringBuilder("04");

			internal StringBuilder uniqueTxnId = new StringBuilder(Guid.NewGuid().ToString("N"));

			internal StringBuilder amount;

			internal StringBuilder refNum = new StringBuilder();

			internal StringBuilder pan = new StringBuilder();

			internal StringBuilder expirationDate = new StringBuilder();

			internal StringBuilder cvv2cvc2 = new StringBuilder();

			internal StringBuilder token = new StringBuilder();

			internal StringBuilder orgCategory = new StringBuilder();

			internal StringBuilder tlvData = new StringBuilder("123");
		}

		/// <summary>
		/// Output buffers for fullVoid10, filled with spaces like the sale response. It has no
		/// amount or DCC fields but adds a 60-character token.
		/// </summary>
		internal class CardlinkFullVoidResponse
		{
			internal StringBuilder sessionIdResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder msgTypeResp = new StringBuilder(new string(' ', 3));

			internal StringBuilder msgCodeResp = new StringBuilder(new string(' ', 2));

			internal StringBuilder respCodeResp = new StringBuilder(new string(' ', 2));

			internal StringBuilder respMessageResp = new StringBuilder(new string(' ', 60));

			internal StringBuilder cardTypeResp = new StringBuilder(new string(' ', 16));

			internal StringBuilder accNumResp = new StringBuilder(new string(' ', 23));

			internal StringBuilder refNumResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder authCodeResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder batchNumResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder eftTidResp = new StringBuilder(new string(' ', 12));

			internal StringBuilder tokenResp = new StringBuilder(new string(' ', 60));

			internal StringBuilder tlvDataResp = new StringBuilder(new string(' ', 1000));
		}

		/// <summary>
		/// Same shape and presets as the sale request apart from msgCode; Refund fills and sends it
		/// to refund10 the same way Sale does for sale10.
		/// </summary>
		internal class CardlinkeRefundRequest
		{
			internal StringBuilder sessionID = new StringBuilder("000");

			internal StringBuilder msgType = new StringBuilder("200");

			internal StringBuilder msgCode = new StringBuilder("20");

			internal StringBuilder uniqueTxnId = new StringBuilder(Guid.NewGuid().ToString("N"));

			internal StringBuilder amount;

			internal StringBuilder msgOpt = new StringBuilder("0000");

			internal StringBuilder roomNumber;

			internal StringBuilder checkoutDate;

			internal StringBuilder agreementNum;

			internal StringBuilder agreementDate;

			internal StringBuilder organizationCode;

			internal StringBuilder tlvData = new StringBuilder("123");

			internal StringBuilder go4moreProducts;
		}

		/// <summary>
		/// Output buffers for refund10. The layout is the sale response without tipAmountResp,
		/// dccMarkupPercentageResp and dccExchangeDateOfRatetResp, matching the refund10 parameter
		/// list.
		/// </summary>
		internal class CardlinkRefundResponse
		{
			internal StringBuilder sessionIdResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder msgTypeResp = new StringBuilder(new string(' ', 3));

			internal StringBuilder msgCodeResp = new StringBuilder(new string(' ', 2));

			internal StringBuilder respCodeResp = new StringBuilder(new string(' ', 2));

			internal StringBuilder respMessageResp = new StringBuilder(new string(' ', 60));

			internal StringBuilder cardTypeResp = new StringBuilder(new string(' ', 16));

			internal StringBuilder accNumResp = new StringBuilder(new string(' ', 23));

			internal StringBuilder refNumResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder authCodeResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder batchNumResp = new StringBuilder(new string(' ', 6));

			internal StringBuilder amountResp = new StringBuilder(new string(' ', 13));

			internal StringBuilder msgOptResp = new StringBuilder(new string(' ', 4));

			internal StringBuilder foreignAmountResp = new StringBuilder(new string(' ', 13));

			internal StringBuilder foreignCurrencyCodeResp = new StringBuilder(new string(' ', 3));

			internal StringBuilder exchangeRateInclMarkupResp = new StringBuilder(new string(' ', 9));

			internal StringBuilder eftTidResp = new StringBuilder(new string(' ', 12));

			internal StringBuilder tlvDataResp = new StringBuilder(new string(' ', 1000));

			internal StringBuilder go4moreProductsResp = new StringBuilder(new string(' ', 300));
		}

		/// <summary>
		/// Only stores the settings; the native library is not touched until a transaction calls
		/// SelectDevice.
		/// </summary>
		public miCardlink(miEftPosSetting setting)
		{
			_Settings = setting;
		}

		/// <summary>
		/// The native exports receive these arguments by position. Reordering parameters here, or
		/// the arguments at a call site, changes which field the terminal sees in each slot.
		/// </summary>
		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern void init10(ref StringBuilder host, int port, bool flag);

		/// <summary>
		/// SelectDevice calls this for Ethernet connections with the flag set to true and the log
		/// directory.
		/// </summary>
		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern void fullInit10(ref StringBuilder host, int port, bool flag, ref StringBuilder logDir);

		/// <summary>
		/// Serial setup takes the port name, speed, parity, stop bits, data bits, a flag and the
		/// log directory. SelectDevice passes false for the flag.
		/// </summary>
		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern void comInit10(ref StringBuilder port, int speed, int parity, int stopBits, int biteSize, bool flag, ref StringBuilder logDir);

		/// <summary>
		/// Tears down whatever the last init call set up. ReleaseDevice calls it after every
		/// transaction that got past SelectDevice.
		/// </summary>
		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern void destroy();

		/// <summary>
		/// The bool only says whether the native call completed; callers also require respCodeResp
		/// to be "00". amountLen and tlvDataLen are the current lengths of the amount and TLV
		/// builders.
		/// </summary>
		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern bool sale10(ref StringBuilder sessionId, ref StringBuilder msgType, ref StringBuilder msgCode, ref StringBuilder uniqueTxnId, ref StringBuilder amount, int amountLen, ref StringBuilder msgOpt, ref StringBuilder roomNumber, ref StringBuilder checkoutDate, ref StringBuilder agreementNum, ref StringBuilder agreementDate, ref StringBuilder organizationCode, ref StringBuilder tlvData, int tlvDataLen, ref StringBuilder go4moreProducts, ref StringBuilder sessionIdResp, ref StringBuilder msgTypeResp, ref StringBuilder msgCodeResp, ref StringBuilder respCodeResp, ref StringBuilder respMessageResp, ref StringBuilder cardTypeResp, ref StringBuilder accNumResp, ref StringBuilder refNumResp, ref StringBuilder authCodeResp, ref StringBuilder batchNumResp, ref StringBuilder amountResp, ref StringBuilder msgOptResp, ref StringBuilder tipAmountResp, ref StringBuilder foreignAmountResp, ref StringBuilder foreignCurrencyCodeResp, ref StringBuilder exchangeRateInclMarkupResp, ref StringBuilder dccMarkupPercentageResp, ref StringBuilder dccExchangeDateOfRatetResp, ref StringBuilder eftTidResp, ref StringBuilder tlvDataResp, ref StringBuilder go4moreProductsResp);

		/// <summary>
		/// Takes no length arguments, unlike sale10 and refund10; Cancel judges success the same
		/// way as the other operations.
		/// </summary>
		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern bool fullVoid10(ref StringBuilder sessionId, ref StringBuilder msgType, ref StringBuilder msgCode, ref StringBuilder uniqueTxnId, ref StringBuilder amount, ref StringBuilder refNum, ref StringBuilder pan, ref StringBuilder expirationDate, ref StringBuilder cvv2cvc2, ref StringBuilder token, ref StringBuilder orgCategory, ref StringBuilder tlvData, ref StringBuilder sessionIdResp, ref StringBuilder msgTypeResp, ref StringBuilder msgCodeResp, ref StringBuilder respCodeResp, ref StringBuilder respMessageResp, ref StringBuilder cardTypeResp, ref StringBuilder accNumResp, ref StringBuilder refNumResp, ref StringBuilder authCodeResp, ref StringBuilder batchNumResp, ref StringBuilder eftTidResp, ref StringBuilder tokenResp, ref StringBuilder tlvDataResp);

		[DllImport(CardlinkDLL, CharSet = CharSet.Ansi)]
		public static extern bool refund10(ref StringBuilder sessionId, ref StringBuilder msgType, ref StringBuilder msgCode, ref StringBuilder uniqueTxnId, ref StringBuilder amount, int amountLen, ref StringBuilder msgOpt, ref StringBuilder roomNumber, ref StringBuilder checkoutDate, ref StringBuilder agreementNum, ref StringBuilder agreementDate, ref StringBuilder organizationCode, ref StringBuilder tlvData, int tlvDataLen, ref StringBuilder go4moreProducts, ref StringBuilder sessionIdResp, ref StringBuilder msgTypeResp, ref StringBuilder msgCodeResp, ref StringBuilder respCodeResp, ref StringBuilder respMessageResp, ref StringBuilder cardTypeResp, ref StringBuilder accNumResp, ref StringBuilder refNumResp, ref StringBuilder authCodeResp, ref StringBuilder batchNumResp, ref StringBuilder amountResp, ref StringBuilder msgOptResp, ref StringBuilder foreignAmountResp, ref StringBuilder foreignCurrencyCodeResp, ref StringBuilder exchangeRateInclMarkupResp, ref StringBuilder eftTidResp, ref StringBuilder tlvDataResp, ref StringBuilder go4moreProductsResp);

        /// <summary>
        /// Initialises the native library for the configured connection before each transaction and
        /// points its logs at Temp\EftLogs under the application's base directory. A ConnectionType
        /// other than Serial or Ethernet matches no case, so no init call is made.
        /// </summary>
        private void SelectDevice()
        {
            StringBuilder directory = new StringBuilder(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp", "EftLogs"));

            switch (_Settings.ConnectionType)
            {
                case miEftPosConnectionTypeEnum.Serial:
                    // Serial ports are addressed by name, built from the ComPort setting. For
                    // example, ComPort 3 gives "COM3".
                    StringBuilder portName = new StringBuilder("COM" + _Settings.ComPort.ToString());
                    // With the fixed fields this becomes, for ComPort 3, comInit10("COM3", 9600,
                    // 0, 1, 8, false, log directory).
                    comInit10(ref portName, _BaudRate, (short)_Parity, (short)_StopBits, _DataBits, false, ref directory);
                    break;
                case miEftPosConnectionTypeEnum.Ethernet:
                    StringBuilder host = new StringBuilder(_Settings.IPAddress);
                    // Port is a short setting widened to the int parameter. The flag is true here,
                    // while the serial path passes false.
                    fullInit10(ref host, _Settings.Port, true, ref directory);
                    break;
            }
        }

        /// <summary>
        /// Paired with SelectDevice. Each transaction calls it from a finally block, so the library
        /// is destroyed even when the native call throws.
        /// </summary>
        private void ReleaseDevice()
        {
            //Release Lib
            destroy();
        }

        /// <summary>
        /// Probes the terminal by running a real Sale of 0.01 with no TransID, so a working device
        /// performs an actual transaction. It returns true with sError null on success; otherwise
        /// sError carries the sale's Error text.
        /// </summary>
        public bool TestDevice(out string sError)
        {
            sError = null;
            miEFTSaleRequest request = new miEFTSaleRequest
            {
                Amount = 0.01m,
            };

            miEFTResult ret = Sale(request);
            if (ret.Success)
            {
                return true;
            }

            sError = ret.Error;
            return false;
        }

        public miEFTResult Sale(miEFTSaleRequest request)
        {
            miEFTResult omiEFTResult = new miEFTResult();
            CardlinkeSaleRequest cardlinkeSaleRequest = new CardlinkeSaleRequest();
            // Built outside the try, so an exception from miEftHelper here reaches the caller
            // instead of becoming the result's Error.
            cardlinkeSaleRequest.amount = new StringBuilder(miEftHelper.NumToStr(request.Amount));
            cardlinkeSaleRequest.uniqueTxnId = new StringBuilder(miEftHelper.GenerateUniqueTrxId(request.TransID));
            CardlinkSaleResponse cardlinkSaleResponse = new CardlinkSaleResponse();
            try
            {
                // Initialisation sits outside the inner try. If it throws, destroy is not called,
                // and the outer catch records the message with Success left false.
                this.SelectDevice();
                try
                {
                    // Both conditions must hold: the native call returns true, and respCodeResp
                    // equals "00" exactly, with no trimming. A true return with any other code
                    // falls to the failure branch.
                    if (sale10(ref cardlinkeSaleRequest.sessionID, ref cardlinkeSaleRequest.msgType, ref cardlinkeSaleRequest.msgCode, ref cardlinkeSaleRequest.uniqueTxnId, ref cardlinkeSaleRequest.amount, cardlinkeSaleRequest.amount.Length, ref cardlinkeSaleRequest.msgOpt, ref cardlinkeSaleRequest.roomNumber, ref cardlinkeSaleRequest.checkoutDate, ref cardlinkeSaleRequest.agreementNum, ref cardlinkeSaleRequest.agreementDate, ref cardlinkeSaleRequest.organizationCode, ref cardlinkeSaleRequest.tlvData, cardlinkeSaleRequest.tlvData.Length, ref cardlinkeSaleRequest.go4moreProducts, ref cardlinkSaleResponse.sessionIdResp, ref cardlinkSaleResponse.msgTypeResp, ref cardlinkSaleResponse.msgCodeResp, ref cardlinkSaleResponse.respCodeResp, ref cardlinkSaleResponse.respMessageResp, ref cardlinkSaleResponse.cardTypeResp, ref cardlinkSaleResponse.accNumResp, ref cardlinkSaleResponse.refNumResp, ref cardlinkSaleResponse.authCodeResp, ref cardlinkSaleResponse.batchNumResp, ref cardlinkSaleResponse.amountResp, ref cardlinkSaleResponse.msgOptResp, ref cardlinkSaleResponse.tipAmountResp, ref cardlinkSaleResponse.foreignAmountResp, ref cardlinkSaleResponse.foreignCurrencyCodeResp, ref cardlinkSaleResponse.exchangeRateInclMarkupResp, ref cardlinkSaleResponse.dccMarkupPercentageResp, ref cardlinkSaleResponse.dccExchangeDateOfRatetResp, ref cardlinkSaleResponse.eftTidResp, ref cardlinkSaleResponse.tlvDataResp, ref cardlinkSaleResponse.go4moreProductsResp) && cardlinkSaleResponse.respCodeResp.ToString() == "00")
                    {
                        omiEFTResult.Success = true;
                        // Reports the derived id sent to the terminal, not the caller's TransID.
                        omiEFTResult.TransID = cardlinkeSaleRequest.uniqueTxnId.ToString();
                        omiEFTResult.TransDate = DateTime.Now;
                        omiEFTResult.Amount = request.Amount;
                        // CardPAN, CardType, BatchNo and RRN are copied untrimmed and keep any
                        // space padding from the fixed-width buffers; only AuthCode and Terminal
                        // are trimmed.
                        omiEFTResult.CardPAN = cardlinkSaleResponse.accNumResp.ToString();
                        omiEFTResult.CardType = cardlinkSaleResponse.cardTypeResp.ToString();
                        omiEFTResult.BatchNo = cardlinkSaleResponse.batchNumResp.ToString();
                        omiEFTResult.AuthCode = cardlinkSaleResponse.authCodeResp.ToString().Trim();
                        omiEFTResult.RRN = cardlinkSaleResponse.refNumResp.ToString();
                        omiEFTResult.Terminal = cardlinkSaleResponse.eftTidResp.ToString().Trim();
                    }
                    else
                    {
                        omiEFTResult.Success = false;
                        omiEFTResult.TransID = cardlinkeSaleRequest.uniqueTxnId.ToString();
                        // A buffer still holding two spaces trims to empty and yields the
                        // communication error. A code such as "12" yields "12-" followed by
                        // respMessageResp as returned, untrimmed.
                        string respCode = Convert.ToString(cardlinkSaleResponse.respCodeResp);
                        if (!string.IsNullOrEmpty(respCode))
                        {
                            respCode = respCode.Trim();
                        }

                        if (string.IsNullOrEmpty(respCode))
                        {
                            omiEFTResult.Error = Resources.sEftUnableToCommunicate;
                        }
                        else
                        {
                            omiEFTResult.Error = cardlinkSaleResponse.respCodeResp.ToString() + "-" + cardlinkSaleResponse.respMessageResp.ToString();
                        }

                    }
                }
                finally
                {
                    this.ReleaseDevice();
                }
            }
            catch (Exception exception)
            {
                // Exceptions from initialisation, the native call or destroy end here. Success
                // stays at its default of false, and TransID is unset if the failure came before
                // the result was filled.
                omiEFTResult.Error = exception.Message;
            }
            return omiEFTResult;
        }

        /// <summary>
        /// Fully voids an earlier transaction with the same select, call, release and result
        /// mapping as Sale. It goes through fullVoid10 and uses request.Rrn as the reference
        /// number.
        /// </summary>
        public miEFTResult Cancel(miEFTCancelRequest request)
        {
            miEFTResult omiEFTResult = new miEFTResult();
            CardlinkeFullVoidRequest cardlinkeFullVoidRequest = new CardlinkeFullVoidRequest();
            cardlinkeFullVoidRequest.amount = new StringBuilder(miEftHelper.NumToStr(request.Amount));
            cardlinkeFullVoidRequest.uniqueTxnId = new StringBuilder(miEftHelper.GenerateUniqueTrxId(request.TransID));
            // Rrn is the only link to the original transaction sent here; the card data fields
            // stay empty.
            cardlinkeFullVoidRequest.refNum = new StringBuilder(request.Rrn);
            CardlinkFullVoidResponse cardlinkFullVoidResponse = new CardlinkFullVoidResponse();
            try
            {
                this.SelectDevice();
                try
                {
                    if (fullVoid10(ref cardlinkeFullVoidRequest.sessionID, ref cardlinkeFullVoidRequest.msgType, ref cardlinkeFullVoidRequest.msgCode, ref cardlinkeFullVoidRequest.uniqueTxnId, ref cardlinkeFullVoidRequest.amount, ref cardlinkeFullVoidRequest.refNum, ref cardlinkeFullVoidRequest.pan, ref cardlinkeFullVoidRequest.expirationDate, ref cardlinkeFullVoidRequest.cvv2cvc2, ref cardlinkeFullVoidRequest.token, ref cardlinkeFullVoidRequest.orgCategory, ref cardlinkeFullVoidRequest.tlvData, ref cardlinkFullVoidResponse.sessionIdResp, ref cardlinkFullVoidResponse.msgTypeResp, ref cardlinkFullVoidResponse.msgCodeResp, ref cardlinkFullVoidResponse.respCodeResp, ref cardlinkFullVoidResponse.respMessageResp, ref cardlinkFullVoidResponse.cardTypeResp, ref cardlinkFullVoidResponse.accNumResp, ref cardlinkFullVoidResponse.refNumResp, ref cardlinkFullVoidResponse.authCodeResp, ref cardlinkFullVoidResponse.batchNumResp, ref cardlinkFullVoidResponse.eftTidResp, ref cardlinkFullVoidResponse.tokenResp, ref cardlinkFullVoidResponse.tlvDataResp) && cardlinkFullVoidResponse.respCodeResp.ToString() == "00")
                    {
                        omiEFTResult.Success = true;
                        omiEFTResult.TransID = cardlinkeFullVoidRequest.uniqueTxnId.ToString();
                        omiEFTResult.TransDate = DateTime.Now;
                        // Echoes the requested amount, because the void response has no amount
                        // field to read back.
                        omiEFTResult.Amount = request.Amount;
                        omiEFTResult.CardPAN = cardlinkFullVoidResponse.accNumResp.ToString();
                        omiEFTResult.CardType = cardlinkFullVoidResponse.cardTypeResp.ToString();
                        omiEFTResult.BatchNo = cardlinkFullVoidResponse.batchNumResp.ToString();
                        omiEFTResult.AuthCode = cardlinkFullVoidResponse.authCodeResp.ToString().Trim();
                        omiEFTResult.RRN = cardlinkFullVoidResponse.refNumResp.ToString();
                        omiEFTResult.Terminal = cardlinkFullVoidResponse.eftTidResp.ToString().Trim();
                    }
                    else
                    {
                        omiEFTResult.Success = false;
                        omiEFTResult.TransID = cardlinkeFullVoidRequest.uniqueTxnId.ToString();
                        string respCode = Convert.ToString(cardlinkFullVoidResponse.respCodeResp);
                        if (!string.IsNullOrEmpty(respCode))
                        {
                            respCode = respCode.Trim();
                        }

                        if (string.IsNullOrEmpty(respCode))
                        {
                            omiEFTResult.Error = Resources.sEftUnableToCommunicate;
                        }
                        else
                        {
                            omiEFTResult.Error = cardlinkFullVoidResponse.respCodeResp.ToString() + "-" + cardlinkFullVoidResponse.respMessageResp.ToString();
                        }
                    }
                }
                finally
                {
                    this.ReleaseDevice();
                }
            }
            catch (Exception exception)
            {
                omiEFTResult.Error = exception.Message;
            }
            return omiEFTResult;
        }

        /// <summary>
        /// Takes a miEFTSaleRequest and sends no reference to an earlier sale. Apart from calling
        /// refund10 and mapping its shorter response, the flow and result handling match Sale.
        /// </summary>
        public miEFTResult Refund(miEFTSaleRequest request)
        {
            miEFTResult omiEFTResult = new miEFTResult();
            CardlinkeRefundRequest cardlinkeRefundRequest = new CardlinkeRefundRequest();
            cardlinkeRefundRequest.amount = new StringBuilder(miEftHelper.NumToStr(request.Amount));
            cardlinkeRefundRequest.uniqueTxnId = new StringBuilder(miEftHelper.GenerateUniqueTrxId(request.TransID));
            CardlinkRefundResponse cardlinkRefundResponse = new CardlinkRefundResponse();
            try
            {
                this.SelectDevice();
                try
                {
                    if (refund10(ref cardlinkeRefundRequest.sessionID, ref cardlinkeRefundRequest.msgType, ref cardlinkeRefundRequest.msgCode, ref cardlinkeRefundRequest.uniqueTxnId, ref cardlinkeRefundRequest.amount, cardlinkeRefundRequest.amount.Length, ref cardlinkeRefundRequest.msgOpt, ref cardlinkeRefundRequest.roomNumber, ref cardlinkeRefundRequest.checkoutDate, ref cardlinkeRefundRequest.agreementNum, ref cardlinkeRefundRequest.agreementDate, ref cardlinkeRefundRequest.organizationCode, ref cardlinkeRefundRequest.tlvData, cardlinkeRefundRequest.tlvData.Length, ref cardlinkeRefundRequest.go4moreProducts, ref cardlinkRefundResponse.sessionIdResp, ref cardlinkRefundResponse.msgTypeResp, ref cardlinkRefundResponse.msgCodeResp, ref cardlinkRefundResponse.respCodeResp, ref cardlinkRefundResponse.respMessageResp, ref cardlinkRefundResponse.cardTypeResp, ref cardlinkRefundResponse.accNumResp, ref cardlinkRefundResponse.refNumResp, ref cardlinkRefundResponse.authCodeResp, ref cardlinkRefundResponse.batchNumResp, ref cardlinkRefundResponse.amountResp, ref cardlinkRefundResponse.msgOptResp, ref cardlinkRefundResponse.foreignAmountResp, ref cardlinkRefundResponse.foreignCurrencyCodeResp, ref cardlinkRefundResponse.exchangeRateInclMarkupResp, ref cardlinkRefundResponse.eftTidResp, ref cardlinkRefundResponse.tlvDataResp, ref cardlinkRefundResponse.go4moreProductsResp) && cardlinkRefundResponse.respCodeResp.ToString() == "00")
                    {
                        omiEFTResult.Success = true;
                        omiEFTResult.TransID = cardlinkeRefundRequest.uniqueTxnId.ToString();
                        omiEFTResult.TransDate = DateTime.Now;
                        // As in Sale, Amount is the requested amount; amountResp from the terminal
                        // is neither compared nor copied.
                        omiEFTResult.Amount = request.Amount;
                        omiEFTResult.CardPAN = cardlinkRefundResponse.accNumResp.ToString();
                        omiEFTResult.CardType = cardlinkRefundResponse.cardTypeResp.ToString();
                        omiEFTResult.BatchNo = cardlinkRefundResponse.batchNumResp.ToString();
                        omiEFTResult.AuthCode = cardlinkRefundResponse.authCodeResp.ToString().Trim();
                        omiEFTResult.RRN = cardlinkRefundResponse.refNumResp.ToString();
                        omiEFTResult.Terminal = cardlinkRefundResponse.eftTidResp.ToString().Trim();
                    }
                    else
                    {
                        omiEFTResult.Success = false;
                        omiEFTResult.TransID = cardlinkeRefundRequest.uniqueTxnId.ToString();
                        string respCode = Convert.ToString(cardlinkRefundResponse.respCodeResp);
                        if (!string.IsNullOrEmpty(respCode))
                        {
                            respCode = respCode.Trim();
                        }

                        if (string.IsNullOrEmpty(respCode))
                        {
                            omiEFTResult.Error = Resources.sEftUnableToCommunicate;
                        }
                        else
                        {
                            omiEFTResult.Error = cardlinkRefundResponse.respCodeResp.ToString() + "-" + cardlinkRefundResponse.respMessageResp.ToString();
                        }

                    }
                }
                finally
                {
                    this.ReleaseDevice();
                }
            }
            catch (Exception exception)
            {
                omiEFTResult.Error = exception.Message;
            }
            return omiEFTResult;
        }
    }
}
