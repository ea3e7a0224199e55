/*
 * Defines the data passed to and from the EFT terminal layer: device settings serialisable as XML
 * elements, sale and cancel requests, a common result, and types for an Ingenico NBG terminal.
 * IngenicoNBGExtensions turns a miIngenicoNBGTransactionRequest into a slash-separated text
 * command. The command's fields come from the request and from the defaults its constructor sets.
 */
using TorraRo.Classes;
using System;
using System.Xml.Serialization;

namespace TorraRo.Efts
{
	[Serializable]
	public class miEftPosSetting
	{
		[XmlElement]
		public short Kind
		{
			get;
			set;
		}

		[XmlElement]
		public miEftPosConnectionTypeEnum ConnectionType
		{
			get;
			set;
		}

		[XmlElement]
		public short ComPort
		{
			get;
			set;
		}

		[XmlElement]
		public string IPAddress
		{
			get;
			set;
		}

		/// <summary>
		/// For Ethernet this is the TCP port; serial connections use ComPort and leave it 0.
		/// </summary>
		[XmlElement]
		public short Port
		{
			get;
			set;
		}

		/// <summary>
		/// The Kind ids that the Setup combo saves.
		/// </summary>
		public static class EftKind
		{
			/// <summary>
			/// Ids stored in Kind. The constructor's -1 matches none of them.
			/// </summary>
			public const short CardLink = 0;
			public const short IngenicoNBG = 1;
			public const short EDPos = 2;
		}

		public miEftPosSetting()
		{
			// -1 marks that no kind has been chosen. ConnectionType starts as Ethernet, so
			// miCardlink reads IPAddress and Port unless this value is changed.
			Kind = -1;
			ConnectionType = miEftPosConnectionTypeEnum.Ethernet;
		}
	}
	[Serializable]
	public class miEFTSaleRequest
	{
		public decimal Amount { get; set; }

		public string TransID { get; set; }

		public int TimeOut;

		public ProviderData ProviderData { get; set; }
	}

	[Serializable]
	public class ProviderData
	{
		public string Uid { get; set; }

		public short? Mark { get; set; }

        /// <summary>
        /// Json.NET serialises this through CustomDateTimeConverter, which is given the 14-digit
        /// yyyyMMddHHmmss format.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(CustomDateTimeConverter), "yyyyMMddHHmmss")]
        public DateTime SignatureTimestamp { get; set; }

        public decimal NetAmount { get; set; }

        public decimal VatAmount { get; set; }

        public decimal TotalAmount { get; set; }

        public string ProviderId { get; set; }

        public string Signature { get; set; }

        public string TerminalID { get; set; }
    }
	[Serializable]
	public class miEFTCancelRequest
	{
		public decimal Amount { get; set; }

		public string TransID { get; set; }

		public string Rrn { get; set; }

		public string RecptNo { get; set; }

		public int TimeOut { get; set; }
	}

	[Serializable]
	public class miEFTResult
	{
		public bool Success { get; set; }

		public string Error { get; set; }

		public string TransID { get; set; }

		public DateTime TransDate { get; set; }

		public decimal Amount { get; set; }

		public string CardPAN { get; set; }

		public string CardType { get; set; }

		public string AuthCode { get; set; }

		public string ExtraAuthCode { get; set; }

		public string BatchNo { get; set; }

		public string Terminal { get; set; }

		public string RecptNo { get; set; }

		public string RRN { get; set; }

		public string Signature { get; set; }

		public string SignatureTransId { get; set; }
	}

	[Serializable]
	public class miIngenicoNBGTransactionRequest : miEFTSaleRequest
	{
		public miIngenicoNBGTransactionType TransType { get; set; }

		public string CurCode { get; set; }

		public int CurExponent { get; set; }

		public DateTime TransDateTime { get; set; }

		public string EcrNo { get; set; }

		public string OperNo { get; set; }

		public string EcrReceiptNo { get; set; }

		public int VAT1 { get; set; }

		public int VAT2 { get; set; }

		public int VAT3 { get; set; }

		public int VAT4 { get; set; }

		public string AFM { get; set; }

		public miIngenicoNBGTransactionRequest()
		{
			CurCode = "978";
			// Matches the multiplication by 100 in ToStringOutput, which sends the amount with two
			// implied decimal places.
			CurExponent = 2;
			TransDateTime = DateTime.Now;
			EcrNo = "1";
			OperNo = "1";
			EcrReceiptNo = "1";
			VAT1 = 0;
			VAT2 = 0;
			VAT3 = 0;
			VAT4 = 0;
			AFM = "0";
		}
	}

	public class miIngenicoNBGTransactionResponse : miEFTResult
	{
		public string RspCode { get; set; }

		public decimal AmountFinal { get; set; }

		public string AcqId { get; set; }

		public string STAN { get; set; }

		public string PrnData { get; set; }
	}

	public class miIngenicoNBGEchoRequest
	{
		public string Echotext { get; set; }

		public miIngenicoNBGEchoRequest()
		{
			Echotext = "X/Hello from ECR";
		}
	}

	public class miIngenicoNBGEchoResponse
	{
		public string Echotext { get; set; }

		public string Tid { get; set; }

		public string AppVersion { get; set; }
	}

	public class miIngenicoNBGConfirmedResponse
	{
		public string SessionNumber { get; set; }

		public decimal Amount { get; set; }
	}

	public static class IngenicoNBGExtensions
	{
		/// <summary>
		/// Maps the transaction type to a one-letter command prefix. Any other TransType yields an
		/// empty string, so the command then starts with "/S".
		/// </summary>
		public static string TransactionPrefix(this miIngenicoNBGTransactionRequest request)
		{
			string prefix = string.Empty;
			switch (request.TransType)
			{
				case miIngenicoNBGTransactionType.Sale:
					prefix = "A";
					break;
				case miIngenicoNBGTransactionType.Refund:
					prefix = "Z";
					break;
				case miIngenicoNBGTransactionType.Void:
					prefix = "V";
					break;
			}

			return prefix;
		}

		/// <summary>
		/// Builds the command in a fixed order: prefix, /S id, /F amount:currency:exponent, /D
		/// timestamp, /R, /H, /T, /G with four VAT values, and /M. The amount is multiplied by 100
		/// and truncated toward zero, so 12.349 becomes 1234. A Sale with TransID "15" and
		/// constructor defaults gives "A/S15/F1234:978:2/D", then the 14-digit timestamp, then
		/// "/R1/H1/T1/G0:0:0:0/M0".
		/// </summary>
		public static string ToStringOutput(this miIngenicoNBGTransactionRequest request)
		{
			return request.TransactionPrefix() + "/S" + request.TransID + $"/F{Convert.ToInt64(Math.Truncate(request.Amount * 100m))}:{request.CurCode}:{request.CurExponent}" + "/D" + request.TransDateTime.ToString("yyyyMMddHHmmss") + "/R" + request.EcrNo + "/H" + request.OperNo + "/T" + request.EcrReceiptNo + $"/G{request.VAT1}:{request.VAT2}:{request.VAT3}:{request.VAT4}" + "/M" + request.AFM;
		}
	}
}
