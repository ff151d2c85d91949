using System;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 当前皮肤
    /// </summary>
    public static class Theme
    {
        public static ITheme CurrentTheme;
    }

    /// <summary>
    /// 窗体基类: 加载时取默认皮肤(SetThemeInit)并应用(ResetTheme)
    /// </summary>
    public class FrmBase : Form, IThemeControl
    {
        public FrmBase()
        {
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Font = new Font("宋体", 9F);
        }

        /// <summary>
        /// 促销方案单的商品明细(FrmSheetProm)
        /// </summary>
        protected UCPromData ucData;

        public ITheme ThisTheme { get; set; }

        /// <summary>
        /// 应用皮肤
        /// </summary>
        public virtual void ResetTheme()
        {
            IThemeBaseForm theme = this.ThisTheme as IThemeBaseForm;
            if (theme != null)
            {
                this.BackColor = theme.BaseFormBackgroundColor;
                this.ForeColor = theme.BaseFormForeColor;
            }
        }

        /// <summary>
        /// 取默认皮肤
        /// </summary>
        public virtual void SetThemeInit()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!this.DesignMode)
            {
                SetThemeInit();
                if (Theme.CurrentTheme != null)
                {
                    this.ThisTheme = Theme.CurrentTheme;
                    ResetTheme();
                }
                FitButtons(this);
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// 按钮用图文并排布局, 与 ButtonEx 相同: Mono 的叠放布局把标题区四边各缩 4 像素, 23 像素高的按钮画不出中文标题
        /// </summary>
        private static void FitButtons(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                if (c is Button && c.Height < 30)
                    ((Button)c).TextImageRelation = TextImageRelation.ImageBeforeText;
                FitButtons(c);
            }
        }
    }

    /// <summary>
    /// 无边框子窗体: 标题栏(plTitle, lbTitle), 主体(plMain), 底栏(plBottom); InitBorder 画边框并可拖动标题栏
    /// </summary>
    public class FrmChild : FrmBase
    {
        protected Panel plTitle;
        protected Label lbTitle;
        protected Panel plMain;
        protected Panel plBottom;
        private Point _mouseOffset;

        public FrmChild()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            plMain = new Panel { Dock = DockStyle.Fill };
            plBottom = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            plTitle = new Panel { Dock = DockStyle.Top, Height = 36, BackColor = Color.FromArgb(0, 160, 233) };
            lbTitle = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleCenter };
            plTitle.Controls.Add(lbTitle);
            this.Controls.Add(plMain);
            this.Controls.Add(plBottom);
            this.Controls.Add(plTitle);
        }

        /// <summary>
        /// 标题取窗体Text, 画边框, 标题栏可拖动窗体
        /// </summary>
        public void InitBorder()
        {
            lbTitle.Text = this.Text;
            this.Padding = new Padding(1);
            lbTitle.MouseDown += (s, e) => { _mouseOffset = new Point(-e.X, -e.Y); };
            lbTitle.MouseMove += (s, e) =>
            {
                if (e.Button == MouseButtons.Left)
                {
                    Point p = Control.MousePosition;
                    p.Offset(_mouseOffset.X - lbTitle.Left, _mouseOffset.Y - lbTitle.Top);
                    this.Location = p;
                }
            };
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen pen = new Pen(plTitle.BackColor))
                e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }

    /// <summary>
    /// 通用皮肤: 以给定颜色为标题色
    /// </summary>
    public class UseTheme : ITheme, IThemeFrmLock
    {
        protected Color _themeColor;

        public UseTheme(Color themeColor)
        {
            _themeColor = themeColor.IsEmpty ? Color.FromArgb(0, 160, 233) : themeColor;
        }

        public virtual int Code { get { return 0; } }

        public void Init()
        {
        }

        public Color BaseFormBackgroundColor { get { return Color.White; } }
        public Color BaseFormForeColor { get { return Color.Black; } }
        public Color BaseFormTitleColor { get { return _themeColor; } }
        public Color FrmLock_TxtFillColor { get { return Color.White; } }
        public Color FrmLock_TxtRectColor { get { return _themeColor; } }
        public Color FrmLock_TxtForeColor { get { return Color.Black; } }
        public Color FrmLock_btnFillColor { get { return _themeColor; } }
        public Color FrmLock_btnForeColor { get { return Color.White; } }
        public Color FrmLock_btnRectColor { get { return _themeColor; } }
    }

    /// <summary>
    /// sxpospro11 的皮肤
    /// </summary>
    public class Sxpospro11Theme : UseTheme
    {
        public Sxpospro11Theme(Color themeColor) : base(themeColor)
        {
        }

        public override int Code { get { return 1; } }
    }

    /// <summary>
    /// 表格的全局外观
    /// </summary>
    public static class SIGListVar
    {
        public static BorderStyle DgvBorderStyle = BorderStyle.FixedSingle;
        public static Color DgvBackColor = Color.White;
        public static Color DgvRowColor = Color.FromArgb(245, 247, 250);
    }
}
