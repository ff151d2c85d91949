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
    /// <summary>The promotion sheet (FrmSheetProm) and list (FrmSheetListProm) under Xvfb on the SQL Server stand-in.</summary>
    public class PromSheetTests : IDisposable
    {
        readonly SqlStandIn _sql = new SqlStandIn();
        readonly DBHelper _db = new DBHelper();
        readonly PromManager _prom = new PromManager();
        readonly string _appDir = Path.Combine(Path.GetTempPath(), "promsheet" + Guid.NewGuid().ToString("N"));
        readonly List<string> _boxes = new List<string>();

        public PromSheetTests()
        {
            Directory.CreateDirectory(_appDir);
            _db.ConnectString = _sql.ConnectionString("promdb");
            foreach (string file in new[] { "schema.sql", "prom_base.sql" })
                foreach (string batch in Regex.Split(File.ReadAllText(Path.Combine(SqlStandIn.RepoRoot(), "007_PubConsole", "sql", file)), @"^\s*GO\s*$", RegexOptions.Multiline))
                    if (batch.Trim().Length > 0)
                        _db.ExecuteSql(batch);
            _db.ExecuteSql("insert into t_bd_branch_info(branch_no, branch_name) values('000', 'HQ'), ('001', 'Shop 1')");
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_name, sale_price) values('I1', 'Cola', 3)");
            var init = new JObject
            {
                ["ServerName"] = "127.0.0.1," + _sql.Port, ["Database"] = "promdb", ["LogId"] = "sa", ["LogPass"] = "",
                ["ProductId"] = "hbposv10", ["ProductName"] = "pos", ["OperId"] = "1001", ["zbBranchNo"] = "000", ["BranchNo"] = "000",
                ["StockNo"] = "000", ["AppDir"] = _appDir, ["IsConnectServer"] = "1"
            };
            JObject ret = JObject.Parse(_prom.CallProm("Init", Uri.EscapeDataString(init.ToString())));
            Assert.True("1" == ret["ErrorCode"].ToString(), ret.ToString());
        }

        public void Dispose()
        {
            _sql.Dispose();
        }

        /// <summary>Runs the body on an STA thread; message boxes are closed (answering "answer") and their texts kept in _boxes.</summary>
        void OnUi(Action body, DialogResult answer = DialogResult.Yes)
        {
            Exception error = null;
            var t = new Thread(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            _boxes.Add(fi == null ? f.Text : (string)fi.GetValue(f));
                            f.DialogResult = answer;
                        }
                };
                timer.Start();
                Application.ThreadException += (s, e) => { if (error == null) error = e.Exception; };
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

        static void Pump(int ms = 300)
        {
            DateTime until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(20); }
        }

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        static void Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(o, args);

        /// <summary>A new special-price (PS) plan on the new-style sheet, filled in as a user would.</summary>
        FrmSheetProm NewPlan(string name = "Weekend", string itemNo = "I1")
        {
            var frm = new FrmSheetProm(new PromInfo("PS", "特价"), new FuncMode { GrantEdit = true, GrantApprove = true });
            frm.Show();
            Pump();
            Field<TextBoxEx>(frm, "txtPlanName").Text = name;
            Field<TextBoxEx>(frm, "txtPlanMemo").Text = "memo";
            Field<RadioButtonEx>(frm, "rbItem").Checked = true;
            Call(frm, "rbRange_CheckedChanged", Field<RadioButtonEx>(frm, "rbItem"), EventArgs.Empty);
            DataTable dt = Field<UCPromData>(frm, "ucData").DgvData.DtSource;
            DataRow row = dt.NewRow();
            row["row_id"] = 1; row["item_no"] = itemNo; row["item_name"] = "Cola"; row["sale_price"] = 3m; row["spec_price"] = 2.5m;
            dt.Rows.Add(row);
            return frm;
        }

        void Save(FrmSheetProm frm) => Call(frm, "btnNext_Click", null, EventArgs.Empty);

        [Fact]
        public void NewPlan_IsSavedAndReadsBack()
        {
            string planNo = null;
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan();
                Snap(frm, "promsheet-new");
                Save(frm);
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
            }, DialogResult.No);
            Assert.True(planNo.Length > 0, string.Join(" / ", _boxes));
            DataTable master = _db.GetData("select plan_name, rule_no, approve_flag from t_pub_plan_master where plan_no = '" + planNo + "'");
            Assert.True(master.Rows.Count == 1, planNo + ": " + string.Join(" / ", _boxes));
            Assert.Equal("Weekend", master.Rows[0]["plan_name"].ToString());
            Assert.Equal("PS", master.Rows[0]["rule_no"].ToString());
            DataTable b = _db.GetData("select range_flag, item_no from t_pub_plan_detail_b where plan_no = '" + planNo + "'");
            Assert.Equal("I|I1", b.Rows[0][0] + "|" + b.Rows[0][1]);
            Assert.Equal(2, Convert.ToInt32(_db.GetSingle("select count(*) from t_pub_plan_branch where plan_no = '" + planNo + "'")));
        }

        [Fact]
        public void SavedPlan_IsApproved()
        {
            string planNo = null;
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan();
                Save(frm);
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
                Call(frm, "btnPre_Click", null, EventArgs.Empty);
                Assert.False(Field<ToolStripEx>(frm, "_tlMain").Items["tliSave"].Enabled);
            });
            Assert.Contains("审核成功", string.Join(" / ", _boxes));
            Assert.Equal("1", _db.GetSingle("select approve_flag from t_pub_plan_master where plan_no = '" + planNo + "'").ToString());
        }

        [Fact]
        public void CheckSave_RefusesANamelessPlanAndRepeatedItems()
        {
            OnUi(() =>
            {
                Save(NewPlan(""));
            });
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan();
                Field<UCPromData>(frm, "ucData").DgvData.DtSource.Rows.Add(2, null, "I1");
                Save(frm);
            });
            Assert.Equal(2, _boxes.Count);
            Assert.Contains("方案名称不能为空", _boxes[0]);
            Assert.Contains("重复", _boxes[1]);
            Assert.Equal(0, Convert.ToInt32(_db.GetSingle("select count(*) from t_pub_plan_master")));
        }

        /// <summary>A plan as the sheet stores it: master, branches and one detail row (rule PS, by item).</summary>
        void InsertPlan(string planNo, string approveFlag = "0")
        {
            _db.ExecuteSql(@"insert into t_pub_plan_master(plan_no, plan_name, plan_memo, begin_date, end_date, week, vip_type, oper_date, oper_man, approve_flag, rule_no, range_flag, oper_branch, is_time)
                values(@no, 'Stored', 'memo', @b, @e, '1111111', '无', getdate(), '1001', @f, 'PS', 'I', '000', '0')",
                new System.Data.SqlClient.SqlParameter("@no", planNo), new System.Data.SqlClient.SqlParameter("@b", DateTime.Today),
                new System.Data.SqlClient.SqlParameter("@e", DateTime.Today.AddDays(10)), new System.Data.SqlClient.SqlParameter("@f", approveFlag));
            _db.ExecuteSql("insert into t_pub_plan_branch(plan_no, branch_no) values(@no, '000')", new System.Data.SqlClient.SqlParameter("@no", planNo));
        }

        [Fact]
        public void List_OpensTheSheetForNewEditCopyAndView()
        {
            InsertPlan("PS0000001");
            var opened = new List<string>();
            foreach (string tool in new[] { "tliNew", "tliEdit", "tliCopy", "tliView" })
                OnUi(() =>
                {
                    var list = new FrmSheetListProm("11");
                    list.Show();
                    Pump();
                    if (tool == "tliEdit") Snap(list, "promlist");
                    Field<ToolStripEx>(list, "tlMain").Items[tool].PerformClick();
                    Pump();
                    FrmSheetProm sheet = Application.OpenForms.OfType<FrmSheetProm>().Last();
                    ToolStripEx tl = Field<ToolStripEx>(sheet, "_tlMain");
                    opened.Add(tool + ":" + Field<TextBoxEx>(sheet, "txtPlanNo").Text + ":" + (tl == null ? "old" : tl.Items["tliSave"].Enabled ? "save" : "nosave"));
                    if (tool == "tliEdit") Snap(sheet, "promsheet-edit");
                });
            Assert.Equal(new[] { "tliNew::old", "tliEdit:PS0000001:save", "tliCopy::save", "tliView:PS0000001:nosave" }, opened);
        }

        /// <summary>Screenshot of the form (under Xvfb) to /tmp, for looking at by hand.</summary>
        static void Snap(Form f, string name)
        {
            using (var bmp = new System.Drawing.Bitmap(Math.Max(1, f.Width), Math.Max(1, f.Height)))
            {
                using (var g = System.Drawing.Graphics.FromImage(bmp))
                    g.CopyFromScreen(f.Location, System.Drawing.Point.Empty, f.Size);
                bmp.Save(Path.Combine(Path.GetTempPath(), name + ".png"), System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }
}
