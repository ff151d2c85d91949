using System;
using System.IO;
using System.Linq;
using HttpStandIn;
using ICSharpCode.SharpZipLib.Zip;
using PubElecApi;
using SmtpStandIn;
using Xunit;
using Shared;

namespace ScaleDeviceTests
{
    /// <summary>008: the scale driver report to the API stand-in, and the mail with the zipped drivers.</summary>
    public class ElecApiTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "scaleelec_" + Guid.NewGuid().ToString("N"));
        // the host's folder, fixed for the process as SIIniFile fixes its ElectronicScale.ini path at first use
        private static readonly string appDir = Path.Combine(Path.GetTempPath(), "scaleelec_app_" + Guid.NewGuid().ToString("N"));
        private readonly string oldDir = Environment.CurrentDirectory;
        private readonly StandInServer http;
        private readonly SmtpServer smtp;

        public ElecApiTests()
        {
            Directory.CreateDirectory(appDir);
            http = StandInServer.Start(Ports.Free(), Path.Combine(dir, "http"));
            smtp = SmtpServer.Start(Ports.Free(), Path.Combine(dir, "mail"));
            GParam.SmtpHost = "127.0.0.1";
            GParam.SmtpPort = smtp.Port;
            // the host runs in its own folder: the scale list, the drivers and ElectronicScale.ini are there
            Environment.CurrentDirectory = appDir;
            File.Delete("ElectronicScale.ini");
            File.WriteAllText("scalelist_new.ini", "[CONFIG]\r\nTHREADNUM=2\r\n[1]\r\ntype_id=ba\r\n[2]\r\ntype_id=BA\r\n");
            File.WriteAllBytes("Mdll.dll", new byte[] { 1, 2, 3 });
            Directory.CreateDirectory(Path.Combine(http.DataDir, "elecapi"));
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            http.Dispose();
            smtp.Dispose();
        }

        private int Report()
        {
            string err = "";
            return new PubElecP().GetPubFuncData(http.BaseUrl + "api/ElectronicBalance", "1234567", "lind", "衡派", "12.37", "12.37", "2", ref err);
        }

        [Fact]
        public void ReportsDriversAndMailsThemWhenAsked()
        {
            File.WriteAllText(Path.Combine(http.DataDir, "elecapi", "wanted.txt"), "BA 2024-01-01 00:00:00\n");

            Assert.Equal(1, Report());

            string report = File.ReadAllText(Path.Combine(http.DataDir, "elecapi", "reports.txt"));
            Assert.Contains("\"BalanceCode\":\"BA\"", report);
            Assert.Contains("\"UseQty\":2", report);
            Assert.Contains("\"Md5\":\"5289DF737DF57326FCDD22597AFB1FAC\"", report);
            string zip = Directory.GetFiles(smtp.MailDir, "*.zip").Single();
            using (var z = new ZipFile(zip))
                Assert.Equal("Mdll.dll", z.Cast<ZipEntry>().Single().Name);
            Assert.Equal("2024-01-01 00:00:00", SIIniFile.GetLocalSysParam("BA", "lastTime", "", SIIniFile.AppIniFile));
        }

        [Fact]
        public void SendsTheFilesOnlyOncePerServerTime()
        {
            File.WriteAllText(Path.Combine(http.DataDir, "elecapi", "wanted.txt"), "BA 2024-01-01 00:00:00\n");
            Assert.Equal(1, Report());
            Assert.Equal(1, Report());
            Assert.Single(Directory.GetFiles(smtp.MailDir, "*.eml"));

            File.WriteAllText(Path.Combine(http.DataDir, "elecapi", "wanted.txt"), "BA 2024-02-01 00:00:00\n");
            Assert.Equal(1, Report());
            Assert.Equal(2, Directory.GetFiles(smtp.MailDir, "*.eml").Length);
        }

        [Fact]
        public void FilesAreSentAgainAfterAFailedMailAndAFailedReportSaysSo()
        {
            File.WriteAllText(Path.Combine(http.DataDir, "elecapi", "wanted.txt"), "BA 2024-01-01 00:00:00\n");
            GParam.SmtpPort = Ports.Free();   // no mail server there
            Report();
            Assert.Equal("", SIIniFile.GetLocalSysParam("BA", "lastTime", "", SIIniFile.AppIniFile));

            GParam.SmtpPort = smtp.Port;
            Assert.Equal(1, Report());
            Assert.Single(Directory.GetFiles(smtp.MailDir, "*.eml"));
            Assert.Equal("2024-01-01 00:00:00", SIIniFile.GetLocalSysParam("BA", "lastTime", "", SIIniFile.AppIniFile));

            string err = "";
            Assert.Equal(-1, new PubElecP().GetPubFuncData("http://127.0.0.1:" + Ports.Free() + "/api/ElectronicBalance", "1234567", "lind", "衡派", "12.37", "12.37", "2", ref err));
        }
    }
}
