using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 报表查询窗体 (促销统计, 礼券查询, 开票查询, 推荐商品查询): 按 RptName 选 RptQueryBll 的查询,
    /// 条件(日期, 门店, 方案, 商品)录入后查询, 结果全部显示在表格中
    /// </summary>
    public class FrmRpts : FrmBase
    {
        private RptQueryClass _rptQuery;
        private InterfaceFlag _iFlag;
        private RptQueryBll _bll;
        private Func<SheetQueryParamsEntity, PagingDataModel, DataTable> _query;

        private DateTimePicker dtStart;
        private DateTimePicker dtEnd;
        private TextBox txtBranch;
        private TextBox txtPlan;
        private TextBox txtItem;
        private Button btnQuery;
        private Label lbCount;
        internal DataGridView dgvData;

        public FrmRpts(RptQueryClass rptQuery, InterfaceFlag iFlag)
        {
            _rptQuery = rptQuery;
            _iFlag = iFlag;
            _bll = new RptQueryBll(GPubClass.GetHelper(SpContext.GetMcContext(), iFlag));
            _query = GetQuery(rptQuery.RptName, iFlag);
            InitializeComponent();
            this.Text = string.IsNullOrEmpty(rptQuery.RptChName) ? DefaultTitle(iFlag) : rptQuery.RptChName;
        }

        /// <summary>
        /// 报表名 (可带或不带 Get 前缀) 对应的查询; 名称不认识时取该接口的默认报表
        /// </summary>
        private Func<SheetQueryParamsEntity, PagingDataModel, DataTable> GetQuery(string rptName, InterfaceFlag iFlag)
        {
            Dictionary<string, Func<SheetQueryParamsEntity, PagingDataModel, DataTable>> dic = new Dictionary<string, Func<SheetQueryParamsEntity, PagingDataModel, DataTable>>(StringComparer.OrdinalIgnoreCase)
            {
                { "RtmPromoteHistoryQuery", _bll.GetRtmPromoteHistoryQuery },
                { "RtmPromExpire", _bll.GetRtmPromExpire },
                { "RtmPromOperLog", _bll.GetRtmPromOperLog },
                { "RtmPromStopLog", _bll.GetRtmPromStopLog },
                { "RtmPromSaleFlowQuery", _bll.GetRtmPromSaleFlowQuery },
                { "RtmPromItemSum", _bll.GetRtmPromItemSum },
                { "RtmPromPlanItemSum", _bll.GetRtmPromPlanItemSum },
                { "RtmPromClsSum", _bll.GetRtmPromClsSum },
                { "RtmPromPPSum", _bll.GetRtmPromPPSum },
                { "RtmPromSum", _bll.GetRtmPromSum },
                { "RtmPromSpecSum", _bll.GetRtmPromSpecSum },
                { "RtmPromSendGift", _bll.GetRtmPromSendGift },
                { "RtmPromDMSum", _bll.GetRtmPromDMSum },
                { "RtmGiftCertList", _bll.GetRtmGiftCertList },
                { "RtmInvoiceQuery", _bll.GetRtmInvoiceQuery },
                { "RtmRecoItemQuery", _bll.GetRtmRecoItemQuery }
            };
            string name = SISString.Str2Str(rptName);
            if (name.StartsWith("Get", StringComparison.OrdinalIgnoreCase))
                name = name.Substring(3);
            Func<SheetQueryParamsEntity, PagingDataModel, DataTable> query;
            if (dic.TryGetValue(name, out query))
                return query;
            switch (iFlag)
            {
                case InterfaceFlag.GIft: return _bll.GetRtmGiftCertList;
                case InterfaceFlag.Invoice: return _bll.GetRtmInvoiceQuery;
                case InterfaceFlag.Reco: return _bll.GetRtmRecoItemQuery;
                default: return _bll.GetRtmPromSum;
            }
        }

        private string DefaultTitle(InterfaceFlag iFlag)
        {
            switch (iFlag)
            {
                case InterfaceFlag.GIft: return "礼券查询";
                case InterfaceFlag.Invoice: return "开票查询";
                case InterfaceFlag.Reco: return "推荐商品查询";
                default: return "促销统计";
            }
        }

        private void InitializeComponent()
        {
            this.Width = 900;
            this.Height = 560;
            this.StartPosition = FormStartPosition.CenterScreen;
            Panel plTop = new Panel { Dock = DockStyle.Top, Height = 40 };
            dtStart = new DateTimePicker { Left = 8, Top = 8, Width = 110, Format = DateTimePickerFormat.Short, Value = DateTime.Today.AddDays(1 - DateTime.Today.Day) };
            dtEnd = new DateTimePicker { Left = 124, Top = 8, Width = 110, Format = DateTimePickerFormat.Short, Value = DateTime.Today };
            Label lbBranch = new Label { Text = "门店", Left = 244, Top = 12, Width = 34 };
            txtBranch = new TextBox { Left = 280, Top = 8, Width = 80 };
            Label lbPlan = new Label { Text = "方案", Left = 368, Top = 12, Width = 34 };
            txtPlan = new TextBox { Left = 404, Top = 8, Width = 100 };
            Label lbItem = new Label { Text = "商品", Left = 512, Top = 12, Width = 34 };
            txtItem = new TextBox { Left = 548, Top = 8, Width = 100 };
            btnQuery = new Button { Text = "查询(&Q)", Left = 660, Top = 7, Width = 80 };
            btnQuery.Click += btnQuery_Click;
            lbCount = new Label { Left = 750, Top = 12, Width = 130 };
            plTop.Controls.AddRange(new Control[] { dtStart, dtEnd, lbBranch, txtBranch, lbPlan, txtPlan, lbItem, txtItem, btnQuery, lbCount });
            dgvData = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, BorderStyle = SIGListVar.DgvBorderStyle, BackgroundColor = SIGListVar.DgvBackColor };
            this.Controls.Add(dgvData);
            this.Controls.Add(plTop);
            this.AcceptButton = btnQuery;
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
            try
            {
                QueryData();
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                MessageBox.Show(ex.Message, this.Text);
            }
        }

        /// <summary>
        /// 按界面条件查询全部数据
        /// </summary>
        internal DataTable QueryData()
        {
            SheetQueryParamsEntity model = new SheetQueryParamsEntity();
            model.BeginDate = dtStart.Value.ToString("yyyy-MM-dd");
            model.EndDate = dtEnd.Value.ToString("yyyy-MM-dd");
            model.BranchNo = txtBranch.Text.Trim();
            model.PlanNo = txtPlan.Text.Trim();
            model.ItemNo = txtItem.Text.Trim();
            PagingDataModel dataModel = new PagingDataModel { GeAllData = true, PageIndex = 1, DicSum = new Dictionary<string, decimal>() };
            DataTable dt = _query(model, dataModel);
            dgvData.DataSource = dt;
            lbCount.Text = "共 " + dataModel.RowCount + " 条";
            return dt;
        }
    }
}
