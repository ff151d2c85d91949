using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PubConsole.BLL;

namespace PubConsole.Invoice
{
    /// <summary>
    /// 电子发票设置: 按门店维护开票接口设置 (t_rm_invoice_setting), 删除所选设置, 为税号申请授权 (Authorize),
    /// 以当前设置开一张测试发票并以 FrmQrcode 显示二维码. GrantString 首位为 "1" 时可保存/删除.
    /// </summary>
    public class FrmInvoiceSetting : FrmBase
    {
        private readonly string _grant;
        private InvoiceBll _bll;
        private TextBox[] _txt;
        private Button btnSave;
        private Button btnDel;
        private Button btnAuth;
        private Button btnTest;
        internal DataGridView dgvData;

        private static readonly string[] Fields = { "invoice_branch_no", "invoice_api_url", "invoice_api_identity", "invoice_api_appsecret",
            "invoice_api_taxno", "invoice_api_phone", "invoice_api_address", "invoice_api_account", "invoiceLine" };
        private static readonly string[] Titles = { "门店", "接口地址", "身份认证", "密钥", "税号", "电话", "地址", "银行账户", "票种" };

        public FrmInvoiceSetting(string grantString)
        {
            _grant = SISString.Str2Str(grantString);
            _bll = new InvoiceBll(SpContext.GetMcContext().SInvoiceParm.dbHelper);
            InitializeComponent();
            LoadData();
        }

        private void InitializeComponent()
        {
            this.Text = "电子发票设置";
            this.Width = 900;
            this.Height = 560;
            this.StartPosition = FormStartPosition.CenterScreen;
            Panel plTop = new Panel { Dock = DockStyle.Top, Height = 96 };
            _txt = new TextBox[Fields.Length];
            for (int i = 0; i < Fields.Length; i++)
            {
                int x = 8 + (i % 5) * 176, y = 8 + (i / 5) * 28;
                plTop.Controls.Add(new Label { Text = Titles[i], Left = x, Top = y + 4, Width = 56 });
                _txt[i] = new TextBox { Left = x + 58, Top = y, Width = 110, Name = Fields[i] };
                plTop.Controls.Add(_txt[i]);
            }
            btnSave = new Button { Text = "保存(&S)", Left = 8, Top = 64, Width = 80, Enabled = _grant.StartsWith("1") };
            btnDel = new Button { Text = "删除(&D)", Left = 96, Top = 64, Width = 80, Enabled = _grant.StartsWith("1") };
            btnAuth = new Button { Text = "授权(&A)", Left = 184, Top = 64, Width = 80 };
            btnTest = new Button { Text = "测试开票(&T)", Left = 272, Top = 64, Width = 100 };
            btnSave.Click += btnSave_Click;
            btnDel.Click += btnDel_Click;
            btnAuth.Click += btnAuth_Click;
            btnTest.Click += btnTest_Click;
            plTop.Controls.AddRange(new Control[] { btnSave, btnDel, btnAuth, btnTest });
            dgvData = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, BorderStyle = SIGListVar.DgvBorderStyle, BackgroundColor = SIGListVar.DgvBackColor };
            dgvData.SelectionChanged += dgvData_SelectionChanged;
            this.Controls.Add(dgvData);
            this.Controls.Add(plTop);
        }

        internal void LoadData()
        {
            dgvData.DataSource = _bll.GetInvoiceSetting();
        }

        private void dgvData_SelectionChanged(object sender, EventArgs e)
        {
            DataRowView row = dgvData.CurrentRow == null ? null : dgvData.CurrentRow.DataBoundItem as DataRowView;
            if (row == null) return;
            for (int i = 0; i < Fields.Length; i++)
                _txt[i].Text = SISString.TryStr(row[Fields[i]]);
        }

        /// <summary>
        /// 保存界面上的设置, 并重新载入开票参数
        /// </summary>
        internal bool SaveSetting()
        {
            if (_txt[0].Text.Trim() == "" || _txt[1].Text.Trim() == "" || _txt[4].Text.Trim() == "")
            {
                MessageBox.Show("门店、接口地址、税号不能为空！", this.Text);
                return false;
            }
            bool ok = _bll.InsertInvoiceSetting(_txt[0].Text.Trim(), _txt[1].Text.Trim(), _txt[2].Text.Trim(), _txt[3].Text.Trim(), _txt[4].Text.Trim(),
                _txt[5].Text.Trim(), _txt[6].Text.Trim(), _txt[7].Text.Trim(), _txt[8].Text.Trim() == "" ? "p" : _txt[8].Text.Trim());
            SpContext.GetMcContext().SInvoiceParm.InvoiceSetingList = _bll.ConvertToSettingList(_bll.GetInvoiceSetting());
            LoadData();
            return ok;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (SaveSetting())
                    MessageBox.Show("保存成功！", this.Text);
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                MessageBox.Show(ex.Message, this.Text);
            }
        }

        private void btnDel_Click(object sender, EventArgs e)
        {
            DataRowView row = dgvData.CurrentRow == null ? null : dgvData.CurrentRow.DataBoundItem as DataRowView;
            if (row == null) return;
            if (MessageBox.Show("确定删除所选设置？", this.Text, MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            _bll.DelInvoiceSetting(SISString.TryInt(row["id"]));
            SpContext.GetMcContext().SInvoiceParm.InvoiceSetingList = _bll.ConvertToSettingList(_bll.GetInvoiceSetting());
            LoadData();
        }

        private void btnAuth_Click(object sender, EventArgs e)
        {
            string ret = new InvoiceManager().CallProm("Authorize", Uri.EscapeDataString(_txt[4].Text.Trim()));
            InvoiceResult res = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceResult>(ret);
            if (res.ErrorCode == "1")
                SpContext.GetMcContext().SInvoiceParm.taxnumTokenList = _bll.ConvertTotokenList(_bll.GetInvoiceToken());
            MessageBox.Show(res.ErrorCode == "1" ? "授权成功！" : res.ErrorMessage, this.Text);
        }

        /// <summary>
        /// 以所选门店的设置开一张一元的测试发票, 成功时显示其二维码
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            string orderno = "TEST" + DateTime.Now.ToString("yyyyMMddHHmmss");
            string json = "{\"orderno\":\"" + orderno + "\",\"invoice_branch_no\":\"" + _txt[0].Text.Trim() + "\",\"ordertotal\":\"1.00\",\"kptype\":\"1\",\"clerk\":\""
                + SpContext.GetMcContext().SInvoiceParm.OperId + "\",\"detail\":[{\"goodsname\":\"测试商品\",\"num\":\"1\",\"price\":\"1.00\",\"taxrate\":\"0.13\",\"hsbz\":\"1\"}]}";
            string ret = new InvoiceManager().CallProm("InvoiceScanCode", Uri.EscapeDataString(json));
            InvoiceResult res = Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceResult>(ret);
            if (res.ErrorCode != "1")
            {
                MessageBox.Show(res.ErrorMessage, this.Text);
                return;
            }
            byte[] png = Convert.FromBase64String(SISString.TryStr(res.ResData));
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream(png))
            {
                new FrmQrcode(Image.FromStream(ms)).ShowDialog(this);
            }
        }
    }
}
