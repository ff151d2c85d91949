using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 特价转换: 本店旧的特价数据 (t_rm_spec_price, 按单据类型分组) 转为通用促销方案 (PromSheetMasterBll.ConvetSpec);
    /// 权限串第一位为 1 才可转换
    /// </summary>
    public class FrmPromConvert : FrmBase
    {
        private string _grantString;
        private PromSheetMasterBll _bll = new PromSheetMasterBll();
        private string _branchNo;
        internal DataGridView dgvData;
        internal Button btnConvert;
        internal Label lbMsg;
        private DataTable _dtSpec;

        public FrmPromConvert(string grantString)
        {
            _grantString = SISString.Str2Str(grantString);
            _branchNo = SpContext.GetMcContext().SParam.BranchNo;
            InitializeComponent();
            LoadData();
        }

        private void InitializeComponent()
        {
            this.Text = "特价转换";
            this.Width = 820;
            this.Height = 520;
            this.StartPosition = FormStartPosition.CenterScreen;
            dgvData = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            btnConvert = new Button { Text = "转换(&C)", Left = 8, Top = 8, Width = 90, Enabled = _grantString.StartsWith("1") };
            btnConvert.Click += btnConvert_Click;
            lbMsg = new Label { Left = 110, Top = 12, Width = 680 };
            plBottom.Controls.Add(btnConvert);
            plBottom.Controls.Add(lbMsg);
            this.Controls.Add(dgvData);
            this.Controls.Add(plBottom);
        }

        private void LoadData()
        {
            _dtSpec = _bll.GetRmSpecPrice(_branchNo);
            dgvData.DataSource = _dtSpec;
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确定把特价数据转换为促销方案？", this.Text, MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            string errMsg;
            int sheetNums = Convert(out errMsg);
            lbMsg.Text = errMsg.Length > 0 ? errMsg : "转换完成, 生成促销方案 " + sheetNums + " 张";
            LoadData();
        }

        /// <summary>
        /// 每种单据类型转一次, 出错即停
        /// </summary>
        internal int Convert(out string errMsg)
        {
            errMsg = "";
            int total = 0;
            foreach (IGrouping<string, DataRow> group in _dtSpec.Rows.Cast<DataRow>().GroupBy(r => SISString.TryStr(r["sheet_flag"]).Trim().ToUpper()))
            {
                int sheetNums;
                _bll.ConvetSpec(group.ToArray(), group.Key, "特价转换" + group.Key, _branchNo, out errMsg, out sheetNums);
                total += sheetNums;
                if (errMsg.Length > 0)
                    break;
            }
            return total;
        }
    }
}
