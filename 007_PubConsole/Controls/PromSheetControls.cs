using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 促销方式面板的公共部分: 每个单选按钮是一种规则 (Tag = 规则号), 选中即为当前规则;
    /// 复选框/数量框变化时发 OnValueChanged
    /// </summary>
    public class UCPromRuleBase : UserControl
    {
        protected List<RadioButtonEx> _rbRules = new List<RadioButtonEx>();
        protected int _nextY = 6;
        private string _ruleNo = "";

        public event Action OnValueChanged;
        /// <summary>
        /// 选中的规则变化 (参数为规则号)
        /// </summary>
        public event Action<string> OnRuleChanged;

        public CheckBoxEx Chkvipnew;
        public NumericUpDown Nud_inqty;
        public string IsVipNew = "0";

        public UCPromRuleBase()
        {
            this.BackColor = Color.White;
            this.Size = new Size(930, 120);
        }

        public string RuleNo
        {
            get { return _ruleNo; }
        }

        public decimal Vipnew_Inqty
        {
            get { return Nud_inqty.Value; }
        }

        protected RadioButtonEx AddRule(string ruleNo, string text)
        {
            RadioButtonEx rb = new RadioButtonEx();
            rb.Text = text;
            rb.Tag = ruleNo;
            rb.AutoSize = true;
            rb.Location = new Point(10, _nextY);
            rb.CheckedChanged += new EventHandler(rbFlag_CheckedChanged);
            this.Controls.Add(rb);
            _rbRules.Add(rb);
            _nextY += 25;
            return rb;
        }

        protected CheckBoxEx AddCheck(string text, string tag, int x, int y, EventHandler handler)
        {
            CheckBoxEx chk = new CheckBoxEx();
            chk.Text = text;
            chk.Tag = tag;
            chk.AutoSize = true;
            chk.Location = new Point(x, y);
            if (handler != null)
                chk.CheckedChanged += handler;
            chk.CheckedChanged += (s, e) => RaiseValueChanged();
            this.Controls.Add(chk);
            return chk;
        }

        /// <summary>
        /// 新会员限购: 勾选后可录入限购数量
        /// </summary>
        protected void AddVipNew(int y)
        {
            Chkvipnew = AddCheck("仅限新会员,限购数量", "PUB", 10, y, chkvipnew_CheckedChanged);
            Nud_inqty = new NumericUpDown();
            Nud_inqty.Tag = "PUB";
            Nud_inqty.Maximum = 99999;
            Nud_inqty.Location = new Point(160, y);
            Nud_inqty.Width = 60;
            Nud_inqty.Enabled = false;
            Nud_inqty.ValueChanged += (s, e) => RaiseValueChanged();
            this.Controls.Add(Nud_inqty);
        }

        private void chkvipnew_CheckedChanged(object sender, EventArgs e)
        {
            IsVipNew = Chkvipnew.Checked ? "1" : "0";
            Nud_inqty.Enabled = Chkvipnew.Checked;
        }

        protected void RaiseValueChanged()
        {
            if (OnValueChanged != null)
                OnValueChanged();
        }

        public void rbFlag_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (rb == null || !rb.Checked)
                return;
            _ruleNo = SISString.TryStr(rb.Tag, "");
            if (OnRuleChanged != null)
                OnRuleChanged(_ruleNo);
            RaiseValueChanged();
        }

        public void SetRuleType(string ruleNo)
        {
            foreach (RadioButtonEx rb in _rbRules)
            {
                if (SISString.TryStr(rb.Tag, "") == ruleNo)
                {
                    rb.Checked = true;
                    _ruleNo = ruleNo;
                }
            }
        }

        public void SetEnabled(bool bEnabled)
        {
            foreach (Control c in this.Controls)
                c.Enabled = bEnabled;
            if (bEnabled && Chkvipnew != null)
                Nud_inqty.Enabled = Chkvipnew.Checked;
        }

        protected static string Flag(CheckBox chk)
        {
            return chk.Checked ? "1" : "0";
        }
    }

    /// <summary>
    /// 折扣类促销方式 (D*)
    /// </summary>
    public class UCPromZK : UCPromRuleBase
    {
        public CheckBoxEx Chk1;
        public CheckBoxEx ChkSectdis;
        public CheckBoxEx ChkOvernodis;
        public CheckBoxEx ChkSectdis1;
        public CheckBoxEx ChkOvernodis1;
        public CheckBoxEx Chkplusonly;
        public string IsSectDis = "0";
        public string IsOverNodis = "0";
        public string IsSectDis1 = "0";
        public string IsOverNodis1 = "0";
        public string IsPlusonly = "0";
        public string IsMultipleVip = "0";

        public UCPromZK()
        {
            AddRule("DD", "直接折扣");
            AddRule("DA", "买满多少金额折扣");
            AddRule("DQ", "件数折(量贩促销)");
            AddRule("DM", "任选折(混合)");
            ChkSectdis = AddCheck("分段折扣", "DA", 300, 31, chkSectdis_CheckedChanged);
            ChkOvernodis = AddCheck("超出部分不打折", "DA", 420, 31, chkOvernodis_CheckedChanged);
            ChkSectdis1 = AddCheck("分段折扣", "DQ", 300, 56, chkSectdis1_CheckedChanged);
            ChkOvernodis1 = AddCheck("超出部分不打折", "DQ", 420, 56, chkOvernodis1_CheckedChanged);
            Chk1 = AddCheck("会员多等级规则", "PUB", 10, _nextY, chk1_CheckedChanged);
            Chkplusonly = AddCheck("仅PLUS会员", "PUB", 160, _nextY, chkplusonly_CheckedChanged);
            AddVipNew(_nextY + 25);
        }

        public void chkSectdis_CheckedChanged(object sender, EventArgs e) { IsSectDis = Flag(ChkSectdis); }
        public void chkOvernodis_CheckedChanged(object sender, EventArgs e) { IsOverNodis = Flag(ChkOvernodis); }
        public void chkSectdis1_CheckedChanged(object sender, EventArgs e) { IsSectDis1 = Flag(ChkSectdis1); }
        public void chkOvernodis1_CheckedChanged(object sender, EventArgs e) { IsOverNodis1 = Flag(ChkOvernodis1); }
        private void chk1_CheckedChanged(object sender, EventArgs e) { IsMultipleVip = Flag(Chk1); }
        private void chkplusonly_CheckedChanged(object sender, EventArgs e) { IsPlusonly = Flag(Chkplusonly); }

        /// <summary>
        /// 按复选框重新取各标志
        /// </summary>
        public void SetMultiple()
        {
            IsMultipleVip = Flag(Chk1);
            IsPlusonly = Flag(Chkplusonly);
            IsVipNew = Flag(Chkvipnew);
            Nud_inqty.Enabled = Chkvipnew.Checked && Chkvipnew.Enabled;
        }
    }

    /// <summary>
    /// 特价类促销方式 (P*)
    /// </summary>
    public class UCPromTJ : UCPromRuleBase
    {
        public CheckBoxEx ChkNoVip;
        public CheckBoxEx ChkOverDis;
        public string IsNoVip = "0";
        public string IsOverDis = "0";

        public UCPromTJ()
        {
            AddRule("PS", "商品特价");
            AddRule("PT", "时段特价");
            AddRule("PQ", "件数特价");
            AddRule("PG", "条件组合特价");
            AddRule("PE", "偶数特价");
            AddRule("PM", "DM促销单");
            ChkNoVip = AddCheck("非会员不享受", "PUB", 10, _nextY, (s, e) => IsNoVip = Flag(ChkNoVip));
            ChkOverDis = AddCheck("超出限量按原价", "PUB", 160, _nextY, (s, e) => IsOverDis = Flag(ChkOverDis));
            AddVipNew(_nextY + 25);
        }
    }

    /// <summary>
    /// 买满类促销方式 (F* 单品 / M* 混合)
    /// </summary>
    public class UCPromMM : UCPromRuleBase
    {
        public CheckBoxEx ChkMuti2, ChkMuti3, ChkMuti4, ChkMuti5, ChkMuti6, ChkMuti7, ChkMuti8, ChkMuti10, ChkMuti11, ChkMuti101;
        public CheckBoxEx ChkVipLimit0, ChkVipLimit1, ChkVipLimit2, ChkVipLimit3, ChkVipLimit4, ChkVipLimit5;
        public CheckBoxEx ChkOrgiCompute, ChkOrgiCond, Chkplusonly;
        public RadioButtonEx RbRandMode1, RbRandMode2;
        public GroupBox Gb1;
        public string IsMultiple2 = "0", IsMultiple3 = "0", IsMultiple4 = "0", IsMultiple5 = "0", IsMultiple6 = "0",
            IsMultiple7 = "0", IsMultiple8 = "0", IsMultiple10 = "0", IsMultiple11 = "0", IsMultiple101 = "0";
        public string IsPlusonly = "0";
        public string RandMode = "1";

        public UCPromMM()
        {
            AddRule("FS", "买满N元送M元"); AddRule("FR", "买满N元减M元"); AddRule("FI", "买满N元加M元送商品");
            AddRule("FG", "买满N个商品加M元送赠品/礼券"); AddRule("FL", "买满N元送购物券"); AddRule("FQ", "累计买满N个数量赠送M个商品/礼券");
            AddRule("FM", "买满N个商品减M元"); AddRule("FH", "N件商品M元"); AddRule("FV", "买满N元送储值"); AddRule("FW", "随机立减/送券");
            AddRule("MS", "混合买满N元送M元"); AddRule("MR", "混合买满N元减M元"); AddRule("MI", "混合买满N元加M元送商品");
            AddRule("MG", "混合买满N个商品加M元送赠品/礼券"); AddRule("ML", "混合买满N元送购物券"); AddRule("MP", "混合买满N个商品低价商品折扣");
            AddRule("MM", "混合买满N个商品减M元"); AddRule("MH", "混合N件商品M元");
            int x = 330, y = 6;
            ChkMuti2 = AddCheck("倍数促销", "FS/FR/MS/MR", x, y, chkMuti2_CheckedChanged); y += 25;
            ChkMuti3 = AddCheck("倍数赠送", "FI/MI", x, y, (s, e) => IsMultiple3 = Flag(ChkMuti3)); y += 25;
            ChkMuti4 = AddCheck("倍数赠送", "FG/MG", x, y, (s, e) => IsMultiple4 = Flag(ChkMuti4)); y += 25;
            ChkMuti5 = AddCheck("倍数送券", "FL/ML", x, y, chkMuti5_CheckedChanged); y += 25;
            ChkMuti6 = AddCheck("倍数赠送", "FQ", x, y, chkMuti6_CheckedChanged); y += 25;
            ChkMuti7 = AddCheck("倍数减", "FM/MM", x, y, chkMuti7_CheckedChanged); y += 25;
            ChkMuti8 = AddCheck("倍数执行", "FH/MH", x, y, chkMuti8_CheckedChanged); y += 25;
            ChkMuti10 = AddCheck("倍数送储值", "FV", x, y, chkMuti10_CheckedChanged); y += 25;
            ChkMuti11 = AddCheck("倍数折扣", "MP", x, y, chkMuti11_CheckedChanged); y += 25;
            ChkMuti101 = AddCheck("倍数随机", "FW", x, y, chkMuti101_CheckedChanged); y += 25;
            x = 520; y = 6;
            ChkVipLimit0 = AddCheck("会员限制", "FS/MS", x, y, chkVipLimit0_CheckedChanged); y += 25;
            ChkVipLimit1 = AddCheck("会员限制", "FR/MR", x, y, chkVipLimit1_CheckedChanged); y += 25;
            ChkVipLimit2 = AddCheck("会员限制", "FI/MI", x, y, chkVipLimit2_CheckedChanged); y += 25;
            ChkVipLimit3 = AddCheck("会员限制", "FG/MG", x, y, chkVipLimit3_CheckedChanged); y += 25;
            ChkVipLimit4 = AddCheck("会员限制", "FM/MM", x, y, chkVipLimit4_CheckedChanged); y += 25;
            ChkVipLimit5 = AddCheck("会员限制", "FH/MH", x, y, chkVipLimit5_CheckedChanged); y += 25;
            ChkOrgiCompute = AddCheck("按原价计算", "PUB", 10, _nextY, null);
            ChkOrgiCond = AddCheck("按原价判断条件", "PUB", 160, _nextY, null);
            Chkplusonly = AddCheck("仅PLUS会员", "PUB", 310, _nextY, (s, e) => IsPlusonly = Flag(Chkplusonly));
            Gb1 = new GroupBox();
            Gb1.Text = "随机方式";
            Gb1.Tag = "FW";
            Gb1.Location = new Point(700, 6);
            Gb1.Size = new Size(200, 70);
            RbRandMode1 = new RadioButtonEx { Text = "随机减金额", AutoSize = true, Location = new Point(10, 18) };
            RbRandMode2 = new RadioButtonEx { Text = "随机送券", AutoSize = true, Location = new Point(10, 42), Checked = true };
            RbRandMode1.CheckedChanged += new EventHandler(rbRandMode_CheckedChanged);
            RbRandMode2.CheckedChanged += new EventHandler(rbRandMode_CheckedChanged);
            Gb1.Controls.Add(RbRandMode1);
            Gb1.Controls.Add(RbRandMode2);
            this.Controls.Add(Gb1);
            AddVipNew(_nextY + 25);
            this.Height = _nextY + 60;
        }

        public void chkMuti2_CheckedChanged(object sender, EventArgs e) { IsMultiple2 = Flag(ChkMuti2); }
        public void chkMuti5_CheckedChanged(object sender, EventArgs e) { IsMultiple5 = Flag(ChkMuti5); }
        public void chkMuti6_CheckedChanged(object sender, EventArgs e) { IsMultiple6 = Flag(ChkMuti6); }
        public void chkMuti7_CheckedChanged(object sender, EventArgs e) { IsMultiple7 = Flag(ChkMuti7); }
        public void chkMuti8_CheckedChanged(object sender, EventArgs e) { IsMultiple8 = Flag(ChkMuti8); }
        public void chkMuti10_CheckedChanged(object sender, EventArgs e) { IsMultiple10 = Flag(ChkMuti10); }
        public void chkMuti11_CheckedChanged(object sender, EventArgs e) { IsMultiple11 = Flag(ChkMuti11); }
        public void chkMuti101_CheckedChanged(object sender, EventArgs e) { IsMultiple101 = Flag(ChkMuti101); }
        public void chkVipLimit0_CheckedChanged(object sender, EventArgs e) { VipLimitChanged(ChkVipLimit0); }
        public void chkVipLimit1_CheckedChanged(object sender, EventArgs e) { VipLimitChanged(ChkVipLimit1); }
        public void chkVipLimit2_CheckedChanged(object sender, EventArgs e) { VipLimitChanged(ChkVipLimit2); }
        public void chkVipLimit3_CheckedChanged(object sender, EventArgs e) { VipLimitChanged(ChkVipLimit3); }
        public void chkVipLimit4_CheckedChanged(object sender, EventArgs e) { VipLimitChanged(ChkVipLimit4); }
        public void chkVipLimit5_CheckedChanged(object sender, EventArgs e) { VipLimitChanged(ChkVipLimit5); }

        /// <summary>
        /// 会员限制: 所有规则的会员限制框同步为同一状态
        /// </summary>
        private void VipLimitChanged(CheckBoxEx chk)
        {
            foreach (CheckBoxEx c in new[] { ChkVipLimit0, ChkVipLimit1, ChkVipLimit2, ChkVipLimit3, ChkVipLimit4, ChkVipLimit5 })
            {
                if (c != null && c != chk && c.Checked != chk.Checked)
                    c.Checked = chk.Checked;
            }
        }

        public void rbRandMode_CheckedChanged(object sender, EventArgs e)
        {
            RandMode = RbRandMode1.Checked ? "0" : "1";
            RaiseValueChanged();
        }

        /// <summary>
        /// 按复选框重新取各倍数标志
        /// </summary>
        public void SetMultiple()
        {
            IsMultiple2 = Flag(ChkMuti2); IsMultiple3 = Flag(ChkMuti3); IsMultiple4 = Flag(ChkMuti4); IsMultiple5 = Flag(ChkMuti5);
            IsMultiple6 = Flag(ChkMuti6); IsMultiple7 = Flag(ChkMuti7); IsMultiple8 = Flag(ChkMuti8); IsMultiple10 = Flag(ChkMuti10);
            IsMultiple11 = Flag(ChkMuti11); IsMultiple101 = Flag(ChkMuti101);
            IsPlusonly = Flag(Chkplusonly);
            IsVipNew = Flag(Chkvipnew);
        }
    }

    /// <summary>
    /// 限量类型选择 (card_limit)
    /// </summary>
    public class UCPromSleLimit : UserControl
    {
        public ComboBox CombLimit;
        private Label lbTitle;
        public event Action OnValueChanged;

        public UCPromSleLimit()
        {
            lbTitle = new Label { Text = "限量类型:", AutoSize = true, Location = new Point(3, 6) };
            CombLimit = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(70, 2), Width = 160 };
            CombLimit.SelectedIndexChanged += (s, e) => { if (OnValueChanged != null) OnValueChanged(); };
            this.Controls.Add(lbTitle);
            this.Controls.Add(CombLimit);
            this.Size = new Size(244, 26);
        }

        /// <summary>
        /// 填限量类型列表: bNoVipType 为 true (无会员等级) 时只列不限会员的类型, bRest 为 true 时含会员类型
        /// </summary>
        public void SetListData(bool bNoVipType, string cardLimit, bool bRest)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id");
            dt.Columns.Add("name");
            dt.Rows.Add("0", "无");
            dt.Rows.Add("2", "每单限量");
            dt.Rows.Add("7", "总限量");
            if (!bNoVipType || bRest)
            {
                dt.Rows.Add("1", "每会员限量");
                dt.Rows.Add("3", "会员每天限量");
            }
            CombLimit.DisplayMember = "name";
            CombLimit.ValueMember = "id";
            CombLimit.DataSource = dt;
            CombLimit.SelectedValue = cardLimit;
            if (CombLimit.SelectedIndex < 0)
                CombLimit.SelectedIndex = 0;
        }

        public void SetEnabled(bool bEnabled)
        {
            CombLimit.Enabled = bEnabled;
        }
    }

    /// <summary>
    /// 混合买满的条件金额录入
    /// </summary>
    public class UCPromSleMix : UserControl
    {
        public TextBoxEx TxtValue;
        public TextBoxEx TxtJe;
        public TextBoxEx TxtPrice;
        public event Action OnValueChanged;

        public UCPromSleMix()
        {
            TxtValue = AddBox("买满:", 0);
            TxtJe = AddBox("金额:", 140);
            TxtPrice = AddBox("价格:", 280);
            this.Size = new Size(418, 28);
        }

        private TextBoxEx AddBox(string title, int x)
        {
            Label lb = new Label { Text = title, AutoSize = true, Location = new Point(x + 3, 6) };
            TextBoxEx txt = new TextBoxEx { Location = new Point(x + 40, 2), Width = 90 };
            txt.TextChanged += (s, e) => { if (OnValueChanged != null) OnValueChanged(); };
            this.Controls.Add(lb);
            this.Controls.Add(txt);
            return txt;
        }

        public void SetEnabled(bool bEnabled)
        {
            TxtValue.Enabled = bEnabled;
            TxtJe.Enabled = bEnabled;
            TxtPrice.Enabled = bEnabled;
        }
    }

    /// <summary>
    /// 促销方案列表 (新样式右侧): 日期条件 + 查询 + 列表, 双击行回传方案号
    /// </summary>
    public class UCPromListC : UserControl
    {
        public PanelFrameTitleEx pnlListTitle;
        public UCDateTime ucdtStart;
        public UCDateTime ucdtEnd;
        public ButtonEx btnQuery;
        public DataGridViewEx dgvData;
        public event Action<SheetQueryParamsEntity> OnPromListConditonQuery;
        public event Action<string> onDoubleClickedRow;
        public event Action onDraw;

        public UCPromListC()
        {
            pnlListTitle = new PanelFrameTitleEx { Dock = DockStyle.Top, Height = 24, BackColor = Color.FromArgb(231, 234, 237) };
            Panel pnlCond = new Panel { Dock = DockStyle.Top, Height = 30 };
            ucdtStart = new UCDateTime { Title = "日期:", Location = new Point(3, 3) };
            ucdtEnd = new UCDateTime { Title = "至", Location = new Point(190, 3), EndDate = true };
            btnQuery = new ButtonEx { Text = "查询", Location = new Point(380, 2), Width = 60 };
            btnQuery.Click += new EventHandler(btnQuery_Click);
            pnlCond.Controls.Add(ucdtStart);
            pnlCond.Controls.Add(ucdtEnd);
            pnlCond.Controls.Add(btnQuery);
            dgvData = new DataGridViewEx { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            dgvData.ListColumn = new List<object>
            {
                new DataColumnParm("sheet_no", "方案号", 120),
                new DataColumnParm("plan_name", "方案名称", 160),
                new DataColumnParm("begin_date", "开始日期", 90),
                new DataColumnParm("end_date", "结束日期", 90),
                new DataColumnParm("approve_flag", "审核", 50),
                new DataColumnParm("branch_no_str", "门店", 120)
            };
            dgvData.SetDataGridViewColumns(InterfaceFlag.Prom);
            dgvData.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0 && onDoubleClickedRow != null)
                    onDoubleClickedRow(SISString.TryStr(dgvData.Rows[e.RowIndex].Cells["sheet_no"].Value).Trim());
            };
            pnlListTitle.Click += (s, e) => { if (onDraw != null) onDraw(); };
            this.Controls.Add(dgvData);
            this.Controls.Add(pnlCond);
            this.Controls.Add(pnlListTitle);
            this.Size = new Size(600, 400);
        }

        public void btnQuery_Click(object sender, EventArgs e)
        {
            SheetQueryParamsEntity entity = new SheetQueryParamsEntity();
            entity.BeginDate = ucdtStart.DateValue.ToString("yyyy-MM-dd HH:mm:ss");
            entity.EndDate = ucdtEnd.DateValue.ToString("yyyy-MM-dd HH:mm:ss");
            entity.Oper_GrantBranch = SpContext.GetMcContext().SParam.Oper_GrantBranch;
            if (OnPromListConditonQuery != null)
                OnPromListConditonQuery(entity);
        }
    }

    /// <summary>
    /// 商品关联信息面板 (库存/销售/调价), 关闭时通知宿主
    /// </summary>
    public class UCItemRela : UserControl
    {
        public delegate void CloseRelaDelegate();
        public event CloseRelaDelegate OnCloseItemRela;
        public string PriceRight = "";
        public string PriceFormat = "0.00";
        public string NumberFormat = "0.00";
        public string AmountFormat = "0.00";
        public DataGridViewEx dgvRela;
        private Label lbTitle;

        public UCItemRela()
        {
            lbTitle = new Label { Dock = DockStyle.Top, Height = 20, Text = "商品关联信息" };
            Button btnClose = new Button { Text = "×", Width = 22, Height = 20, Dock = DockStyle.Right };
            btnClose.Click += (s, e) => { if (OnCloseItemRela != null) OnCloseItemRela(); };
            lbTitle.Controls.Add(btnClose);
            dgvRela = new DataGridViewEx { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
            this.Controls.Add(dgvRela);
            this.Controls.Add(lbTitle);
            this.Size = new Size(600, 150);
            this.Visible = false;
        }

        public void InIt()
        {
            dgvRela.AutoGenerateColumns = true;
        }

        /// <summary>
        /// 显示商品的关联数据
        /// </summary>
        public void ShowData(string title, DataTable dt)
        {
            lbTitle.Text = title;
            dgvRela.DataSource = dt;
        }
    }
}

namespace PubConsole.ExControl
{
    /// <summary>
    /// 单据状态印章 (已审核/已终止)
    /// </summary>
    public class UCPromStatus : UserControl
    {
        public Label lbStatus;

        public UCPromStatus()
        {
            lbStatus = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.Red, Font = new Font("宋体", 14f, FontStyle.Bold) };
            this.Controls.Add(lbStatus);
            this.Size = new Size(93, 55);
        }
    }
}
