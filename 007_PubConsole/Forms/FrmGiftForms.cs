using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole.Gift
{
    /// <summary>
    /// 礼券窗体的共用外框: 表格 + 底部按钮
    /// </summary>
    public class FrmGiftGrid : FrmBase
    {
        protected DataGridView dgvMain;
        protected FlowLayoutPanel plButtons;
        protected SpContext _spCon;
        protected string _grantString;

        public FrmGiftGrid(string title, string grantString)
        {
            this.Text = title;
            this.Width = 820;
            this.Height = 480;
            this.StartPosition = FormStartPosition.CenterScreen;
            _grantString = SISString.Str2Str(grantString);
            _spCon = SpContext.GetMcContext();
            dgvMain = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
            plButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            this.Controls.Add(dgvMain);
            this.Controls.Add(plButtons);
        }

        protected Button AddButton(string text, EventHandler click)
        {
            Button btn = new Button { Text = text, Width = 90 };
            btn.Click += click;
            plButtons.Controls.Add(btn);
            return btn;
        }

        /// <summary>权限串第一位为 "1" 才可修改</summary>
        protected bool CanEdit { get { return _grantString.Length == 0 || _grantString.Substring(0, 1) == "1"; } }

        protected string CurrentValue(string column)
        {
            if (dgvMain.CurrentRow == null)
                return "";
            DataRowView row = dgvMain.CurrentRow.DataBoundItem as DataRowView;
            return row == null ? "" : SISString.Str2Str(row[column]);
        }
    }

    /// <summary>
    /// 礼券设置: 前台礼券参数 (t_sys_system)
    /// </summary>
    public class FrmGiftSetting : FrmGiftGrid
    {
        private static readonly string[][] Parms =
        {
            new[] { "pos_check_gwj", "检测礼券有效性" },
            new[] { "pos_one_type_gift", "启用单品提交礼券限制" },
            new[] { "gift_certificate_select", "启用礼券列表收款" },
            new[] { "gift_manual_select", "启用手工选择礼券" },
            new[] { "sale_use_onecoupons", "一单只能使用一张优惠券" },
            new[] { "pos_notvis_couponslist", "会员优惠券列表不可见" },
            new[] { "pub_gift_autoUse", "前台礼券自动核销" },
            new[] { "pub_gift_normalprice", "不显示正确的金额" },
        };
        private readonly List<CheckBox> _checks = new List<CheckBox>();

        public FrmGiftSetting(string grantString) : base("礼券设置", grantString)
        {
            this.Width = 420;
            this.Controls.Remove(dgvMain);
            FlowLayoutPanel pl = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(12) };
            this.Controls.Add(pl);
            pl.BringToFront();
            GCommonBll bll = new GCommonBll(_spCon.SGiftParam.dbHelper);
            foreach (string[] p in Parms)
            {
                CheckBox chk = new CheckBox { Text = p[1], Tag = p[0], AutoSize = true };
                chk.Checked = bll.GetSysParm(_spCon.SGiftParam.zbBranchNo, p[0], "0") == "1";
                _checks.Add(chk);
                pl.Controls.Add(chk);
            }
            AddButton("退出", (s, e) => Close());
            AddButton("保存", (s, e) => Save()).Enabled = CanEdit;
        }

        private void Save()
        {
            GCommonBll bll = new GCommonBll(_spCon.SGiftParam.dbHelper);
            foreach (CheckBox chk in _checks)
            {
                bll.SetSysParm(_spCon.SGiftParam.zbBranchNo, chk.Tag.ToString(), chk.Checked ? "1" : "0");
            }
            MsgBox.Show("保存成功！");
        }
    }

    /// <summary>
    /// 礼券类型维护: 列出类型, 可删除未使用的类型
    /// </summary>
    public class FrmGiftTypeMan : FrmGiftGrid
    {
        public FrmGiftTypeMan(string grantString) : base("礼券类型维护", grantString)
        {
            AddButton("退出", (s, e) => Close());
            AddButton("删除", (s, e) => Delete()).Enabled = CanEdit;
            AddButton("刷新", (s, e) => LoadData());
            LoadData();
        }

        private void LoadData()
        {
            dgvMain.DataSource = new GiftBll(_spCon.SGiftParam.dbHelper).GetGiftType(new SheetQueryParamsEntity { Gift_class_id = "", Gift_type_cond = "" });
        }

        private void Delete()
        {
            string id = CurrentValue("gift_type_id");
            if (id.Length == 0 || MsgBox.ShowYesNo("确定删除礼券类型[" + id + "]？") != DialogResult.Yes)
                return;
            string errMsg;
            if (!new GiftBll(_spCon.SGiftParam.dbHelper).DelGiftType(id, out errMsg))
                MsgBox.Show(errMsg);
            LoadData();
        }
    }

    /// <summary>
    /// 礼券管理: 列出可用/过期礼券, 可作废
    /// </summary>
    public class FrmGiftCertMan : FrmGiftGrid
    {
        public FrmGiftCertMan(string grantString) : base("礼券管理", grantString)
        {
            AddButton("退出", (s, e) => Close());
            AddButton("作废", (s, e) => Cancel()).Enabled = CanEdit;
            AddButton("刷新", (s, e) => LoadData());
            LoadData();
        }

        private void LoadData()
        {
            dgvMain.DataSource = new GiftBll(_spCon.SGiftParam.dbHelper).GetGiftCert(new SheetQueryParamsEntity { Gift_class_id = "", Gift_type_cond = "" });
        }

        private void Cancel()
        {
            string no = CurrentValue("giftcert_no");
            if (no.Length == 0 || MsgBox.ShowYesNo("确定作废礼券[" + no + "]？") != DialogResult.Yes)
                return;
            string errMsg;
            if (!new GiftBll(_spCon.SGiftParam.dbHelper).CancelGiftCert(no, out errMsg))
                MsgBox.Show(errMsg);
            LoadData();
        }
    }

    /// <summary>
    /// 礼券转换: 把已导入的礼券转成新礼券单据
    /// </summary>
    public class FrmGiftCertConvet : FrmGiftGrid
    {
        public FrmGiftCertConvet(string grantString) : base("礼券转换", grantString)
        {
            AddButton("退出", (s, e) => Close());
            AddButton("转换", (s, e) => Convert()).Enabled = CanEdit;
            dgvMain.DataSource = new GiftBll(_spCon.SGiftParam.dbHelper).GetValidGiftCert();
        }

        private void Convert()
        {
            GiftBll bll = new GiftBll(_spCon.SGiftParam.dbHelper);
            DataTable dt = dgvMain.DataSource as DataTable;
            if (dt == null || dt.Rows.Count == 0)
                return;
            string errMsg;
            int sheetNums;
            bll.ConvetPubGiftCert(dt, "GC", "礼券转换", _spCon.SGiftParam.BranchNo, out errMsg, out sheetNums);
            MsgBox.Show(string.IsNullOrEmpty(errMsg) ? "转换完成，共" + sheetNums + "张！" : errMsg);
            dgvMain.DataSource = bll.GetValidGiftCert();
        }
    }

    /// <summary>
    /// 会员礼券列表 (只看)
    /// </summary>
    public class FrmGiftCerfList : FrmGiftGrid
    {
        public FrmGiftCerfList(DataTable dtGifts, int mode) : base("会员礼券", "")
        {
            dgvMain.DataSource = dtGifts;
            AddButton("关闭", (s, e) => Close());
        }
    }

    /// <summary>
    /// 旧版礼券收款窗体: 与 FrmGiftPayEx 同一流程
    /// </summary>
    public class FrmGiftPay : FrmGiftPayEx
    {
        public FrmGiftPay(G_giftuse gUse) : base(gUse)
        {
        }
    }

    /// <summary>
    /// 列表收款: 勾选扫到的线上券 (券号前加 "=", memo 标"线上券"), 没有线上券时列出会员可用的门店礼券; 确定后记入 listGift
    /// </summary>
    public class FrmGiftCerfPayList : FrmGiftGrid
    {
        private readonly G_giftuse _gift;
        private readonly TempGiftData _data;

        public FrmGiftCerfPayList(G_giftuse gift, TempGiftData data) : base("选择优惠券", "")
        {
            _gift = gift;
            _data = data;
            dgvMain.ReadOnly = false;
            dgvMain.MultiSelect = true;
            if (data != null)
                dgvMain.DataSource = data.Data;
            else
                dgvMain.DataSource = new GiftBll(_spCon.SGiftParam.dbHelper).GetVipValidGiftList(gift.card_id ?? "", _spCon.SGiftParam.BranchNo, gift.listSaleFlow ?? new List<G_saleflow>(), true, "");
            AddButton("取消", (s, e) => Close());
            AddButton("确定", (s, e) => Confirm());
        }

        private void Confirm()
        {
            if (_gift.listGift == null)
                _gift.listGift = new List<G_giftInfo>();
            foreach (DataGridViewRow row in dgvMain.SelectedRows)
            {
                t_rm_gift_certificate cert = row.DataBoundItem as t_rm_gift_certificate;
                if (cert != null)
                {
                    _gift.listGift.Add(new G_giftInfo
                    {
                        giftcert_no = cert.giftcert_no,
                        giftcert_id = cert.giftcert_no,
                        giftcert_amt = cert.gift_money ?? 0,
                        itemselected = cert.itemselected,
                        itembrandnos = cert.itembrandnos,
                        itemsingletypes = cert.itemsingletypes,
                        itemtypes = cert.itemtypes
                    });
                    _gift.UsedGiftList = _gift.UsedGiftList + cert.giftcert_no + "|";
                }
                DVResult dvr = row.DataBoundItem as DVResult;
                if (dvr == null)
                    continue;
                _gift.listGift.Add(new G_giftInfo
                {
                    giftcert_no = "=" + dvr.coupon_code,
                    giftcert_id = dvr.voucherid,
                    giftcert_amt = dvr.discountmoney,
                    platform = dvr.platform,
                    itemselected = dvr.itemselected,
                    itembrandnos = dvr.itembrandnos,
                    itemsingletypes = dvr.itemsingletypes,
                    itemtypes = dvr.itemtypes,
                    memo = "||线上券"
                });
                _gift.UsedGiftList = _gift.UsedGiftList + "=" + dvr.coupon_code + "|";
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
