/*
 * A partial WinForms user control that shows one grid of promotion data under a row of tool
 * buttons, and places, shows or hides those buttons according to the kind of data it holds and the
 * rule code. The host sets RuleNo and TypeFlag, then calls Init, which lays out the buttons for
 * that kind and, outside design mode, calls InitDetailComponent to build the grid columns, rebind
 * any stored table and hook the grid events. Load supplies default edit delegates and sets up the
 * nested item-relation panel from the shared context parameters. SizeChanged stretches the grid
 * panel and that panel to the control's size. SetEnabled turns the editing controls and the grid's
 * read-only state on or off together.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    public partial class UCPromData : UserControl
    {
        #region 属性
        
        /// <summary>
        /// Rule code. Init reads its first and last letters and searches for it in fixed code
        /// lists, and InitDetailComponent uses it to build the grid layout key, so set it before
        /// calling Init.
        /// </summary>
        public string RuleNo
        {
            set { _ruleNo = value; }
            get { return _ruleNo; }
        }

        public string RandMode
        {
            set { _randMode = value; }
            get { return _randMode; }
        }

        /// <summary>
        /// Picks which branch of Init lays out the buttons. It defaults to MainItem, so a host that
        /// never sets it gets the MainItem layout.
        /// </summary>
        public PromDataType TypeFlag
        {
            set { _typeFlag = value; }
            get { return _typeFlag; }
        }

        /// <summary>
        /// These control properties only read or replace the designer field. Assigning a new
        /// control changes which control later code in this class works on, but the setter does not
        /// add that control to the Controls collection.
        /// </summary>
        public RadioButtonEx RbExtItem
        {
            set { rbExtItem = value; }
            get { return rbExtItem; }
        }

        public RadioButtonEx RbOnlItem
        {
            set { rbOnlItem = value; }
            get { return rbOnlItem; }
        }

        public ButtonEx BtnChoose
        {
            set { btnChoose = value; }
            get { return btnChoose; }
        }

        public ButtonEx BtnAdd
        {
            set { btnAdd = value; }
            get { return btnAdd; }
        }

        public ButtonEx BtnDel
        {
            set { btnDel = value; }
            get { return btnDel; }
        }

        public ButtonEx BtnImport
        {
            set { btnImport = value; }
            get { return btnImport; }
        }

        public ButtonEx BtnExport
        {
            set { btnExport = value; }
            get { return btnExport; }
        }

        public ButtonEx BtnFormaula
        {
            set { btnFormaula = value; }
            get { return btnFormaula; }
        }

        public ButtonEx BtnSet
        {
            set { btnSet = value; }
            get { return btnSet; }
        }

        public DataGridViewEx DgvData
        {
            set { dgvData = value; }
            get { return dgvData; }
        }

        public UCItemRela ItemRela
        {
            set { ucItemRela = value; }
            get { return ucItemRela; }
        }

        public LabelEx LbGivQty
        {
            set { lbGivQty = value; }
            get { return lbGivQty; }
        }

        public TextBoxEx TxtGivQty
        {
            set { txtGivQty = value; }
            get { return txtGivQty; }
        }

        public string BranchList
        {
            set; get;
        }

        /// <summary>
        /// 是否需要行号
        /// </summary>
        public bool NeedRowId
        {
            set; get;
        }

        /// <summary>
        /// 是否是主商品附件
        /// </summary>
        public bool IsMainData
        {
            set; get;
        }

        /// <summary>
        /// 记录当前修改行号
        /// </summary>
        public int RowId
        {
            set; get;
        }
        #endregion
        #region 变量
        
        /// <summary>
        /// Shared context taken in the constructor. Load and Init read display formats, price
        /// rights and the product id from its SParam.
        /// </summary>
        private SpContext _spCon;
        /// <summary>
        /// Stays null when the context has no SParam at construction time.
        /// </summary>
        private DBHelper _helper;
        PromSheetMasterBll _bll = new PromSheetMasterBll();
        /// <summary>
        /// Prefix of the grid layout key, joined with RuleNo in InitDetailComponent; for example
        /// rule "FIA" gives the key "PromEdit_FIA".
        /// </summary>
        private string _frmName = "PromEdit_";
        private string _ruleNo = string.Empty;
        private string _randMode = string.Empty;
        private PromDataType _typeFlag = PromDataType.MainItem;//见参数定义
        public string IsFlag = "0";//0,表示不收货,1,表示收货

        /// <summary>
        /// Load fills these with this control's own grid handlers only when they are still null, so
        /// a host can assign its own before the control loads.
        /// </summary>
        public DlgCellEndEdit InsCellEndEdit;
        public DlgCellBeginEdit InsCellBeginEdit;
        public int CurFindRowIndex
        {
            get { return _curFindRowIndex; }
            set { _curFindRowIndex = value; }
        }
        /// <summary>
        /// -1 means no current row, column or find row; Init resets the find row to -1 each time it
        /// runs.
        /// </summary>
        private int _curRIndex = -1;
        private int _curCIndex = -1;
        private int _curFindRowIndex = -1;//当前查找行
        #endregion

        /// <summary>
        /// The context is fetched before InitializeComponent, and _helper is taken from it only
        /// when SParam exists. The grid's tooltips and Enter-key movement are set once, right after
        /// the designer controls exist.
        /// </summary>
        public UCPromData()
        {
            _spCon = SpContext.GetMcContext();
            if (_spCon.SParam != null)
                _helper = _spCon.SParam.dbHelper;
            InitializeComponent();
            dgvData.ShowCellToolTips = false;
            dgvData.EnterToNextCell = SpContext.EnterToNextCell;
        }

        #region 窗体属性变化处理
        
        /// <summary>
        /// Sets the same flag on the radio buttons, action buttons and give-quantity box, and the
        /// grid becomes read-only when the flag is false. btnRela and txtFind are not touched and
        /// keep their current state.
        /// </summary>
        public void SetEnabled(bool bEnabled)
        {
            rbExtItem.Enabled = bEnabled;
            rbOnlItem.Enabled = bEnabled;
            btnChoose.Enabled = bEnabled;
            btnAdd.Enabled = bEnabled;
            btnDel.Enabled = bEnabled;
            btnImport.Enabled = bEnabled;
            btnExport.Enabled = bEnabled;
            btnFormaula.Enabled = bEnabled;
            btnSet.Enabled = bEnabled;
            txtGivQty.Enabled = bEnabled;
            if (bEnabled)
                dgvData.ReadOnly = false;
            else
                dgvData.ReadOnly = true;
        }

        public bool IsChange
        {
            get { return _isChange; } 
            set { _isChange = value; }
        }

        private Object _backUpData = null;
        private bool _isFormmuala = false;
        public FrmSheetProm FrmProm;
        private bool _isChange = false;
        /// <summary>
        /// Table that InitDetailComponent rebinds to the grid after the columns are rebuilt; it is
        /// rebound only while it is non-null.
        /// </summary>
        DataTable _dtSource = null;
        /// <summary>
        /// Start X positions filled in by Init; only the MainItem branch places buttons at them.
        /// </summary>
        int _sBtnImportX;
        int _sBtnExportX;
        int _sBtnChooseX;
        int _sBtnAddX;
        int _sBtnDelX;
        int _sbtnFormaulaX;
        bool _bDeleteRow = false;

        /// <summary>
        /// The grid panel runs to 5 pixels short of the right edge and 2 pixels short of the
        /// bottom, and the relation panel is pinned to the same bottom strip at the same width.
        /// Example: a 800x500 control with the grid panel at (10,40) gives a panel 785 wide and 458
        /// high; a relation panel 150 high is placed at Y = 500 - 150 - 2 = 348, inside the grid
        /// panel's area.
        /// </summary>
        private void UCPromData_SizeChanged(object sender, EventArgs e)
        {
            pnlGvData.Width = this.Width - pnlGvData.Location.X - 5;
            pnlGvData.Height = this.Height - pnlGvData.Location.Y - 2;
            ucItemRela.Location = new Point(pnlGvData.Location.X, this.Height - ucItemRela.Height - 2);
            ucItemRela.Width = pnlGvData.Width;
        }

        /// <summary>
        /// Init is called here only in design mode, so the designer preview shows a layout. At run
        /// time it runs only when something outside calls it. The run-time branch configures the
        /// relation panel before calling its InIt.
        /// </summary>
        private void UCPromData_Load(object sender, EventArgs e)
        {
            if (InsCellEndEdit == null)
                InsCellEndEdit = new DlgCellEndEdit(dgvData_CellEndEdit);
            if (InsCellBeginEdit == null)
                InsCellBeginEdit = new DlgCellBeginEdit(dgvData_CellBeginEdit);
            if (this.DesignMode)
                Init();
            if (!this.DesignMode)
            {
                ucItemRela.PriceRight = _spCon.SParam.PriceRight;
                // Removing the handler before adding it keeps exactly one subscription even if
                // Load runs more than once.
                ucItemRela.OnCloseItemRela -= new UCItemRela.CloseRelaDelegate(CloseItemRela);
                ucItemRela.OnCloseItemRela += new UCItemRela.CloseRelaDelegate(CloseItemRela);
                ucItemRela.PriceFormat = _spCon.SParam.PriceFormat;
                ucItemRela.NumberFormat = _spCon.SParam.NumberFormat;
                ucItemRela.AmountFormat = _spCon.SParam.AmountFormat;
                ucItemRela.InIt();
            }
        }

        /// <summary>
        /// Routes the relation panel's close event through the relation button's click handler,
        /// which is reached here with a null sender and null event args.
        /// </summary>
        private void CloseItemRela()
        {
            btnRela_Click(null, null);
        }

        /// <summary>
        /// Each case sets button visibility, then chains buttons left to right on btnImport's Y,
        /// each one 3 pixels after the previous. The give-quantity label and box are hidden first,
        /// and only SendItem can show them again. A TypeFlag value that matches no case keeps the
        /// current visibility and positions.
        /// </summary>
        public void Init()
        {
            // Fixed X positions used only by the MainItem layout.
            _sBtnImportX = 285;
            _sBtnExportX = 351;
            _sBtnChooseX = 417;
            _sBtnAddX = 483;
            _sBtnDelX = 548;
            _sbtnFormaulaX = 613;
            _curFindRowIndex = -1;
            txtGivQty.Visible = false;
            lbGivQty.Visible = false;
            switch (_typeFlag)
            {
                // The find box is hidden, positioned 15 pixels after the delete button, then shown
                // again, so it ends up visible.
                case PromDataType.JoinItem://捆绑品
                    rbExtItem.Visible = true;
                    rbOnlItem.Visible = true;
                    btnImport.Visible = true;
                    btnChoose.Visible = true;
                    btnAdd.Visible = true;
                    btnDel.Visible = true;
                    btnExport.Visible = false;
                    btnFormaula.Visible = false;
                    btnSet.Visible = false;
                    btnRela.Visible = false;
                    txtFind.Visible = false;
                    // Example: with rbOnlItem at X=200 and 60 wide, import lands at 290; with
                    // import 63 wide, choose lands at 356.
                    btnImport.Location = new Point(rbOnlItem.Location.X + rbOnlItem.Width + 30, btnImport.Location.Y);
                    btnChoose.Location = new Point(btnImport.Location.X + btnImport.Width + 3, btnImport.Location.Y);
                    btnAdd.Location = new Point(btnChoose.Location.X + btnChoose.Width + 3, btnImport.Location.Y);
                    btnDel.Location = new Point(btnAdd.Location.X + btnAdd.Width + 3, btnImport.Location.Y);
                    txtFind.Location = new Point(btnDel.Location.X + btnDel.Width + 15, btnDel.Location.Y + 2);
                    txtFind.Visible = true;
                    break;
                case PromDataType.SendItem:
                    rbExtItem.Visible = false;
                    rbOnlItem.Visible = false;
                    btnImport.Visible = true;
                    btnChoose.Visible = true;
                    btnAdd.Visible = true;
                    btnDel.Visible = true;
                    btnExport.Visible = false;
                    btnFormaula.Visible = true;
                    btnSet.Visible = false;
                    btnRela.Visible = false;
                    txtFind.Visible = false;
                    // The chain starts just after the give-quantity box, and the import button is
                    // placed last, at the right end after the formula button.
                    btnChoose.Location = new Point(txtGivQty.Location.X + txtGivQty.Width+4, btnImport.Location.Y);//2014-3-11 添加送货通知单换货和折扣。
                    btnAdd.Location = new Point(btnChoose.Location.X + btnChoose.Width + 3, btnImport.Location.Y);
                    btnDel.Location = new Point(btnAdd.Location.X + btnAdd.Width + 3, btnImport.Location.Y);
                    btnFormaula.Location = new Point(btnDel.Location.X + btnDel.Width + 3, btnImport.Location.Y);
                    btnImport.Location = new Point(btnFormaula.Location.X + btnFormaula.Width + 3, btnImport.Location.Y);
                    // This is a substring test on the code list, so any part of it matches, for
                    // example "MC" as well as "DMC". An empty RuleNo also matches, because IndexOf
                    // with an empty string returns 0.
                    if ("DMC/DMB/DMI".IndexOf(_ruleNo) >= 0)
                    {
                        btnChoose.Visible = false;
                    }
                    // Only these rule codes show the give-quantity label and box, which were
                    // hidden at the top of Init.
                    if ("FIA/FII/FIC/FIB/FGA/FGI/FGC/FGB/MIM/MGM/FQI/FQC/FQB".IndexOf(_ruleNo) >= 0)
                    {
                        txtGivQty.Visible = true;
                        lbGivQty.Visible = true;
                    }
                    break;
                case PromDataType.MainItem:
                    rbExtItem.Visible = false;
                    rbOnlItem.Visible = false;
                    btnImport.Visible = true;
                    btnChoose.Visible = true;
                    btnAdd.Visible = true;
                    btnDel.Visible = true;
                    btnExport.Visible = true;
                    btnFormaula.Visible = true;
                    btnImport.Location = new Point(_sBtnImportX, btnImport.Location.Y);
                    btnExport.Location = new Point(_sBtnExportX, btnImport.Location.Y);
                    btnChoose.Location = new Point(_sBtnChooseX, btnImport.Location.Y);
                    btnAdd.Location = new Point(_sBtnAddX, btnImport.Location.Y);
                    btnDel.Location = new Point(_sBtnDelX, btnImport.Location.Y);
                    btnFormaula.Location = new Point(_sbtnFormaulaX, btnImport.Location.Y);
                    btnSet.Location = new Point(_sbtnFormaulaX + btnFormaula.Width + 3, btnImport.Location.Y);
                    btnRela.Location = new Point(btnSet.Location.X + btnSet.Width + 3, btnSet.Location.Y);
                    txtFind.Location = new Point(btnRela.Location.X + btnRela.Width + 3, btnRela.Location.Y + 2);
                    txtFind.Visible = true;
                    // The set button is shown only when the rule code ends in "I". The relation
                    // button is shown only when, in addition, the product id is one of the five
                    // listed and the code starts with "D" or "P". Example: "DMI" on a listed
                    // product shows both. When the code does not end in "I", only btnSet is
                    // hidden, and btnRela keeps its current visibility.
                    if (RuleNo.Length > 0 && SISString.Right(RuleNo, 1) == "I")
                    {
                        btnSet.Visible = true;
                        if (_spCon.SParam.ProductId == "hbposv10" || _spCon.SParam.ProductId == "hbposv11" || _spCon.SParam.ProductId == "okbh11" || _spCon.SParam.ProductId == "hbposepro"
                            || _spCon.SParam.ProductId=="hbposev9")
                        {
                            if (RuleNo.Substring(0, 1) == "D" || RuleNo.Substring(0, 1) == "P")
                                btnRela.Visible = true;
                            else
                                btnRela.Visible = false;
                        }
                        else
                        {
                            btnRela.Visible = false;
                        }
                    }
                    else
                        btnSet.Visible = false;
                    break;
                case PromDataType.RangeAll:
                    rbExtItem.Visible = false;
                    rbOnlItem.Visible = false;
                    btnImport.Visible = false;
                    btnChoose.Visible = true;
                    btnAdd.Visible = true;
                    btnDel.Visible = true;
                    btnExport.Visible = false;
                    btnFormaula.Visible = true;
                    btnSet.Visible = false;
                    btnRela.Visible = false;
                    txtFind.Visible = false;
                    // The import button is hidden here, so choose takes its place and the rest
                    // chain after it.
                    btnChoose.Location = btnImport.Location;
                    btnAdd.Location = new Point(btnChoose.Location.X + btnChoose.Width + 3, btnImport.Location.Y);
                    btnDel.Location = new Point(btnAdd.Location.X + btnAdd.Width + 3, btnImport.Location.Y);
                    btnFormaula.Location = new Point(btnDel.Location.X + btnDel.Width + 3, btnImport.Location.Y);
                    break;
                case PromDataType.ItemCls:
                case PromDataType.ItemPP:
                case PromDataType.ClsPP:
                case PromDataType.ItemSUP:
                    rbExtItem.Visible = false;
                    rbOnlItem.Visible = false;
                    btnImport.Visible = false;
                    btnChoose.Visible = true;
                    btnAdd.Visible = true;
                    btnDel.Visible = true;
                    btnExport.Visible = false;
                    btnFormaula.Visible = true;
                    btnSet.Visible = false;
                    btnRela.Visible = false;
                    txtFind.Visible = false;
                    // Codes starting with "M" right-align the buttons against the grid panel,
                    // building right to left from the formula button. Example: with the panel at
                    // X=10 and 700 wide and a formula button 60 wide, formula lands at 645; with a
                    // delete button 60 wide, delete lands at 582.
                    if (_ruleNo.Length > 0 && _ruleNo.Substring(0, 1) == "M")
                    {
                        btnFormaula.Location = new Point(pnlGvData.Location.X + pnlGvData.Width - btnFormaula.Width - 5,
                            btnImport.Location.Y);
                        btnDel.Location = new Point(btnFormaula.Location.X - btnDel.Width - 3, btnImport.Location.Y);
                        btnAdd.Location = new Point(btnDel.Location.X - btnAdd.Width - 3, btnImport.Location.Y);
                        btnChoose.Location = new Point(btnAdd.Location.X - btnChoose.Width - 3, btnImport.Location.Y);
                    }
                    else
                    {
                        btnChoose.Location = btnImport.Location;
                        btnAdd.Location = new Point(btnChoose.Location.X + btnChoose.Width + 3, btnImport.Location.Y);
                        btnDel.Location = new Point(btnAdd.Location.X + btnAdd.Width + 3, btnImport.Location.Y);
                        btnFormaula.Location = new Point(btnDel.Location.X + btnDel.Width + 3, btnImport.Location.Y);
                    }
                    break;
                case PromDataType.SendGift:
                    rbExtItem.Visible = false;
                    rbOnlItem.Visible = false;
                    btnImport.Visible = false;
                    btnChoose.Visible = true;
                    // The DesignMode test comes before the product-id lookup, so the designer
                    // never reads SParam here. For the listed codes on products whose lower-cased
                    // id is not found in the slash list, the choose button is hidden and
                    // relabelled.
                    if ("FVA/FVI/FVC/FVB/MVM".IndexOf(_ruleNo) >= 0 && !this.DesignMode &&
                         "/issabmyv7/isszmv10/48/".IndexOf(_spCon.SParam.ProductId.ToLower()) < 0)//2014-3-18 当产品为abmy/szmv10时。范围选择正常较选复选框绑定。
                    {
                        btnChoose.Visible = false;
                        btnChoose.Text = "范围选择";
                    }
                    btnAdd.Visible = true;
                    btnDel.Visible = true;
                    btnExport.Visible = false;
                    btnFormaula.Visible = false;
                    btnSet.Visible = false;
                    btnRela.Visible = false;
                    txtFind.Visible = false;
                    // Positions are set even for buttons hidden above, so they are already in
                    // place if they are shown later.
                    btnChoose.Location = new Point(txtGivQty.Location.X + txtGivQty.Width + 3, btnImport.Location.Y);
                    btnAdd.Location = new Point(btnChoose.Location.X + btnChoose.Width + 3, btnImport.Location.Y);
                    btnDel.Location = new Point(btnAdd.Location.X + btnAdd.Width + 3, btnImport.Location.Y);
                    break;
            }
            // Grid setup runs only at run time, because it loads the column layout and binds data.
            if (!this.DesignMode)
                InitDetailComponent();//重新初始化Detail对象
        }

        /// <summary>
        /// Builds the column list, applies the layout stored under the prefix and rule code,
        /// rebinds the saved table when there is one, and hides the footer. Each grid event is
        /// removed before it is added, so calling Init twice still leaves one handler per event.
        /// </summary>
        public void InitDetailComponent()
        {
            dgvData.ListColumn = SetDetailSheetColumns();
            SetDataGridViewColumns(dgvData, _frmName + RuleNo, 0);
            // When no table is stored, the grid is not rebound and keeps whatever rows it already
            // has.
            if (_dtSource != null)
            {
                dgvData.DtSource = _dtSource;
                dgvData.DataBind();
            }
            dgvData.FooterVisible = false;
            //绑定事件
            dgvData.RowEnter -= new DataGridViewCellEventHandler(dgvData_RowEnter);
            dgvData.RowEnter += new DataGridViewCellEventHandler(dgvData_RowEnter);
            dgvData.CellBeginEdit -= new DataGridViewCellCancelEventHandler(dgvData_CellBeginEdit);
            dgvData.CellBeginEdit += new DataGridViewCellCancelEventHandler(dgvData_CellBeginEdit);
            dgvData.CellEndEdit -= new DataGridViewCellEventHandler(dgvData_CellEndEdit);
            dgvData.CellEndEdit += new DataGridViewCellEventHandler(dgvData_CellEndEdit);
            dgvData.CellDoubleClick -= new DataGridViewCellEventHandler(dgvData_CellDoubleClick);
            dgvData.CellDoubleClick += new DataGridViewCellEventHandler(dgvData_CellDoubleClick);
            dgvData.CellContentClick -= new DataGridViewCellEventHandler(dgvData_CellContentClick);
            dgvData.CellContentClick += new DataGridViewCellEventHandler(dgvData_CellContentClick);
            dgvData.CellValueChanged -= new DataGridViewCellEventHandler(dgvData_CellValueChanged);
            dgvData.CellValueChanged += new DataGridViewCellEventHandler(dgvData_CellValueChanged);
            dgvData.CellClick -= new DataGridViewCellEventHandler(dgvData_CellClick);
            dgvData.CellClick += new DataGridViewCellEventHandler(dgvData_CellClick);
        }
        #endregion
    }
}
