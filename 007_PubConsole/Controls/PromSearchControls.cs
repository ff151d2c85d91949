using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    /// <summary>
    /// 编码选择框: 标题 + 名称框 + 选择按钮; 选中后 Value 为名称, OrgiValue 为编码(多选时逗号分隔)
    /// </summary>
    public class UCSearchCode : UserControl
    {
        private Label lbTitle;
        private TextBox txtValue;
        private Button btnSearch;
        private string _orgiValue = "";

        public event EventHandler SelectRetBack;

        public UCSearchCode()
        {
            lbTitle = new Label { AutoSize = false, Width = 70, Dock = DockStyle.Left, TextAlign = ContentAlignment.MiddleRight };
            txtValue = new TextBox { Dock = DockStyle.Left, Width = 200 };
            btnSearch = new Button { Text = "...", Width = 28, Dock = DockStyle.Left };
            btnSearch.Click += new EventHandler(btnSearch_Click);
            this.Controls.Add(btnSearch);
            this.Controls.Add(txtValue);
            this.Controls.Add(lbTitle);
        }

        public SearchCodeFlag SearchFlag { get; set; }
        public InterfaceFlag IFlag { get; set; }
        public bool MuteChoose { get; set; }
        public bool ShowName { get; set; }
        public object BackValue { get; set; }
        public string CodeName { get; set; }
        public int ValueMaxLength { get; set; }

        public string Title
        {
            get { return lbTitle.Text; }
            set { lbTitle.Text = value; }
        }

        public bool TitleIsVisble
        {
            get { return lbTitle.Visible; }
            set { lbTitle.Visible = value; }
        }

        public int CtlWidth
        {
            get { return txtValue.Width; }
            set { txtValue.Width = value; }
        }

        public string Value
        {
            get { return txtValue.Text; }
            set { txtValue.Text = value; }
        }

        public string OrgiValue
        {
            get { return _orgiValue; }
            set { _orgiValue = value ?? ""; }
        }

        public bool isButtonEnable
        {
            get { return btnSearch.Enabled; }
            set { btnSearch.Enabled = value; }
        }

        public bool isEnable
        {
            get { return txtValue.Enabled; }
            set { txtValue.Enabled = value; }
        }

        public bool isReadOnly
        {
            get { return txtValue.ReadOnly; }
            set { txtValue.ReadOnly = value; }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            FrmSearchCode frm = new FrmSearchCode(SearchFlag, Title.TrimEnd(':', '：'), MuteChoose, IFlag);
            if (frm.ShowDialog() != DialogResult.OK)
                return;
            OrgiValue = frm.Value;
            CodeName = frm.CodeName;
            BackValue = frm.Value;
            Value = frm.Value.IndexOf(',') >= 0 ? "多门店" : frm.CodeName;
            if (SelectRetBack != null)
                SelectRetBack(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// 编码+名称选择框: Value 为编码, ObjName/TexBoxObjName 为名称; 按钮点击时先交给 ButtonClick 订阅者
    /// </summary>
    public class UCSearchCodeName : UserControl
    {
        private Label lbTitle;
        private TextBox txtValue;
        private TextBox txtName;
        private Button btnSearch;

        public event EventHandler ButtonClick;

        public UCSearchCodeName()
        {
            lbTitle = new Label { AutoSize = false, Width = 80, Dock = DockStyle.Left, TextAlign = ContentAlignment.MiddleRight };
            txtValue = new TextBox { Dock = DockStyle.Left, Width = 100 };
            btnSearch = new Button { Text = "...", Width = 28, Dock = DockStyle.Left };
            txtName = new TextBox { Dock = DockStyle.Left, Width = 113, ReadOnly = true };
            btnSearch.Click += new EventHandler(btnSearch_Click);
            this.Controls.Add(txtName);
            this.Controls.Add(btnSearch);
            this.Controls.Add(txtValue);
            this.Controls.Add(lbTitle);
        }

        public SearchCodeFlag SearchFlag { get; set; }
        public InterfaceFlag IFlag { get; set; }
        public List<string> QueryValues { get; set; }
        public bool IsCancelTxtValueLeave { get; set; }
        public bool IsValidate { get; set; }

        public TextBox TexBoxObjName
        {
            get { return txtName; }
        }

        public string Title
        {
            get { return lbTitle.Text; }
            set { lbTitle.Text = value; }
        }

        public string Value
        {
            get { return txtValue.Text; }
            set { txtValue.Text = value; }
        }

        public string ObjName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        public int Ctl1Width
        {
            get { return txtValue.Width; }
            set { txtValue.Width = value; }
        }

        public int Ctl2Width
        {
            get { return txtName.Width; }
            set { txtName.Width = value; }
        }

        public bool isButtonEnable
        {
            get { return btnSearch.Enabled; }
            set { btnSearch.Enabled = value; }
        }

        public bool isEnable
        {
            get { return txtValue.Enabled; }
            set { txtValue.Enabled = value; }
        }

        public bool isReadOnly
        {
            get { return txtValue.ReadOnly; }
            set { txtValue.ReadOnly = value; }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            if (ButtonClick != null)
            {
                ButtonClick(this, e);
                return;
            }
            FrmSearchCode frm = new FrmSearchCode(SearchFlag, Title.TrimEnd(':', '：'), false, IFlag);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                Value = frm.Value;
                ObjName = frm.CodeName;
            }
        }
    }
}
