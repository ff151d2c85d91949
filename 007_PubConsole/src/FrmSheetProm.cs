/*
 * Edits one promotion plan in a tabbed form, either by stepping through its tabs or by saving and
 * approving it. The constructors set the plan number and operation type. For some product ids they
 * also look up the plan's rule number. When that rule number is found, the form switches to
 * new-style mode: the real plan number and operation are parked in _planNoTemp and _operTypeTemp,
 * and the form starts as a new plan. Load reads system settings and the branch list, wires events,
 * runs Init and then InitNewStyle, and only after that replays the parked open. The Next and
 * Previous buttons change tabs, or act as Save and Approve when their captions say so. Both update
 * the same _master, _tlMain toolbar items and promotion list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using PubConsole.ExControl;
using PubConsole.Model;

namespace PubConsole
{
    public partial class FrmSheetProm : FrmBase
    {
        #region //变量
        public QuryDataDelegate OnQueryData; //事件：供外部订阅

        public event Action OnFormClosed;

        /// <summary>
        /// Business object used here to look up a plan's rule number and the VIP types offered for
        /// promotions.
        /// </summary>
        private PromSheetMasterBll _bll = new PromSheetMasterBll();
        private SpContext _spCon;
        private string _planNO = string.Empty;
        /// <summary>
        /// Operation codes seen in this form: "M" modify, "N" new, "A" approved or stopped, "Q"
        /// query, and "C" copy, which only arrives through _operTypeTemp. Save is refused for "A"
        /// and "Q".
        /// </summary>
        private string _operType = string.Empty;
        private string _type = string.Empty;
        private string _ruleNo = string.Empty;
        private string _lastRuleNo = string.Empty;
        private string _currentRuleNo = string.Empty;
        private string _rangeFlag = string.Empty;
        private string _randMode = string.Empty;
        private string _lastRandMode = string.Empty;
        /// <summary>
        /// After an approval attempt, plan_no is copied from the plan number box and approve_flag
        /// is set to "1" on success or "0" on failure.
        /// </summary>
        private t_pub_plan_master _master = new t_pub_plan_master();
        private List<t_pub_plan_detail> _detailList = new List<t_pub_plan_detail>();
        private List<t_pub_plan_flow> _flowList = new List<t_pub_plan_flow>();
        private List<t_pub_plan_detail_b> _detailList_b = new List<t_pub_plan_detail_b>();
        private List<t_pub_plan_sendext> _sendExtList = new List<t_pub_plan_sendext>();
        private List<t_pub_plan_branch> _branchList = new List<t_pub_plan_branch>();
        private UCPromZK _ucZK;
        private UCPromTJ _ucTJ;
        private UCPromMM _ucMM;
        /// <summary>
        /// Branches the operator may pick, loaded in Load and filtered by Oper_GrantBranch.
        /// GetAllBranchList reads its branch_no and cls_flag columns.
        /// </summary>
        private DataTable _dtAllBranch;
        private DataTable _planBranch;
        private bool _bFlag = false;
        private bool _bdataChanged = false; //方案信息已经变化过
        private string _crossFlag = string.Empty;  // 跨多个适用范围标识
        private FrmPromBranchListShow _frmBranchShow;
        private GCommonBll _comBll;
        private FrmPromPlanListShow _frmPlanShow;
        private string _isOpen = string.Empty;
        public string StockQtyBranch = "";
        /// <summary>
        /// True when the system parameter prom_noCheckExtCnt is "1".
        /// </summary>
        private bool _noCheckExtCnt = false;
        /// <summary>
        /// True only while Load runs Init and InitNewStyle for a new-style plan. It is cleared
        /// right after.
        /// </summary>
        private bool _bInitingNewStyleOnOpen = false;
        private int _iNewStyleMasterHeight = 0;
        private Label _lbNewStyleTitle;
        /// <summary>
        /// A non-empty value switches on new-style mode. That mode turns on the edit-permission
        /// check on save, the approve path in btnPre_Click, and the toolbar updates.
        /// </summary>
        private string _newStyleRuleNo = "";
        /// <summary>
        /// The PromName of the first PromInfoList entry whose RuleNo matches. It falls back to the
        /// rule number itself when no entry matches.
        /// </summary>
        private string _newStyleRuleName = "";
        /// <summary>
        /// Supplies GrantEdit for the save check. Load replaces a null value with a default
        /// FuncMode, so later code can read it.
        /// </summary>
        private FuncMode _menuModel = null;
        /// <summary>
        /// Holds a description of the running action ("save" or "approve") while SaveData or
        /// ApproveSheet runs, and is emptied afterwards.
        /// </summary>
        private string _strWorkingInfo = "";
        private PanelEx _pnlPromList;
        private UCPromListC _ucpPromList;
        /// <summary>
        /// Cleared after a successful save.
        /// </summary>
        private bool _bEditing = false; //正在编辑（除折扣/买赠/买换的方案明细）
        private PictureBox _picDrawList;
        private Label _lbDrawList;

        protected PrintInitData _printInitData = new PrintInitData();
        /// <summary>
        /// Created in Load only when IsNetCall is not "1". Otherwise Enter presses are never
        /// recorded.
        /// </summary>
        private KeyboardHook kh;
        /// <summary>
        /// Set by kh_OnKeyDownEvent: true only when the most recent key was Enter and bTipChoose
        /// was false.
        /// </summary>
        public bool bPressEnter = false;
        public bool bTipChoose = false;

        private DataTable _viptypeDt = new DataTable();
        private DataTable _operDt = new DataTable();
        public TextBoxEx TxtBranchList { get { return txtBranchList; } }
        public DateTime DtStart { get { return this.ucdtStart.DateValue; } }
        public DateTime DtEnd { get { return this.ucdtEnd.DateValue; } }
        private bool _bbtnPlanListVisible = false;
        private bool _bbtnPaywaylistVisible = false;
        private Panel _pnlMenu;
        private ToolStripEx _tlMain;
        /// <summary>
        /// Set true when the form was opened in query mode and every toolbar item was disabled.
        /// </summary>
        private bool _isPassState;
        /// <summary>
        /// _operTypeTemp and _planNoTemp keep the requested operation and plan while the form runs
        /// as a new plan. Load replays them once and then empties both.
        /// </summary>
        private string _operTypeTemp = "";
        private string _planNoTemp = "";
        private int _minUcPromListWidth = 598;
        #endregion

        #region //界面控件
        private TabControlNav tcnMain;
        private TabPage tpMaster;
        private TabPage tpMode;
        private TabPage tpDetail;
        private PanelEx pnlMaster;
        private TextBoxEx txtPlanMemo;
        private LabelEx labelEx3;
        private TextBoxEx txtPlanName;
        private LabelEx labelEx2;
        private TextBoxEx txtPlanNo;
        private LabelEx labelEx1;
        private UCDateTime ucdtStart;
        private UCDateTime ucdtEnd;
        private CheckBoxEx chkIsTime;
        private LabelEx labelEx4;
        private CheckBoxEx chkW7;
        private CheckBoxEx chkW6;
        private CheckBoxEx chkW5;
        private CheckBoxEx chkW4;
        private CheckBoxEx chkW3;
        private CheckBoxEx chkW2;
        private CheckBoxEx chkW1;
        private CheckBoxEx chkNotAccFlag;
        private UCSearchCode ucBranch;
        private TextBoxEx textBoxEx2;
        private ButtonEx buttonEx1;
        private TextBoxEx textBoxEx3;
        private ButtonEx buttonEx2;
        private TextBoxEx textBoxEx4;
        private ButtonEx buttonEx3;
        private TextBoxEx txtBranchList;
        private LabelEx lbBranchList;
        private LabelEx labelEx6;
        private TextBoxEx txtOperMan;
        private LabelEx labelEx7;
        private TextBoxEx txtOperDate;
        private LabelEx labelEx10;
        private TextBoxEx txtStopDate;
        private LabelEx labelEx11;
        private TextBoxEx txtStopMan;
        private LabelEx labelEx8;
        private TextBoxEx txtWorkDate;
        private LabelEx labelEx9;
        private TextBoxEx txtConfirmMan;
        private UCSearchCodeName ucscVipType;
        private GroupBox gbMode;
        private RadioButtonEx rbTJ;
        private RadioButtonEx rbZK;
        private RadioButtonEx rbMM;
        private RadioButtonEx rbMMMix;
        private GroupBox gbType;
        private GroupBox gbRange;
        private RadioButtonEx rbClsPPJc;
        private RadioButtonEx rbPP;
        private RadioButtonEx rbCls;
        private RadioButtonEx rbAll;
        private RadioButtonEx rbItem;
        private LabelEx labelEx12;
        private DateTimePicker tEnd;
        private DateTimePicker tBegin;
        private UCPromData ucSendGift;
        private UCPromData ucSendItem;
        private UCPromData ucExtItem;
        private RadioButtonEx rbClsPPBl;
        private UCPromSleLimit ucLimit;
        private UCPromSleMix ucMix;
        private PanelEx pnlMode;
        private PanelEx pnlDetail;
        private LabelEx labelEx14;
        private LabelEx labelEx13;
        private ButtonEx btnPre;
        private ButtonEx btnCancel;
        private ButtonEx btnNext;
        private PanelFrameEx pnlBottom;
        private PanelFrameTitleEx pnlTitle;
        private ButtonEx btnTClose;
        private Panel pnlPromData;
        private ButtonEx btnBranchList;
        private LabelEx lbdecRateTip;
        private ButtonEx btnAreaSel;
        private ButtonEx btnPlanList;
        private TextBoxEx txtPlanList;
        private LabelEx lbPlanList;
        private LabelEx lbPlanListTip;
        private ButtonEx btnPlan;
        private LabelEx lbPayWayTip;
        private ButtonEx btnPaywaylist;
        private ButtonEx btnPayway;
        private TextBoxEx txtPaywaylist;
        private LabelEx lbPayWayList;
        private ButtonEx btnClearList;
        private ButtonEx btnTMin;
        private PubConsole.ExControl.UCPromStatus ucPromStats;
        private RadioButtonEx rbSUP;
        #endregion

        #region //初始定义
        //修改方案
        public FrmSheetProm(string planNo, FuncMode menuModel)
        {
            // Opens an existing plan in modify mode. For the listed product ids, a plan that has a
            // rule number is reopened in new-style mode instead.
            _newStyleRuleNo = "";

            _planNO = planNo;
            _operType = "M";
            _spCon = SpContext.GetMcContext();
            _comBll = new GCommonBll(_spCon.SParam.dbHelper);
            // This is a substring search over the slash-separated id list, so an id matches when
            // it appears anywhere in that string.
            if ("hbposv10/hbposv11/hbposepro/hbposev9/okbh11".IndexOf(_spCon.SParam.ProductId) >= 0)
            {
                // An empty rule number leaves the form in plain modify mode, with _menuModel still
                // null.
                _newStyleRuleNo = _bll.GetPlanRuleNo(planNo);
                if (_newStyleRuleNo.Length > 0)
                {
                    // The promotion info list is stored on the shared context. It is filled only
                    // when absent or empty, so later forms reuse it.
                    if ( _spCon.SParam.PromInfoList == null || _spCon.SParam.PromInfoList.Count == 0)
                    {
                        PromSheetMasterBll bll = new PromSheetMasterBll();
                        _spCon.SParam.PromInfoList = bll.InitPromList();
                    }

                    _newStyleRuleName = _newStyleRuleNo;
                    if (_spCon.SParam.PromInfoList != null)
                    {
                        foreach (PromInfo item in _spCon.SParam.PromInfoList)
                        {
                            if (item.RuleNo == _newStyleRuleNo)
                            {
                                _newStyleRuleName = item.PromName;
                                break;
                            }
                        }
                    }

                    // Example: opening plan P1 with "M" leaves _operTypeTemp "M", _planNoTemp
                    // "P1", _operType "N" and _planNO "". Load then reopens P1 through
                    // DoubleClickedRow.
                    _operTypeTemp = _operType;
                    _planNoTemp = _planNO;
                    _operType = "N";
                    _planNO = "";
                    // menuModel is kept only on the new-style path. In plain modify mode Load
                    // supplies a default FuncMode.
                    _menuModel = menuModel;
                }
            }
            // Every field Load depends on is set before the designer controls are built.
            InitializeComponent();
        }
        //新建新的接口方式
        public FrmSheetProm(PromInfo promInfo, FuncMode menuModel)
        {
            // Creates a new-style plan straight from a chosen promotion. The rule number and name
            // come from promInfo, with no database lookup.
            _planNO = "";
            _operType = "N";
            _newStyleRuleNo = promInfo.RuleNo;
            _newStyleRuleName = promInfo.PromName;
            _menuModel = menuModel;

            _spCon = SpContext.GetMcContext();
            _comBll = new GCommonBll(_spCon.SParam.dbHelper);
            InitializeComponent();
        }
        //复制或修改转换
        public FrmSheetProm(string planNo, string operType, FuncMode menuModel)
        {
            // Same as the modify constructor, but the caller's operType is what gets parked. A
            // parked "C" makes Load copy the plan as new, and a parked "Q" opens it read-only.
            _newStyleRuleNo = "";
            _planNO = planNo;
            _operType = operType;
            _spCon = SpContext.GetMcContext();
            _comBll = new GCommonBll(_spCon.SParam.dbHelper);
            if ("hbposv10/hbposv11/hbposepro/hbposev9/okbh11".IndexOf(_spCon.SParam.ProductId) >= 0)
            {
                _newStyleRuleNo = _bll.GetPlanRuleNo(planNo);
                if (_newStyleRuleNo.Length > 0)
                {
                    if (_spCon.SParam.PromInfoList == null || _spCon.SParam.PromInfoList.Count == 0)
                    {
                        PromSheetMasterBll bll = new PromSheetMasterBll();
                        _spCon.SParam.PromInfoList = bll.InitPromList();
                    }

                    _newStyleRuleName = _newStyleRuleNo;
                    if (_spCon.SParam.PromInfoList != null)
                    {
                        foreach (PromInfo item in _spCon.SParam.PromInfoList)
                        {
                            if (item.RuleNo == _newStyleRuleNo)
                            {
                                _newStyleRuleName = item.PromName;
                                break;
                            }
                        }
                    }

                    _operTypeTemp = _operType;
                    _planNoTemp = _planNO;
                    _operType = "N";
                    _planNO = "";
                    _menuModel = menuModel;
                }
            }
            InitializeComponent();
        }
        //新建
        public FrmSheetProm()
        {
            // Plain new plan with no rule number, so none of the new-style branches in Load or the
            // button handlers run.
            _planNO = "";
            _operType = "N";
            _newStyleRuleNo = "";
            _spCon = SpContext.GetMcContext();
            _comBll = new GCommonBll(_spCon.SParam.dbHelper);
            InitializeComponent();
        }
        #endregion

        #region //按钮事件
        /// <summary>
        /// Acts as Save when the caption is the save text, and otherwise moves to the next tab. The
        /// save checks run in order: edit permission (new-style only), then the "A" and "Q" modes,
        /// then HaveOtherWork, then SaveData.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            // The comparison includes the mnemonic, so any caption change must keep this exact
            // string.
            if (btnNext.Text == "保存(&S)")
            {
                if (_newStyleRuleNo.Length > 0)
                {
                    if (!_menuModel.GrantEdit)
                    {
                        MsgBox.Show("您无编辑促销方案的权限，不能保存促销方案！");
                        return;
                    }
                }
                if (_operType == "A")
                {
                    MsgBox.Show("方案已审核或终止，不允许保存！");
                    return;
                }
                if (_operType == "Q")
                {
                    MsgBox.Show("查询模式，不允许修改促销方案！");
                    return;
                }
                // A true result from HaveOtherWork aborts the save before anything is written.
                if (HaveOtherWork())
                {
                    return;
                }
                bool bSaveFlag = false;

                _strWorkingInfo = "保存促销方案";
                bSaveFlag = SaveData();
                _strWorkingInfo = "";

                if (bSaveFlag)
                {
                    _bEditing = false;
                }
                
                if (_newStyleRuleNo.Length > 0)
                {
                    if (bSaveFlag)
                    {
                        // When PromptApprove is on and the user agrees, approval starts at once.
                        // The return skips the list refresh below, because a successful approval
                        // refreshes the list itself.
                        if (_spCon.SParam.PromptApprove && MsgBox.ShowYesNo("促销方案保存成功，是否马上审核？") == DialogResult.Yes)
                        {
                            btnPre_Click(btnPre, null);
                            return;
                        }
                        // A saved, unapproved plan can be approved, copied or deleted but not
                        // ended, so End stays disabled.
                        _ucpPromList.btnQuery_Click(null, null);
                        _tlMain.Items["tliApprove"].Enabled = true;

                        _tlMain.Items["tliEnd"].Enabled = false;
                        _tlMain.Items["tliCopy"].Enabled = true;
                        _tlMain.Items["tliDelete"].Enabled = true;
                    }
                    else
                    {
                        // A failed save disables Approve, End, Copy and Delete until a later save
                        // succeeds.
                        _tlMain.Items["tliApprove"].Enabled = false;

                        _tlMain.Items["tliEnd"].Enabled = false;
                        _tlMain.Items["tliCopy"].Enabled = false;
                        _tlMain.Items["tliDelete"].Enabled = false;
                    }
                }
            }
            else
            {
                SelectTabpage(this.tcnMain.SelectedIndex, "N");
            }
        }

        /// <summary>
        /// Asks for confirmation, then runs the same approval path as the Previous button.
        /// </summary>
        private void btnApprove_Click(object sender, EventArgs e)
        {
            if (MsgBox.ShowYesNo("确认审核当前促销方案？") == DialogResult.Yes)
            {
                btnPre_Click(btnPre, null);
            }
        }


        private void btnPre_Click(object sender, EventArgs e)
        {
            // Acts as Approve only when the caption is the approve text, a rule number is set and
            // _menuModel exists. In every other case it moves to the previous tab.
            if (btnPre.Text == "审核(&V)" && _newStyleRuleNo.Length > 0 && _menuModel != null)
            {
                if (HaveOtherWork())
                {
                    return;
                }

                string strErrMsg = "";
                
                _strWorkingInfo = "审核促销方案";
                try
                {
                    // On failure the form stays editable. _master is marked unapproved ("0") under
                    // the plan number now shown, and the status badge is hidden.
                    if (!ApproveSheet(out strErrMsg))
                    {
                        MsgBox.Show(strErrMsg);

                        _tlMain.Items["tliApprove"].Enabled = true;
                        _tlMain.Items["tliEnd"].Enabled = false;
                        _tlMain.Items["tliCopy"].Enabled = true;
                        _tlMain.Items["tliDelete"].Enabled = false;

                        // _master can be null here, so it is recreated before plan_no and
                        // approve_flag are written.
                        if (_master == null)
                        {
                            _master = new t_pub_plan_master();
                        }
                        _planNO = SISString.TryStr(txtPlanNo.Text, "");
                        _master.plan_no = _planNO;
                        _master.approve_flag = "0";

                        ucPromStats.Visible = false;
                    }
                    else
                    {
                        // On success every editing panel and data control is locked. Only End and
                        // Copy stay usable.
                        _tlMain.Items["tliApprove"].Enabled = false;
                        _tlMain.Items["tliSave"].Enabled = false;
                        pnlMaster.Enabled = false;
                        pnlMode.Enabled = false;
                        ucData.SetEnabled(false);
                        ucSendGift.SetEnabled(false);
                        ucSendItem.SetEnabled(false);
                        ucExtItem.SetEnabled(false);
                        ucLimit.SetEnabled(false);
                        ucMix.SetEnabled(false);

                        _tlMain.Items["tliEnd"].Enabled = true;
                        _tlMain.Items["tliCopy"].Enabled = true;
                        _tlMain.Items["tliDelete"].Enabled = false;

                        ucPromStats.lbStatus.Text = "已审核";
                        ucPromStats.Visible = true;
                        // The approval time shown is the local clock and the confirmer is the
                        // logged-in operator. Neither value is read back from the database.
                        txtWorkDate.Text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        txtConfirmMan.Text = _spCon.SParam.OperId;

                        MsgBox.Show("促销方案审核成功！");

                        if (_master == null)
                        {
                            _master = new t_pub_plan_master();
                        }
                        _planNO = SISString.TryStr(txtPlanNo.Text, "");
                        _master.plan_no = _planNO;
                        _master.approve_flag = "1";

                        _ucpPromList.btnQuery_Click(null, null);
                    }
                    _strWorkingInfo = "";
                }
                catch (Exception ex)
                {
                    // A thrown error is logged and shown, and the toolbar state is left as it was
                    // before the attempt.
                    _strWorkingInfo = "";
                    LogWriter.WriteErrLog(ex);
                    MsgBox.Show("促销方案审核失败：" + ex.Message);
                }
            }
            else
            {
                SelectTabpage(this.tcnMain.SelectedIndex, "P");
            }
        }

        private void SelectTabpage(int curIndex, string pNFlag)
        {
            // Moves one tab within indexes 0 to 3. Example: "P" at 0 or "N" at 3 leaves the tab
            // unchanged, and any other flag does nothing.
            if (pNFlag == "P" && curIndex > 0)
            {
                curIndex--;
                this.tcnMain.SelectedIndex = curIndex;
            }
            if (pNFlag == "N" && curIndex < 3)
            {
                curIndex++;
                this.tcnMain.SelectedIndex = curIndex;
            }
        }
        #endregion

        private void FrmSheetProm_Load(object sender, EventArgs e)
        {

            Icon = null;

            //标题条的状态按钮的背景色：与标题条第 2 和第 3 个颜色一样，
            //无边框效果：用于窗口切换大小用，如指定了背景色则不起作用
            #region 标题栏
            btnTClose.BackColor = pnlTitle.BackColor;
            btnTClose.ButtonColor = pnlTitle.BackColor;
            btnTClose.NoBorderFrame = true;

            btnTMin.BackColor = pnlTitle.BackColor;
            btnTMin.ButtonColor = pnlTitle.BackColor;
            btnTMin.NoBorderFrame = true;
            #endregion


            // Guarantees _menuModel is non-null for the GrantEdit check on save.
            if (_menuModel == null) _menuModel = new FuncMode();
            // Chooses the rate column by what the item table actually has: sup_ly_rate first, then
            // sup_rate, otherwise empty. The choice is written to the shared context, so other
            // screens see it too.
            if (_spCon.SParam.dbHelper.ColumnExists("t_bd_item_info", "sup_ly_rate"))
            {
                _spCon.SParam.DecRateColName = "sup_ly_rate";
            }
            else if (_spCon.SParam.dbHelper.ColumnExists("t_bd_item_info", "sup_rate"))
            {
                _spCon.SParam.DecRateColName = "sup_rate";
            }
            else
            {
                _spCon.SParam.DecRateColName = "";
            }

            // VIP types and operators are loaded only for new-style plans.
            if(_newStyleRuleNo.Length >0)
            {
                _viptypeDt = _bll.GetPromVipType();
                _operDt = GPubClass.GetComboTableDataHq("t_sys_operator", "oper_id", InterfaceFlag.Prom);
            }
            _isOpen = "1";

            ListParams sqlParams = new ListParams();
            sqlParams.Add("loginBranch", ComparOperators.Equal, ParamDataType.String, _spCon.SParam.BranchNo);
            sqlParams.Add("operId", ComparOperators.Equal, ParamDataType.String, _spCon.SParam.OperId);
            // A login at the branch equal to zbBranchNo asks for all branches ("ALL"). Any other
            // login asks only for its own branch.
            if (_spCon.SParam.BranchNo == _spCon.SParam.zbBranchNo)
            {
                sqlParams.Add("refBranch", ComparOperators.Equal, ParamDataType.String, "ALL");
            }
            else
            {
                sqlParams.Add("refBranch", ComparOperators.Equal, ParamDataType.String, _spCon.SParam.BranchNo);
            }

            _noCheckExtCnt = _comBll.GetSysParm("prom_noCheckExtCnt") == "1";

            _dtAllBranch = _comBll.GetPromBranchList(sqlParams,_spCon.SParam.Oper_GrantBranch);
            ucBranch.SelectRetBack += ucBranch_ButtonClick;
            ucdtStart.OnKeyDown += ucdtObj_KeyDown;
            ucdtEnd.OnKeyDown += ucdtObj_KeyDown;
            ucscVipType.ButtonClick += ucVipType_ButtonClick;

            // Each data control gets a reference back to this form.
            ucData.FrmProm = this;
            ucSendItem.FrmProm = this;
            ucSendGift.FrmProm = this;
            ucExtItem.FrmProm = this;

            // Editing always starts on the first tab, where there is no previous tab, so Previous
            // is disabled.
            tcnMain.SelectedIndex = 0;
            btnPre.Enabled = false;
            // The checkbox is shown only when AccFlag is something other than "0".
            if (_spCon.SParam.AccFlag == "0")
            {
                chkNotAccFlag.Visible = false;
            }
            else
            {
                chkNotAccFlag.Visible = true;
            }
            // For the listed products, a "PM" rule hides the date range and time-of-day controls.
            if ("hbposv10/hbposv11/okbh11/hbposev9/hbposepro".IndexOf(_spCon.SParam.ProductId) >= 0 && _newStyleRuleNo == "PM")
            {
                ucdtStart.Visible = false;
                ucdtEnd.Visible = false;
                chkIsTime.Visible = false;
                tBegin.Visible = false;
                tEnd.Visible = false;
                labelEx12.Visible = false;

            }
            if (_spCon.SParam.ProductId == "issyytprov3")
            {
                btnAreaSel.Visible = true;
            }
            else
            {
                btnAreaSel.Visible = false;
            }

            if (_spCon.SParam.ProductId == "issabmyv7")
            {
                lbPlanList.Visible = true;
                txtPlanList.Visible = true;
                btnPlanList.Visible = true;

                lbPlanListTip.Visible = true;
                btnPlan.Visible = true;
                btnClearList.Visible = true;

                lbPayWayList.Visible = true;
                txtPaywaylist.Visible = true;
                btnPayway.Visible = true;
                btnPaywaylist.Visible = true;
                lbPayWayTip.Visible = true;

                // The _bb flags record whether the plan-list and pay-way buttons are visible, for
                // use elsewhere in the form.
                _bbtnPlanListVisible = true;
                _bbtnPaywaylistVisible = true;
            }
            else
            {
                lbPlanList.Visible = false;
                txtPlanList.Visible = false;
                btnPlanList.Visible = false;
                _bbtnPlanListVisible = false;

                lbPlanListTip.Visible = false;
                btnPlan.Visible = false;
                btnClearList.Visible = false;

                // Only this check lowercases the product id before comparing.
                if (_spCon.SParam.ProductId.ToLower() == "estore10")
                {
                    txtPaywaylist.Visible = true;
                    btnPayway.Visible = true;
                    btnPaywaylist.Visible = true;
                    lbPayWayList.Visible = true;
                    lbPayWayTip.Visible = true;
                    _bbtnPaywaylistVisible = true;
                }
                else
                {
                    lbPayWayList.Visible = false;
                    txtPaywaylist.Visible = false;
                    btnPayway.Visible = false;
                    _bbtnPaywaylistVisible = false;
                    btnPaywaylist.Visible = false;
                    lbPayWayTip.Visible = false;
                }
            }
            //参考提示回车修正
            if (_spCon.SParam.IsNetCall != "1")
            {
                kh = new KeyboardHook();
                kh.SetHook();
                kh.OnKeyDownEvent += kh_OnKeyDownEvent;
            }

            if (_newStyleRuleNo.Length > 0)
            {
                _bInitingNewStyleOnOpen = true;
            }
            // Init must run before InitNewStyle, and both must finish before the parked plan is
            // opened below.
            Init();
            if (_newStyleRuleNo.Length > 0)
            {
                InitNewStyle();
            }

            if (_newStyleRuleNo.Length > 0)
            {
                _bInitingNewStyleOnOpen = false;
            }
            // Replays the parked open exactly once. DoubleClickedRow loads the plan, "C" then
            // copies it as a new plan, and "Q" disables every toolbar item. Both temporary fields
            // are cleared afterwards.
            if(_planNoTemp.Length > 0)
            {
                DoubleClickedRow(_planNoTemp);
                if(_operTypeTemp == "C")
                {
                    btnCopyNew_Click(null, null);
                }
                else if (_operTypeTemp == "Q")
                {
                    _tlMain.Items["tliApprove"].Enabled = false;
                    _tlMain.Items["tliSave"].Enabled = false;
                    _tlMain.Items["tliEnd"].Enabled = false;
                    _tlMain.Items["tliNew"].Enabled = false;
                    _tlMain.Items["tliCopy"].Enabled = false;
                    _tlMain.Items["tliDelete"].Enabled = false;
                    _tlMain.Items["tliPrint"].Enabled = false;
                    // The run-tag item exists only for the "PS" rule on some products, so it is
                    // touched only in that case. Here the product id is lowercased before the
                    // substring search.
                    if (_newStyleRuleNo == "PS" && "hbposv10/okbh11/hbposepro/hbposev9".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0)
                    {
                        _tlMain.Items["tliRunTag"].Enabled = false;
                    }
                    _isPassState = true;
                }
                _operTypeTemp = "";
                _planNoTemp = "";
            }
        }

        private void kh_OnKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Any key other than Enter resets the flag. An Enter pressed while bTipChoose is true
            // also counts as not pressed.
            if (e.KeyData == Keys.Return && !bTipChoose)
            {
                bPressEnter = true;
            }
            else
            {
                bPressEnter = false;
            }
        }

        /// <summary>
        /// Joins the selectable branch numbers with "|" and ends the result with a trailing "|".
        /// Example: rows 001, ALL and 002, with cls_flag "0", give "001|002|"; an empty table gives
        /// "|".
        /// </summary>
        private string GetAllBranchList()
        {
            string sBranch = "";
            string branchList = "";
            string sClsFlag = "";

            for (int i = 0; i < _dtAllBranch.Rows.Count; i++)
            {
                sBranch = _dtAllBranch.Rows[i]["branch_no"].ToString().Trim();
                sClsFlag = _dtAllBranch.Rows[i]["cls_flag"].ToString();
                // The "ALL" row and rows whose cls_flag is "1" are skipped, so only individual
                // branches are listed.
                if (sBranch == "ALL" || sClsFlag == "1")
                {
                    continue;
                }

                if (branchList == "")
                {
                    branchList = sBranch;
                }
                else
                {
                    branchList += "|" + sBranch;
                }
            }

            branchList += "|";
            return branchList;
        }
    }
}
