/*
 * Exercises the three EFT kinds both through the service commands EFTSALE, EFTREFUND, EFTCANCEL
 * and PAIRINGREQUEST, which read the terminal from a setup that Execute saves first, and directly
 * through miEftHelper.CreateEft and the ImiEftMethods it returns. The constructor opens two
 * listeners on random free ports and serves the EDPos and IngenicoNBG protocols on them; Setting
 * points each kind at its listener's port, and Dispose stops both. Several tests serve a scripted
 * terminal of their own on an extra listener to feed split replies, early closes or mismatched
 * confirmations, and stop it in a finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorraRo.Efts;
using TorraRo.Service;
using Xunit;

namespace TorraRo.Tests
{
    /// <summary>
    /// The three terminal kinds against the stand-ins: the EDPS and NBG Ingenico terminals of
    /// stubs/EftTerminal, listening in this process, and the Cardlink library of stubs/EcrDll.
    /// </summary>
    public class EftTests : IDisposable
    {
        /// <summary>
        /// Constant aliases of the kinds, so that they can appear in InlineData attributes, which
        /// need compile-time constants.
        /// </summary>
        private const short CardLink = miEftPosSetting.EftKind.CardLink;
        private const short IngenicoNBG = miEftPosSetting.EftKind.IngenicoNBG;
        private const short EDPos = miEftPosSetting.EftKind.EDPos;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own two ports, and
        /// Dispose closes them.
        /// </summary>
        private readonly TcpListener _Edps;
        private readonly TcpListener _Nbg;

        public EftTests()
        {
            TestFiles.PrepareTemp();
            _Edps = FreeListener();
            _Nbg = FreeListener();
            EftTerminal.Program.Serve(_Edps, EftTerminal.Program.Edps);
            EftTerminal.Program.Serve(_Nbg, EftTerminal.Program.Nbg);
        }

        public void Dispose()
        {
            _Edps.Stop();
            _Nbg.Stop();
        }

        /// <summary>
        /// The setting keeps the port as a short, so the port is picked below 32768.
        /// </summary>
        private static TcpListener FreeListener()
        {
            Random random = new Random();
            while (true)
            {
                try
                {
                    // Random.Next excludes its upper bound, so ports run from 20000 to 31999; a
                    // port in use throws SocketException and the loop tries another.
                    return EftTerminal.Program.Listen(random.Next(20000, 32000));
                }
                catch (SocketException)
                {
                }
            }
        }

        private static short PortOf(TcpListener listener)
        {
            // The cast to short keeps the value only because FreeListener picks ports below 32000.
            return (short)((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private miEftPosSetting Setting(short kind, miEftPosConnectionTypeEnum connectionType = miEftPosConnectionTypeEnum.Ethernet)
        {
            // Every setting points at the loopback address; the connection type decides whether a
            // COM port or a TCP port is filled.
            miEftPosSetting setting = new miEftPosSetting { Kind = kind, ConnectionType = connectionType, IPAddress = "127.0.0.1" };
            if (connectionType == miEftPosConnectionTypeEnum.Serial)
            {
                // As Setup saves a serial terminal.
                setting.ComPort = 3;
                setting.Port = 0;
            }
            else
            {
                // Neither listener here serves CardLink, so its Ethernet port is a fixed 9000.
                setting.Port = kind == EDPos ? PortOf(_Edps) : kind == IngenicoNBG ? PortOf(_Nbg) : (short)9000;
            }
            return setting;
        }

        private static miTorraRoServiceResponse Execute(miEftPosSetting setting, string command, string args)
        {
            // Each call saves a setup holding only this EFT setting with LanguageCode en-US before
            // the service reads it, so a test cannot inherit another test's terminal.
            TestFiles.SaveSetup(new miTorraRoSetup { LanguageCode = "en-US", EftSetup = setting });
            return new miTorraRoServiceHost().ExecuteCommand(command, args);
        }

        private static miEFTResult Result(miTorraRoServiceResponse resp)
        {
            // Fails the test with the service error when the command was refused; otherwise Result
            // is parsed as miEFTResult JSON.
            Assert.True(resp.OK, resp.Error);
            return JsonConvert.DeserializeObject<miEFTResult>(resp.Result);
        }

        [Theory]
        [InlineData(CardLink, miEftPosConnectionTypeEnum.Ethernet, "EFTSALE")]
        [InlineData(CardLink, miEftPosConnectionTypeEnum.Serial, "EFTSALE")]
        [InlineData(IngenicoNBG, miEftPosConnectionTypeEnum.Ethernet, "EFTSALE")]
        [InlineData(EDPos, miEftPosConnectionTypeEnum.Ethernet, "EFTSALE")]
        [InlineData(EDPos, miEftPosConnectionTypeEnum.Ethernet, "eftSale")]
        public void EftSaleAnswersTheApprovedResult(short kind, miEftPosConnectionTypeEnum connectionType, string command)
        {
            // ProviderData is serialized twice: the inner call makes its JSON text, and the outer
            // call turns that text into a quoted JSON string so it can sit as one element of the
            // argument array.
            string provider = JsonConvert.SerializeObject(JsonConvert.SerializeObject(new ProviderData { Uid = "U1", Mark = 1, SignatureTimestamp = new DateTime(2024, 3, 5, 14, 7, 9), TotalAmount = 12.34m, ProviderId = "P1", Signature = "S1", TerminalID = "T1" }));
            // The array is built by hand: "12.34", "T1", the provider string and "5000"; the
            // lowercase eftSale case expects the command name to match without regard to case.
            miEFTResult result = Result(Execute(Setting(kind, connectionType), command, "[\"12.34\",\"T1\"," + provider + ",\"5000\"]"));

            Assert.True(result.Success, result.Error);
            Assert.Equal(12.34m, result.Amount);
            // The card number must come back masked, with at least one asterisk.
            Assert.Contains("*", result.CardPAN);
            Assert.False(string.IsNullOrWhiteSpace(result.AuthCode));
            Assert.False(string.IsNullOrWhiteSpace(result.RRN));
            Assert.False(string.IsNullOrWhiteSpace(result.Terminal));
            Assert.False(string.IsNullOrEmpty(result.TransID));
        }

        [Theory]
        [InlineData(CardLink)]
        [InlineData(IngenicoNBG)]
        [InlineData(EDPos)]
        public void EftRefundAnswersTheApprovedResult(short kind)
        {
            // The refund gets only an amount and a reference, and the amount must read back as
            // 5.10.
            miEFTResult result = Result(Execute(Setting(kind), "EFTREFUND", "[\"5.10\",\"R1\"]"));

            Assert.True(result.Success, result.Error);
            Assert.Equal(5.10m, result.Amount);
            Assert.False(string.IsNullOrWhiteSpace(result.AuthCode));
        }

        [Theory]
        [InlineData(CardLink)]
        [InlineData(IngenicoNBG)]
        [InlineData(EDPos)]
        public void EftCancelVoidsAnEarlierSale(short kind)
        {
            miEftPosSetting setting = Setting(kind);
            // A real sale goes straight to the terminal first, so the cancel can name its TransID,
            // RRN and receipt number.
            miEFTResult sale = miEftHelper.CreateEft(setting).Sale(new miEFTSaleRequest { Amount = 7.5m, TimeOut = 5000 });
            Assert.True(sale.Success, sale.Error);

            // The amount is sent as "7.50" while the sale used 7.5m; decimals compare by value, so
            // 7.5 equals 7.50.
            string args = JsonConvert.SerializeObject(new[] { "7.50", sale.TransID, sale.RRN, sale.RecptNo, "5000" });
            miEFTResult result = Result(Execute(setting, "EFTCANCEL", args));

            Assert.True(result.Success, result.Error);
            Assert.Equal(7.5m, result.Amount);
            Assert.False(string.IsNullOrWhiteSpace(result.AuthCode));
        }

        [Theory]
        [InlineData(CardLink, "05-DECLINED")]
        [InlineData(IngenicoNBG, null)]
        [InlineData(EDPos, "TXN_DECLINED")]
        public void SaleOfZeroIsDeclinedWithTheTerminalsError(short kind, string expected)
        {
            // Each terminal declines a zero amount; the expected prefix is null for IngenicoNBG,
            // so the check falls back to that terminal's resource text.
            miEFTResult result = miEftHelper.CreateEft(Setting(kind)).Sale(new miEFTSaleRequest { Amount = 0m, TimeOut = 5000 });

            Assert.False(result.Success);
            // The NBG terminal's code 05 becomes its text.
            Assert.StartsWith(expected ?? Resources.sIngenicoNBGRespCode05, result.Error);
        }

        [Theory]
        [InlineData(CardLink)]
        [InlineData(IngenicoNBG)]
        [InlineData(EDPos)]
        public void TestDeviceAnswersTheTerminal(short kind)
        {
            string sError;
            // Success comes through the return value, and sError must stay null rather than empty.
            bool ok = miEftHelper.CreateEft(Setting(kind)).TestDevice(out sError);

            Assert.True(ok, sError);
            Assert.Null(sError);
        }

        /// <summary>
        /// Nothing listens on the port, or (Cardlink) a connection type that opens nothing.
        /// </summary>
        [Theory]
        [InlineData(CardLink)]
        [InlineData(IngenicoNBG)]
        [InlineData(EDPos)]
        public void TestDeviceWithoutATerminalCannotCommunicate(short kind)
        {
            miEftPosSetting setting = Setting(kind);
            // A port that was free, then closed, has nothing listening, so a connection to it is
            // refused.
            TcpListener closed = FreeListener();
            closed.Stop();
            setting.Port = PortOf(closed);
            if (kind == CardLink)
            {
                // CardLink is switched to connection type 2 rather than relying on the port
                // change.
                setting.ConnectionType = (miEftPosConnectionTypeEnum)2;
            }

            string sError;
            Assert.False(miEftHelper.CreateEft(setting).TestDevice(out sError));
            Assert.Equal(Resources.sEftUnableToCommunicate, sError);
        }

        [Fact]
        public void EdpsOperationAfterAnEarlierOneWithoutATerminalCannotCommunicate()
        {
            miEftPosSetting setting = Setting(EDPos);
            // The same ImiEftMethods object serves both sales while the setting object changes in
            // between; the second sale is expected to reach the closed port and fail with
            // sEftUnableToCommunicate.
            ImiEftMethods edps = miEftHelper.CreateEft(setting);
            Assert.True(edps.Sale(new miEFTSaleRequest { Amount = 1m, TimeOut = 5000 }).Success);
            TcpListener closed = FreeListener();
            closed.Stop();
            setting.Port = PortOf(closed);

            Assert.Equal(Resources.sEftUnableToCommunicate, edps.Sale(new miEFTSaleRequest { Amount = 1m, TimeOut = 5000 }).Error);
        }

        /// <summary>
        /// A terminal of our own that reads the request, writes the given pieces 300 ms apart and
        /// closes the connection.
        /// </summary>
        [Theory]
        [InlineData(null, "{\"eid\":\"T1\"}", "{\"eid\":\"T1\",\"txn\":{\"rc\":\"O", "K\",\"authId\":\"123456\"}}")]
        [InlineData("No Response", "{\"eid\":\"T1\"}")]
        public void EdpsAnswerIsReadAcrossWritesUntilTheTerminalCloses(string expectedError, params string[] pieces)
        {
            TcpListener listener = FreeListener();
            try
            {
                // The first case splits the reply between "O" and "K" of the rc value, so only a
                // reader that keeps reading until the close sees OK; the second case sends only
                // the eid object and expects "No Response".
                EftTerminal.Program.Serve(listener, client =>
                {
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[4096], 0, 4096);
                    foreach (string piece in pieces)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(piece);
                        stream.Write(bytes, 0, bytes.Length);
                        Thread.Sleep(300);
                    }
                });
                miEftPosSetting setting = new miEftPosSetting { Kind = EDPos, IPAddress = "127.0.0.1", Port = PortOf(listener) };
                // The sale runs on a pool thread, so a hang shows up as a failed 10-second wait
                // instead of a stuck test run.
                Task<miEFTResult> sale = Task.Run(() => miEftHelper.CreateEft(setting).Sale(new miEFTSaleRequest { Amount = 3m, TimeOut = 5000 }));

                Assert.True(sale.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(expectedError, sale.Result.Error);
                // Success must be true exactly when no error is expected.
                Assert.Equal(expectedError == null, sale.Result.Success);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PairingRequestAnswersTheTerminalIdOnlyForEdps()
        {
            miTorraRoServiceResponse edps = Execute(Setting(EDPos), "PAIRINGREQUEST", "[\"5000\",\"AMC1\"]");
            Assert.True(edps.OK, edps.Error);
            // The EDPos answer is expected to equal its listener's port formatted D8, e.g. port
            // 23456 gives "00023456".
            Assert.Equal(PortOf(_Edps).ToString("D8"), edps.Result);

            miTorraRoServiceResponse other = Execute(Setting(IngenicoNBG), "PAIRINGREQUEST", "[\"5000\",\"AMC1\"]");
            // The same command on another kind is refused with sEftDeviceOnlyEdps.
            Assert.False(other.OK);
            Assert.Equal(Resources.sEftDeviceOnlyEdps, other.Error);
        }

        /// <summary>
        /// A terminal of our own that reads the request line and answers the given lines, with {0}
        /// the request's session number and {1} its amount in minor units.
        /// </summary>
        private static miEftPosSetting ScriptedNbg(TcpListener listener, string answer)
        {
            EftTerminal.Program.Serve(listener, client =>
            {
                NetworkStream stream = client.GetStream();
                string line = new StreamReader(stream, Encoding.ASCII).ReadLine();
                // The request line is split on "/": the second field without its first letter is
                // the session, and the third without its letter, up to ":", is the amount in minor
                // units; fields S77 and F300:978 would give 77 and 300.
                string session = line.Split('/')[1].Substring(1);
                string minorUnits = line.Split('/')[2].Substring(1).Split(':')[0];
                byte[] bytes = Encoding.ASCII.GetBytes(string.Format(answer, session, minorUnits));
                stream.Write(bytes, 0, bytes.Length);
            });
            return new miEftPosSetting { Kind = IngenicoNBG, IPAddress = "127.0.0.1", Port = PortOf(listener) };
        }

        /// <summary>
        /// Each answer confirms with one changed value: the first puts 9 before the session, the
        /// second puts 1 before the amount (300 becomes 1300), so both must be refused with
        /// sInvalidSessionNumberOrAmount.
        /// </summary>
        [Theory]
        [InlineData("C/S9{0}/F{1}\nA/S9{0}/R00/F{1}:978:2\n")]
        [InlineData("C/S{0}/F1{1}\nA/S{0}/R00/F1{1}:978:2\n")]
        public void NbgConfirmationOfAnotherSessionOrAmountIsRefused(string answer)
        {
            TcpListener listener = FreeListener();
            try
            {
                miEFTResult result = miEftHelper.CreateEft(ScriptedNbg(listener, answer)).Sale(new miEFTSaleRequest { Amount = 3m, TransID = "77", TimeOut = 5000 });

                Assert.False(result.Success);
                Assert.Equal(Resources.sInvalidSessionNumberOrAmount, result.Error);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void NbgCodeWithoutTextIsAnsweredAsTheCode()
        {
            TcpListener listener = FreeListener();
            try
            {
                // Session and amount are echoed, so the reply code R77 is the only thing that can
                // make this sale fail, and it has no text of its own.
                miEFTResult result = miEftHelper.CreateEft(ScriptedNbg(listener, "C/S{0}/F{1}\nA/S{0}/R77/F{1}:978:2\n")).Sale(new miEFTSaleRequest { Amount = 3m, TimeOut = 5000 });

                Assert.False(result.Success);
                Assert.Equal("77", result.Error);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
