using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 单据列表窗体的公共部分: 工具条 tlMain + 查询条件 + 列表
    /// </summary>
    public class FrmSheetList : FrmBase
    {
        protected ToolStripEx tlMain;
        protected Panel pnlCond;
        protected DataGridViewEx dgvList;

        public FrmSheetList()
        {
            tlMain = new ToolStripEx { GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top };
            pnlCond = new Panel { Dock = DockStyle.Top, Height = 32 };
            dgvList = new DataGridViewEx { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
            this.Controls.Add(dgvList);
            this.Controls.Add(pnlCond);
            this.Controls.Add(tlMain);
            this.Size = new Size(960, 600);
            this.StartPosition = FormStartPosition.CenterScreen;
        }

        protected ToolStripButton AddTool(string name, string text, EventHandler handler)
        {
            ToolStripButton tli = new ToolStripButton(text) { Name = name };
            tli.Click += handler;
            tlMain.Items.Add(tli);
            return tli;
        }
    }

    /// <summary>
    /// 促销方案列表: 按日期/单号查方案, 新增/修改/复制/查看打开促销方案窗体
    /// </summary>
    public class FrmSheetListProm : FrmSheetList
    {
        private string _grantString;
        private PromSheetMasterBll _bll = new PromSheetMasterBll();
        private UCDateTime ucdtStart;
        private UCDateTime ucdtEnd;
        private TextBox txtSheetNo;

        public FrmSheetListProm(string grantString)
        {
            _grantString = grantString ?? "";
            this.Text = "促销列表";
            FuncMode fm = GetFuncMode();
            AddTool("tliQuery", "查询", (s, e) => QueryData());
            AddTool("tliNew", "新增", tliNew_Click).Enabled = fm.GrantEdit;
            AddTool("tliEdit", "修改", (s, e) => OpenPlan("M")).Enabled = fm.GrantEdit;
            AddTool("tliCopy", "复制", (s, e) => OpenPlan("C")).Enabled = fm.GrantEdit;
            AddTool("tliView", "查看", (s, e) => OpenPlan("Q"));
            AddTool("tliClose", "关闭", (s, e) => this.Close());
            ucdtStart = new UCDateTime { Title = "制单日期:", Location = new Point(5, 4) };
            ucdtEnd = new UCDateTime { Title = "至", Location = new Point(220, 4), EndDate = true };
            Label lbNo = new Label { Text = "方案号:", AutoSize = true, Location = new Point(420, 8) };
            txtSheetNo = new TextBox { Location = new Point(470, 4), Width = 150 };
            pnlCond.Controls.Add(ucdtStart);
            pnlCond.Controls.Add(ucdtEnd);
            pnlCond.Controls.Add(lbNo);
            pnlCond.Controls.Add(txtSheetNo);
            dgvList.ListColumn = new List<object>
            {
                new DataColumnParm("sheet_no", "方案号", 130),
                new DataColumnParm("plan_name", "方案名称", 180),
                new DataColumnParm("begin_date", "开始日期", 130),
                new DataColumnParm("end_date", "结束日期", 130),
                new DataColumnParm("approve_flag", "审核标志", 60),
                new DataColumnParm("oper_man", "制单人", 70),
                new DataColumnParm("oper_date", "制单日期", 130),
                new DataColumnParm("branch_no_str", "门店", 120)
            };
            dgvList.SetDataGridViewColumns(InterfaceFlag.Prom);
            dgvList.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) OpenPlan(fm.GrantEdit ? "M" : "Q"); };
            this.Load += (s, e) =>
            {
                ucdtStart.DateValue = DateTime.Today.AddDays(-30);
                ucdtEnd.DateValue = DateTime.Today;
                QueryData();
            };
        }

        /// <summary>
        /// 授权串: 第1位编辑, 第2位审核 ("1" 有权; 空串为都有)
        /// </summary>
        internal FuncMode GetFuncMode()
        {
            FuncMode funcMode = new FuncMode();
            funcMode.GrantEdit = _grantString.Length == 0 || _grantString.Substring(0, 1) == "1";
            funcMode.GrantApprove = _grantString.Length < 2 || _grantString.Substring(1, 1) == "1";
            return funcMode;
        }

        public void QueryData()
        {
            SpContext spCon = SpContext.GetMcContext();
            SheetQueryParamsEntity entity = new SheetQueryParamsEntity();
            entity.BeginDate = ucdtStart.DateValue.ToString("yyyy-MM-dd HH:mm:ss");
            entity.EndDate = ucdtEnd.DateValue.ToString("yyyy-MM-dd HH:mm:ss");
            entity.IsCompareOperDate = "1";
            entity.SheetNo = txtSheetNo.Text.Trim();
            entity.DataGrantBranch = spCon.SParam.BranchNo;
            entity.Oper_GrantBranch = spCon.SParam.Oper_GrantBranch;
            entity.DataGrantType = spCon.SParam.DataGrantType;
            entity.ItemBrandDataGrant = spCon.SParam.ItemBrandDataGrant;
            entity.ItemClsDataGrant = spCon.SParam.ItemClsDataGrant;
            dgvList.DtSource = _bll.GetDataForSheetProm(entity);
            dgvList.DataBind();
        }

        public string CurrentPlanNo
        {
            get
            {
                if (dgvList.CurrentRow == null)
                    return "";
                return SISString.TryStr(dgvList.CurrentRow.Cells["sheet_no"].Value).Trim();
            }
        }

        private void tliNew_Click(object sender, EventArgs e)
        {
            FrmSheetProm frm = new FrmSheetProm();
            frm.OnQueryData += QueryData;
            frm.Show();
        }

        private void OpenPlan(string operType)
        {
            string planNo = CurrentPlanNo;
            if (planNo.Length == 0)
            {
                MsgBox.Show("请选择促销方案！");
                return;
            }
            FrmSheetProm frm = operType == "M" ? new FrmSheetProm(planNo, GetFuncMode()) : new FrmSheetProm(planNo, operType, GetFuncMode());
            frm.OnQueryData += QueryData;
            frm.Show();
        }
    }
}
