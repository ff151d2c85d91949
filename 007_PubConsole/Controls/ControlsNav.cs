using System;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 页签外观样式
    /// </summary>
    public enum TabStyle
    {
        None,
        Default,
        VisualStudio,
        Rounded,
        Angled,
        Chrome,
        IE8,
        VS2010
    }

    /// <summary>
    /// 页签外观参数
    /// </summary>
    public class TabStyleProvider
    {
        public Color BorderColor { get; set; } = SystemColors.ControlDark;
        public Color BorderColorHot { get; set; } = SystemColors.ControlDark;
        public Color BorderColorSelected { get; set; } = SystemColors.ControlDark;
        public Color CloserColor { get; set; } = Color.DarkGray;
        public bool FocusTrack { get; set; }
        public bool HotTrack { get; set; } = true;
        public ContentAlignment ImageAlign { get; set; } = ContentAlignment.MiddleRight;
        public float Opacity { get; set; } = 1F;
        public int Overlap { get; set; }
        public Point Padding { get; set; } = new Point(6, 3);
        public bool ShowTabCloser { get; set; }
        public Color TextColor { get; set; } = SystemColors.ControlText;
        public Color TextColorDisabled { get; set; } = SystemColors.ControlDark;
        public Color TextColorSelected { get; set; } = SystemColors.ControlText;
    }

    /// <summary>
    /// 页签控件: DisplayStyle 选外观, DisplayStyleProvider 给颜色与边距 (Padding 作用到页签)
    /// </summary>
    public class TabControlNav : TabControl
    {
        private readonly TabStyleProvider _provider = new TabStyleProvider();

        public TabStyle DisplayStyle { get; set; } = TabStyle.Default;

        public TabStyleProvider DisplayStyleProvider
        {
            get { return _provider; }
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.Padding = _provider.Padding;
            this.HotTrack = _provider.HotTrack;
        }
    }

    /// <summary>
    /// 工具条: 窗体未激活时第一次点击也执行按钮
    /// </summary>
    public class ToolStripEx : ToolStrip
    {
        private const int WM_MOUSEACTIVATE = 0x21;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_MOUSEACTIVATE && this.CanFocus && !this.Focused)
                this.Focus();
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// 键盘钩子: 挂上后本进程窗口的按键都先经过 OnKeyDownEvent (UnHook 后停止)
    /// </summary>
    public class KeyboardHook : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_SYSKEYDOWN = 0x104;
        private bool _hooked;

        public event KeyEventHandler OnKeyDownEvent;

        public void SetHook()
        {
            if (_hooked)
                return;
            Application.AddMessageFilter(this);
            _hooked = true;
        }

        public void UnHook()
        {
            if (!_hooked)
                return;
            Application.RemoveMessageFilter(this);
            _hooked = false;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if ((m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN) && OnKeyDownEvent != null)
            {
                Keys key = (Keys)((int)m.WParam.ToInt64() & 0xFFFF) | Control.ModifierKeys;
                KeyEventArgs e = new KeyEventArgs(key);
                OnKeyDownEvent(this, e);
                return e.Handled;
            }
            return false;
        }
    }

    /// <summary>
    /// 单元格编辑回调
    /// </summary>
    public delegate void DlgCellEndEdit(object sender, DataGridViewCellEventArgs e);
    public delegate void DlgCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e);

    /// <summary>
    /// 日期录入: 标题 + 日期框; EndDate 为true时取值为当天 23:59:59
    /// </summary>
    public class UCDateTime : UserControl
    {
        private Label lbTitle;
        private DateTimePicker dtpValue;

        public event Action OnValueChanged;
        public event KeyEventHandler OnKeyDown;

        public UCDateTime()
        {
            lbTitle = new Label { Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleRight };
            dtpValue = new DateTimePicker { Dock = DockStyle.Left, Width = 130, Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd" };
            this.Controls.Add(dtpValue);
            this.Controls.Add(lbTitle);
            this.Height = dtpValue.Height;
            dtpValue.ValueChanged += (s, e) => { if (OnValueChanged != null) OnValueChanged(); };
            dtpValue.KeyDown += (s, e) => { if (OnKeyDown != null) OnKeyDown(this, e); };
        }

        public bool EndDate { get; set; }

        public DateTime DateValue
        {
            get { return EndDate ? dtpValue.Value.Date.AddDays(1).AddSeconds(-1) : dtpValue.Value.Date; }
            set { dtpValue.Value = value; }
        }

        public string Title
        {
            get { return lbTitle.Text; }
            set { lbTitle.Text = value; }
        }

        public bool TitleAutoSize
        {
            get { return lbTitle.AutoSize; }
            set { lbTitle.AutoSize = value; }
        }

        public ContentAlignment TitleTextAlign
        {
            get { return lbTitle.TextAlign; }
            set { lbTitle.TextAlign = value; }
        }

        public int CtlWidth
        {
            get { return dtpValue.Width; }
            set { dtpValue.Width = value; }
        }

        public string CustomFormat
        {
            get { return dtpValue.CustomFormat; }
            set { dtpValue.CustomFormat = value; }
        }

        public DateTimePickerFormat Format
        {
            get { return dtpValue.Format; }
            set { dtpValue.Format = value; }
        }

        public bool IsEnable
        {
            get { return dtpValue.Enabled; }
            set { dtpValue.Enabled = value; }
        }
    }
}
