namespace PubConsole.Gift
{
    partial class FrmGiftPayEx
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tbxInput = new TextBoxEx(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxMoney = new TextBoxEx(this.components);
            this.nKey = new NumKeyBoard();
            this.btnScanCode = new ButtonForPosNew();
            this.pictureBoxEx1 = new PictureBoxEx(this.components);
            this.lbGiftPayTip = new System.Windows.Forms.Label();
            this.plBottom.SuspendLayout();
            this.plMain.SuspendLayout();
            this.plTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.btnScanCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEx1)).BeginInit();
            this.SuspendLayout();
            // 
            // lbTitle
            // 
            this.lbTitle.ForeColor = System.Drawing.Color.White;
            this.lbTitle.Size = new System.Drawing.Size(380, 35);
            this.lbTitle.Text = "购物券付款";
            // 
            // plBottom
            // 
            this.plBottom.Location = new System.Drawing.Point(0, 340);
            this.plBottom.Size = new System.Drawing.Size(380, 0);
            // 
            // plMain
            // 
            this.plMain.Controls.Add(this.tbxInput);
            this.plMain.Controls.Add(this.tbxMoney);
            this.plMain.Controls.Add(this.lbGiftPayTip);
            this.plMain.Controls.Add(this.btnScanCode);
            this.plMain.Controls.Add(this.nKey);
            this.plMain.Controls.Add(this.label2);
            this.plMain.Controls.Add(this.label1);
            this.plMain.Size = new System.Drawing.Size(380, 305);
            // 
            // plTitle
            // 
            this.plTitle.BackColor = System.Drawing.Color.FromArgb(0, 175, 255);
            this.plTitle.Controls.Add(this.pictureBoxEx1);
            this.plTitle.Size = new System.Drawing.Size(380, 35);
            this.plTitle.Controls.SetChildIndex(this.lbTitle, 0);
            this.plTitle.Controls.SetChildIndex(this.pictureBoxEx1, 0);
            // 
            // tbxInput
            // 
            this.tbxInput.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxInput.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tbxInput.ImeMode = System.Windows.Forms.ImeMode.Close;
            this.tbxInput.Location = new System.Drawing.Point(75, 20);
            this.tbxInput.Name = "tbxInput";
            this.tbxInput.Size = new System.Drawing.Size(290, 29);
            this.tbxInput.TabIndex = 0;
            this.tbxInput.Leave += new System.EventHandler(this.tbxInput_Leave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(20, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(49, 19);
            this.label1.TabIndex = 1;
            this.label1.Text = "券号";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(20, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 19);
            this.label2.TabIndex = 2;
            this.label2.Text = "面额";
            // 
            // tbxMoney
            // 
            this.tbxMoney.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxMoney.Enabled = false;
            this.tbxMoney.Font = new System.Drawing.Font("宋体", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tbxMoney.ImeMode = System.Windows.Forms.ImeMode.Close;
            this.tbxMoney.Location = new System.Drawing.Point(75, 63);
            this.tbxMoney.Name = "tbxMoney";
            this.tbxMoney.Size = new System.Drawing.Size(290, 29);
            this.tbxMoney.TabIndex = 4;
            this.tbxMoney.Text = "0.00";
            this.tbxMoney.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.tbxMoney.Leave += new System.EventHandler(this.tbxMoney_Leave);
            // 
            // nKey
            // 
            this.nKey._setRoundRadius = 8;
            this.nKey.EnterTag = "{ENTER}";
            this.nKey.Location = new System.Drawing.Point(36, 106);
            this.nKey.Name = "nKey";
            this.nKey.OkBtnBaseColor = System.Drawing.Color.FromArgb(0, 160, 233);
            this.nKey.Size = new System.Drawing.Size(305, 164);
            this.nKey.TabIndex = 6;
            // 
            // btnScanCode
            // 
            this.btnScanCode.BackColor = System.Drawing.Color.Transparent;
            this.btnScanCode.BaseColor = System.Drawing.Color.FromArgb(0, 160, 249);
            this.btnScanCode.BeginColor = System.Drawing.Color.FromArgb(0, 160, 249);
            this.btnScanCode.BorderColor = System.Drawing.Color.Transparent;
            this.btnScanCode.DirectionColor = System.Drawing.Color.Transparent;
            this.btnScanCode.DisplayStyle = DisplayStyle.Func;
            this.btnScanCode.ForeColor = System.Drawing.Color.FromArgb(32, 32, 32);
            this.btnScanCode.HoverFlag = false;
            this.btnScanCode.ImageWidth = 28;
            this.btnScanCode.IsDirection = false;
            this.btnScanCode.IsDrawBorder = true;
            this.btnScanCode.IsGrass = false;
            this.btnScanCode.Location = new System.Drawing.Point(273, 18);
            this.btnScanCode.Margin = new System.Windows.Forms.Padding(1);
            this.btnScanCode.MyFont = new System.Drawing.Font("宋体", 11F, System.Drawing.FontStyle.Bold);
            this.btnScanCode.MyForeColor = System.Drawing.Color.White;
            this.btnScanCode.MyText = "扫电子券(F4)";
            this.btnScanCode.MyUpText = " ";
            this.btnScanCode.Name = "btnScanCode";
            this.btnScanCode.Size = new System.Drawing.Size(100, 33);
            this.btnScanCode.TabIndex = 7;
            this.btnScanCode.TabStop = false;
            this.btnScanCode.Visible = false;
            // 
            // pictureBoxEx1
            // 
            this.pictureBoxEx1.BackgroundImage = global::PubConsole.Properties.Resources.sixunpay;
            this.pictureBoxEx1.Location = new System.Drawing.Point(5, 7);
            this.pictureBoxEx1.Name = "pictureBoxEx1";
            this.pictureBoxEx1.Size = new System.Drawing.Size(86, 21);
            this.pictureBoxEx1.TabIndex = 1;
            this.pictureBoxEx1.TabStop = false;
            // 
            // lbGiftPayTip
            // 
            this.lbGiftPayTip.AutoSize = true;
            this.lbGiftPayTip.ForeColor = System.Drawing.Color.Red;
            this.lbGiftPayTip.Location = new System.Drawing.Point(49, 281);
            this.lbGiftPayTip.Name = "lbGiftPayTip";
            this.lbGiftPayTip.Size = new System.Drawing.Size(281, 12);
            this.lbGiftPayTip.TabIndex = 8;
            this.lbGiftPayTip.Text = "注意：线上礼券和线下礼券已合并在该界面进行核销";
            // 
            // FrmGiftPayEx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(380, 340);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmGiftPayEx";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "购物券付款";
            this.Load += new System.EventHandler(this.FrmGiftPay_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmGiftPay_KeyDown);
            this.plBottom.ResumeLayout(false);
            this.plMain.ResumeLayout(false);
            this.plMain.PerformLayout();
            this.plTitle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.btnScanCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxEx1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private TextBoxEx tbxInput;
        private TextBoxEx tbxMoney;
        private NumKeyBoard nKey;
        private ButtonForPosNew btnScanCode;
        private PictureBoxEx pictureBoxEx1;
        private System.Windows.Forms.Label lbGiftPayTip;
    }
}
