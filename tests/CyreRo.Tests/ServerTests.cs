using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace CyreRo.Tests
{
    /// <summary>
    /// Job 2: the Server tab checks the address when a field is left, saves it only when
    /// connected, and restores and checks it at the next start.
    /// </summary>
    public class ServerTests : PhoneTest
    {
        [Fact]
        public void ConnectedServerIsRestoredAndCheckedAtTheNextStart()
        {
            Start();
            ConnectToServer();
            var port = new Uri(Server.Urls.First()).Port.ToString();

            Start();
            Phone.Tap("Server");
            var screen = Screen;
            Assert.Contains("ServerIPAddressAutoId Entry \"127.0.0.1\"", screen);
            Assert.Contains($"PortAutoId Entry \"{port}\"", screen);
            Assert.Contains("IsHttps Switch off", screen);
            Assert.Contains("ConnectionStatus Label \"Connected\"", screen);
        }

        [Fact]
        public void PortWhereNothingListensReadsNotConnectedAndIsNotSaved()
        {
            Start();
            ConnectToServer();
            var port = new Uri(Server.Urls.First()).Port.ToString();
            var deadPort = DeadPort();

            // A sixth digit is not taken: the port has at most five characters.
            Phone.Type("PortAutoId", deadPort + "7");
            Assert.Contains($"PortAutoId Entry \"{deadPort}\"", Screen);
            Assert.Contains("ConnectionStatus Label \"Not connected\"", Screen);

            Start();
            Phone.Tap("Server");
            Assert.Contains($"PortAutoId Entry \"{port}\"", Screen);
            Assert.Contains("ConnectionStatus Label \"Connected\"", Screen);
        }

        [Fact]
        public void HttpsServerWithASelfSignedCertificateReadsNotConnected()
        {
            Start();
            // Its common name is the address the app asks for, but no authority signed it.
            var certificate = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "server.pfx");
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                File.WriteAllBytes(certificate, request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx));
            }
            Server = MobileApiServer.Program.Build(new[] { "--urls", "https://127.0.0.1:0", "--Kestrel:Certificates:Default:Path", certificate });
            Server.StartAsync().GetAwaiter().GetResult();

            Phone.Tap("Server");
            Phone.Toggle("IsHttps");
            Phone.Type("ServerIPAddressAutoId", "127.0.0.1");
            Phone.Type("PortAutoId", new Uri(Server.Urls.First()).Port.ToString());
            Assert.Contains("ConnectionStatus Label \"Not connected\"", Screen);
        }

        /// <summary>A loopback port (five digits) where nothing listens.</summary>
        private static string DeadPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Equal(5, port.ToString().Length);
            return port.ToString();
        }
    }
}
