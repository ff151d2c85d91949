using System;
using System.IO;
using HttpStandIn;
using PubConsole;
using Xunit;
using Shared;

namespace PubConsoleTests
{
    public class HttpReqTests
    {
        [Fact]
        public void GetURL_ReturnsTheBody()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pubconsole-http-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            File.WriteAllText(Path.Combine(dir, "files", "version.txt"), "v1.2.3");
            using (var server = StandInServer.Start(Ports.Free(), dir))
            {
                string url = server.BaseUrl + "files/version.txt";
                Assert.Equal("v1.2.3", new HttpReq().CallProm("GetURL", Uri.EscapeDataString(url)));
            }
        }

        [Fact]
        public void GetURL_FailureAndUnknownMethod_AreErrorText()
        {
            string reply = new HttpReq().CallProm("GetURL", Uri.EscapeDataString("http://127.0.0.1:" + Ports.Free() + "/none"));
            Assert.StartsWith("ERROR^", reply);
            Assert.StartsWith("ERROR", new HttpReq().CallProm("Get", "x"));
        }
    }
}
