using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using TorraRo.Service;
using Xunit;

namespace TorraRo.Tests
{
    public class ServiceTests
    {
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string Post(int port, string commandName, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString("http://localhost:" + port + "/TorraRoService/ExecuteCommand?commandName=" + commandName, body);
            }
        }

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
                Invoke(main, "StartServiceWithInitialize", false);
                try
                {
                    Invoke(main, "StopService");
                    Invoke(main, "StartService");
                    string hello = Post(port, "HELLO", "{\"args\":\"[\\\"pos\\\"]\"}");
                    Assert.Contains("\"OK\":true", hello);
                    string version = typeof(MainF).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
                    Assert.Contains("\"Result\":\"" + version + "\"", hello);
                    Assert.Contains("\"OK\":false", Post(port, "NOSUCHCOMMAND", "{\"args\":\"[]\"}"));
                }
                finally
                {
                    Invoke(main, "StopService");
                }
            }
        }

        private static string[] HandleError(short logLevel, Exception error)
        {
            TestFiles.SaveSetup(new miTorraRoSetup { LogLevel = logLevel });
            File.Delete(miLoggingHelper.LogFile);
            new miTorraRoServiceErrorHandler().HandleError(error);
            return File.Exists(miLoggingHelper.LogFile) ? File.ReadAllLines(miLoggingHelper.LogFile) : new string[0];
        }

        [Fact]
        public void ErrorHandlerLogsByTheSavedLogLevel()
        {
            Exception error;
            try
            {
                throw new InvalidOperationException("outer", new IOException("inner"));
            }
            catch (Exception ex)
            {
                error = ex;
            }

            Assert.Empty(HandleError(0, error));

            string[] messages = HandleError(1, error);
            Assert.Equal(2, messages.Length);
            Assert.EndsWith(" inner", messages[0]);
            Assert.EndsWith(" outer", messages[1]);

            string[] detailed = HandleError(2, error);
            Assert.Equal(3, detailed.Length);
            Assert.Contains("ErrorHandlerLogsByTheSavedLogLevel", detailed[2]);
        }

        [Fact]
        public void ErrorHandlerFaultsByTheKindOfError()
        {
            TestFiles.SaveSetup(new miTorraRoSetup());
            miTorraRoServiceErrorHandler handler = new miTorraRoServiceErrorHandler();

            Message fault = null;
            handler.ProvideFault(new FaultException("as is"), MessageVersion.Soap11, ref fault);
            Assert.Null(fault);

            handler.ProvideFault(new Exception("outer", new WebException("no route", WebExceptionStatus.ConnectFailure)), MessageVersion.Soap11, ref fault);
            Assert.True(fault.IsFault);

            // Mono's WCF cannot write these faults' bodies back, so only their kind is checked.
            fault = null;
            handler.ProvideFault(new InvalidOperationException("hidden"), MessageVersion.Soap11, ref fault);
            Assert.True(fault.IsFault);
        }
    }
}
