using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 按钮: ButtonColor为底色, NoBorderFrame为true时不画边框
    /// </summary>
    public class ButtonEx : Button
    {
        private Color _buttonColor = SystemColors.Control;
        private bool _noBorderFrame;

        /// <summary>
        /// 图文并排布局 (无图时同样居中): Mono 的叠放布局把标题区四边各缩 4 像素, 22 像素高的按钮放不下一行中文
        /// </summary>
        public ButtonEx()
        {
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public ButtonEx(IContainer container) : this()
        {
            container.Add(this);
        }

        public Color ButtonColor
        {
            get { return _buttonColor; }
            set { _buttonColor = value; BackColor = value; }
        }

        public Size ImageSize { get; set; } = new Size(16, 16);

        /// <summary>
        /// 透明前景色 (设计器给的 Color.Transparent) 画不出标题: 取父控件的前景色
        /// </summary>
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set { base.ForeColor = value.A == 0 ? Color.Empty : value; }
        }

        public bool NoBorderFrame
        {
            get { return _noBorderFrame; }
            set
            {
                _noBorderFrame = value;
                FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard;
                FlatAppearance.BorderSize = value ? 0 : 1;
            }
        }
    }

    /// <summary>
    /// 标签: UserProperty 为用户附加值
    /// </summary>
    public class LabelEx : Label
    {
        public LabelEx()
        {
        }

        public LabelEx(IContainer container) : this()
        {
            container.Add(this);
        }

        public string UserProperty { get; set; } = "";
    }

    /// <summary>
    /// 文本框: TextType 为录入类型 (5: 只显示)
    /// </summary>
    public class TextBoxEx : TextBox
    {
        private int _textType;

        public TextBoxEx()
        {
        }

        public TextBoxEx(IContainer container) : this()
        {
            container.Add(this);
        }

        public int TextType
        {
            get { return _textType; }
            set { _textType = value; if (value == 5) ReadOnly = true; }
        }
    }

    public class RadioButtonEx : RadioButton
    {
        public RadioButtonEx()
        {
        }

        public RadioButtonEx(IContainer container) : this()
        {
            container.Add(this);
        }
    }

    public class CheckBoxEx : CheckBox
    {
        public CheckBoxEx()
        {
        }

        public CheckBoxEx(IContainer container) : this()
        {
            container.Add(this);
        }
    }

    public class PictureBoxEx : PictureBox
    {
        public PictureBoxEx()
        {
        }

        public PictureBoxEx(IContainer container) : this()
        {
            container.Add(this);
        }
    }

    /// <summary>
    /// 面板: 按BorderType所指的边画一条BorderColor线 (Fill为四边, None不画)
    /// </summary>
    public class PanelEx : Panel
    {
        private Color _borderColor = Color.Transparent;
        private DockStyle _borderType = DockStyle.None;

        public PanelEx()
        {
            DoubleBuffered = true;
        }

        public PanelEx(IContainer container) : this()
        {
            container.Add(this);
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }

        public DockStyle BorderType
        {
            get { return _borderType; }
            set { _borderType = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_borderType == DockStyle.None || _borderColor == Color.Transparent)
                return;
            using (Pen pen = new Pen(_borderColor))
            {
                int r = Width - 1, b = Height - 1;
                if (_borderType == DockStyle.Top || _borderType == DockStyle.Fill) e.Graphics.DrawLine(pen, 0, 0, r, 0);
                if (_borderType == DockStyle.Bottom || _borderType == DockStyle.Fill) e.Graphics.DrawLine(pen, 0, b, r, b);
                if (_borderType == DockStyle.Left || _borderType == DockStyle.Fill) e.Graphics.DrawLine(pen, 0, 0, 0, b);
                if (_borderType == DockStyle.Right || _borderType == DockStyle.Fill) e.Graphics.DrawLine(pen, r, 0, r, b);
            }
        }
    }

    /// <summary>
    /// 带框面板: ShowBorder时外框BorderColor, 内框BorderColorAss
    /// </summary>
    public class PanelFrameEx : Panel
    {
        public PanelFrameEx()
        {
            DoubleBuffered = true;
        }

        public PanelFrameEx(IContainer container) : this()
        {
            container.Add(this);
        }

        public Color BorderColor { get; set; } = Color.Gray;
        public Color BorderColorAss { get; set; } = Color.LightGray;
        public bool ShowBorder { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!ShowBorder)
                return;
            using (Pen pen = new Pen(BorderColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
            using (Pen pen = new Pen(BorderColorAss))
                e.Graphics.DrawRectangle(pen, 1, 1, Width - 3, Height - 3);
        }
    }

    /// <summary>
    /// 标题面板: 显示Text与Image, 底边画BorderBottomColor线
    /// </summary>
    public class PanelFrameTitleEx : Panel
    {
        public PanelFrameTitleEx()
        {
            DoubleBuffered = true;
        }

        public PanelFrameTitleEx(IContainer container) : this()
        {
            container.Add(this);
        }

        public Color BorderBottomColor { get; set; } = Color.FromArgb(0, 160, 233);
        public ContentAlignment ImageAlign { get; set; } = ContentAlignment.MiddleLeft;
        public ContentAlignment TextAlign { get; set; } = ContentAlignment.MiddleLeft;
        public Image Image { get; set; }

        [Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle rect = ClientRectangle;
            if (Image != null)
            {
                int y = ImageAlign.ToString().StartsWith("Top") ? 0 : (Height - Image.Height) / 2;
                e.Graphics.DrawImage(Image, 2, y, Image.Width, Image.Height);
                rect = new Rectangle(Image.Width + 4, 0, Width - Image.Width - 4, Height);
            }
            TextFormatFlags flags = TextFormatFlags.VerticalCenter;
            if (TextAlign.ToString().EndsWith("Center")) flags |= TextFormatFlags.HorizontalCenter;
            else if (TextAlign.ToString().EndsWith("Right")) flags |= TextFormatFlags.Right;
            TextRenderer.DrawText(e.Graphics, Text, Font, rect, ForeColor, flags);
            using (Pen pen = new Pen(BorderBottomColor, 2))
                e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
        }
    }
}
