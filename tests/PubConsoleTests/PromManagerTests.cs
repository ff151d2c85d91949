using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>PromManager jobs through CallProm (and its public calls) on the SQL Server stand-in.</summary>
    [Collection("SpContext")]
    public class PromManagerTests : PromManagerTestBase
    {
        public PromManagerTests() : base("promtests")
        {
        }

        static void AddPlan(DBHelper db, string planNo, string branch)
        {
            db.ExecuteSql("insert into t_pub_plan_master(plan_no, plan_name, plan_memo, begin_date, end_date, week, oper_date, oper_man, approve_flag, rule_no, range_flag) " +
                "values('" + planNo + "', 'spring', '', getdate() - 1, getdate() + 30, '1111111', getdate(), '1001', '1', 'PS', 'I')");
            db.ExecuteSql("insert into t_pub_plan_branch(plan_no, branch_no) values('" + planNo + "', '" + branch + "')");
        }

        [Fact]
        public void Init_Offline_CreatesTheLocalCache()
        {
            Assert.Equal("1", Init("nodb", "000", false)["ErrorCode"].ToString());
            Assert.True(File.Exists(Path.Combine(_appDir, "PubIData.db")));
            Assert.Contains("必须在联网状态下", Call("PromQuery", "{\"RptName\":\"\",\"GrantString\":\"111\",\"yPos\":\"\"}")["ErrorMessage"].ToString());
        }

        [Fact]
        public void Init_Online_UpgradesTheSchema()
        {
            DBHelper db = Db("store");
            Assert.Equal("1", Init("store", "000")["ErrorCode"].ToString());
            Assert.True(db.TabExists("t_pub_plan_master"));
            Assert.True(db.DbObjectExists("pr_pub_get_promote_new", "P"));
            Assert.Equal("1", Call("CloseDbConnet", "")["ErrorCode"].ToString());
        }

        [Fact]
        public void PromQuery_OpensTheReportOnApprovedPlans()
        {
            DBHelper db = Db("store");
            Init("store", "000");
            AddPlan(db, "PS0000001", "000");
            Assert.Equal("1", Call("PromQuery", "{\"RptName\":\"RtmPromoteHistoryQuery\",\"RptChName\":\"\",\"GrantString\":\"111\",\"yPos\":\"\"}")["ErrorCode"].ToString());
            FrmRpts frm = Application.OpenForms.OfType<FrmRpts>().Single();
            Assert.Equal("PS0000001", frm.QueryData().Rows.Cast<System.Data.DataRow>().Single()["plan_no"].ToString().Trim());
        }

        [Fact]
        public void PromSetting_SavesTheHeadOfficeParameters()
        {
            DBHelper db = Db("store");
            Init("store", "000");
            Assert.Equal("1", Call("PromSetting", "{\"grantString\":\"1\"}")["ErrorCode"].ToString());
            FrmPromSetting frm = Application.OpenForms.OfType<FrmPromSetting>().Single();
            frm.dicChk["pos_return_tj"].Checked = true;
            frm.SaveData();
            Assert.Equal("1", new GCommonBll(db).GetSysParm("000", "pos_return_tj", "0"));
        }

        [Fact]
        public void PromSetting_ChangesOnlyItsOwnBranchsParameter()
        {
            DBHelper db = Db("store");
            Init("store", "000");
            GCommonBll bll = new GCommonBll(db);
            bll.SetSysParm("001", "pos_return_tj", "0");
            bll.SetSysParm("000", "pos_return_tj", "0");
            bll.SetSysParm("000", "pos_return_tj", "1");
            Assert.Equal("1", bll.GetSysParm("000", "pos_return_tj", "0"));
            Assert.Equal("0", bll.GetSysParm("001", "pos_return_tj", "0"));
        }

        [Fact]
        public void PromTrans_DownloadsHeadOfficePlansForTheStoreOnly()
        {
            DBHelper hq = Db("hq");
            Init("hq", "000");
            AddPlan(hq, "PS0000001", "001");
            AddPlan(hq, "PS0000002", "002");
            DBHelper store = Db("store");
            Init("store", "001");
            JObject res = Call("PromTrans", new JObject { ["ServerName"] = "127.0.0.1," + _sql.Port, ["Database"] = "hq", ["LogId"] = "sa", ["LogPass"] = "", ["DUFlag"] = "D" }.ToString());
            Assert.Equal("1", res["ErrorCode"].ToString());
            Assert.Equal("PS0000001", store.GetSingle("select plan_no from t_pub_plan_master").ToString().Trim());
            Assert.Equal(1, Convert.ToInt32(store.GetSingle("select count(*) from t_pub_plan_master")));
        }
            [Fact]
        public void SpecConvertToNew_TurnsTheStoresSpecialPricesIntoPlans()
        {
            DBHelper db = Db("store");
            Init("store", "01");
            db.ExecuteSql("insert into t_rm_spec_price(item_no, branch_no, special_type, old_price, spe_price, sale_qty, limited_qty, start_date, end_date, begin_time, end_time, week, other1, other3) " +
                "values('I1', '01', '1', 10, 8, 0, 0, getdate() - 1, getdate() + 10, '00:00:00', '23:59:59', '1111111', '', 'PS01000001')");
            Assert.Equal("1", Call("SpecConvertToNew", "{\"grantString\":\"1\"}")["ErrorCode"].ToString());
            string errMsg;
            int sheets = Application.OpenForms.OfType<FrmPromConvert>().Single().Convert(out errMsg);
            Assert.Equal("", errMsg);
            Assert.Equal(1, sheets);
            Assert.Equal("PS", db.GetSingle("select rule_no from t_pub_plan_master").ToString());
        }
    }
}
