using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using PubConsole;
using Xunit;
using static Shared.Reflect;

namespace PubConsoleTests
{
    /// <summary>The promotion sheet's choice dialogs (area, mutually exclusive plans, payment ways) for the product that shows them.</summary>
    public class PromSheetChoiceTests : PromSheetTestBase
    {
        public PromSheetChoiceTests() : base("promchoice")
        {
            _db.ExecuteSql("alter table t_bd_branch_info add branch_clsno varchar(20) null, trade_type char(1) null");
            _db.ExecuteSql("create table t_bd_branch_area(branch_clsno varchar(20) not null primary key, branch_clsname varchar(50) null)");
            _db.ExecuteSql("create table t_bd_payment_info(pay_way varchar(10) not null primary key, pay_name varchar(50) null, pay_flag char(1) null)");
            _db.ExecuteSql("insert into t_bd_branch_info(branch_no, branch_name, branch_clsno, trade_type) values('000', 'HQ', '', '0'), ('00101', 'East 1', '01', '0'), ('00201', 'West 1', '02', '0')");
            _db.ExecuteSql("insert into t_bd_branch_area(branch_clsno, branch_clsname) values('01', 'East'), ('02', 'West')");
            _db.ExecuteSql("insert into t_bd_payment_info(pay_way, pay_name, pay_flag) values('RMB', 'Cash', '0'), ('CRD', 'Card', '0')");
            _db.ExecuteSql("insert into t_bd_item_info(item_no, item_name, sale_price) values('I1', 'Cola', 3)");
            Init("issabmyv7");
            _db.ExecuteSql(@"insert into t_pub_plan_master(plan_no, plan_name, plan_memo, begin_date, end_date, week, vip_type, oper_date, oper_man, approve_flag, rule_no, range_flag, oper_branch, is_time)
                values('FV0000001', 'Other', 'memo', getdate(), dateadd(day, 10, getdate()), '1111111', '无', getdate(), '1001', '1', 'FV', 'A', '000', '0')");
        }

        string _pick;

        protected override void Answer(Form f) => AnswerSearchCode(f, _pick);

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
                    Call(frm, "btnClearList_Click", null, EventArgs.Empty);
                    Assert.Equal("", Field<TextBoxEx>(frm, "txtPlanList").Text);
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
            }, DialogResult.No, 200);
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
