using System;
using System.IO;
using System.Linq;
using System.Net;
using HttpStandIn;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>PromManager's public cloud calls (WeChat QR login, boss-help shop id, cloud QR, MP messages) on the HTTP and SQL Server stand-ins.</summary>
    [Collection("SpContext")]
    public class PromCloudTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly StandInServer _http;
        readonly DBHelper _db = new DBHelper();
        readonly PromManager _prom = new PromManager();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "promcloud" + Guid.NewGuid().ToString("N"));

        public PromCloudTests()
        {
            Directory.CreateDirectory(_dir);
            _http = StandInServer.Start(18093, Path.Combine(_dir, "http"));   // the port App.config points the cloud URLs at
            foreach (string key in new[] { "BossUrl", "BossHelpUrl", "AiOnlineUrl", "CloudUrl" })   // again, in case another test rewrote the settings
                InvoiceTests.AppSetting(key, _http.BaseUrl.TrimEnd('/'));
            InvoiceTests.AppSetting("QrLoginUrl", _http.BaseUrl);
            _db.ConnectString = _sql.ConnectionString("store");
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/schema.sql");
            _db.ExecuteSql("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('boss3autoreg_guid', '000', 'G1')");
            JObject init = PromManagerTestBase.InitJson(_sql, "store", _dir, online: true);
            init["DogId"] = "D0001";
            init["ProductShortName"] = "pos";
            Assert.Equal("1", JObject.Parse(_prom.CallProm("Init", Uri.EscapeDataString(init.ToString())))["ErrorCode"].ToString());
        }

        public void Dispose()
        {
            _http.Dispose();
            _sql.Dispose();
        }

        void Put(string relPath, string text)
        {
            string file = Path.Combine(_dir, "http", relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        [Fact]
        public void WeChatQrLogin_ShowsTheCodeAndReturnsTheScanner()
        {
            JObject qr = JObject.Parse(_prom.GetQrCodeImage("1"));
            Assert.True(File.Exists(qr["fileName"].ToString()));
            Assert.Equal("2", JObject.Parse(_prom.LoopRet("1001", "admin"))["ErrorCode"].ToString());

            string ticket = File.ReadAllText(Path.Combine(_dir, "http", "qrlogin", "000.ticket"));
            new WebClient().DownloadString(_http.BaseUrl + "qrlogin/scan?ticket=" + ticket + "&openId=OPEN1");
            Assert.Equal("OPEN1", JObject.Parse(_prom.LoopRet("1001", "admin"))["openId"].ToString());
        }

        [Fact]
        public void BossHelpShopid_IsTheShopRegisteredForTheDongle()
        {
            Put("prolibrary/shops.json", "[{\"dogno\":\"D0001_G1\",\"shopid\":\"S100\"}]");
            Assert.Equal("S100", _prom.GetBossHelpShopid("D0001", "G1", false));
            Assert.Equal("", _prom.GetBossHelpShopid("D0002", "G1", false));
        }

        [Fact]
        public void CloudQrCode_IsSavedInTheDatabaseAndDownloadedAgain()
        {
            Put("prolibrary/shops.json", "[{\"dogno\":\"" + new GCommonBll(_db).Getdogid() + "_G1\",\"shopid\":\"S100\"}]");
            Assert.Equal("1", JObject.Parse(_prom.WXSaveQRCodeRequest())["ErrorCode"].ToString());
            string file = Path.Combine(_dir, "down.jpg");
            Assert.Equal("下载成功！", _prom.DownLoadQRCodeFromDb(file, "3"));
            Assert.Equal(File.ReadAllBytes(Directory.GetFiles(Path.Combine(_dir, "http", "prolibrary", "Images")).Single()), File.ReadAllBytes(file));
        }

        [Fact]
        public void SendMpMessage_GoesToTheUserAndEachValidSubAccount()
        {
            Put("supplychain/accounts.json", new JArray(
                new JObject { ["shopId"] = "S100", ["parentPhone"] = "139", ["supcustNo"] = "C1", ["openId"] = "SUB1", ["accountPhone"] = "138", ["validity"] = "" },
                new JObject { ["shopId"] = "S100", ["parentPhone"] = "139", ["supcustNo"] = "C1", ["openId"] = "SUB2", ["accountPhone"] = "137", ["validity"] = DateTime.Today.ToString("yyyy-MM-dd") }).ToString());
            string json = new JObject { ["shopid"] = "S100", ["cust_no"] = "C1", ["mobile"] = "139", ["touser"] = "MAIN", ["first"] = "order", ["keyword1"] = "k1" }.ToString();
            Assert.Equal("1", JObject.Parse(_prom.SendMpMessage(json))["ErrorCode"].ToString());
            string[] sent = File.ReadAllLines(Path.Combine(_dir, "http", "supplychain", "messages.txt"));
            Assert.Equal(new[] { "SUB1", "MAIN" }, sent.Select(l => JObject.Parse(l)["Touser"].ToString()).ToArray());
        }
    }
}
