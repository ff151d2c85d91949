using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using HttpStandIn;
using PubConsole;
using Xunit;

namespace PubConsoleTests
{
    public class HttpReqTests
    {
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void GetURL_ReturnsTheBody()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pubconsole-http-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            File.WriteAllText(Path.Combine(dir, "files", "version.txt"), "v1.2.3");
            using (var server = StandInServer.Start(FreePort(), dir))
            {
                string url = server.BaseUrl + "files/version.txt";
                Assert.Equal("v1.2.3", new HttpReq().CallProm("GetURL", Uri.EscapeDataString(url)));
            }
        }

        [Fact]
        public void GetURL_FailureAndUnknownMethod_AreErrorText()
        {
            string reply = new HttpReq().CallProm("GetURL", Uri.EscapeDataString("http://127.0.0.1:" + FreePort() + "/none"));
            Assert.StartsWith("ERROR^", reply);
            Assert.StartsWith("ERROR", new HttpReq().CallProm("Get", "x"));
        }
    }
}
