using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace PubConsole
{
    /// <summary>
    /// 会员拉新锁客设置: 下载本店的云二维码 (PromManager.WXSaveQRCodeRequest, 保存为 guid.jpg 并存入数据库) 并显示,
    /// 顾客扫码即关注本店; 权限串第一位为 1 才可下载
    /// </summary>
    public class FrmAISetting : FrmBase
    {
        private PromManager _promManager;
        private string _grantString;
        internal PictureBox picQr;
        internal Label lbMsg;
        internal Button btnDownload;

        public FrmAISetting(PromManager promManager, string grantString)
        {
            _promManager = promManager;
            _grantString = SISString.Str2Str(grantString);
            InitializeComponent();
            ShowQrCode();
        }

        private void InitializeComponent()
        {
            this.Text = "会员拉新锁客设置";
            this.Width = 360;
            this.Height = 420;
            this.StartPosition = FormStartPosition.CenterScreen;
            picQr = new PictureBox { Left = 60, Top = 16, Width = 220, Height = 220, SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
            lbMsg = new Label { Left = 16, Top = 248, Width = 310, Height = 48 };
            btnDownload = new Button { Text = "下载云二维码", Left = 60, Top = 310, Width = 110, Enabled = _grantString.StartsWith("1") };
            btnDownload.Click += btnDownload_Click;
            Button btnClose = new Button { Text = "关闭", Left = 190, Top = 310, Width = 90 };
            btnClose.Click += (s, e) => this.Close();
            this.Controls.AddRange(new Control[] { picQr, lbMsg, btnDownload, btnClose });
        }

        /// <summary>
        /// WXSaveQRCodeRequest 保存的图片文件
        /// </summary>
        private string QrFile()
        {
            string guid = new GCommonBll(SpContext.GetMcContext().SParam.dbHelper).GetSysParm("boss3autoreg_guid");
            if (guid == "")
            {
                guid = "yunQrCode";
            }
            return Path.Combine(Environment.CurrentDirectory, guid + ".jpg");
        }

        private void ShowQrCode()
        {
            string file = QrFile();
            if (File.Exists(file))
            {
                using (Image img = Image.FromFile(file))
                {
                    picQr.Image = new Bitmap(img);
                }
            }
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            Download();
        }

        internal ResultClass Download()
        {
            ResultClass res = JsonConvert.DeserializeObject<ResultClass>(_promManager.WXSaveQRCodeRequest());
            lbMsg.Text = res.ErrorMessage;
            if (res.ErrorCode == "1")
            {
                ShowQrCode();
            }
            return res;
        }
    }
}
