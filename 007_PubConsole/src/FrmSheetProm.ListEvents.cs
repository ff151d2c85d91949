/*
 * Event handlers and layout code for one promotion sheet form. The two picker buttons build
 * pipe-joined lists of exclusive plans or payment ways, capped at 255 characters, and two list
 * buttons show them in a shared popup. Value-change handlers all route to ChangeToEditingStatus,
 * which sets _bEditing and switches the toolbar to save mode. InitNewStyle rebuilds the form for
 * rule numbers starting with D, P, F or M. It moves panels out of tab pages into one scrolling
 * panel, stacks controls by their Tag values, sets the rule state, and adds a query list.
 * Double-clicking a list row runs CheckChanged, reloads through Init, and sets the toolbar from
 * the approval state.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;

namespace PubConsole
{
    #region 促销单
    public partial class FrmSheetProm : FrmBase
    {   
        /// <summary>
        /// Shows the exclusive-plan text in a popup. _frmPlanShow is shared with
        /// btnPaywaylist_Click, so any popup already open is closed and disposed first, leaving at
        /// most one open.
        /// </summary>
        private void btnPlanList_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPlanList.Text)) { MsgBox.Show("列表为空！"); return; }
            if (_frmPlanShow != null) { _frmPlanShow.Close(); _frmPlanShow.Dispose(); }
            _frmPlanShow = new FrmPromPlanListShow(txtPlanList.Text, "互斥方案列表");
            _frmPlanShow.Show();
        }
        /// <summary>
        /// 选择互斥方案
        /// </summary>
        private void btnPlan_Click(object sender, EventArgs e)
        {

            // The picker returns its selection as one comma-separated string in Value.
            FrmSearchCode frmCode = new FrmSearchCode(SearchCodeFlag.PromFPlan, "买满送方案", true, InterfaceFlag.Prom);
            if (frmCode.ShowDialog() != DialogResult.OK) return;
            if (frmCode.Value != "")
            {
                string strPlaln = string.Empty;
                string str = string.Empty;
                string[] planArr = frmCode.Value.Split(',');
                // Each kept code is prepended with a trailing pipe, so the list ends up in reverse
                // order. Example: "A,B" gives "A|" and then "B|A|".
                for (int i = 0; i < planArr.Length; i++) 
                {
                    // The sheet's own plan number is skipped. str then keeps its previous value,
                    // which equals strPlaln, so that item adds nothing.
                    if (SISString.TryStr(planArr[i]) != this.txtPlanNo.Text)
                    {
                        str = SISString.TryStr(planArr[i]) + "|" + strPlaln;
                    }
                    // On overflow the loop stops before strPlaln takes the over-long string, so
                    // the text box gets the last list that fit within 255 characters.
                    if (str.Length > 255)
                    {
                        MsgBox.Show("选择的互斥方案内容拼接长度超过字段最大宽度255,将自动截取！");
                        break;
                    }
                    strPlaln = str;
                }
                // If every selected code was skipped, the existing list text is left unchanged.
                if (strPlaln != "")
                {
                    txtPlanList.Text = strPlaln;
                }
            }
            // This runs whenever the dialog returned OK, even if nothing was selected. It does not
            // run on cancel.
            ChangeToEditingStatus();
        }
        private void btnPaywaylist_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtPaywaylist.Text)) { MsgBox.Show("列表为空！"); return; }
            if (_frmPlanShow != null) { _frmPlanShow.Close(); _frmPlanShow.Dispose(); }
            _frmPlanShow = new FrmPromPlanListShow(txtPaywaylist.Text, "付款方式列表");
            _frmPlanShow.Show();
        }
        /// <summary>
        /// 选择付款方式
        /// </summary>
        private void btnPayway_Click(object sender, EventArgs e)
        {
            // Same pipe-joined, reversed, 255-character-capped build as btnPlan_Click, but no code
            // is excluded here.
            FrmSearchCode frmCode = new FrmSearchCode(SearchCodeFlag.PosPayWay, "付款方式", true, InterfaceFlag.Prom);
            if (frmCode.ShowDialog() != DialogResult.OK) return;
            if (frmCode.Value != "")
            {
                string strPayway = "";
                string str = string.Empty;
                string[] paywayArr = frmCode.Value.Split(',');
                foreach (string item in paywayArr)
                {
                    str = SISString.TryStr(item) + "|" + strPayway;
                    if (str.Length > 255) 
                    {
                        MsgBox.Show("选择的付款方式内容拼接长度超过字段最大宽度255,将自动截取！");
                        break;
                    }
                    strPayway = str;
                }
                // Unlike the plan picker, this always overwrites the text. If the first item alone
                // exceeds 255 characters, the list becomes empty.
                txtPaywaylist.Text = strPayway;
            }
            ChangeToEditingStatus();
        }

        /// <summary>
        /// Tab or Enter moves focus from the start date to the end date, and from the end date to
        /// the time checkbox. Other keys and other senders are ignored.
        /// </summary>
        private void ucdtObj_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Tab || e.KeyCode == Keys.Return)
            {
                UCDateTime ucdtObj = sender as UCDateTime;
                if (ucdtObj != null)
                {
                    if (ucdtObj.Equals(ucdtStart))
                    {
                        this.ucdtEnd.Focus();
                    }
                    else if (ucdtObj.Equals(ucdtEnd))
                    {
                        this.chkIsTime.Focus();
                    }
                }
            }
        }
        /// <summary>
        /// Clears only the exclusive-plan list. The payment-way list has no clear button here.
        /// </summary>
        private void btnClearList_Click(object sender, EventArgs e)
        {
            txtPlanList.Text = "";
            ChangeToEditingStatus();
        }
        /// <summary>
        /// Common target of all the change handlers. It does nothing until a new-style rule is set,
        /// and nothing while the initializing flag is up, so values loaded programmatically are not
        /// counted as user edits.
        /// </summary>
        public void ChangeToEditingStatus()
        {
            if (_newStyleRuleNo == "") return;
            if (_bInitingNewStyleOnOpen) return;//正初始化时
            // CheckChanged reads this flag to decide whether to prompt about unsaved changes.
            // DoubleClickedRow resets it after loading.
            _bEditing = true;
            // The toolbar items are looked up by name. They must exist after LoadToolBar has run.
            _tlMain.Items["tliApprove"].Enabled = false;
            _tlMain.Items["tliSave"].Enabled = true;
            _tlMain.Items["tliEnd"].Enabled = false;
            _tlMain.Items["tliCopy"].Enabled = false;
            _tlMain.Items["tliDelete"].Enabled = false;
        }

        private void txtObj_TextChanged(object sender, EventArgs e)
        {
            this.ChangeToEditingStatus();
        }

        private void tBegin_ValueChanged(object sender, EventArgs e)
        {
            this.ChangeToEditingStatus();
        }

        private void chkNotAccFlag_CheckedChanged(object sender, EventArgs e)
        {
            this.ChangeToEditingStatus();
        }
        private void ChildObjValueChanged()
        {
            this.ChangeToEditingStatus();
        }

        /// <summary>
        /// Invokes the yg callback, if one was assigned, once the form has closed.
        /// </summary>
        private void FrmSheetProm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (this.yg != null) this.yg();
        }

        //--------------按新样式初始化
        private void InitNewStyle()
        {
            // The rule's first letter must sit at a positive index in "/D/P/F/M", so only D, P, F
            // or M continue. Any other letter returns without changing the layout. _newStyleRuleNo
            // must be at least one character long for Substring to succeed.
            if( "/D/P/F/M".IndexOf( _newStyleRuleNo.Substring(0, 1) ) <= 0) return;

            // The form fills the screen's working area from the top-left corner, and the title-bar
            // close and minimise buttons are re-anchored to the new right edge.
            Rectangle r = Screen.GetWorkingArea(this);
            this.Location = new Point(0, 0);
            this.Size = new Size(r.Width, r.Height);
            this.btnTClose.Location = new Point(this.Width - btnTClose.Width - 1, btnTClose.Location.Y);
            this.btnTMin.Location = new Point(btnTClose.Location.X - btnTMin.Width - 2, btnTClose.Location.Y);
            btnTMin.Visible = true;

            // A 63-pixel menu strip is placed directly under pnlTitle. pnlPromData is positioned
            // against its bottom edge further down.
            _pnlMenu = new Panel();
            _pnlMenu.Size = new Size(this.Width, 63);
            this.Controls.Add(_pnlMenu);
            _pnlMenu.Location = new Point(pnlTitle.Location.X, pnlTitle.Location.Y + pnlTitle.Height);
            _tlMain = new ToolStripEx();
            _tlMain.AutoSize = false;
            // The toolbar background image is read from FrmSheetList's resources, not from this
            // form's.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmSheetList));
            _tlMain.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("tlMain.BackgroundImage")));
            _tlMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            _tlMain.Padding = new System.Windows.Forms.Padding(10, 7, 6, 2);
            _tlMain.ImageScalingSize = new System.Drawing.Size(32, 32);
            _pnlMenu.Controls.Add(_tlMain);
            _tlMain.Location = new Point(0, 0);
            _tlMain.Size = new Size(_pnlMenu.Width, 63);
            LoadToolBar();

            //--通用变量定义
            btnNext.Text = "保存(&S)";           btnPre.Text = "审核(&V)";
            this.pnlBottom.Visible = false;
            // The discount-rate tip is detached here and re-attached inside gbType later, only for
            // certain rules.
            pnlBottom.Controls.Remove(lbdecRateTip);
            this._tlMain.Items["tliApprove"].Enabled = false;
            this._tlMain.Items["tliNew"].Enabled = true;
            this._tlMain.Items["tliEnd"].Enabled = false;
            this._tlMain.Items["tliCopy"].Enabled = false;
            this._tlMain.Items["tliDelete"].Enabled = false;
            this._tlMain.Items["tliPrint"].Enabled = true;
            // The tab control is removed, and pnlPromData becomes a single scrolling area filling
            // the form below the menu.
            pnlPromData.Controls.Remove(tcnMain);
            pnlPromData.AutoScroll = true;
            pnlPromData.BorderStyle = BorderStyle.FixedSingle;
            pnlPromData.Location = new Point(_pnlMenu.Location.X, _pnlMenu.Location.Y + _pnlMenu.Height + 1);
            pnlPromData.Size = new Size(this.Width, this.Height - pnlPromData.Location.Y - 1);

            //--主表
            tpMaster.Controls.Remove(pnlMaster);
            this.pnlPromData.Controls.Add(pnlMaster);
            // Each handler is removed before it is added, so running InitNewStyle again does not
            // subscribe the same handler twice.
            ucdtStart.OnValueChanged -= ChildObjValueChanged;
            ucdtEnd.OnValueChanged -= ChildObjValueChanged;
            ucdtStart.OnValueChanged += new Action(ChildObjValueChanged);
            ucdtEnd.OnValueChanged += new Action(ChildObjValueChanged);
            pnlMaster.Dock = DockStyle.None;

            Label lbTitle = new Label();
            lbTitle.Text = _newStyleRuleName;
            lbTitle.Font = new Font("宋体", 14.25f, FontStyle.Underline, GraphicsUnit.Point, ((byte)(134)));
            lbTitle.TextAlign = ContentAlignment.MiddleCenter;
            lbTitle.AutoSize = false;
            lbTitle.Size = new Size(688, 21);
            lbTitle.ForeColor = Color.FromArgb(0, 0, 255);
            // The "TITLE" tag excludes this label from the row layout loop below.
            lbTitle.Tag = "TITLE";
            pnlMaster.Controls.Add(lbTitle);
            _lbNewStyleTitle = lbTitle;
            lbTitle.Location = new Point(2, 2);

            int iDL = 10, iLH = 25, iCH = 0;
            // D and P rules hide every exclusive-plan control and record that the list button is
            // hidden.
            if (_newStyleRuleNo.Substring(0,1)=="D" || _newStyleRuleNo.Substring(0,1)=="P") {
                lbPlanList.Visible = false; txtPlanList.Visible = false; btnPlan.Visible = false;
                btnPlanList.Visible = false; _bbtnPlanListVisible = false; btnClearList.Visible = false; lbPlanListTip.Visible = false;
            }
            // The rule number is looked up as a substring of "/FV/MV/FL/ML/". Payment-way controls
            // stay visible only when it is found.
            if ("/FV/MV/FL/ML/".IndexOf(_newStyleRuleNo) < 0)
            {
                lbPayWayList.Visible = false; txtPaywaylist.Visible = false; btnPayway.Visible = false;
                btnPaywaylist.Visible = false; _bbtnPaywaylistVisible = false; lbPayWayTip.Visible = false;
            }

            // For the PT rule, the time-of-day restriction is forced off and cannot be edited.
            if (_newStyleRuleNo == "PT")//特价商品 赠送
            {
                this.chkIsTime.Checked = false;
                this.chkIsTime.Enabled = false;
                this.tBegin.Enabled = false;
                this.tEnd.Enabled = false;
            }

            // Each master control's Tag is read as a row index. Y = row × 25 + 10, so Tag 3 gives
            // 85. A Tag that does not parse falls back to row 0, which is Y 10. iCH tracks the
            // lowest bottom edge among visible controls.
            foreach (Control cl in pnlMaster.Controls)
            {
                if (SISString.TryStr(cl.Tag, "") != "TITLE")
                {
                    cl.Location = new Point(cl.Location.X, SISString.TryInt(cl.Tag, 0) * iLH + iDL);
                    if (cl.Visible && (cl.Location.Y + cl.Height) > iCH) iCH = cl.Location.Y + cl.Height;
                }
            }
            //促销状态控件下移6个单位对齐
            ucPromStats.Location = new Point(ucPromStats.Location.X, ucPromStats.Location.Y + 6);
            
            //未显示互斥方案列表时，付款方式列表上移
            int iMove = -1;
            // When the payment-way row is shown without the plan row, its five controls are
            // shifted by one common offset computed from lbBranchList. iCH is then reset to the
            // bottom of the payment-way tip.
            if (lbPayWayList.Visible && !lbPlanList.Visible)
            {
                iMove = lbBranchList.Location.Y + lbBranchList.Height - lbPayWayList.Location.Y - 10;
                lbPayWayList.Location = new Point(lbPayWayList.Location.X, lbPayWayList.Location.Y - iMove);
                txtPaywaylist.Location = new Point(txtPaywaylist.Location.X, txtPaywaylist.Location.Y - iMove);
                btnPayway.Location = new Point(btnPayway.Location.X, btnPayway.Location.Y - iMove);
                btnPaywaylist.Location = new Point(btnPaywaylist.Location.X, btnPaywaylist.Location.Y - iMove);
                lbPayWayTip.Location = new Point(lbPayWayTip.Location.X, lbPayWayTip.Location.Y - iMove);
                iCH = lbPayWayTip.Location.Y + lbPayWayTip.Height;
            }
            //调整高度
            pnlMaster.Size = new Size(965, iCH + 10);
            pnlMaster.BorderType = DockStyle.Fill;
            //拉面板
            PictureBox pbDraw = new PictureBox();
            pbDraw.Image = PubConsole.Properties.Resources.Draw;
            pbDraw.Size = new Size(18, 12);
            pbDraw.SizeMode = PictureBoxSizeMode.Zoom;
            pbDraw.Location = new Point(pnlMaster.Location.X + pnlMaster.Width - pbDraw.Width - 3, pnlMaster.Location.Y + 5);
            pbDraw.Cursor = Cursors.Hand;
            pbDraw.Tag = "-";
            pbDraw.Click += new EventHandler(DrawMaster_Click);
            pnlPromData.Controls.Add(pbDraw);
            pbDraw.BringToFront();

            lbTitle.Width = pnlMaster.Width - lbTitle.Location.X - 2;
            // Records the master panel's full laid-out height in _iNewStyleMasterHeight.
            _iNewStyleMasterHeight = pnlMaster.Height;
            //--方案执行方式
            tpMode.Controls.Remove(pnlMode);
            pnlMode.Location = new Point(pnlMaster.Location.X, pnlMaster.Location.Y + pnlMaster.Height + 1);
            pnlMode.Dock = DockStyle.None;
            // ct becomes the mode editor that matches the rule's first letter. The guard at the
            // top ensures one of the four branches below always replaces this placeholder.
            Control ct = new Control();
            pnlPromData.Controls.Add(pnlMode);
            if (_newStyleRuleNo.Substring(0, 1) == "P")    //-- 买满送
            {
                // The radio button is checked, and the mode handler is then called directly with
                // the button as sender. F and M rules both use _ucMM.
                rbTJ.Checked = true; rbMode_CheckedChanged(rbTJ, null);
                ct = _ucTJ;
                _ucTJ.OnValueChanged -= ChildObjValueChanged;
                _ucTJ.OnValueChanged += new Action(ChildObjValueChanged);

            }
            else if (_newStyleRuleNo.Substring(0, 1) == "D")    //-- 折扣
            {
                rbZK.Checked = true; rbMode_CheckedChanged(rbZK, null);
                ct = _ucZK;
                _ucZK.OnValueChanged -= ChildObjValueChanged;
                _ucZK.OnValueChanged += new Action(ChildObjValueChanged);
            }
            else if (_newStyleRuleNo.Substring(0, 1) == "F")    // -- 买指定商品减钱
            {
                rbMM.Checked = true; rbMode_CheckedChanged(rbMM, null);
                ct = _ucMM;
                _ucMM.OnValueChanged -= ChildObjValueChanged;
                _ucMM.OnValueChanged += new Action(ChildObjValueChanged);
            }
            else if(_newStyleRuleNo.Substring(0, 1) == "M")    //-- 买满减 
            {
                rbMMMix.Checked = true; rbMode_CheckedChanged(rbMMMix, null);
                ct = _ucMM;
                _ucMM.OnValueChanged -= ChildObjValueChanged;
                _ucMM.OnValueChanged += new Action(ChildObjValueChanged);
            }

            gbMode.Visible = false;
            // P rules have no range box, so the type box moves up into gbMode's slot, since gbMode
            // is hidden.
            if (_newStyleRuleNo.Substring(0, 1) == "P")    //-- 买满送
            {
                this.gbRange.Visible = false;
                this.gbType.Location = new Point(this.gbType.Location.X, gbMode.Location.Y);
            }
            else
            {
                //仅指定产品及规则显示该范围选项
                if ("hbposv10/hbposv11/okbh11/hbposev9".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0 && "DD/FR".IndexOf(_newStyleRuleNo) >= 0)
                {
                    rbSUP.Visible = true;
                }
                else
                {
                    rbSUP.Visible = false;
                }
                //此两组限制 所有与所有 
                if (_newStyleRuleNo == "FQ" || _newStyleRuleNo == "DM")
                {
                    rbAll.Visible = false; 
                    rbPP.Location = new Point(rbCls.Location.X, rbPP.Location.Y); rbCls.Location = new Point(rbItem.Location.X, rbCls.Location.Y);
                    rbItem.Location = new Point(rbAll.Location.X, rbItem.Location.Y); rbItem.Checked = true; rbRange_CheckedChanged(rbItem, null);
                }
                else//买送 不含指定商品售价  不含指定商品
                {
                    if (_newStyleRuleNo == "FW") //FW  不含指定商品售价
                    {
                        rbItem.Enabled = false;
                    }
                    // Otherwise the first visible option in this fixed order is checked, and its
                    // range handler is called explicitly.
                    if (rbAll.Visible) { rbAll.Checked = true; rbRange_CheckedChanged(rbAll, null); }
                    else if (rbItem.Visible) { rbItem.Checked = true; rbRange_CheckedChanged(rbItem, null); }
                    else if (rbCls.Visible) { rbCls.Checked = true; rbRange_CheckedChanged(rbCls, null); }
                    else if (rbPP.Visible) { rbPP.Checked = true; rbRange_CheckedChanged(rbPP, null); }
                    else if (rbSUP.Visible) { rbSUP.Checked = true; rbRange_CheckedChanged(rbSUP, null); }
                    else if (rbClsPPBl.Visible) { rbClsPPBl.Checked = true; rbRange_CheckedChanged(rbClsPPBl, null); }
                    else if (rbClsPPJc.Visible) { rbClsPPJc.Checked = true; rbRange_CheckedChanged(rbClsPPJc, null); }
                }
                // The range box takes gbMode's position, and the type box sits 1 pixel below it.
                this.gbRange.Location = new Point(this.gbRange.Location.X, gbMode.Location.Y);
                this.gbType.Location = new Point(this.gbType.Location.X, gbRange.Location.Y + gbRange.Height + 1);
               
            }

            this.gbType.Width = 948; gbRange.Width = 948;
            // The rule list is a substring lookup against _ruleNo, which is set to _newStyleRuleNo
            // only further down. DecRateFlag must also be "1".
            if ("PS/PG/PT/PQ/PE/PM".IndexOf(_ruleNo) >= 0 && _spCon.SParam.DecRateFlag=="1")
            {
                gbType.Controls.Add(lbdecRateTip); lbdecRateTip.Location = new Point(gbType.Width - lbdecRateTip.Width - 30, 32);
                this.lbdecRateTip.Visible = true; lbdecRateTip.BringToFront();
            }
            // FW hides one group of _ucMM. For a sheet with no plan number yet, it takes _randMode
            // from _ucMM.
            if (_newStyleRuleNo == "FW") { _ucMM.Gb1.Visible = false;
                if (string.IsNullOrEmpty(this._planNO)) this._randMode = _ucMM.RandMode;
            }

            iMove = -1;
            ct.Location = new Point(ct.Location.X, 20);
            iCH = 0;
            RadioButton rbFirst = null;
            // Each child's Tag is wrapped as "/tag/". Tag "DD/DM" with rule DM gives "/DD/DM/", a
            // match at index 4, so the child is shown. Non-matching children other than "/PUB/"
            // are hidden. Among matching radio buttons, rbFirst keeps the first one enumerated and
            // iMove the Y of the last one.
            foreach (Control c in ct.Controls)
            {
                string sTag = "/" + SISString.TryStr(c.Tag, "") + "/";
                if (sTag.IndexOf(_newStyleRuleNo) > 0 || sTag == "/PUB/")//--需要显示
                {
                    if (c.GetType().ToString().ToLower().IndexOf("radiobutton") >= 0)
                    {
                        iMove = c.Location.Y; if (rbFirst == null) rbFirst = c as RadioButton;
                    }
                }
                else
                {
                    c.Visible = false;
                }
            }
            // Visible non-PUB children are shifted up so that Y iMove lands at 1. Example: with
            // iMove 85, a control at 110 moves to 26. If no radio button matched, iMove stays -1
            // and everything moves down 2.
            foreach (Control c in ct.Controls)
            {
                if (c.Visible && SISString.TryStr(c.Tag, "") != "PUB")
                {
                    c.Location = new Point(c.Location.X, c.Location.Y - iMove + 1);
                    if (c.Location.Y + c.Height > iCH) iCH = c.Location.Y + c.Height;
                }
            }
            // PUB children are stacked after everything else, each 10 pixels below the running
            // bottom iCH.
            foreach (Control c in ct.Controls)
            {
                if (c.Visible && SISString.TryStr(c.Tag, "") == "PUB")
                {
                    c.Location = new Point(c.Location.X, iCH + 10); iCH = c.Location.Y + c.Height;
                }
            }
            // For F and M, the shared _ucMM control gets a minimum size so it cannot shrink below
            // the laid-out content.
            if (this._newStyleRuleNo.Substring(0, 1) == "F" || this._newStyleRuleNo.Substring(0, 1) == "M")
            {
                this._ucMM.MinimumSize = new System.Drawing.Size(ct.Width, iCH + 10);//解决买指定商品减指定商品框字太小了
            }
            // Heights chain upward: content bottom plus 10 for ct, ct's bottom plus 10 for gbType,
            // and gbType's bottom for pnlMode.
            ct.Height = iCH + 10;
            this.gbType.Height = ct.Location.Y + ct.Height + 10; //分拨框高度
            this.pnlMode.Height = gbType.Location.Y + gbType.Height;
            if (rbFirst != null)
            {
                // The first matching radio button is checked, and the flag handler of its owning
                // mode control is invoked directly.
                rbFirst.Checked = true;
                if (_newStyleRuleNo.Substring(0, 1) == "F" || _newStyleRuleNo.Substring(0, 1) == "M")
                {
                    _ucMM.rbFlag_CheckedChanged(rbFirst, null);
                }
                else if (_newStyleRuleNo.Substring(0,1)=="P")
                {
                    _ucTJ.rbFlag_CheckedChanged(rbFirst, null);
                }
                else
                {
                    _ucZK.rbFlag_CheckedChanged(rbFirst, null);
                }
            }

            // The previous and current rule snapshots start equal, together with the random mode.
            // _currentRuleNo combines the rule number with _rangeFlag.
            _ruleNo = _newStyleRuleNo;
            _currentRuleNo = _ruleNo + _rangeFlag;
            _lastRuleNo = _currentRuleNo;
            _lastRandMode = _randMode;
            // _type codes are D→"0", P→"1", F→"2", and anything else "3". Given the guard at the
            // top, that last case means M.
            if(_newStyleRuleNo.Substring(0, 1) == "D") _type = "0";
            else if (_newStyleRuleNo.Substring(0, 1) == "P") _type = "1";
            else if (_newStyleRuleNo.Substring(0, 1) == "F") _type = "2";
            else _type = "3";//M
            //详情------------
            tpDetail.Controls.Remove(pnlDetail);
            pnlDetail.Dock = DockStyle.None;
            this.pnlPromData.Controls.Add(pnlDetail);
            // The detail panel is prepared and then placed 1 pixel below the mode panel.
            PrePerDetailInfo();
            pnlDetail.Location = new Point(pnlMaster.Location.X, pnlMode.Location.Y + pnlMode.Height + 1);
            this.ucLimit.OnValueChanged -= ChildObjValueChanged;
            this.ucLimit.OnValueChanged += new Action(ChildObjValueChanged);
            this.ucMix.OnValueChanged -= ChildObjValueChanged;
            this.ucMix.OnValueChanged += new Action(ChildObjValueChanged);
            pnlDetail.Height = pnlDetail.Height + 10;

            //--促销方案列表

            _pnlPromList = new PanelEx();
            this.pnlPromData.Controls.Add(_pnlPromList);
            _pnlPromList.BorderType = DockStyle.Fill;
            _pnlPromList.Location = new Point(pnlMaster.Location.X + pnlMaster.Width + 10, pnlMaster.Location.Y);
            int iW = pnlPromData.Width - _pnlPromList.Location.X - 30;
            if (iW < _minUcPromListWidth) iW = _minUcPromListWidth;
            _pnlPromList.Size = new Size(iW, 24);

            _ucpPromList = new UCPromListC(); //--查询列表 
            _pnlPromList.Controls.Add(_ucpPromList);
            _ucpPromList.Location = new Point(0, 0);
            _ucpPromList.Size = new Size(_pnlPromList.Width, _ucpPromList.Height);
            // Query, double-click and expand handlers are wired with the same remove-then-add
            // pattern to avoid duplicate subscriptions.
            _ucpPromList.OnPromListConditonQuery -= PromListConditonQuery;
            _ucpPromList.OnPromListConditonQuery += new Action<SheetQueryParamsEntity>(PromListConditonQuery);
            _ucpPromList.onDoubleClickedRow -= DoubleClickedRow;
            _ucpPromList.onDoubleClickedRow += new Action<string>(DoubleClickedRow);
            _ucpPromList.onDraw -= DrawPromList;
            _ucpPromList.onDraw += new Action(DrawPromList);
            // The default query window ends today and starts the number of days given by the
            // Query_Day system parameter earlier, with "30" as the default. So 30 gives today
            // minus 30 days.
            int day = SISString.TryInt(_comBll.GetSysParm("000", "Query_Day", "30"));
            _ucpPromList.ucdtStart.DateValue = DateTime.Today.AddDays(-day);
            _ucpPromList.ucdtEnd.DateValue = DateTime.Today;
            _ucpPromList.pnlListTitle.Text = "促销方案列表[" + _newStyleRuleName + "]";
            // This icon, tagged "+", and the label next to it both call DrawList_Click. They are
            // right-aligned on the list title bar and share its background colour.
            _picDrawList = new PictureBox();
            _pnlPromList.Controls.Add(_picDrawList);
            _picDrawList.Image = PubConsole.Properties.Resources.exten;
            _picDrawList.Size = new Size(18, 12);
            _picDrawList.SizeMode = PictureBoxSizeMode.Zoom;
            _picDrawList.BackColor = _ucpPromList.pnlListTitle.BackColor;
            _picDrawList.Location = new Point(_pnlPromList.Width - _picDrawList.Width - 3, 5);
            _picDrawList.Cursor = Cursors.Hand;
            _picDrawList.Tag = "+";
            _picDrawList.Click += new EventHandler(DrawList_Click);
            _picDrawList.BringToFront();
            _lbDrawList = new Label();
            _pnlPromList.Controls.Add(_lbDrawList);
            _lbDrawList.Text = "展开";
            _lbDrawList.Font = new Font("宋体", 9f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            _lbDrawList.BackColor = _ucpPromList.pnlListTitle.BackColor;
            _lbDrawList.ForeColor = Color.FromArgb(0, 0, 255);
            _lbDrawList.TextAlign = ContentAlignment.MiddleCenter;
            _lbDrawList.AutoSize = true;
            _lbDrawList.Location = new Point(_picDrawList.Location.X - _lbDrawList.Width - 5, 4);
            _lbDrawList.Cursor = Cursors.Hand;
            _lbDrawList.Click += new EventHandler(DrawList_Click);
            _lbDrawList.BringToFront();
            this.Text = _newStyleRuleName;
            // _operType "N" adds the new-sheet marker to the window caption, which pnlTitle
            // mirrors.
            if (_operType == "N") this.Text = this.Text + "[新增]";
            pnlTitle.Text = this.Text;
        }
        //查询促销方案列表
        private void PromListConditonQuery( SheetQueryParamsEntity entity) 
        {
            // Skipped at design time. The query entity is filled with the session's branch,
            // data-grant, brand and class filters and the current rule number before the business
            // layer runs it.
            if (!this.DesignMode)
            {
                this.Cursor = Cursors.WaitCursor;
                entity.DataGrantBranch = _spCon.SParam.BranchNo;
                //此处也要存门店类型授权
                entity.DataGrantType = _spCon.SParam.DataGrantType;
                entity.ItemBrandDataGrant = _spCon.SParam.ItemBrandDataGrant;
                entity.ItemClsDataGrant = _spCon.SParam.ItemClsDataGrant;
                entity.Rule_no = _newStyleRuleNo;
                entity.IsCompareOperDate = "1";
                DataTable dt = _bll.GetDataForSheetProm(entity);
                _ucpPromList.dgvData.DtSource = dt;
                _ucpPromList.dgvData.DataBind();
                // After binding, the first row is selected when the grid has any rows.
                if (_ucpPromList.dgvData.RowCount > 0) _ucpPromList.dgvData.Rows[0].Selected = true;
                // The cursor is restored only if the query and bind did not throw.
                this.Cursor = Cursors.Default;
            }
        }

        //检测是否有未保存
        /// <summary>
        /// 检测并处理修改后是否未保存
        /// </summary>
        /// <returns>True-可继续, False-不可继续</returns>
        private bool CheckChanged()
        {
            // A prompt appears only when a rule is set, the master panel is editable and _bEditing
            // is set. Yes saves, and returns false if the save fails. No continues and drops the
            // edits. Cancel stops the caller.
            if (_newStyleRuleNo.Length > 0 && pnlMaster.Enabled && _bEditing)
            {
                DialogResult drDR = MsgBox.ShowYesNoCancel("促销方案有修改，是否先保存？");
                if (drDR == DialogResult.Yes)
                {
                    if (!SaveData()) return false;
                }
                else if (drDR == DialogResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }
        //双击促销方案列表行
        private void DoubleClickedRow(string plan_no)
        {
            // If the user cancels, or the save fails, the current sheet stays loaded.
            if (!CheckChanged()) return;
            _planNO = plan_no;//对应双击行记录的 plan_no
            _operType = "M";
            // Auto-scroll is switched off while Init reloads the sheet. Afterwards it is switched
            // back on and scrolled to the top.
            this.pnlPromData.AutoScroll = false;
            Init();
            // Under _isPassState every action is disabled. For PS rules with a matching product
            // id, tliRunTag is disabled as well.
            if (_isPassState)
            {
                _tlMain.Items["tliApprove"].Enabled = false;
                _tlMain.Items["tliSave"].Enabled = false;
                _tlMain.Items["tliEnd"].Enabled = false;
                this._tlMain.Items["tliNew"].Enabled = false;
                this._tlMain.Items["tliCopy"].Enabled = false;
                this._tlMain.Items["tliDelete"].Enabled = false;
                this._tlMain.Items["tliPrint"].Enabled = false;
                if (_newStyleRuleNo == "PS" && "hbposv10/okbh11/hbposepro/hbposev9".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0)
                {
                    _tlMain.Items["tliRunTag"].Enabled = false;
                }
            }
            else
            {
                string sState = "0";
                if (_master != null) sState = SISString.TryStr(_master.approve_flag, "0");
                // approve_flag "1" or "2" makes the sheet read-only, with tliEnd available only
                // for "1". Any other value, "0" by default when _master is null, re-enables
                // editing through SetCanEditStatus.
                if (sState == "1" || sState == "2")
                {
                    _tlMain.Items["tliApprove"].Enabled = false;
                    _tlMain.Items["tliSave"].Enabled = false;
                    if(sState == "1") _tlMain.Items["tliEnd"].Enabled = true;
                    else _tlMain.Items["tliEnd"].Enabled = false;
                    _tlMain.Items["tliDelete"].Enabled = false;
                }
                else
                {
                    _tlMain.Items["tliApprove"].Enabled = true;
                    _tlMain.Items["tliSave"].Enabled = true;
                    _tlMain.Items["tliEnd"].Enabled = false;
                    _tlMain.Items["tliDelete"].Enabled = true;
                    this.SetCanEditStatus();
                }
                _tlMain.Items["tliCopy"].Enabled = true;
            }
            // Cleared after Init, so ChangeToEditingStatus calls made while the sheet loaded do
            // not leave it marked as edited.
            _bEditing = false;
            this.pnlPromData.AutoScroll = true;
            this.pnlPromData.AutoScrollPosition = new System.Drawing.Point(0,0);
        }
        //未审核可以修改
        private void SetCanEditStatus()
        {
            // Re-enables the master and mode panels and hides the state indicator. Only the mode
            // editor that matches the rule's first letter is enabled, together with the data and
            // detail sub-controls.
            pnlMaster.Enabled = true; pnlMode.Enabled = true;
            ucPromStats.Visible = false;
            gbMode.Enabled = true; gbType.Enabled = true; gbRange.Enabled = true;
            if (_newStyleRuleNo.Substring(0, 1) == "F" || _newStyleRuleNo.Substring(0, 1) == "M")
            {
                _ucMM.SetEnabled(true);
            }
            else if (_newStyleRuleNo.Substring(0, 1) == "P")
            {
                _ucTJ.SetEnabled(true);
            }
            else 
            {
                _ucZK.SetEnabled(true);
            }
            ucData.SetEnabled(true);
            //详情
            ucSendGift.SetEnabled(true); ucSendItem.SetEnabled(true);
            ucExtItem.SetEnabled(true); ucLimit.SetEnabled(true);
            ucMix.SetEnabled(true);
        }
    }
    #endregion
}
