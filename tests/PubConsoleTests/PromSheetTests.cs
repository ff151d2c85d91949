using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PubConsole;
using Xunit;
using static Shared.Reflect;

namespace PubConsoleTests
{
    /// <summary>The promotion sheet (FrmSheetProm) and list (FrmSheetListProm) under Xvfb on the SQL Server stand-in.</summary>
    public class PromSheetTests : PromSheetTestBase
    {
        public PromSheetTests() : base("promsheet")
        {
            _db.ExecuteSql("insert into t_bd_branch_info(branch_no, branch_name) values('000', 'HQ'), ('001', 'Shop 1')");
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_name, sale_price) values('I1', 'Cola', 3)");
            Init("hbposv10");
        }

        /// <summary>A new plan on the new-style sheet (special price, PS, unless another rule is given), filled in as a user would:
        /// by item, one line for I1 with the cells given as "column=value;..." (no line when itemNo is null).</summary>
        FrmSheetProm NewPlan(string name = "Weekend", string itemNo = "I1", string rule = "PS", string cells = "sale_price=3;spec_price=2.5")
        {
            var frm = new FrmSheetProm(new PromInfo(rule, rule == "PS" ? "特价" : rule), new FuncMode { GrantEdit = true, GrantApprove = true });
            frm.Show();
            Pump();
            Field<TextBoxEx>(frm, "txtPlanName").Text = name;
            Field<TextBoxEx>(frm, "txtPlanMemo").Text = "memo";
            Field<RadioButtonEx>(frm, "rbItem").Checked = true;
            Call(frm, "rbRange_CheckedChanged", Field<RadioButtonEx>(frm, "rbItem"), EventArgs.Empty);
            if (itemNo == null)
                return frm;
            DataTable dt = Field<UCPromData>(frm, "ucData").DgvData.DtSource;
            DataRow row = dt.NewRow();
            row["row_id"] = 1; row["item_no"] = itemNo; row["item_name"] = "Cola";
            foreach (string cell in cells.Split(';'))
                row[cell.Split('=')[0]] = cell.Split('=')[1];
            dt.Rows.Add(row);
            return frm;
        }

        void Save(FrmSheetProm frm) => Call(frm, "btnNext_Click", null, EventArgs.Empty);

        /// <summary>Item codes typed into the grid as a user does (a code, then Enter) on the tables of prom_base.sql: a code is
        /// looked up with its branch's price, a barcode finds its item, and Enter on the last line adds the next one.</summary>
        [Fact]
        public void TypedItemCodes_AreLookedUp()
        {
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_name, sale_price) values('I2', 'Juice', 8)");
            _db.ExecuteSql("insert into t_pc_branch_price(branch_no, item_no, sale_price) values('000', 'I1', 2.8)");
            _db.ExecuteSql("insert into t_bd_item_barcode(item_barcode, item_no) values('690002', 'I2')");
            var seen = new List<string>();
            OnUi(() =>
            {
                UCPromData uc = Field<UCPromData>(NewPlan(itemNo: null), "ucData");
                uc.BtnAdd.PerformClick();
                DataGridViewEx dgv = uc.DgvData;
                foreach (string code in new[] { "I1", "X9", "690002" })
                {
                    dgv.CurrentCell = dgv.Rows[dgv.RowCount - 1].Cells["item_no"];
                    dgv.BeginEdit(true);
                    dgv.EditingControl.Text = code;
                    Call(dgv, "ProcessCmdKey", new Message(), Keys.Enter);
                    Pump();
                }
                foreach (DataRow r in dgv.DtSource.Rows)
                    seen.Add(r["item_no"] + "|" + r["item_name"] + "|" + r["sale_price"]);
            });
            Assert.Equal(new[] { "I1|Cola|2.8000", "I2|Juice|8.0000", "||" }, seen);
            Assert.Equal(new[] { "商品[X9]，不存在或非正常状态，请重新输入！" }, _boxes);
        }

        /// <summary>The pick window (选择) finds items by a word and puts the one chosen on the grid with its branch's price.</summary>
        [Fact]
        public void PickWindow_AddsTheChosenItem()
        {
            _db.ExecuteSql("insert into t_pc_branch_price(branch_no, item_no, sale_price) values('000', 'I1', 2.8)");
            DataTable dt = null;
            OnUi(() =>
            {
                UCPromData uc = Field<UCPromData>(NewPlan(itemNo: null), "ucData");
                Call(uc, "btnChoose_Click", null, EventArgs.Empty);
                dt = uc.DgvData.DtSource;
            });
            Assert.Equal("I1|Cola|2.8000", dt.Rows[0]["item_no"] + "|" + dt.Rows[0]["item_name"] + "|" + dt.Rows[0]["sale_price"]);
        }

        /// <summary>A status filter that names the item table (t_bd_item_info.status ...) still finds a typed item code.</summary>
        [Fact]
        public void TypedItemCode_IsFoundUnderAStatusFilterThatNamesTheTable()
        {
            _db.ExecuteSql("update t_bd_item_info set status = '1'");
            SpContext.GetMcContext().SParam.ItemStatusSQL = "t_bd_item_info.status = '1'";
            string found = null;
            try
            {
                OnUi(() =>
                {
                    UCPromData uc = Field<UCPromData>(NewPlan(itemNo: null), "ucData");
                    uc.BtnAdd.PerformClick();
                    DataGridViewEx dgv = uc.DgvData;
                    dgv.CurrentCell = dgv.Rows[0].Cells["item_no"];
                    dgv.BeginEdit(true);
                    dgv.EditingControl.Text = "I1";
                    Call(dgv, "ProcessCmdKey", new Message(), Keys.Enter);
                    Pump();
                    found = dgv.DtSource.Rows[0]["item_no"] + "|" + dgv.DtSource.Rows[0]["item_name"];
                });
            }
            finally { SpContext.GetMcContext().SParam.ItemStatusSQL = ""; }
            Assert.Equal("I1|Cola", found);
            Assert.Empty(_boxes);
        }

        /// <summary>The related-sales pane (关联) sums the item's day sums at the plan's branches only.</summary>
        [Fact]
        public void RelaPane_SumsTheSalesAtThePlansBranches()
        {
            _db.ExecuteSql("insert into t_da_jxc_daysum(branch_no, item_no, oper_date, so_qty, pos_qty) values('001', 'I1', dateadd(day, -2, getdate()), 0, 14), ('009', 'I1', dateadd(day, -2, getdate()), 0, 50)");
            object qty = null;
            OnUi(() =>
            {
                UCPromData uc = Field<UCPromData>(NewPlan(), "ucData");
                uc.DgvData.CurrentCell = uc.DgvData.Rows[0].Cells["item_no"];
                Call(uc, "btnRela_Click", null, EventArgs.Empty);
                qty = ((DataTable)Field<UCItemRela>(uc, "ucItemRela").dgvRela.DataSource).Rows[0]["decLastWeekQty"];
            });
            Assert.Equal(14m, Convert.ToDecimal(qty));
        }

        /// <summary>Each rule panel saved with its rule and read back from the detail tables, by item: a discount (DD, UCPromZK),
        /// a single-item buy-N (FM, UCPromMM without the mixed box) and a special price with a per-order limit picked in
        /// UCPromSleLimit (PS, card_limit 2).</summary>
        [Theory]
        [InlineData("DD", "rate=0.9", "", "0.9", "R1|0.9")]
        [InlineData("FM", "value=2;je=1", "", "2", "R1|1")]
        [InlineData("PS", "sale_price=3;spec_price=2.5;limit_vip=5", "2", "2.5", "T1|5")]
        public void RulePlans_AreSavedWithTheirDetail(string rule, string cells, string limit, string value, string para)
        {
            string planNo = null;
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan(rule: rule, cells: cells);
                if (limit.Length > 0) Field<UCPromSleLimit>(frm, "ucLimit").CombLimit.SelectedValue = limit;
                Save(frm);
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
            }, DialogResult.No);
            Assert.True(planNo.Length > 0, string.Join(" / ", _boxes));
            DataTable m = _db.GetData("select rule_no, card_limit from t_pub_plan_master where plan_no = '" + planNo + "'");
            Assert.Equal(rule + "|" + limit, m.Rows[0][0] + "|" + (limit.Length > 0 ? m.Rows[0][1] : ""));
            DataTable b = _db.GetData("select range_flag, item_no, value from t_pub_plan_detail_b where plan_no = '" + planNo + "'");
            Assert.Equal("I|I1|" + value, b.Rows[0][0] + "|" + b.Rows[0][1] + "|" + Convert.ToDecimal(b.Rows[0][2]).ToString("0.##"));
            List<string> d = _db.GetData("select rule_para, rule_val from t_pub_plan_detail where plan_no = '" + planNo + "'").Rows
                .Cast<DataRow>().Select(r => r[0].ToString().Trim() + "|" + r[1].ToString().Trim()).ToList();
            Assert.Contains("ITEM1|I1", d);
            Assert.Contains(para, d);
        }

        /// <summary>The sheet's details read through the base type (BaseSheetBll.GetDataBySheetNo) are the plan's detail lines.</summary>
        [Fact]
        public void SheetDetails_AreThePlansDetailLines()
        {
            _db.ExecuteSql("insert into t_pub_plan_detail(plan_no, row_id, rule_para, rule_val) values('P1', 1, 'ITEM1', 'I1')");
            DataTable d = new PromSheetMasterBll().GetDataBySheetNo("P1");
            Assert.Equal("ITEM1|I1", d.Rows[0]["rule_para"] + "|" + d.Rows[0]["rule_val"]);
        }

        /// <summary>A merged special price (MA) by brand keeps the price box (价格) under P.</summary>
        [Fact]
        public void MergedPricePlan_KeepsItsPrice()
        {
            string planNo = null;
            OnUi(() =>
            {
                var frm = new FrmSheetProm(new PromInfo("MA", "合并特价"), new FuncMode { GrantEdit = true, GrantApprove = true });
                frm.Show();
                Pump();
                Field<TextBoxEx>(frm, "txtPlanName").Text = "Merged";
                Field<TextBoxEx>(frm, "txtPlanMemo").Text = "memo";
                RadioButtonEx rb = Field<RadioButtonEx>(frm, "rbPP");
                rb.Checked = true;
                Call(frm, "rbRange_CheckedChanged", rb, EventArgs.Empty);
                UCPromSleMix mix = Field<UCPromSleMix>(frm, "ucMix");
                mix.TxtJe.Text = "2";
                mix.TxtValue.Text = "3";
                mix.TxtPrice.Text = "9.9";
                DataTable dt = Field<UCPromData>(frm, "ucData").DgvData.DtSource;
                DataRow row = dt.NewRow();
                row["brand_no"] = "B1"; row["value"] = 3m; row["je"] = 2m;
                dt.Rows.Add(row);
                Save(frm);
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
            }, DialogResult.No);
            Assert.True(planNo.Length > 0, string.Join(" / ", _boxes));
            Assert.Equal(9.9m, Convert.ToDecimal(_db.GetSingle("select rule_val from t_pub_plan_detail where plan_no = '" + planNo + "' and rule_para = 'P'")));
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

        /// <summary>The toolbar deletes a saved plan and ends an approved one (approve_flag 2, the AI promotion service told), each once confirmed.</summary>
        [Fact]
        public void Toolbar_DeletesASavedPlanAndEndsAnApprovedOne()
        {
            string ended = null, dir = Path.Combine(_appDir, "http");
            using (var ai = HttpStandIn.StandInServer.Start(18093, dir))   // the port App.config points AiPromoteUrl at
            {
                InvoiceTests.AppSetting("AiPromoteUrl", ai.BaseUrl.TrimEnd('/'));   // read from here once another test has set a setting
                OnUi(() =>
                {
                    FrmSheetProm frm = NewPlan();
                    Save(frm);
                    Field<ToolStripEx>(frm, "_tlMain").Items["tliDelete"].PerformClick();
                    frm = NewPlan("Second");
                    Save(frm);
                    ended = Field<TextBoxEx>(frm, "txtPlanNo").Text;
                    Call(frm, "btnPre_Click", null, EventArgs.Empty);
                    Field<ToolStripEx>(frm, "_tlMain").Items["tliEnd"].PerformClick();
                });
            }
            Assert.Equal(0, Convert.ToInt32(_db.GetSingle("select count(*) from t_pub_plan_master where plan_name = 'Weekend'")));
            Assert.Equal("2", _db.GetSingle("select approve_flag from t_pub_plan_master where plan_no = '" + ended + "'").ToString());
            Assert.Contains("促销方案终止成功！", _boxes);
            Assert.Equal(new[] { ended }, File.ReadAllLines(Path.Combine(dir, "aipromote", "stopped.txt")));
        }

        /// <summary>Copy turns a saved plan into a new one that saves under its own number with the same lines; New empties the sheet.</summary>
        [Fact]
        public void Toolbar_CopySavesAnotherPlanAndNewEmptiesTheSheet()
        {
            var seen = new List<string>();
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan();
                Save(frm);
                ToolStripItemCollection tools = Field<ToolStripEx>(frm, "_tlMain").Items;
                tools["tliCopy"].PerformClick();
                seen.Add(Field<TextBoxEx>(frm, "txtPlanNo").Text + "|" + frm.Text);
                Save(frm);
                tools["tliNew"].PerformClick();
                seen.Add(Field<TextBoxEx>(frm, "txtPlanNo").Text + "|" + Field<TextBoxEx>(frm, "txtPlanName").Text + "|" + tools["tliSave"].Enabled);
            }, DialogResult.No);
            Assert.Equal(new[] { "|特价[复制]", "||True" }, seen);
            DataTable plans = _db.GetData("select m.plan_no, b.item_no from t_pub_plan_master m join t_pub_plan_detail_b b on b.plan_no = m.plan_no where m.plan_name = 'Weekend'");
            Assert.Equal(2, plans.Rows.Count);
            Assert.NotEqual(plans.Rows[0]["plan_no"], plans.Rows[1]["plan_no"]);
            Assert.Equal("I1", plans.Rows[1]["item_no"].ToString());
        }

        /// <summary>Print exports the plan's item codes, one a line, to the file picked. The code takes only a path with a drive
        /// colon, so the folder picked here has a colon in its name.</summary>
        [Fact]
        public void Print_ExportsTheItemCodes()
        {
            _exportTo = Path.Combine(_appDir, "d:", "plan.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(_exportTo));
            OnUi(() => Field<ToolStripEx>(NewPlan(), "_tlMain").Items["tliPrint"].PerformClick());
            Assert.Equal(new[] { "I1\t" }, File.ReadAllLines(_exportTo));
            Assert.Contains("导出货号成功！", _boxes);
        }

        string _exportTo, _branches = "001";

        protected override void Answer(Form f)
        {
            if (f is FrmItemSelect && f.Visible)
            {
                Field<TextBox>(f, "txtFind").Text = "Col";
                Call(f, "QueryItems");
                ((FrmItemSelect)f).SendSelected();
                f.Close();
            }
            else if (!AnswerSearchCode(f, _branches))
                AnswerFileDialog(f, _exportTo);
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
                    Field<ToolStripEx>(list, "tlMain").Items[tool].PerformClick();
                    Pump();
                    FrmSheetProm sheet = Application.OpenForms.OfType<FrmSheetProm>().Last();
                    ToolStripEx tl = Field<ToolStripEx>(sheet, "_tlMain");
                    opened.Add(tool + ":" + Field<TextBoxEx>(sheet, "txtPlanNo").Text + ":" + (tl == null ? "old" : tl.Items["tliSave"].Enabled ? "save" : "nosave"));
                });
            Assert.Equal(new[] { "tliNew::old", "tliEdit:PS0000001:save", "tliCopy::save", "tliView:PS0000001:nosave" }, opened);
        }

        /// <summary>A plan saved for the two branches picked (多门店) shows the names of both in the list's 门店 column (fn_getplanbranch).</summary>
        [Fact]
        public void List_NamesEachBranchOfAPlanForTwo()
        {
            string planNo = null, branches = null;
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan();
                _branches = "000,001";
                Field<Button>(Field<UCSearchCode>(frm, "ucBranch"), "btnSearch").PerformClick();
                Save(frm);
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
                var list = new FrmSheetListProm("11");
                list.Show();
                Pump();
                branches = Field<DataGridViewEx>(list, "dgvList").DtSource.Select("sheet_no = '" + planNo + "'")[0]["branch_no_str"].ToString();
            }, DialogResult.No);
            Assert.Equal("多门店", _db.GetSingle("select oper_branch from t_pub_plan_master where plan_no = '" + planNo + "'").ToString());
            Assert.Equal(new[] { "", "HQ", "Shop 1" }, branches.Split('|').OrderBy(b => b));
        }

        /// <summary>The list's New opens the old-style wizard: the first page takes the name, weekdays, a time window and one branch
        /// picked, the mode page special price by item, then Next/Previous step through to the detail page and Save. Exit closes
        /// the sheet and refreshes the list, which then shows the plan.</summary>
        [Fact]
        public void ListNew_WizardStepsThroughThePagesAndSaves()
        {
            string planNo = null;
            var seen = new List<string>();
            OnUi(() =>
            {
                var list = new FrmSheetListProm("11");
                list.Show();
                Pump();
                Field<ToolStripEx>(list, "tlMain").Items["tliNew"].PerformClick();
                Pump();
                FrmSheetProm frm = Application.OpenForms.OfType<FrmSheetProm>().Last();
                TabControl tabs = Field<TabControl>(frm, "tcnMain");
                ButtonEx next = Field<ButtonEx>(frm, "btnNext"), pre = Field<ButtonEx>(frm, "btnPre");
                Assert.Equal(255, next.ForeColor.A);   // the designer's Transparent caption colour draws no caption
                Action page = () => seen.Add(tabs.SelectedTab.Text + "|" + next.Text + "|" + pre.Enabled);
                Field<TextBoxEx>(frm, "txtPlanName").Text = "周末特价";
                Field<TextBoxEx>(frm, "txtPlanMemo").Text = "memo";
                Field<CheckBoxEx>(frm, "chkW7").Checked = false;
                Field<CheckBoxEx>(frm, "chkIsTime").Checked = true;
                Field<DateTimePicker>(frm, "tBegin").Value = DateTime.Today.AddHours(9);
                Field<DateTimePicker>(frm, "tEnd").Value = DateTime.Today.AddHours(18);
                Field<Button>(Field<UCSearchCode>(frm, "ucBranch"), "btnSearch").PerformClick();
                next.PerformClick();
                page();
                Field<RadioButtonEx>(frm, "rbTJ").Checked = true;
                Field<RadioButtonEx>(frm, "rbItem").Checked = true;
                next.PerformClick();
                page();
                pre.PerformClick();
                page();
                next.PerformClick();
                DataTable dt = Field<UCPromData>(frm, "ucData").DgvData.DtSource;
                DataRow row = dt.NewRow();
                row["row_id"] = 1; row["item_no"] = "I1"; row["item_name"] = "Cola"; row["sale_price"] = 3m; row["spec_price"] = 2.5m;
                dt.Rows.Add(row);
                next.PerformClick();
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
                Field<ButtonEx>(frm, "btnCancel").PerformClick();
                Pump();
                seen.Add(frm.IsDisposed + "|" + Field<DataGridViewEx>(list, "dgvList").DtSource.Select("sheet_no = '" + planNo + "'").Length);
            });
            Assert.Equal(new[] { "促销模式|下一步(&N)|True", "促销明细|保存(&S)|True", "促销模式|下一步(&N)|True", "True|1" }, seen);
            Assert.Contains("促销方案保存成功！", _boxes);
            DataTable m = _db.GetData("select plan_name, rule_no, range_flag, week, is_time, time_begin, time_end, oper_branch from t_pub_plan_master where plan_no = '" + planNo + "'");
            Assert.Equal("周末特价|PS|I|1111110|1|09:00:00|18:00:00|001", string.Join("|", m.Rows[0].ItemArray.Select(v => v.ToString().Trim())));
            Assert.Equal("I1", _db.GetSingle("select item_no from t_pub_plan_detail_b where plan_no = '" + planNo + "'").ToString());
            Assert.Equal("001", _db.GetSingle("select branch_no from t_pub_plan_branch where plan_no = '" + planNo + "'").ToString());
        }

        /// <summary>Ticking "no points at the till" on a saved plan marks it edited (approve off, save on); closing it (title bar X)
        /// then asks to save first, and Yes saves the flag.</summary>
        [Fact]
        public void NotAccFlag_MarksTheSheetEditedAndCloseSavesIt()
        {
            string planNo = null;
            bool approve = true;
            OnUi(() =>
            {
                FrmSheetProm frm = NewPlan();
                Save(frm);
                planNo = Field<TextBoxEx>(frm, "txtPlanNo").Text;
                Field<CheckBoxEx>(frm, "chkNotAccFlag").Checked = true;
                approve = Field<ToolStripEx>(frm, "_tlMain").Items["tliApprove"].Enabled;
                Field<ButtonEx>(frm, "btnTClose").PerformClick();
            });
            Assert.False(approve);
            Assert.Contains("促销方案有修改，是否先保存？", _boxes);
            Assert.Equal("1", _db.GetSingle("select notacc_flag from t_pub_plan_master where plan_no = '" + planNo + "'").ToString());
        }
    }
}
