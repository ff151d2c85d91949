using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PubConsole;
using StandIns;
using Xunit;

namespace PubConsoleTests
{
    /// <summary>The promotion sheet's choice dialogs (area, mutually exclusive plans, payment ways) for the product that shows them.</summary>
    public class PromSheetChoiceTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _db = new DBHelper();
        readonly string _appDir = Path.Combine(Path.GetTempPath(), "promchoice" + Guid.NewGuid().ToString("N"));
        readonly List<string> _boxes = new List<string>();

        public PromSheetChoiceTests()
        {
            Directory.CreateDirectory(_appDir);
            _db.ConnectString = _sql.ConnectionString("promdb");
            foreach (string file in new[] { "schema.sql", "prom_base.sql" })
                foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot(), "007_PubConsole", "sql", file)), @"^\s*GO\s*$", RegexOptions.Multiline))
                    if (batch.Trim().Length > 0)
                        _db.ExecuteSql(batch);
            _db.ExecuteSql("alter table t_bd_branch_info add branch_clsno varchar(20) null, trade_type char(1) null");
            _db.ExecuteSql("create table t_bd_branch_area(branch_clsno varchar(20) not null primary key, branch_clsname varchar(50) null)");
            _db.ExecuteSql("create table t_bd_payment_info(pay_way varchar(10) not null primary key, pay_name varchar(50) null, pay_flag char(1) null)");
            _db.ExecuteSql("insert into t_bd_branch_info(branch_no, branch_name, branch_clsno, trade_type) values('000', 'HQ', '', '0'), ('00101', 'East 1', '01', '0'), ('00201', 'West 1', '02', '0')");
            _db.ExecuteSql("insert into t_bd_branch_area(branch_clsno, branch_clsname) values('01', 'East'), ('02', 'West')");
            _db.ExecuteSql("insert into t_bd_payment_info(pay_way, pay_name, pay_flag) values('RMB', 'Cash', '0'), ('CRD', 'Card', '0')");
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_name, sale_price) values('I1', 'Cola', 3)");
            var init = new JObject
            {
                ["ServerName"] = "127.0.0.1," + _sql.Port, ["Database"] = "promdb", ["LogId"] = "sa", ["LogPass"] = "",
                ["ProductId"] = "issabmyv7", ["ProductName"] = "pos", ["OperId"] = "1001", ["zbBranchNo"] = "000", ["BranchNo"] = "000",
                ["StockNo"] = "000", ["AppDir"] = _appDir, ["IsConnectServer"] = "1"
            };
            JObject ret = JObject.Parse(new PromManager().CallProm("Init", Uri.EscapeDataString(init.ToString())));
            Assert.True("1" == ret["ErrorCode"].ToString(), ret.ToString());
            _db.ExecuteSql(@"insert into t_pub_plan_master(plan_no, plan_name, plan_memo, begin_date, end_date, week, vip_type, oper_date, oper_man, approve_flag, rule_no, range_flag, oper_branch, is_time)
                values('FV0000001', 'Other', 'memo', getdate(), dateadd(day, 10, getdate()), '1111111', '无', getdate(), '1001', '1', 'FV', 'A', '000', '0')");
        }

        public void Dispose()
        {
            _sql.Dispose();
        }

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        static void Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);

        string _pick;

        /// <summary>Runs the body on an STA thread; a timer answers FrmSearchCode by picking the row whose code is _pick and OK, and closes message boxes with No.</summary>
        void OnUi(Action body)
        {
            Exception error = null;
            var t = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 200 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            _boxes.Add(fi == null ? f.Text : (string)fi.GetValue(f));
                            f.DialogResult = DialogResult.No;
                        }
                        else if (f is FrmSearchCode && f.Visible)
                        {
                            DataGridView dgv = Field<DataGridView>(f, "dgvCode");
                            dgv.ClearSelection();
                            foreach (DataGridViewRow row in dgv.Rows)
                                row.Selected = row.Cells[0].Value.ToString().Trim() == _pick;
                            Call(f, "btnOk_Click", null, EventArgs.Empty);
                        }
                };
                timer.Start();
                try { body(); }
                catch (Exception ex) { error = ex; }
                finally
                {
                    timer.Stop();
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(TimeSpan.FromMinutes(2)), "UI thread hung; boxes: " + string.Join(" / ", _boxes));
            if (error != null) throw new Exception("boxes: " + string.Join(" / ", _boxes), error);
        }

        /// <summary>Opens a new ML sheet as the given product, checks the buttons are shown, lets choose() answer them, fills the plan and saves it.</summary>
        string SavePlan(string productId, Action<FrmSheetProm> choose, params string[] buttons)
        {
            SpContext.GetMcContext().SParam.ProductId = productId;
            var frm = new FrmSheetProm(new PromInfo("ML", "满额立减"), new FuncMode { GrantEdit = true, GrantApprove = true });
            frm.Show();
            Application.DoEvents();
            foreach (string button in buttons)
                Assert.True(Field<ButtonEx>(frm, button).Visible, button);
            choose(frm);
            Field<TextBoxEx>(frm, "txtPlanName").Text = "Choices";
            Field<TextBoxEx>(frm, "txtPlanMemo").Text = "memo";
            Field<UCPromSleMix>(frm, "ucMix").TxtValue.Text = "100";
            DataTable dt = Field<UCPromData>(frm, "ucData").DgvData.DtSource;
            DataRow row = dt.NewRow();
            row["row_id"] = 1; row["item_no"] = "I1"; row["item_name"] = "Cola"; row["value"] = 100m; row["je"] = 10m;
            dt.Rows.Add(row);
            DataTable gift = Field<UCPromData>(frm, "ucSendGift").DgvData.DtSource;
            DataRow g = gift.NewRow();
            g["row_id"] = 1; g["gift_type"] = "G1"; g["qty"] = 1m; g["sale_price"] = 10m;
            gift.Rows.Add(g);
            Call(frm, "btnNext_Click", null, EventArgs.Empty);
            return Field<TextBoxEx>(frm, "txtPlanNo").Text;
        }

        [Fact]
        public void AreaPlanAndPaywayChoices_AreSavedWithThePlan()
        {
            string planNo = null, areaPlanNo = null;
            OnUi(() =>
            {
                planNo = SavePlan("issabmyv7", frm =>
                {
                    _pick = "FV0000001";
                    Call(frm, "btnPlan_Click", null, EventArgs.Empty);
                    _pick = "CRD";
                    Call(frm, "btnPayway_Click", null, EventArgs.Empty);
                }, "btnPlan", "btnPayway");
                areaPlanNo = SavePlan("issyytprov3", frm =>
                {
                    _pick = "02";
                    Call(frm, "btnAreaSel_Click", null, EventArgs.Empty);
                    Call(frm, "btnBranchList_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { "00201" }, Field<ListBox>(Application.OpenForms.OfType<FrmPromBranchListShow>().Last(), "lstCode").Items.Cast<string>());
                }, "btnAreaSel");
            });
            DataTable master = _db.GetData("select plan_no, mutex_plan, no_paywaylist, oper_branch from t_pub_plan_master where plan_no in ('" + planNo + "', '" + areaPlanNo + "') order by plan_no");
            Assert.True(master.Rows.Count == 2, planNo + "/" + areaPlanNo + ": " + string.Join(" / ", _boxes));
            DataRow m = master.Select("plan_no = '" + planNo + "'")[0];
            Assert.Equal("FV0000001|", m["mutex_plan"].ToString().Trim());
            Assert.Equal("CRD|", m["no_paywaylist"].ToString().Trim());
            Assert.Equal("00201", master.Select("plan_no = '" + areaPlanNo + "'")[0]["oper_branch"].ToString().Trim());
            Assert.Equal("00201", _db.GetSingle("select branch_no from t_pub_plan_branch where plan_no = '" + areaPlanNo + "'").ToString());
        }
    }
}
