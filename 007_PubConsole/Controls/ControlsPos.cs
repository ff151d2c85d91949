using System;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 数字小键盘: 0-9, 小数点, 退格, 清除, 退出, 确定; 每次点击以 ClickBackEvent 送出键值
    /// ("{BACKSPACE}", "reset", "{ESC}", 确定键送 EnterTag)
    /// </summary>
    public class NumKeyBoard : UserControl
    {
        public delegate void ClickBackEventHandler(string value);

        public event ClickBackEventHandler ClickBackEvent;

        private readonly Button btnOk;

        public string EnterTag { get; set; } = "{ENTER}";
        public int _setRoundRadius { get; set; }

        public Color OkBtnBaseColor
        {
            get { return btnOk.BackColor; }
            set { btnOk.BackColor = value; }
        }

        public NumKeyBoard()
        {
            string[] keys = { "7", "8", "9", "{BACKSPACE}", "4", "5", "6", "reset", "1", "2", "3", "{ESC}", "0", ".", "00", "" };
            string[] texts = { "7", "8", "9", "←", "4", "5", "6", "清除", "1", "2", "3", "退出", "0", ".", "00", "确定" };
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 4 };
            for (int i = 0; i < 4; i++)
            {
                table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
                table.RowStyles.Add(new RowStyle(SizeType.Percent, 25));
            }
            for (int i = 0; i < keys.Length; i++)
            {
                Button btn = new KeyButton { Dock = DockStyle.Fill, Text = texts[i], Tag = keys[i], FlatStyle = FlatStyle.Flat, Margin = new Padding(1) };
                btn.Click += (s, e) =>
                {
                    string value = (string)((Button)s).Tag;
                    if (ClickBackEvent != null)
                        ClickBackEvent(value.Length == 0 ? EnterTag : value);
                };
                table.Controls.Add(btn, i % 4, i / 4);
            }
            btnOk = (Button)table.GetControlFromPosition(3, 3);
            btnOk.ForeColor = Color.White;
            this.Controls.Add(table);
        }

        /// <summary>
        /// 键盘按键不取焦点: 焦点留在输入框, 按键值才有去处
        /// </summary>
        private class KeyButton : Button
        {
            public KeyButton()
            {
                SetStyle(ControlStyles.Selectable, false);
            }
        }
    }

    /// <summary>
    /// POS 按钮: 上方小字 MyUpText, 中间 MyText, 底色 BaseColor (BeginColor 起的渐变), 可画边框
    /// </summary>
    public class ButtonForPosNew : Control, System.ComponentModel.ISupportInitialize
    {
        public Color BaseColor { get; set; } = Color.FromArgb(0, 160, 233);
        public Color BeginColor { get; set; } = Color.FromArgb(0, 160, 233);
        public Color BorderColor { get; set; } = Color.Transparent;
        public Color DirectionColor { get; set; } = Color.Transparent;
        public DisplayStyle DisplayStyle { get; set; }
        public bool HoverFlag { get; set; }
        public int ImageWidth { get; set; }
        public bool IsDirection { get; set; }
        public bool IsDrawBorder { get; set; }
        public bool IsGrass { get; set; }
        public Font MyFont { get; set; } = new Font("宋体", 11F);
        public Color MyForeColor { get; set; } = Color.White;
        public string MyText { get; set; } = "";
        public string MyUpText { get; set; } = "";

        public ButtonForPosNew()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            HoverFlag = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            HoverFlag = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = new Rectangle(0, 0, Width - 1, Height - 1);
            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, Width, Height), BeginColor, HoverFlag ? ControlPaint.Light(BaseColor) : BaseColor, 90F))
                e.Graphics.FillRectangle(brush, rect);
            if (IsDrawBorder && BorderColor != Color.Transparent)
                using (Pen pen = new Pen(BorderColor))
                    e.Graphics.DrawRectangle(pen, rect);
            if (!string.IsNullOrWhiteSpace(MyUpText))
                TextRenderer.DrawText(e.Graphics, MyUpText, Font, new Rectangle(0, 0, Width, Height / 3), MyForeColor, TextFormatFlags.Left);
            TextRenderer.DrawText(e.Graphics, MyText, MyFont, new Rectangle(ImageWidth, 0, Width - ImageWidth, Height), MyForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
