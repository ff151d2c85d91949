namespace PubConsole
{
    partial class UCPromData
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.rbExtItem = new RadioButtonEx(this.components);
            this.rbOnlItem = new RadioButtonEx(this.components);
            this.btnImport = new ButtonEx(this.components);
            this.btnExport = new ButtonEx(this.components);
            this.btnChoose = new ButtonEx(this.components);
            this.btnAdd = new ButtonEx(this.components);
            this.btnDel = new ButtonEx(this.components);
            this.btnFormaula = new ButtonEx(this.components);
            this.btnSet = new ButtonEx(this.components);
            this.btnRela = new ButtonEx(this.components);
            this.txtFind = new TextBoxEx(this.components);
            this.lbGivQty = new LabelEx(this.components);
            this.txtGivQty = new TextBoxEx(this.components);
            this.pnlGvData = new System.Windows.Forms.Panel();
            this.dgvData = new DataGridViewEx();
            this.ucItemRela = new UCItemRela();
            this.pnlGvData.SuspendLayout();
            this.SuspendLayout();
            // 
            // rbExtItem
            // 
            this.rbExtItem.AutoSize = true;
            this.rbExtItem.Checked = true;
            this.rbExtItem.Location = new System.Drawing.Point(5, 6);
            this.rbExtItem.Name = "rbExtItem";
            this.rbExtItem.Text = "不参与促销商品";
            // 
            // rbOnlItem
            // 
            this.rbOnlItem.AutoSize = true;
            this.rbOnlItem.Location = new System.Drawing.Point(120, 6);
            this.rbOnlItem.Name = "rbOnlItem";
            this.rbOnlItem.Text = "仅参与促销商品";
            // 
            // lbGivQty / txtGivQty
            // 
            this.lbGivQty.AutoSize = true;
            this.lbGivQty.Location = new System.Drawing.Point(5, 8);
            this.lbGivQty.Name = "lbGivQty";
            this.lbGivQty.Text = "赠送数量:";
            this.txtGivQty.Location = new System.Drawing.Point(70, 4);
            this.txtGivQty.Name = "txtGivQty";
            this.txtGivQty.Size = new System.Drawing.Size(60, 21);
            // 
            // buttons
            // 
            SetButton(this.btnImport, "btnImport", "导入", 285);
            SetButton(this.btnExport, "btnExport", "导出", 351);
            SetButton(this.btnChoose, "btnChoose", "选择", 417);
            SetButton(this.btnAdd, "btnAdd", "增行", 483);
            SetButton(this.btnDel, "btnDel", "删行", 548);
            SetButton(this.btnFormaula, "btnFormaula", "公式", 613);
            SetButton(this.btnSet, "btnSet", "设置", 679);
            SetButton(this.btnRela, "btnRela", "关联", 745);
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            this.btnChoose.Click += new System.EventHandler(this.btnChoose_Click);
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            this.btnFormaula.Click += new System.EventHandler(this.btnFormaula_Click);
            this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
            this.btnRela.Click += new System.EventHandler(this.btnRela_Click);
            // 
            // txtFind
            // 
            this.txtFind.Location = new System.Drawing.Point(811, 5);
            this.txtFind.Name = "txtFind";
            this.txtFind.Size = new System.Drawing.Size(120, 21);
            this.txtFind.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtFind_KeyDown);
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToAddRows = false;
            this.dgvData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvData.Name = "dgvData";
            // 
            // pnlGvData
            // 
            this.pnlGvData.Controls.Add(this.dgvData);
            this.pnlGvData.Location = new System.Drawing.Point(3, 32);
            this.pnlGvData.Name = "pnlGvData";
            this.pnlGvData.Size = new System.Drawing.Size(940, 200);
            // 
            // ucItemRela
            // 
            this.ucItemRela.Location = new System.Drawing.Point(3, 232);
            this.ucItemRela.Name = "ucItemRela";
            this.ucItemRela.Visible = false;
            // 
            // UCPromData
            // 
            this.Controls.Add(this.ucItemRela);
            this.Controls.Add(this.pnlGvData);
            this.Controls.Add(this.txtFind);
            this.Controls.Add(this.btnRela);
            this.Controls.Add(this.btnSet);
            this.Controls.Add(this.btnFormaula);
            this.Controls.Add(this.btnDel);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnChoose);
            this.Controls.Add(this.btnExport);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.txtGivQty);
            this.Controls.Add(this.lbGivQty);
            this.Controls.Add(this.rbOnlItem);
            this.Controls.Add(this.rbExtItem);
            this.Name = "UCPromData";
            this.Size = new System.Drawing.Size(948, 236);
            this.Load += new System.EventHandler(this.UCPromData_Load);
            this.SizeChanged += new System.EventHandler(this.UCPromData_SizeChanged);
            this.pnlGvData.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void SetButton(ButtonEx btn, string name, string text, int x)
        {
            btn.Location = new System.Drawing.Point(x, 3);
            btn.Name = name;
            btn.Size = new System.Drawing.Size(63, 25);
            btn.Text = text;
        }

        private RadioButtonEx rbExtItem;
        private RadioButtonEx rbOnlItem;
        private ButtonEx btnImport;
        private ButtonEx btnExport;
        internal ButtonEx btnChoose;
        private ButtonEx btnAdd;
        private ButtonEx btnDel;
        private ButtonEx btnFormaula;
        private ButtonEx btnSet;
        private ButtonEx btnRela;
        private TextBoxEx txtFind;
        private LabelEx lbGivQty;
        private TextBoxEx txtGivQty;
        private System.Windows.Forms.Panel pnlGvData;
        private DataGridViewEx dgvData;
        private UCItemRela ucItemRela;
    }
}
