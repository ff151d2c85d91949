using System;
using System.IO;
using System.Linq;
using HttpStandIn;
using Newtonsoft.Json.Linq;
using PubConsole;
using PubConsole.Invoice;
using StandIns;
using Xunit;
using Shared;

namespace PubConsoleTests
{
    /// <summary>E-invoices through InvoiceManager: the invoice settings in t_sys_system, the services on the HTTP stand-in.</summary>
    [Collection("SpContext")]
    public class InvoiceTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _db = new DBHelper();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "invoicetests" + Guid.NewGuid().ToString("N"));
        readonly StandInServer _http;
        readonly InvoiceManager _invoice = new InvoiceManager();

        public InvoiceTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "invoice"));
            _http = StandInServer.Start(Ports.Free(), _dir);
            File.WriteAllText(Path.Combine(_dir, "invoice", "identities.json"), "{\"ID1\":\"abcdefgh12345678\"}");
            File.WriteAllText(Path.Combine(_dir, "invoice", "clients.json"), "{\"KEY1\":\"SECRET1\"}");
            AppSetting("NNOpenSDK.TokenUrl", _http.BaseUrl + "invoice/token");
            _db.ConnectString = _sql.ConnectionString("invdb");
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/schema.sql");
        }

        public void Dispose()
        {
            _http.Dispose();
            _sql.Dispose();
        }

        /// <summary>The host's appSettings entry (the tests' config has none of its own).</summary>
        internal static void AppSetting(string key, string value)
        {
            var settings = System.Configuration.ConfigurationManager.AppSettings;
            typeof(System.Collections.Specialized.NameObjectCollectionBase).GetProperty("IsReadOnly", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(settings, false);
            settings[key] = value;
        }

        void Setting(string id, string value)
        {
            _db.ExecuteSql("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values(@id, '000', @v)",
                new System.Data.SqlClient.SqlParameter("@id", id), new System.Data.SqlClient.SqlParameter("@v", value));
        }

        void Init(string kind, string path)
        {
            if (kind != null)
            {
                foreach (var kv in new[] { new[] { "invoice_api_url", _http.BaseUrl + path }, new[] { "invoice_api_identity", "ID1" }, new[] { "invoice_api_appsecret", "abcdefgh12345678" },
                    new[] { "invoice_api_taxno", "91330000TAX" }, new[] { "invoice_api_phone", "0571-1" }, new[] { "invoice_api_address", "addr" }, new[] { "invoice_api_account", "acct" },
                    new[] { "invoice_type", kind }, new[] { "APPKey", "KEY1" }, new[] { "APPSecret", "SECRET1" }, new[] { "NNCooperateType", "Merchant" } })
                    Setting(kv[0], kv[1]);
            }
            Assert.Equal("1", Call("Init", PromManagerTestBase.InitJson(_sql, "invdb", _dir).ToString())["ErrorCode"].ToString());
        }

        JObject Call(string method, string json)
        {
            return JObject.Parse(_invoice.CallProm(method, Uri.EscapeDataString(json)));
        }

        static JObject Ok(JObject reply)
        {
            Assert.True(reply["ErrorCode"].ToString() == "1", reply.ToString());
            return reply;
        }

        static string Order(string orderno)
        {
            return "{\"orderno\":\"" + orderno + "\",\"ordertotal\":\"11.30\",\"kptype\":\"1\",\"clerk\":\"1001\",\"detail\":[{\"goodsname\":\"milk\",\"num\":\"2\",\"price\":\"5.65\",\"taxrate\":\"0.13\",\"hsbz\":\"1\"}]}";
        }

        [Fact]
        public void NN_IssuesAQrCodeOnceAndFindsItAgain()
        {
            Init("NN", "invoice/nn");
            JObject issued = Ok(Call("InvoiceScanCode", Order("S001")));
            Assert.StartsWith(_http.BaseUrl + "invoice/qr/", issued["StrResData"].ToString());
            Assert.False(string.IsNullOrEmpty(issued["ResData"].ToString()));

            // the same sale again gives the kept QR code without a second invoice
            Assert.Equal(issued["StrResData"].ToString(), Call("InvoiceScanCode", Order("S001"))["StrResData"].ToString());
            Assert.Single(Directory.GetFiles(Path.Combine(_dir, "invoice", "orders")));
            Assert.Equal("1", Call("InvoiceAnewScanCode", "{\"orderno\":\"S001\"}")["ErrorCode"].ToString());

            string day = DateTime.Now.ToString("yyyy-MM-dd");
            JObject query = Ok(Call("GetInvoiceQuery", "{\"beginDate\":\"" + day + "\",\"endDate\":\"" + day + "\",\"branchNo\":\"\",\"flowNo\":\"\",\"orderStr\":\"\",\"pageIndex\":1,\"pageSize\":20,\"getAllData\":true}"));
            Assert.Equal("S001", query["ResData"][0]["flow_no"].ToString());
        }

        [Fact]
        public void NNFP_AuthorizesTheTaxNumberThenIssuesAndQueries()
        {
            Init("NNFP", "invoice/open");
            Assert.Contains("未授权", Call("InvoiceScanCode", Order("S002"))["ErrorMessage"].ToString());

            Ok(Call("Authorize", "91330000TAX"));
            Assert.Contains("已经授权", Call("Authorize", "91330000TAX")["ErrorMessage"].ToString());
            Init(null, null);   // the token list is read at Init

            string qr = Ok(Call("InvoiceScanCode", Order("S002")))["StrResData"].ToString();
            Ok(Call("InvoiceScanCode", Order("S005")));
            new System.Net.WebClient().DownloadString(qr + "?payerName=ACME");   // the buyer opens S002's code: issued
            string day = DateTime.Now.ToString("yyyy-MM-dd");
            JObject query = Ok(Call("GetInvoiceQuery", "{\"beginDate\":\"" + day + "\",\"endDate\":\"" + day + "\",\"branchNo\":\"%\",\"flowNo\":\"\",\"orderStr\":\"\",\"pageIndex\":1,\"pageSize\":20,\"getAllData\":true}"));
            var states = query["ResData"].ToDictionary(r => r["flow_no"].ToString(), r => r["queryInvoice"]["status"].ToString());
            Assert.Equal("2", states["S002"]);
            Assert.Equal("0", states["S005"]);
        }

        [Fact]
        public void Errors_AreAnsweredNotThrown()
        {
            Init("NN", "invoice/nn");
            Assert.Contains("订单号为空", Call("InvoiceScanCode", Order(""))["ErrorMessage"].ToString());
            Assert.Contains("明细为空", Call("InvoiceScanCode", "{\"orderno\":\"S003\",\"ordertotal\":\"1\"}")["ErrorMessage"].ToString());
            Assert.Contains("找不到订单号", Call("InvoiceAnewScanCode", "{\"orderno\":\"NONE\"}")["ErrorMessage"].ToString());
            Assert.Equal("无效的函数名称！", Call("Nothing", "{}")["ErrorMessage"].ToString());

            File.WriteAllText(Path.Combine(_dir, "invoice", "identities.json"), "{\"ID1\":\"zzzzzzzz99999999\"}");
            JObject refused = Call("InvoiceScanCode", Order("S004"));
            Assert.Equal("0", refused["ErrorCode"].ToString());
            Assert.Contains("解密", refused["ErrorMessage"].ToString());
        }
    }
}
