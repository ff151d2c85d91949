using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using PubConsole.Reco;
using StandIns;
using Xunit;
using static Shared.Reflect;

namespace PubConsoleTests
{
    /// <summary>Recommendations through RecoManager on the SQL Server stand-in: Init installs the tables and procedures.</summary>
    [Collection("SpContext")]
    public class RecoTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _db = new DBHelper();
        readonly RecoManager _reco = new RecoManager();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "recotests" + Guid.NewGuid().ToString("N"));

        public RecoTests()
        {
            Directory.CreateDirectory(_dir);
            _db.ConnectString = _sql.ConnectionString("recodb");
            SqlStandIn.RunScript(_db.ConnectString, "007_PubConsole/sql/schema.sql", "007_PubConsole/sql/reco_base.sql");
            foreach (string item in new[] { "A", "B", "C" })
                _db.ExecuteSql("insert into t_bd_item_info(item_no, item_subno, item_name, unit_no, sale_price, status) values('" + item + "', '" + item + "', 'item " + item + "', 'PCS', 10, '1')");
            // five sales: A with B three times, A with C twice (pr_get_rela_item leaves out pairs bought together only once)
            string[][] sales = { new[] { "F1", "A" }, new[] { "F1", "B" }, new[] { "F2", "A" }, new[] { "F2", "B" }, new[] { "F3", "A" }, new[] { "F3", "B" },
                                 new[] { "F4", "A" }, new[] { "F4", "C" }, new[] { "F5", "A" }, new[] { "F5", "C" } };
            for (int i = 0; i < sales.Length; i++)
                _db.ExecuteSql("insert into t_rm_saleflow(com_no, flow_no, branch_no, item_no, sale_qnty, sale_money, oper_date) values(" + (i + 1) + ", '" + sales[i][0] + "', '000', '" + sales[i][1] + "', 1, 10, getdate())");
            JObject reply = Call("Init", PromManagerTestBase.InitJson(_sql, "recodb", _dir, "mall", "mall").ToString());
            Assert.True(reply["ErrorCode"].ToString() == "1", reply.ToString());
        }

        public void Dispose()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Dispose();
            _sql.Dispose();
        }

        JObject Call(string method, string json)
        {
            return JObject.Parse(_reco.CallProm(method, Uri.EscapeDataString(json)));
        }

        List<string> Related(string item)
        {
            // the day-sum (FrmRecoDaysum) builds the item pairs from the sales
            new RecoBll(SpContext.GetMcContext().SRecoParam.dbHelper).RecoItemDaySum();
            JObject reply = Call("GetRelaItemRecord", "{\"ItemNo\":\"" + item + "\",\"BranchNo\":\"000\",\"QtyPerBat\":5,\"Batch\":1}");
            Assert.True(reply["ErrorCode"].ToString() == "1", reply.ToString());
            return reply["DataList"].Select(r => r["RelaItemNo"].ToString()).ToList();
        }

        [Fact]
        public void RelatedItems_ComeFromTheSalesMostOftenTogetherFirst()
        {
            Assert.Equal(new[] { "B", "C" }, Related("A"));
            Assert.Equal(new[] { "A" }, Related("B"));
        }

        [Fact]
        public void NotRecommendedItems_KeptFromTheirWindowAreLeftOut()
        {
            Assert.Equal("1", Call("NotRecoItem", "{\"GrantString\":\"1\"}")["ErrorCode"].ToString());
            FrmNotRecoItemMan frm = Application.OpenForms.OfType<FrmNotRecoItemMan>().Single();
            Assert.True(frm.AddItem("B", "") && frm.AddItem("C", ""));
            Assert.Equal(new[] { "B", "C" }, frm.LoadData().Rows.Cast<DataRow>().Select(r => r["item_no"].ToString()));
            Assert.Empty(Related("A"));
        }

        [Fact]
        public void DaySum_WithBothBoxes_BuildsThePairsAndTheMembersHistory()
        {
            _db.ExecuteSql("insert into t_rm_saleflow(com_no, flow_no, branch_no, item_no, sale_qnty, sale_money, card_id, sell_way, oper_date) values(11, 'F6', '000', 'C', 2, 20, 'V1', 'A', getdate())");
            Assert.Equal("1", Call("RecoDaySum", "{\"GrantString\":\"1\"}")["ErrorCode"].ToString());
            Application.OpenForms.OfType<FrmRecoDaysum>().Single().DaySum(true, true);
            Assert.Equal(new[] { "B", "C" }, Related("A"));
            Assert.Equal(2m, Convert.ToDecimal(_db.GetSingle("select sum(qty) from t_rm_vip_buy_his where card_id = 'V1' and item_no = 'C'")));
            // the member bought C: items of its class at a price within 20% are offered
            _db.ExecuteSql("update t_bd_item_info set item_clsno = '01', price = 6 where item_no in ('A', 'B', 'C')");
            _db.ExecuteSql("update t_bd_item_info set sale_price = 13 where item_no = 'B'");
            JObject vip = Call("GetVipRelaItemRecord", "{\"CardId\":\"V1\",\"BranchNo\":\"000\",\"QtyPerBat\":5,\"Batch\":1}");
            Assert.True(vip["ErrorCode"].ToString() == "1", vip.ToString());
            Assert.Equal(new[] { "A" }, vip["DataList"].Select(r => r["RelaItemNo"].ToString()));
        }

        List<string> HotItems()
        {
            JObject reply = Call("GetHotRecoItemRecord", "{\"BranchNo\":\"000\",\"QtyPerBat\":5,\"Batch\":1}");
            Assert.True(reply["ErrorCode"].ToString() == "1", reply.ToString());
            return reply["DataList"].Select(r => r["ItemNo"].ToString()).ToList();
        }

        [Fact]
        public void HotItems_InTheirOrder()
        {
            string err;
            var hot = new List<t_rm_item_hot> { new t_rm_item_hot { item_no = "C", order_no = 1 }, new t_rm_item_hot { item_no = "A", order_no = 2 } };
            Assert.True(new RecoBll(SpContext.GetMcContext().SRecoParam.dbHelper).SaveRecoHotItem(hot, out err), err);
            Assert.Equal(new[] { "C", "A" }, HotItems());
        }

        [Fact]
        public void HotItem_DeletedFromItsWindow()
        {
            Assert.Equal("1", Call("RecoHotItem", "{\"GrantString\":\"1\"}")["ErrorCode"].ToString());
            FrmRecoHotItemMan frm = Application.OpenForms.OfType<FrmRecoHotItemMan>().Single();
            Assert.True(frm.AddItem("C", "") && frm.AddItem("A", ""));
            frm.dgvData.CurrentCell = frm.dgvData.Rows[0].Cells[0];
            // a failing delete shows a message box: close it so that the test fails instead of waiting
            var boxes = new Timer { Interval = 500 };
            boxes.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) f.DialogResult = DialogResult.OK; };
            boxes.Start();
            Field<Button>(frm, "btnDel").PerformClick();
            boxes.Stop();
            Assert.Equal(new[] { "A" }, HotItems());
        }
    }
}
