// Stand-in for the EDPS and NBG Ingenico card terminals, which cannot be had here: it listens on
// 127.0.0.1 for the two network protocols that TorraRo speaks, EDPS (JSON messages, as miEDPos
// reads them) and NBG Ingenico (slash-separated lines, as the top of miIngenicoNBG describes them),
// until it is killed. Start it with `mono EftTerminal.exe [edpsPort] [nbgPort]` (defaults 9801 and
// 9802). Both approve with values computed from the request and decline an amount of zero.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EftTerminal
{
    public static class Program
    {
        private static readonly HashSet<string> _UsedEcrRefNos = new HashSet<string>();

        private static int _Receipt;

        public static void Main(string[] args)
        {
            int edpsPort = args.Length > 0 ? int.Parse(args[0]) : 9801;
            int nbgPort = args.Length > 1 ? int.Parse(args[1]) : 9802;
            Serve(Listen(edpsPort), Edps);
            Serve(Listen(nbgPort), Nbg);
            Console.WriteLine("EDPS terminal on 127.0.0.1:" + edpsPort + ", NBG Ingenico terminal on 127.0.0.1:" + nbgPort);
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            return listener;
        }

        /// <summary>
        /// Accepts connections until the listener is stopped, each on its own thread.
        /// </summary>
        public static void Serve(TcpListener listener, Action<TcpClient> terminal)
        {
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Thread connection = new Thread(() =>
                    {
                        using (client)
                        {
                            try
                            {
                                terminal(client);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                        }
                    });
                    connection.IsBackground = true;
                    connection.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        /// <summary>
        /// The terminal id is the listening port, eight digits.
        /// </summary>
        private static string TerminalId(TcpClient client)
        {
            return ((IPEndPoint)client.Client.LocalEndPoint).Port.ToString("D8");
        }

        /// <summary>
        /// Six digits from the text, the same each time for the same text.
        /// </summary>
        private static string Digits(string text)
        {
            int hash = 17;
            foreach (char c in text)
            {
                hash = unchecked(hash * 31 + c);
            }
            return ((hash & 0x7FFFFFFF) % 1000000).ToString("D6");
        }

        /// <summary>
        /// EDPS: one JSON message a write. A transaction gets progress messages without rc before
        /// its result, each written on its own.
        /// </summary>
        public static void Edps(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[4096];
            int read = stream.Read(buffer, 0, buffer.Length);
            if (read == 0)
            {
                return;
            }
            JObject request = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, read));
            string tid = TerminalId(client);
            switch ((string)request["msgType"])
            {
                case "PingRequest":
                    Write(stream, new JObject { ["rc"] = "OK" });
                    break;
                case "PairingRequest":
                    Write(stream, new JObject { ["tid"] = tid });
                    break;
                case "TransactionRequest":
                    string ecrRefNo = (string)request["ecrRefNo"];
                    long amount = (long)request["amount"];
                    string txnType = (string)request["txnType"];
                    Write(stream, new JObject { ["ecrRefNo"] = ecrRefNo, ["eid"] = tid });
                    Write(stream, new JObject { ["ecrRefNo"] = ecrRefNo, ["eid"] = tid, ["txn"] = new JObject { ["ts"] = DateTime.Now.ToString("yyyyMMddHHmmss") } });
                    JObject txn = new JObject();
                    bool reused;
                    lock (_UsedEcrRefNos)
                    {
                        reused = !_UsedEcrRefNos.Add(ecrRefNo);
                    }
                    if (reused)
                    {
                        txn["rc"] = "TXN_ECRREFNO_INVALID";
                    }
                    else if (amount <= 0)
                    {
                        txn["rc"] = "TXN_DECLINED";
                    }
                    else
                    {
                        string digits = Digits(tid + txnType + ecrRefNo + amount);
                        txn["rc"] = "OK";
                        // A cancel names the receipt of the transaction it cancels.
                        txn["receipt"] = txnType == "Cancel" && request["receipt"] != null ? (string)request["receipt"] : Interlocked.Increment(ref _Receipt).ToString("D6");
                        txn["batchNo"] = DateTime.Now.ToString("yyMMdd");
                        txn["ts"] = DateTime.Now.ToString("yyyyMMddHHmmss");
                        txn["rrno"] = ecrRefNo.PadLeft(6, '0') + digits;
                        txn["authId"] = digits;
                        txn["Bid"] = tid.Substring(tid.Length - 4);
                        txn["cardNo"] = "4***********" + digits.Substring(2);
                        txn["cardType"] = "VISA";
                        txn["amount"] = amount;
                    }
                    Write(stream, new JObject { ["ecrRefNo"] = ecrRefNo, ["eid"] = tid, ["txn"] = txn });
                    break;
            }
        }

        private static void Write(NetworkStream stream, JObject message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// NBG Ingenico: one line a message. An echo is answered at once; a transaction is first
        /// confirmed with its session number and amount, then answered.
        /// </summary>
        public static void Nbg(TcpClient client)
        {
            StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
            string line = reader.ReadLine();
            if (line == null)
            {
                return;
            }
            string tid = TerminalId(client);
            string[] parts = line.Split('/');
            if (parts[0] == "X")
            {
                writer.WriteLine("X/E" + line.Substring(2) + "/I" + tid + "/V" + typeof(Program).Assembly.GetName().Version);
                return;
            }
            Dictionary<char, string> fields = new Dictionary<char, string>();
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].Length > 0)
                {
                    fields[parts[i][0]] = parts[i].Substring(1);
                }
            }
            string session = fields['S'];
            string amount = fields['F'];
            long minorUnits = long.Parse(amount.Split(':')[0]);
            writer.WriteLine("C/S" + session + "/F" + minorUnits);
            if (minorUnits <= 0)
            {
                writer.WriteLine(parts[0] + "/S" + session + "/R05/F" + amount + "/I" + tid);
                return;
            }
            string digits = Digits(tid + line);
            int receipt = Interlocked.Increment(ref _Receipt);
            writer.WriteLine(parts[0] + "/S" + session + "/R00/F" + amount + "/C411111******" + digits.Substring(2) + "/TVISA/A" + digits + "/N" + DateTime.Now.ToString("yyMMdd") + digits + "/B" + DateTime.Now.ToString("yyMMdd") + "/P" + receipt.ToString("D6") + "/Q" + digits.Substring(0, 3) + "/O" + receipt.ToString("D6") + "/I" + tid);
        }
    }
}
