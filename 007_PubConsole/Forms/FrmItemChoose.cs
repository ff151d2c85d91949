using System;
using System.Data;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 商品选择: 列出模糊查询到的商品, 双击或确定选中一个, Item_No 返回货号 (取消为空)
    /// </summary>
    public class FrmItemChoose : FrmBase
    {
        private DataGridView dgvItem;
        private Button btnOk;
        private Button btnCancel;

        public string Item_No { get; private set; }

        public FrmItemChoose(string queryData, string transNo, InterfaceFlag iFlag) : this(queryData, transNo, iFlag, "")
        {
        }

        public FrmItemChoose(string queryData, string transNo, InterfaceFlag iFlag, string branchNo)
        {
            this.Text = "选择商品";
            this.Width = 640;
            this.Height = 420;
            this.Item_No = "";
            dgvItem = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            btnOk = new Button { Text = "确定", Left = 440, Top = 8 };
            btnCancel = new Button { Text = "取消", Left = 530, Top = 8 };
            plBottom.Controls.Add(btnOk);
            plBottom.Controls.Add(btnCancel);
            this.Controls.Add(dgvItem);
            this.Controls.Add(plBottom);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
            btnOk.Click += (s, e) => Choose();
            btnCancel.Click += (s, e) => this.Close();
            dgvItem.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Choose(); };

            SpContext spCon = SpContext.GetMcContext();
            BDItemInfoBll itemBll = new BDItemInfoBll(GPubClass.GetHelper(spCon, iFlag));
            string statusSql = GPubClass.GetParam(spCon, StrFlag.ItemStatus, iFlag);
            dgvItem.DataSource = itemBll.GetItemListByLike(queryData, transNo, branchNo, statusSql);
        }

        private void Choose()
        {
            if (dgvItem.CurrentRow == null)
                return;
            DataRowView row = dgvItem.CurrentRow.DataBoundItem as DataRowView;
            if (row == null)
                return;
            Item_No = SISString.Str2Str(row["item_no"]);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
