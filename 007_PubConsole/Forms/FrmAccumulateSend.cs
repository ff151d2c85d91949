using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 累计买满赠送 (FQ): 查会员本单可累计赠送的规则 (服务端过程 pr_pub_get_sendfq, 经 PromoteBll.Get_sendfq_pos),
    /// 列出供收银员勾选; 确定后给出勾选的累计记录, 赠送商品与赠送礼券
    /// </summary>
    public class FrmAccumulateSend : FrmBase
    {
        public string StockNo { get; private set; }
        public List<t_rm_vip_fq> ListFQItemsInfo { get; private set; }
        public List<t_rm_saleflow> ListGiftsInfo { get; private set; }
        public List<t_rm_plan_gift> ListSelectedGiftsInfo { get; private set; }

        private t_rm_vip_info _vipInfo;
        private DataTable _dtSend;
        internal DataGridView dgvSend;

        /// <summary>
        /// 只用于查询 (CheckCanSend)
        /// </summary>
        public FrmAccumulateSend()
        {
        }

        public FrmAccumulateSend(string stockNo, t_rm_vip_info vipInfo, DataTable dtSend)
        {
            StockNo = stockNo;
            _vipInfo = vipInfo;
            _dtSend = dtSend;
            if (!_dtSend.Columns.Contains("select_flag"))
            {
                _dtSend.Columns.Add("select_flag", typeof(bool)).DefaultValue = true;
                foreach (DataRow r in _dtSend.Rows) r["select_flag"] = true;
            }
            InitializeComponent();
        }

        /// <summary>
        /// 本单商品 (item|cls|brand|qty,...) 可累计赠送的规则
        /// </summary>
        public DataTable CheckCanSend(string stockNo, string cardType, string cardId, string items)
        {
            return new PromoteBll().Get_sendfq_pos(stockNo, cardType, cardId, items);
        }

        private void InitializeComponent()
        {
            this.Text = "累计赠送 [" + _vipInfo.card_id + "]";
            this.Width = 640;
            this.Height = 400;
            this.StartPosition = FormStartPosition.CenterScreen;
            dgvSend = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, DataSource = _dtSend };
            Panel plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            Button btnOk = new Button { Text = "确定", Left = 440, Top = 8, DialogResult = DialogResult.OK };
            btnOk.Click += (s, e) => GetSelected();
            Button btnCancel = new Button { Text = "取消", Left = 530, Top = 8, DialogResult = DialogResult.Cancel };
            plBottom.Controls.Add(btnOk);
            plBottom.Controls.Add(btnCancel);
            this.Controls.Add(dgvSend);
            this.Controls.Add(plBottom);
            this.AcceptButton = btnOk;
            this.CancelButton = btnCancel;
        }

        private string Col(DataRow r, string name)
        {
            return r.Table.Columns.Contains(name) ? SISString.TryStr(r[name]).Trim() : "";
        }

        /// <summary>
        /// 勾选的行转为累计记录, 赠品流水与赠券
        /// </summary>
        internal void GetSelected()
        {
            ListFQItemsInfo = new List<t_rm_vip_fq>();
            ListGiftsInfo = new List<t_rm_saleflow>();
            ListSelectedGiftsInfo = new List<t_rm_plan_gift>();
            dgvSend.EndEdit();
            foreach (DataRow r in _dtSend.Rows)
            {
                if (!(r["select_flag"] is bool) || !(bool)r["select_flag"])
                    continue;
                t_rm_vip_fq fq = new t_rm_vip_fq();
                fq.CardId = _vipInfo.card_id;
                fq.PlanNo = Col(r, "plan_no");
                fq.BuyQty = SISString.TryDec(Col(r, "buy_qty"));
                fq.icb_type = Col(r, "icb_type");
                fq.icb_type_name = Col(r, "icb_type_name");
                fq.icb_no = Col(r, "icb_no");
                fq.GiftNo = Col(r, "gift_no");
                ListFQItemsInfo.Add(fq);
                if (fq.GiftNo.Length > 0)
                {
                    t_rm_saleflow flow = new t_rm_saleflow();
                    flow.item_no = fq.GiftNo;
                    flow.sale_qnty = SISString.TryDec(Col(r, "gift_qty"), 1);
                    flow.plan_no = fq.PlanNo;
                    ListGiftsInfo.Add(flow);
                }
                if (Col(r, "gift_type").Length > 0)
                {
                    t_rm_plan_gift gift = new t_rm_plan_gift();
                    gift.Type = Col(r, "gift_type");
                    gift.Value = SISString.TryDec(Col(r, "gift_value"));
                    gift.Qty = SISString.TryDec(Col(r, "gift_qty"), 1);
                    gift.plan_no = fq.PlanNo;
                    ListSelectedGiftsInfo.Add(gift);
                }
            }
        }
    }
}
