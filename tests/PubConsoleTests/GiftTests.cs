using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using PubConsole.Gift;
using HttpStandIn;
using StandIns;
using Xunit;
using static Shared.Reflect;

namespace PubConsoleTests
{
    /// <summary>Gift certificates through AbandonGiftManager on the SQL Server stand-in (self-service till: no dialogs; the
    /// payment tests Init a staffed till and answer its dialogs, with the coupon platform on the HTTP stand-in).</summary>
    public class GiftTests : PromManagerTestBase
    {
        readonly DBHelper _db = new DBHelper();
        readonly AbandonGiftManager _gift = new AbandonGiftManager();
        StandInServer _http;
        string _scan, _pick;   // what the cashier types in the payment form, and the row taken in the list form
        bool _takenMeanwhile;   // the row taken is used elsewhere while the list form is open

        public GiftTests() : base("gifttests")
        {
            _db.ConnectString = _sql.ConnectionString("giftdb");
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/schema.sql", "007_PubConsole/sql/gift_base.sql");
            _db.ExecuteSql("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('pos_check_gwj', '000', '1')");
            Till(true, "pos");
            _db.ExecuteSql("insert into t_pub_gift_type(gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, gift_type) values('01', 'cash', '0', '', '1', 0, '0')");
        }

        public override void Dispose()
        {
            _http?.Dispose();
            base.Dispose();
            try { Directory.Delete(_appDir, true); } catch (IOException) { }
        }

        void Till(bool selfPos, string product)
        {
            JObject init = InitJson(_sql, "giftdb", _appDir, product);
            init["is_SelfPos"] = selfPos;
            Assert.Equal("1", Call("Init", init.ToString())["ErrorCode"].ToString());
        }

        /// <summary>A staffed till of the product with these coupons on the platform.</summary>
        void Platform(string product, params JObject[] coupons)
        {
            Directory.CreateDirectory(Path.Combine(_appDir, "http", "coupon"));
            File.WriteAllText(Coupons, new JArray(coupons).ToString());
            _http = StandInServer.Start(18093, Path.Combine(_appDir, "http"));   // the port App.config points CouponUrl at
            InvoiceTests.AppSetting("CouponUrl", _http.BaseUrl.TrimEnd('/'));   // again, in case another test rewrote the settings
            Till(false, product);
        }

        string Coupons => Path.Combine(_appDir, "http", "coupon", "coupons.json");

        JToken Coupon(string code) => JArray.Parse(File.ReadAllText(Coupons)).First(c => (string)c["coupon_code"] == code);

        static JObject Online(string code, decimal money, string scan = null) => new JObject
        {
            ["coupon_code"] = code, ["scan"] = scan, ["voucherid"] = "V" + code, ["discountmoney"] = money, ["fullmoney"] = 0, ["platform"] = 1,
            ["itemselected"] = "0", ["starttime"] = DateTime.Today.AddDays(-1), ["endtime"] = DateTime.Today.AddDays(30)
        };

        /// <summary>Types _scan into the payment form and leaves the box; takes the _pick row in the list form.</summary>
        protected override void Answer(Form f)
        {
            const BindingFlags hidden = BindingFlags.NonPublic | BindingFlags.Instance;
            if (f is FrmGiftPayEx && f.Visible && f.Tag == null)
            {
                f.Tag = "typed";
                ((TextBox)typeof(FrmGiftPayEx).GetField("tbxInput", hidden).GetValue(f)).Text = _scan;
                f.BeginInvoke(new Action(() => typeof(FrmGiftPayEx).GetMethod("tbxInput_Leave", hidden).Invoke(f, new object[] { null, EventArgs.Empty })));
            }
            else if (f is FrmGiftCerfPayList && f.Visible)
            {
                if (_takenMeanwhile)
                {
                    JArray all = JArray.Parse(File.ReadAllText(Coupons));
                    all.First(c => (string)c["coupon_code"] == _pick)["used"] = true;
                    File.WriteAllText(Coupons, all.ToString());
                }
                DataGridView dgv = (DataGridView)typeof(FrmGiftGrid).GetField("dgvMain", hidden).GetValue(f);
                dgv.ClearSelection();
                foreach (DataGridViewRow row in dgv.Rows)
                    row.Selected = row.Cells.Cast<DataGridViewCell>().Any(c => Equals(c.Value, _pick));
                typeof(FrmGiftCerfPayList).GetMethod("Confirm", hidden).Invoke(f, null);
            }
        }

        JObject Pay(JObject sale, DialogResult answer = DialogResult.Yes)
        {
            JObject ret = null;
            OnUi(() => ret = JObject.Parse(_gift.GiftPay(sale.ToString())), answer);
            return ret;
        }

        new JObject Call(string method, string json) => JObject.Parse(_gift.CallProm(method, Uri.EscapeDataString(json)));

        string Add(string no, string type = "01", string card = null) => _gift.GiftCertAdd(new JArray(new JObject
        {
            ["giftcert_no"] = no, ["gift_type"] = type, ["gift_money"] = 50, ["oper_id"] = "1001", ["send_branch"] = "000",
            ["begin_date"] = DateTime.Today.AddDays(-1), ["end_date"] = DateTime.Today.AddDays(30), ["sale_flow_no"] = "S1", ["card_id"] = card
        }).ToString());

        static JObject Sale(string no) => new JObject
        {
            ["giftcert_no"] = no, ["IsConnectServer"] = "1", ["bsFlag"] = "0", ["needPayAmt"] = 100, ["flowNo"] = "F1", ["UsedGiftList"] = "",
            ["listPay"] = new JArray(), ["listSaleFlow"] = new JArray(new JObject { ["item_no"] = "I1", ["item_clsno"] = "01", ["sale_qnty"] = 1, ["sale_price"] = 100, ["sale_money"] = 100, ["spec_flag"] = "" })
        };

        /// <summary>Opens the setup window as the back office does and gives the rows its grid shows.</summary>
        DataTable Window<T>(string method) where T : FrmGiftGrid
        {
            DataTable rows = null;
            OnUi(() =>
            {
                JObject reply = Call(method, "{\"GrantString\":\"1\"}");
                Assert.True(reply["ErrorCode"].ToString() == "1", reply.ToString());
                rows = (DataTable)Field<DataGridView>(Application.OpenForms.OfType<T>().Single(), "dgvMain").DataSource;
            });
            return rows;
        }

        [Fact]
        public void TypeWindow_ListsTheTypes()
        {
            _db.ExecuteSql("insert into t_pub_gift_type(gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, gift_type) values('02', 'full', '0', '', '1', 0, '0')");
            Assert.Equal(new[] { "01", "02" }, Window<FrmGiftTypeMan>("GiftTypeMan").Rows.Cast<DataRow>().Select(r => r["gift_type_id"].ToString()));
        }

        [Fact]
        public void CertificateWindow_ListsTheValidAndTheExpired()
        {
            Add("G0008");
            Add("G0009");
            _db.ExecuteSql("update t_pub_gift_certificate set end_date = '2020-01-01' where giftcert_no = 'G0009'");
            Assert.Equal(new[] { "G0008 1", "G0009 5" }, Window<FrmGiftCertMan>("GiftCertMan").Rows.Cast<DataRow>().Select(r => r["giftcert_no"] + " " + r["status"]));
        }

        /// <summary>A search text matches the certificate number or the member card; certificates without a card do not pass it.</summary>
        [Fact]
        public void CertificateQuery_TextMatchesTheNumberOrTheCard()
        {
            Add("G0010");
            Add("G0011", card: "VIP1");
            Func<string, string[]> find = text => new GiftBll(_db).GetGiftCert(new SheetQueryParamsEntity { Gift_class_id = "", Gift_type_cond = text })
                .Rows.Cast<DataRow>().Select(r => r["giftcert_no"].ToString()).ToArray();
            Assert.Equal(new[] { "G0011" }, find("G0011"));
            Assert.Equal(new[] { "G0011" }, find("VIP1"));
        }

        [Fact]
        public void ConvertWindow_CopiesTheValidOldCertificates()
        {
            _db.ExecuteSql("insert into t_rm_gift_certificate(giftcert_no, gift_money, status, end_date) values('R001', 50, '1', '2099-01-01')");
            _db.ExecuteSql("insert into t_rm_gift_certificate(giftcert_no, gift_money, status, end_date) values('R002', 30, '1', '2020-01-01')");
            OnUi(() =>
            {
                Assert.Equal("1", JObject.Parse(_gift.GiftCertConvertToNew("{\"grantString\":\"1\"}"))["ErrorCode"].ToString());
                Form f = Application.OpenForms.OfType<FrmGiftCertConvet>().Single();
                f.GetType().GetMethod("Convert", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, null);
            });
            Assert.Contains("转换完成，共1张！", _boxes);
            Assert.Equal("999", _db.GetSingle("select gift_type from t_pub_gift_certificate where giftcert_no = 'R001'").ToString().Trim());
            Assert.Null(_db.GetSingle("select gift_type from t_pub_gift_certificate where giftcert_no = 'R002'"));
        }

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
        public void SelfUse_RefusesACertificateWhoseRangeEarlierCertificatesAlreadyCover()
        {
            _db.ExecuteSql("insert into t_pub_gift_type(gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, gift_type) values('03', 'class 01', '1', '01', '1', 0, '0')");
            Add("G0012");
            Add("G0013");
            Add("G0014", "03");
            JObject sale = Sale("G0014");
            sale["listSaleFlow"][0]["sale_price"] = sale["listSaleFlow"][0]["sale_money"] = 60;
            sale["listSaleFlow"] = new JArray(sale["listSaleFlow"][0], new JObject { ["item_no"] = "I2", ["item_clsno"] = "02", ["sale_qnty"] = 1, ["sale_price"] = 140, ["sale_money"] = 140, ["spec_flag"] = "" });
            sale["listPay"] = new JArray(new JObject { ["pay_way"] = "SHP", ["card_no"] = "G0012", ["payAmt"] = 50 }, new JObject { ["pay_way"] = "SHP", ["card_no"] = "G0013", ["payAmt"] = 50 });
            JObject used = JObject.Parse(_gift.UserCertForSelf(sale.ToString()));
            Assert.Equal("0", used["result"]["ErrorCode"].ToString());
            Assert.Equal("1", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0014'").ToString());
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
        [Fact]
        public void Pay_RedeemsAScannedOnlineCouponOnThePlatform()
        {
            Platform("pos", Online("C100", 20), Online("C101", 30));
            _scan = "C100";
            JObject paid = Pay(Sale(""));
            Assert.Equal("1", paid["result"]["ErrorCode"].ToString());
            Assert.Equal("=C100", paid["listGift"][0]["giftcert_no"].ToString());
            Assert.Equal(20m, (decimal)paid["use_amt"]);
            Assert.Equal((string)Coupon("C100")["use_id"], paid["listGift"][0]["coupon_id"].ToString());
            Assert.Equal("F1", (string)Coupon("C100")["useorderno"]);
            Assert.Null(Coupon("C101")["used"]);
        }

        [Fact]
        public void Pay_SeveralCouponsOpenTheListAndTheOneTakenIsRedeemed()
        {
            Platform("isszmv10", Online("C201", 10, "M888"), Online("C202", 15, "M888"));
            _scan = "M888";
            _pick = "C202";
            JObject paid = Pay(Sale(""));
            Assert.Equal("1", paid["result"]["ErrorCode"].ToString());
            Assert.Equal("=C202", paid["listGift"].Single()["giftcert_no"].ToString());
            Assert.True((bool)Coupon("C202")["used"]);
            Assert.Null(Coupon("C201")["used"]);
        }

        [Fact]
        public void Pay_ACouponThePlatformRefusesIsNotPaidWhenTheCashierGivesUp()
        {
            Platform("isszmv10", Online("C203", 10, "M889"), Online("C204", 15, "M889"));
            _scan = "M889";
            _pick = "C204";
            _takenMeanwhile = true;
            JObject paid = Pay(Sale(""), DialogResult.No);
            Assert.Equal("0", paid["result"]["ErrorCode"].ToString());
        }

        [Fact]
        public void Pay_ANumberThePlatformDoesNotKnowIsAStoreCertificate()
        {
            Add("G0005");
            Platform("pos", Online("C100", 20));
            _scan = "G0005";
            JObject paid = Pay(Sale(""));
            Assert.Equal("G0005", paid["listGift"].Single()["giftcert_no"].ToString());
            Assert.Contains(_boxes, b => b.Contains("[G0005]"));
            Assert.Equal("2", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0005'").ToString());
        }

        [Fact]
        public void StateChange_GivesUsedOnlineCouponsBackOnThePlatform()
        {
            JObject used = Online("C301", 10), sold = Online("C302", 10);
            used["used"] = sold["used"] = true;
            used["use_id"] = 7;
            sold["useorderno"] = "F9";
            Platform("isszmv10", used, sold);
            string refund = "{\"OptType\":\"2\",\"CoupleType\":1,\"GiftCertNo\":\"=C301\",\"FlowNo\":\"F9\",\"CoupleData\":[{\"Coupon_Id\":\"7\"}]}";
            Assert.Equal("1", JObject.Parse(_gift.UpdateGiftCertState(refund))["ErrorCode"].ToString());
            Assert.False((bool)Coupon("C301")["used"]);
            Assert.Contains("核销记录", JObject.Parse(_gift.UpdateGiftCertState(refund))["ErrorMessage"].ToString());

            string giveBack = "{\"OptType\":\"2\",\"CoupleType\":0,\"GiftCertNo\":\"=C302\",\"FlowNo\":\"F9\"}";
            Assert.Equal("1", JObject.Parse(_gift.UpdateGiftCertState(giveBack))["ErrorCode"].ToString());
            Assert.False((bool)Coupon("C302")["used"]);
        }

        [Fact]
        public void ListPay_TakesTheMembersStoreCertificatePicked()
        {
            Add("G0006", card: "VIP1");
            Add("G0007", card: "VIP1");
            _db.ExecuteSql("insert into t_sys_system(sys_var_id, branch_no, sys_var_value) values('gift_certificate_select', '000', '1')");
            Till(false, "pos");
            _pick = "G0007";
            JObject sale = Sale("");
            sale["card_id"] = "VIP1";
            JObject paid = Pay(sale);
            Assert.Equal("1", paid["result"]["ErrorCode"].ToString());
            Assert.Equal(50m, (decimal)paid["listGift"].Single()["giftcert_amt"]);
            Assert.Equal("2", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0007'").ToString());
            Assert.Equal("1", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0006'").ToString());
        }

        [Fact]
        public void OnlineUseCheck_ReadsEachSaleLineWholeAndWithItsOwnClass()
        {
            _db.ExecuteSql("create table t_bd_item_multi_unit(item_no varchar(20), unit_id varchar(20))");
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_clsno) values('I1', '01')");
            _db.ExecuteSql("insert into t_pub_gift_type(gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, gift_type) values('04', 'over 100', '0', '', '1', 100, '0')");
            _db.ExecuteSql("insert into t_pub_gift_type(gift_type_id, gift_type_name, type_flag, gift_range, Gift_cond, Gift_sum, gift_type) values('05', 'class 01 over 100', '1', '01', '1', 100, '0')");
            Add("G0015", "04", "VIP1");
            Add("G0016", "05", "VIP1");
            Func<string, string, DataRow> check = (no, lines) => _db.GetData(string.Format("exec pr_pub_wxsf_use_certificate_query '{0}', 'F1', 'VIP1', '1001', '000', '{1}'", no, lines)).Rows[0];

            Assert.Equal("1", check("G0015", "6901234567890,2.00,150.00|")["n_status"].ToString());

            // X9 is no known item, so it does not count for class 01
            Assert.Equal("不满足礼券使用条件", check("G0016", "I1,1.00,60.00|X9,1.00,50.00|")["error"].ToString());
            Assert.Equal("1", _db.GetSingle("select status from t_pub_gift_certificate where giftcert_no = 'G0016'").ToString());
        }
    }
}
