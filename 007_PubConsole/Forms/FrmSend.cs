using System.Collections.Generic;
using System.Windows.Forms;
using PubConsole.BLL;

namespace PubConsole
{
    /// <summary>
    /// 选择赠品: 按促销方案算出可赠送的商品(同 PromoteSelGift 的自动选择), 列出供收银员确认;
    /// 确定后 LstPromoteGift 与倍数/数量返回给促销计算
    /// </summary>
    public class FrmSend : FrmBase
    {
        private PromoteSelGift _sel;

        public List<PromoteGift> LstPromoteGift { get { return _sel.LstPromoteGift; } }
        public decimal ItemMultiple { get { return _sel.ItemMultiple; } }
        public decimal GiftMultiple { get { return _sel.GiftMultiple; } }
        public decimal ItemQty { get { return _sel.ItemQty; } }
        public decimal GiftQty { get { return _sel.GiftQty; } }

        public FrmSend(t_rm_plan_master master, int multiCount, bool isNotPosCxMaMultiple, decimal giftNum)
        {
            // PromoteSelGift 在弹窗模式(is_PopSel)下不做默认勾选, 这里按非弹窗方式算出可赠送的商品, 供收银员确认
            SpContext spCont = SpContext.GetMcContext();
            bool isPopSel = spCont.SParam.is_PopSel;
            spCont.SParam.is_PopSel = false;
            try
            {
                _sel = new PromoteSelGift(master, multiCount, isNotPosCxMaMultiple, giftNum);
            }
            finally
            {
                spCont.SParam.is_PopSel = isPopSel;
            }
            this.Text = "选择赠品 [" + master.plan_no + "]";
            this.Width = 560;
            this.Height = 360;
            DataGridView dgvGift = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, DataSource = _sel.LstPromoteGift };
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            Button btnOk = new Button { Text = "确定", Left = 360, Top = 8, DialogResult = DialogResult.OK, Enabled = _sel.isSelect };
            Button btnCancel = new Button { Text = "取消", Left = 450, Top = 8, DialogResult = DialogResult.Cancel };
            plBottom.Controls.Add(btnOk);
            plBottom.Controls.Add(btnCancel);
            this.Controls.Add(dgvGift);
            this.Controls.Add(plBottom);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }
    }
}
