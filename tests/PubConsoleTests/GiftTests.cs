using System;
using System.Data;
using System.IO;
using Newtonsoft.Json.Linq;
using PubConsole;
using PubConsole.Gift;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>Gift certificates through AbandonGiftManager on the SQL Server stand-in (self-service till: no dialogs).</summary>
    public class GiftTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _db = new DBHelper();
        readonly AbandonGiftManager _gift = new AbandonGiftManager();
        readonly string _appDir = Path.Combine(Path.GetTempPath(), "gifttests" + Guid.NewGuid().ToString("N"));

        public GiftTests()
        {
            Directory.CreateDirectory(_appDir);
            _db.ConnectString = _sql.ConnectionString("giftdb");
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/schema.sql", "007_PubConsole/sql/gift_base.sql");
            _db.ExecuteSql("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('pos_check_gwj', '000', '1')");
            JObject init = PromManagerTestBase.InitJson(_sql, "giftdb", _appDir);
            init["is_SelfPos"] = true;
            Assert.Equal("1", Call("Init", init.ToString())["ErrorCode"].ToString());
            _db.ExecuteSql("insert into t_pub_gift_type(gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, gift_type) values('01', 'cash', '0', '', '1', 0, '0')");
        }

        public void Dispose()
        {
            _sql.Dispose();
            try { Directory.Delete(_appDir, true); } catch (IOException) { }
        }

        JObject Call(string method, string json) => JObject.Parse(_gift.CallProm(method, Uri.EscapeDataString(json)));

        string Add(string no, string type = "01") => _gift.GiftCertAdd(new JArray(new JObject
        {
            ["giftcert_no"] = no, ["gift_type"] = type, ["gift_money"] = 50, ["oper_id"] = "1001", ["send_branch"] = "000",
            ["begin_date"] = DateTime.Today.AddDays(-1), ["end_date"] = DateTime.Today.AddDays(30), ["sale_flow_no"] = "S1"
        }).ToString());

        static JObject Sale(string no) => new JObject
        {
            ["giftcert_no"] = no, ["IsConnectServer"] = "1", ["bsFlag"] = "0", ["needPayAmt"] = 100, ["flowNo"] = "F1", ["UsedGiftList"] = "",
            ["listPay"] = new JArray(), ["listSaleFlow"] = new JArray(new JObject { ["item_no"] = "I1", ["item_clsno"] = "01", ["sale_qnty"] = 1, ["sale_price"] = 100, ["sale_money"] = 100, ["spec_flag"] = "" })
        };

        [Fact]
        public void Certificate_IsIssuedUsedAndRefusedWhenSpent()
        {
            Assert.Equal("1", JObject.Parse(Add("G0001"))["ErrorCode"].ToString());

            JObject used = JObject.Parse(_gift.UserCertForSelf(Sale("G0001").ToString()));
            Assert.Equal("1", used["result"]["ErrorCode"].ToString());
            Assert.Equal(50m, (decimal)used["use_amt"]);
            Assert.Equal("2", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0001'").ToString());

            JObject again = JObject.Parse(_gift.CheckCertForSelf(Sale("G0001").ToString()));
            Assert.Equal("0", again["result"]["ErrorCode"].ToString());
            Assert.Contains("G0001", again["result"]["ErrorMessage"].ToString());
        }

        [Fact]
        public void Add_RefusesADuplicateNumberAndAnUnknownType()
        {
            Add("G0002");
            Assert.Contains("已经存在", JObject.Parse(Add("G0002"))["ErrorMessage"].ToString());
            Assert.Contains("不存在", JObject.Parse(Add("G0003", "99"))["ErrorMessage"].ToString());
        }

        [Fact]
        public void StateChange_WritesOffAndReturnsOnlyFromTheRightStatus()
        {
            Add("G0004");
            string writeOff = "{\"OptType\":\"0\",\"GiftCertNo\":\"G0004\",\"FlowNo\":\"F2\",\"PayOper\":\"1001\",\"PayBranch\":\"000\",\"needPayAmt\":100,\"listGift\":[{\"giftcert_no\":\"G0004\",\"giftcert_amt\":50}]}";
            string giveBack = writeOff.Replace("\"OptType\":\"0\"", "\"OptType\":\"2\"");
            Assert.Contains("状态异常", JObject.Parse(_gift.UpdateGiftCertState(giveBack))["ErrorMessage"].ToString());
            Assert.Equal("1", JObject.Parse(_gift.UpdateGiftCertState(writeOff))["ErrorCode"].ToString());
            Assert.Contains("不存在", JObject.Parse(_gift.UpdateGiftCertState(writeOff))["ErrorMessage"].ToString());
            Assert.Equal("1", JObject.Parse(_gift.UpdateGiftCertState(giveBack))["ErrorCode"].ToString());
            Assert.Equal("1", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0004'").ToString());
        }

        [Fact]
        public void Pay_OfflineAndUnknownMethodAreRefused()
        {
            Assert.Contains("断网", JObject.Parse(_gift.GiftPay("{\"IsConnectServer\":\"0\",\"needPayAmt\":10}"))["result"]["ErrorMessage"].ToString());
            Assert.Equal("0", Call("GiftPay", "{}")["ErrorCode"].ToString());
        }
    }
}
