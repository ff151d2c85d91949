using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 列表显示窗体: 把 "A|B|" 形式的编码串逐行列出 (门店/互斥方案/付款方式)
    /// </summary>
    public class FrmPromCodeListShow : FrmBase
    {
        protected ListBox lstCode;

        public FrmPromCodeListShow(string codeList, string title)
        {
            this.Text = title;
            this.Size = new Size(320, 400);
            this.StartPosition = FormStartPosition.CenterScreen;
            lstCode = new ListBox { Dock = DockStyle.Fill };
            this.Controls.Add(lstCode);
            foreach (string code in SplitList(codeList))
                lstCode.Items.Add(code);
        }

        public static List<string> SplitList(string codeList)
        {
            List<string> list = new List<string>();
            foreach (string s in (codeList ?? "").Split('|', ','))
            {
                if (s.Trim().Length > 0)
                    list.Add(s.Trim());
            }
            return list;
        }
    }

    /// <summary>
    /// 方案适用门店列表
    /// </summary>
    public class FrmPromBranchListShow : FrmPromCodeListShow
    {
        public FrmPromBranchListShow(string branchList) : base(branchList, "门店列表")
        {
        }
    }

    /// <summary>
    /// 互斥方案/付款方式列表
    /// </summary>
    public class FrmPromPlanListShow : FrmPromCodeListShow
    {
        public FrmPromPlanListShow(string planList, string title) : base(planList, title)
        {
        }
    }

    /// <summary>
    /// 编码选择窗体: 按查询种类列出编码与名称, 多选时 Value 为逗号分隔的编码
    /// </summary>
    public class FrmSearchCode : FrmBase
    {
        private SearchCodeFlag _flag;
        private bool _multi;
        private InterfaceFlag _iFlag;
        private DataGridView dgvCode;
        private TextBox txtFilter;
        private DataTable _dt;

        public string Value = "";
        public string CodeName = "";

        public FrmSearchCode(SearchCodeFlag flag, string title, bool multi, InterfaceFlag iFlag)
        {
            _flag = flag;
            _multi = multi;
            _iFlag = iFlag;
            this.Text = title;
            this.Size = new Size(480, 460);
            this.StartPosition = FormStartPosition.CenterScreen;
            txtFilter = new TextBox { Dock = DockStyle.Top };
            txtFilter.TextChanged += (s, e) => ApplyFilter();
            dgvCode = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = multi, ReadOnly = true };
            dgvCode.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) btnOk_Click(s, e); };
            Panel pnlBtn = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            Button btnOk = new Button { Text = "确定", Location = new Point(280, 5) };
            Button btnCancel = new Button { Text = "取消", Location = new Point(370, 5), DialogResult = DialogResult.Cancel };
            btnOk.Click += new EventHandler(btnOk_Click);
            pnlBtn.Controls.Add(btnOk);
            pnlBtn.Controls.Add(btnCancel);
            this.Controls.Add(dgvCode);
            this.Controls.Add(txtFilter);
            this.Controls.Add(pnlBtn);
            this.CancelButton = btnCancel;
            this.Load += (s, e) => LoadData();
        }

        private void LoadData()
        {
            SpContext spCon = SpContext.GetMcContext();
            GCommonBll bll = new GCommonBll(GPubClass.GetHelper(spCon, _iFlag));
            ListParams lp = new ListParams();
            switch (_flag)
            {
                case SearchCodeFlag.BranchArea:
                    _dt = bll.GetBranchAreaSearchFormData(lp);
                    break;
                case SearchCodeFlag.PosPayWay:
                    _dt = bll.GetPosPayWaySearchFormData(UCSearchCodeHelper.GetListBllParms(_flag, _iFlag, "%"));
                    break;
                case SearchCodeFlag.PromFPlan:
                    _dt = bll.GetPromFPlan(lp);
                    break;
                case SearchCodeFlag.PromBranch:
                    _dt = bll.GetPromBranchList(UCSearchCodeHelper.GetListBllParms(_flag, _iFlag, "%"), spCon.SParam.Oper_GrantBranch);
                    break;
                case SearchCodeFlag.PromVipType2:
                    _dt = bll.GetPromVipType2(lp);
                    break;
                case SearchCodeFlag.PromVipType:
                    _dt = bll.GetPromVipType(lp);
                    break;
                default:
                    _dt = new DataTable();
                    break;
            }
            dgvCode.DataSource = _dt;
        }

        private void ApplyFilter()
        {
            if (_dt == null || _dt.Columns.Count == 0)
                return;
            string f = txtFilter.Text.Replace("'", "''").Replace("[", "").Replace("]", "").Replace("%", "").Replace("*", "");
            List<string> parts = new List<string>();
            foreach (DataColumn col in _dt.Columns)
            {
                if (col.DataType == typeof(string))
                    parts.Add("[" + col.ColumnName + "] like '%" + f + "%'");
            }
            _dt.DefaultView.RowFilter = f.Length == 0 || parts.Count == 0 ? "" : string.Join(" or ", parts.ToArray());
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            List<string> codes = new List<string>();
            List<string> names = new List<string>();
            foreach (DataGridViewRow row in dgvCode.SelectedRows)
            {
                codes.Insert(0, SISString.TryStr(row.Cells[0].Value).Trim());
                if (row.Cells.Count > 1)
                    names.Insert(0, SISString.TryStr(row.Cells[1].Value).Trim());
            }
            Value = string.Join(",", codes.ToArray());
            CodeName = string.Join(",", names.ToArray());
            this.DialogResult = DialogResult.OK;
        }
    }

    /// <summary>
    /// 商品多选窗体: 按编码/名称查商品, 选中行通过 SelectItemsCallback 回传
    /// </summary>
    public class FrmItemSelect : FrmBase
    {
        private TextBox txtFind;
        private DataGridView dgvItem;
        private string _branchNo;

        public event EventHandler<SelectItemEventArgs> SelectItemsCallback;

        public FrmItemSelect(string branchNo)
        {
            _branchNo = branchNo;
            this.Text = "选择商品";
            this.Size = new Size(720, 480);
            this.StartPosition = FormStartPosition.CenterScreen;
            txtFind = new TextBox { Dock = DockStyle.Top };
            txtFind.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) QueryItems(); };
            dgvItem = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = true, ReadOnly = true };
            Panel pnlBtn = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            Button btnOk = new Button { Text = "确定", Location = new Point(520, 5) };
            Button btnClose = new Button { Text = "关闭", Location = new Point(610, 5) };
            btnOk.Click += (s, e) => SendSelected();
            btnClose.Click += (s, e) => this.Close();
            pnlBtn.Controls.Add(btnOk);
            pnlBtn.Controls.Add(btnClose);
            this.Controls.Add(dgvItem);
            this.Controls.Add(txtFind);
            this.Controls.Add(pnlBtn);
        }

        /// <summary>
        /// 按关键字查促销单(PS)的商品: 售价、进价取门店价, 带库存 (回调读这些列)
        /// </summary>
        private void QueryItems()
        {
            SpContext spCon = SpContext.GetMcContext();
            BDItemInfoBll bll = new BDItemInfoBll(spCon.SParam.dbHelper);
            t_bd_item_info_select select = new t_bd_item_info_select { IsSelectWhere = true, StrWhere = txtFind.Text.Trim(), StrSelect = "",
                DataGrantType = "", ItemStatusSQL = spCon.SParam.ItemStatusSQL ?? "" };
            dgvItem.DataSource = bll.GetItemInfoByPS(_branchNo, "", select, spCon.SParam.zbBranchNo.Length, spCon.SParam.ProductId);
        }

        /// <summary>
        /// 把选中行交给调用方 (选中顺序)
        /// </summary>
        public void SendSelected()
        {
            List<DataGridViewRow> rows = new List<DataGridViewRow>();
            foreach (DataGridViewRow row in dgvItem.SelectedRows)
                rows.Insert(0, row);
            if (rows.Count > 0 && SelectItemsCallback != null)
                SelectItemsCallback(this, new SelectItemEventArgs(rows));
        }
    }
}
