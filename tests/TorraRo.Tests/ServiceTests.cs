/*
 * Tests the program's HTTP command service in three ways: in-process through MainF's private start
 * and stop methods reached by reflection, as a separate mono process whose log file is read back,
 * and by calling the error handler's ProvideFault directly. Each service test takes an unused
 * loopback port from FreePort and saves it as ServiceUrl through TestFiles.SaveSetup before
 * starting the service. Commands go as JSON POSTs to ExecuteCommand, with the command named in the
 * query string and its arguments sent as a JSON array that is itself encoded inside a string.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using TorraRo.Service;
using Xunit;

namespace TorraRo.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port, and the listener is
        /// stopped at once so that the service can bind that port.
        /// </summary>
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The chosen port is only known after Start, when it can be read from LocalEndpoint.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns the response text; an error HTTP status makes UploadString throw WebException,
        /// and LogOfFailedCall relies on this to catch the 500 answer.
        /// </summary>
        private static string Post(int port, string commandName, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString("http://localhost:" + port + "/TorraRoService/ExecuteCommand?commandName=" + commandName, body);
            }
        }

        /// <summary>
        /// Calls a non-public instance method of MainF by name; a wrong name makes GetMethod return
        /// null, and any exception the method throws arrives wrapped in TargetInvocationException.
        /// </summary>
        private static void Invoke(MainF main, string method, params object[] args)
        {
            typeof(MainF).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(main, args);
        }

        [Fact]
        public void ServiceAnswersHelloAfterStopAndStart()
        {
            int port = FreePort();
            TestFiles.SaveSetup(new miTorraRoSetup { ServiceUrl = "http://localhost:" + port + "/", LanguageCode = "en-US" });
            using (MainF main = new MainF())
            {
                // The first start goes through the initializing path, so the stop and restart
                // below act on a service that was already running.
                Invoke(main, "StartServiceWithInitialize", false);
                try
                {
                    Invoke(main, "StopService");
                    Invoke(main, "StartService");
                    // The args value is a string that holds the JSON array ["pos"], so its quotes
                    // are escaped twice.
                    string hello = Post(port, "HELLO", "{\"args\":\"[\\\"pos\\\"]\"}");
                    Assert.Contains("\"OK\":true", hello);
                    // HELLO's Result must equal the informational version of MainF's assembly.
                    string version = typeof(MainF).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
                    Assert.Contains("\"Result\":\"" + version + "\"", hello);
                    // An unknown command is expected to answer normally with OK false, because an
                    // error status would make Post throw.
                    Assert.Contains("\"OK\":false", Post(port, "NOSUCHCOMMAND", "{\"args\":\"[]\"}"));
                }
                finally
                {
                    // The service is stopped in finally so that the port is released even when an
                    // assert fails.
                    Invoke(main, "StopService");
                }
            }
        }

        /// <summary>
        /// Starts the program with the given log level, sends PRINTFILE with file data that is not
        /// base64, so the error leaves ExecuteCommand, checks the 500 answer and that the program still answers, and
        /// returns the service's log.
        /// </summary>
        private static string[] LogOfFailedCall(short logLevel)
        {
            int port = FreePort();
            TestFiles.SaveSetup(new miTorraRoSetup { ServiceUrl = "http://localhost:" + port + "/", LanguageCode = "en-US", LogLevel = logLevel });
            // The old log is removed first, so whatever is read back comes only from this run.
            File.Delete(miLoggingHelper.LogFile);
            // Runs TorraRo.exe under mono in the base directory, where the settings were just
            // saved.
            using (Process program = Process.Start(new ProcessStartInfo("mono", "TorraRo.exe") { WorkingDirectory = TestFiles.BaseDir, UseShellExecute = false }))
            {
                try
                {
                    string hello = null;
                    // Polls up to 100 times, 200 ms apart (about 20 seconds), because the program
                    // needs time to start listening, and connection failures come back as
                    // WebException.
                    for (int i = 0; hello == null && i < 100; i++)
                    {
                        try { hello = Post(port, "HELLO", "{\"args\":\"[]\"}"); }
                        catch (WebException) { Thread.Sleep(200); }
                    }
                    Assert.NotNull(hello);
                    WebException failed = Assert.Throws<WebException>(() => Post(port, "PRINTFILE", "{\"args\":\"[\\\"@@notbase64\\\",\\\"a.pdf\\\",\\\"1\\\",\\\"1\\\"]\"}"));
                    Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)failed.Response).StatusCode);
                    Assert.Contains("\"OK\":true", Post(port, "HELLO", "{\"args\":\"[]\"}"));
                }
                finally
                {
                    // Killing the process and waiting for it to exit ends the program before its
                    // log file is read.
                    if (!program.HasExited)
                    {
                        program.Kill();
                        program.WaitForExit();
                    }
                }
            }
            // A missing log counts as an empty one, so level 0 can be checked with Assert.Empty.
            return File.Exists(miLoggingHelper.LogFile) ? File.ReadAllLines(miLoggingHelper.LogFile) : new string[0];
        }

        [Fact]
        public void ProgramLogsServiceErrorsByTheSavedLogLevel()
        {
            // At level 0 the failed call leaves nothing in the log.
            Assert.Empty(LogOfFailedCall(0));

            // Each entry starts with its date and the caller in brackets; level 1 holds the messages only.
            string[] messages = LogOfFailedCall(1);
            // Takes the expected text from the runtime's own base64 error on the same input, so
            // the check follows the runtime's wording.
            string callError = Assert.Throws<FormatException>(() => Convert.FromBase64String("@@notbase64")).Message;
            Assert.Contains(messages, l => l.Contains(callError));
            Assert.Contains(messages, l => l.Contains(" ["));
            // Lines that start with "at " are stack frames, so level 1 must not contain any.
            Assert.DoesNotContain(messages, l => l.TrimStart().StartsWith("at "));

            string[] detailed = LogOfFailedCall(2);
            Assert.Contains(detailed, l => l.TrimStart().StartsWith("at "));
        }

        [Fact]
        public void ErrorHandlerFaultsByTheKindOfError()
        {
            TestFiles.SaveSetup(new miTorraRoSetup());
            miTorraRoServiceErrorHandler handler = new miTorraRoServiceErrorHandler();

            Message fault = null;
            handler.ProvideFault(new FaultException("as is"), MessageVersion.Soap11, ref fault);
            Assert.Null(fault);

            // A general exception that wraps a WebException with ConnectFailure must still produce
            // a fault message.
            handler.ProvideFault(new Exception("outer", new WebException("no route", WebExceptionStatus.ConnectFailure)), MessageVersion.Soap11, ref fault);
            Assert.True(fault.IsFault);

            // Fault is reset so that the next assert cannot pass on the message left by the
            // previous call.
            fault = null;
            handler.ProvideFault(new InvalidOperationException("hidden"), MessageVersion.Soap11, ref fault);
            Assert.True(fault.IsFault);
        }
    }
}
