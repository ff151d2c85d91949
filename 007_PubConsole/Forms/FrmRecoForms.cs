using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace PubConsole.Reco
{
    /// <summary>
    /// 推荐商品的商品表维护窗体的共同部分: 上方录入商品编码与说明, 下方表格列出已有商品.
    /// GrantString 首位为 "1" 时可增加/删除.
    /// </summary>
    public abstract class FrmRecoItemBase : FrmBase
    {
        protected readonly string _grant;
        protected RecoBll _bll;
        protected TextBox txtItem;
        protected TextBox txtMemo;
        protected Button btnAdd;
        protected Button btnDel;
        internal DataGridView dgvData;

        protected FrmRecoItemBase(string grantString, string title)
        {
            _grant = SISString.Str2Str(grantString);
            _bll = new RecoBll(SpContext.GetMcContext().SRecoParam.dbHelper);
            this.Text = title;
            this.Width = 760;
            this.Height = 520;
            this.StartPosition = FormStartPosition.CenterScreen;
            Panel plTop = new Panel { Dock = DockStyle.Top, Height = 40 };
            txtItem = new TextBox { Left = 64, Top = 8, Width = 120 };
            txtMemo = new TextBox { Left = 240, Top = 8, Width = 180 };
            btnAdd = new Button { Text = "增加(&A)", Left = 432, Top = 5, Width = 80, Height = 30, Enabled = _grant.StartsWith("1") };
            btnDel = new Button { Text = "删除(&D)", Left = 520, Top = 5, Width = 80, Height = 30, Enabled = _grant.StartsWith("1") };
            btnAdd.Click += delegate { Run(() => AddItem(txtItem.Text.Trim(), txtMemo.Text.Trim())); };
            btnDel.Click += delegate { Run(DeleteCurrent); };
            plTop.Controls.AddRange(new Control[] { new Label { Text = "商品编码", Left = 4, Top = 12, Width = 58 }, txtItem,
                new Label { Text = "说明", Left = 196, Top = 12, Width = 40 }, txtMemo, btnAdd, btnDel });
            dgvData = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, BorderStyle = SIGListVar.DgvBorderStyle, BackgroundColor = SIGListVar.DgvBackColor };
            this.Controls.Add(dgvData);
            this.Controls.Add(plTop);
            LoadData();
        }

        protected abstract DataTable Query();

        protected abstract bool Save(string item_no, string memo, out string errMsg);

        /// <summary>
        /// 表中其余商品的行 (保存整表时保留它们)
        /// </summary>
        protected IEnumerable<DataRow> OtherRows(string item_no)
        {
            return Query().Rows.Cast<DataRow>().Where(dr => SISString.TryStr(dr["item_no"]) != item_no);
        }

        protected virtual bool Delete(string item_no, out string errMsg)
        {
            errMsg = "";
            return false;
        }

        internal DataTable LoadData()
        {
            DataTable dt = Query();
            dgvData.DataSource = dt;
            return dt;
        }

        /// <summary>
        /// 商品编码须在商品档案中 (按 Init 传入的商品状态条件)
        /// </summary>
        internal bool AddItem(string item_no, string memo)
        {
            string errMsg;
            if (item_no == "" || _bll.GetItemInfo(item_no, SpContext.GetMcContext().SRecoParam.ItemStatusSQL).Rows.Count == 0)
            {
                MsgBox.Show("商品 " + item_no + " 不存在！");
                return false;
            }
            if (!Save(item_no, memo, out errMsg))
            {
                MsgBox.Show(errMsg);
                return false;
            }
            LoadData();
            return true;
        }

        private void DeleteCurrent()
        {
            DataRowView row = dgvData.CurrentRow == null ? null : dgvData.CurrentRow.DataBoundItem as DataRowView;
            string errMsg;
            if (row == null) return;
            if (!Delete(SISString.TryStr(row["item_no"]), out errMsg))
                MsgBox.Show(errMsg);
            LoadData();
        }

        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                MsgBox.Show(ex.Message);
            }
        }
    }

    /// <summary>
    /// 不推荐商品管理 (t_rm_like_ext)
    /// </summary>
    public class FrmNotRecoItemMan : FrmRecoItemBase
    {
        public FrmNotRecoItemMan(string grantString) : base(grantString, "不推荐商品管理") { }

        protected override DataTable Query()
        {
            return _bll.GetNotRecoItem(new SheetQueryParamsEntity());
        }

        protected override bool Save(string item_no, string memo, out string errMsg)
        {
            List<t_rm_like_ext> list = OtherRows(item_no).Select(dr => new t_rm_like_ext { item_no = SISString.TryStr(dr["item_no"]), memo = SISString.TryStr(dr["memo"]) }).ToList();
            list.Add(new t_rm_like_ext { item_no = item_no, memo = memo });
            return _bll.SaveLikeExtItem(list, out errMsg);
        }

        protected override bool Delete(string item_no, out string errMsg)
        {
            return _bll.DeleteNotRecoItem(item_no, out errMsg);
        }
    }

    /// <summary>
    /// 热销推荐商品管理 (t_rm_item_hot): 新增商品排在最后
    /// </summary>
    public class FrmRecoHotItemMan : FrmRecoItemBase
    {
        public FrmRecoHotItemMan(string grantString) : base(grantString, "热销推荐商品管理") { }

        protected override DataTable Query()
        {
            return _bll.GetRecoHotItem(new SheetQueryParamsEntity());
        }

        protected override bool Save(string item_no, string memo, out string errMsg)
        {
            List<t_rm_item_hot> list = Others(item_no);
            list.Add(new t_rm_item_hot { item_no = item_no, memo = memo, order_no = list.Count + 1 });
            return _bll.SaveRecoHotItem(list, out errMsg);
        }

        /// <summary>
        /// 去掉该商品, 其余商品按原顺序重新编号
        /// </summary>
        protected override bool Delete(string item_no, out string errMsg)
        {
            return _bll.SaveRecoHotItem(Others(item_no), out errMsg);
        }

        private List<t_rm_item_hot> Others(string item_no)
        {
            List<t_rm_item_hot> list = new List<t_rm_item_hot>();
            foreach (DataRow dr in OtherRows(item_no))
                list.Add(new t_rm_item_hot { item_no = SISString.TryStr(dr["item_no"]), memo = SISString.TryStr(dr["memo"]), order_no = list.Count + 1 });
            return list;
        }
    }

    /// <summary>
    /// 推荐商品日结: 生成商品关联、会员关联数据 (存储过程), 或设置每日自动生成的作业
    /// </summary>
    public class FrmRecoDaysum : FrmBase
    {
        private readonly string _grant;
        private RecoBll _bll;
        private CheckBox chkItem;
        private CheckBox chkVip;
        private CheckBox chkAuto;
        private DateTimePicker dtTime;
        private Button btnRun;
        private Button btnJob;
        private Label lbMsg;

        public FrmRecoDaysum(string grantString)
        {
            _grant = SISString.Str2Str(grantString);
            _bll = new RecoBll(SpContext.GetMcContext().SRecoParam.dbHelper);
            this.Text = "推荐商品日结";
            this.Width = 420;
            this.Height = 220;
            this.StartPosition = FormStartPosition.CenterScreen;
            chkItem = new CheckBox { Text = "商品关联日结", Left = 16, Top = 16, Width = 160, Checked = true };
            chkVip = new CheckBox { Text = "会员关联日结", Left = 200, Top = 16, Width = 160, Checked = true };
            btnRun = new Button { Text = "日结(&R)", Left = 16, Top = 48, Width = 90, Height = 30 };
            chkAuto = new CheckBox { Text = "每日自动日结", Left = 16, Top = 88, Width = 110 };
            dtTime = new DateTimePicker { Left = 130, Top = 86, Width = 90, Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true };
            btnJob = new Button { Text = "保存(&S)", Left = 230, Top = 81, Width = 80, Height = 30, Enabled = _grant == "" || _grant.StartsWith("1") };
            lbMsg = new Label { Left = 16, Top = 124, Width = 380, Height = 40 };
            btnRun.Click += btnRun_Click;
            btnJob.Click += btnJob_Click;
            this.Controls.AddRange(new Control[] { chkItem, chkVip, btnRun, chkAuto, dtTime, btnJob, lbMsg });
        }

        /// <summary>
        /// 执行所选的日结
        /// </summary>
        internal void DaySum(bool item, bool vip)
        {
            if (item) _bll.RecoItemDaySum();
            if (vip) _bll.RecoVipDaySum();
            lbMsg.Text = "日结完成。";
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            try
            {
                DaySum(chkItem.Checked, chkVip.Checked);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                MsgBox.Show(ex.Message);
            }
        }

        private void btnJob_Click(object sender, EventArgs e)
        {
            string errMsg;
            if (!_bll.CreaAutoDaysumJob(chkAuto.Checked, dtTime.Value.ToString("HHmmss"), "推荐商品日结", out errMsg))
                MsgBox.Show(errMsg);
            else
                lbMsg.Text = "保存成功。";
        }
    }
}
