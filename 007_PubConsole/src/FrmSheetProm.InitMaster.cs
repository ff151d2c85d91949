/*
 * Fills the promotion-plan form when it opens, either with defaults for a new plan or by loading a
 * stored plan and its branch, VIP and time settings. Init picks the path from _operType: "N" sets
 * defaults, and every other value loads the plan through InitMaster, then InitMode, InitRange,
 * InitRuleNo, SetMultiple and InitDetail in that order. InitMaster can change _operType to "A" for
 * an approved or stopped plan, so it must run before Init checks "A"/"Q" to lock the form. The
 * branch list in txtBranchList is a pipe-separated string that both paths end by passing to the
 * detail grids through SetBranchList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PubConsole
{
    public partial class FrmSheetProm : FrmBase
    {
        /// <summary>
        /// Any exception thrown while filling the form is caught at the end and shown as one
        /// message, so a partly filled form can stay open.
        /// </summary>
        private void Init()
        {
            try
            {
                if (_operType == "N") //新增促销方案
                {
                    this.Text = "新增促销方案";
                    // A new plan starts with rule "DDA" as both the current and the last rule, so
                    // there is no rule change to react to at first.
                    _lastRuleNo = "DDA";
                    _currentRuleNo = "DDA";
                    ucdtStart.DateValue = DateTime.Today;
                    ucdtEnd.DateValue = DateTime.Today.AddDays(30);
                    // When the logged-in branch is not the headquarters branch, the plan is tied
                    // to that branch alone. At headquarters with granted branches, SetUCBranch
                    // fills the picker from them; otherwise the plan covers all branches ("ALL").
                    if (_spCon.SParam.zbBranchNo != _spCon.SParam.BranchNo)
                    {
                        string name = _comBll.GetBranchName(_spCon.SParam.BranchNo);
                        ucBranch.Value = name;
                        ucBranch.OrgiValue = _spCon.SParam.BranchNo;
                    }
                    else if (_spCon.SParam.Oper_GrantBranch.Length > 0)
                    {
                        SetUCBranch();
                    }
                    else
                    {
                        ucBranch.Value = "所有分店";
                        ucBranch.OrgiValue = "ALL";
                    }


                    // This second check can overwrite the picker values set just above. At a
                    // default headquarters the branch list holds only this branch, or is emptied
                    // when the operator's grants leave it out. Everywhere else the list gets every
                    // branch from GetAllBranchList.
                    if (_spCon.SParam.zbBranchNo == _spCon.SParam.BranchNo && _spCon.SParam.IsDefaultHeadquarters)
                    {
                        // The quoted number is looked for in the grant string, so a branch number
                        // that is part of a longer granted number does not count as found.
                        if (_spCon.SParam.Oper_GrantBranch.Length > 0 && _spCon.SParam.Oper_GrantBranch.IndexOf("'" + _spCon.SParam.BranchNo + "'") == -1)
                        {
                            ucBranch.Value = string.Empty;
                            ucBranch.OrgiValue = string.Empty;
                            txtBranchList.Text = string.Empty;
                        }
                        else
                        {
                            string name = _comBll.GetBranchName(_spCon.SParam.BranchNo);
                            ucBranch.Value = name;
                            ucBranch.OrgiValue = _spCon.SParam.BranchNo;
                            txtBranchList.Text = _spCon.SParam.BranchNo;
                        }
                    }
                    else
                    {
                        txtBranchList.Text = GetAllBranchList();
                    }

                    InitStockQtybranchList();

                    //vip类型
                    ucscVipType.Value = "无";
                    ucscVipType.ObjName = "无";
                    // A new plan starts with no VIP type; the true argument is passed only on this
                    // new-plan path, while loaded plans pass false with their stored type.
                    SetLimitVip("", true);


                    rbZK.Checked = true;
                    // The handler is called by hand because setting Checked to true raises
                    // CheckedChanged only when the value actually changes, and the mode setup must
                    // run either way.
                    rbMode_CheckedChanged(rbZK, null);

                    // Focus moves from the tab control to the first page and ends on the plan-name
                    // box, so typing starts there.
                    tcnMain.SelectedIndex = 0;
                    tcnMain.Focus();
                    tpMaster.Focus();
                    txtPlanName.Focus();
                }
                else
                {
                    // A non-empty _newStyleRuleNo takes its title from _newStyleRuleName, whatever
                    // the operation type; only without it does "C", "Q" or the default pick the
                    // title.
                    if (_newStyleRuleNo.Length > 0)
                    {
                        this.Text = _newStyleRuleName;
                    }
                    else if (_operType == "C")
                    {
                        this.Text = "新增促销方案";
                    }
                    else if (_operType == "Q")
                    {
                        this.Text = "查看促销方案";
                    }
                    else
                    {
                        this.Text = "修改促销方案";
                    }

                    // The range flag read by InitMaster is kept across InitMode and written back,
                    // so InitRange sees the stored flag whatever value InitMode leaves in
                    // _rangeFlag.
                    string rangeFlag = string.Empty;
                    InitMaster();

                    rangeFlag = _rangeFlag;

                    InitMode();
                    _rangeFlag = rangeFlag;

                    InitRange();
                    InitRuleNo();
                    SetMultiple();

                    InitDetail();

                    SetLimitVip(_master.vip_type, false);
                    // "A" is set by InitMaster for approved or stopped plans and "Q" means view
                    // only; both lock every editor, while pnlMode and gbType stay enabled.
                    if (_operType == "A" || _operType == "Q")
                    {
                        pnlMaster.Enabled = false;
                        pnlMode.Enabled = true;
                        gbMode.Enabled = false;
                        gbRange.Enabled = false;
                        gbType.Enabled = true;
                        // The three rule editors are checked for null because each may not exist;
                        // the other grids are used directly.
                        if (_ucMM != null)
                        { _ucMM.SetEnabled(false); }
                        if (_ucTJ != null)
                        { _ucTJ.SetEnabled(false); }
                        if (_ucZK != null)
                        { _ucZK.SetEnabled(false); }
                        ucData.SetEnabled(false);
                        ucSendGift.SetEnabled(false);
                        ucSendItem.SetEnabled(false);
                        ucExtItem.SetEnabled(false);

                        ucLimit.SetEnabled(false);
                        ucMix.SetEnabled(false);

                        // A control inside a disabled panel cannot be used, so the list buttons
                        // and the status box are moved out of the disabled pnlMaster and enabled
                        // again. That keeps the branch, exclusive-plan and payment lists viewable
                        // while nothing can be edited.
                        if (pnlMaster.Controls.Contains(btnBranchList))
                        {
                            if (_newStyleRuleNo.Length > 0)
                            {
                                pnlMaster.Controls.Remove(btnBranchList);
                                pnlMaster.Controls.Remove(ucPromStats);
                                pnlPromData.Controls.Add(btnBranchList);
                                pnlPromData.Controls.Add(ucPromStats);
                                //向左移动
                                btnBranchList.Location = new Point(pnlMaster.Location.X + txtBranchList.Location.X + txtBranchList.Width + 5, pnlMaster.Location.Y + txtBranchList.Location.Y);
                                btnBranchList.Enabled = true;
                                btnBranchList.BringToFront();

                                ucPromStats.Location = new Point(ucPromStats.Location.X + 1, ucPromStats.Location.Y + 3);
                                ucPromStats.Enabled = true;
                                ucPromStats.BringToFront();
                            }
                            else
                            {
                                pnlMaster.Controls.Remove(btnBranchList);
                                pnlMaster.Controls.Remove(ucPromStats);
                                tpMaster.Controls.Add(btnBranchList);
                                tpMaster.Controls.Add(ucPromStats);
                                //修改指定促销门店的位置，因为老风格controls里面没有panel，所以按钮直接在tabPage就行
                                btnBranchList.Location = new Point(btnBranchList.Location.X + 1, btnBranchList.Location.Y + 3);
                                btnBranchList.Enabled = true;
                                btnBranchList.BringToFront();

                                ucPromStats.Location = new Point(ucPromStats.Location.X + 1, ucPromStats.Location.Y + 3);
                                ucPromStats.Enabled = true;
                                ucPromStats.BringToFront();
                            }
                        }

                        // The buttons that change the lists are disabled; only the list buttons
                        // moved below are turned back on.
                        btnPlan.Enabled = false;
                        btnClearList.Enabled = false;
                        // The exclusive-plan list button is moved the same way as the branch
                        // button above, with the same layout choice.
                        if (pnlMaster.Controls.Contains(btnPlanList))
                        {
                            if (_newStyleRuleNo.Length > 0)
                            {
                                pnlMaster.Controls.Remove(btnPlanList);
                                pnlPromData.Controls.Add(btnPlanList);
                                //向左移动
                                btnPlanList.Location = new Point(pnlMaster.Location.X + txtPlanList.Location.X + txtPlanList.Width + 5, pnlMaster.Location.Y + txtPlanList.Location.Y);
                                btnPlanList.Enabled = true;
                                btnPlanList.BringToFront();
                            }
                            else
                            {
                                pnlMaster.Controls.Remove(btnPlanList);
                                tpMaster.Controls.Add(btnPlanList);
                                //修改互斥促销的位置，因为老风格controls里面没有panel，所以按钮直接在tabPage就行
                                btnPlanList.Location = new Point(btnPlanList.Location.X + 1, btnPlanList.Location.Y + 3);
                                btnPlanList.Enabled = true;
                                btnPlanList.BringToFront();
                            }
                        }

                        btnPayway.Enabled = false;
                        // Payment-method list button: same move as above, so excluded payment ways
                        // can still be viewed on a locked plan.
                        if (pnlMaster.Controls.Contains(btnPaywaylist))
                        {
                            if (_newStyleRuleNo.Length > 0)
                            {
                                pnlMaster.Controls.Remove(btnPaywaylist);
                                pnlPromData.Controls.Add(btnPaywaylist);
                                //向左移动
                                btnPaywaylist.Location = new Point(pnlMaster.Location.X + txtPaywaylist.Location.X + txtPaywaylist.Width + 5, pnlMaster.Location.Y + txtPaywaylist.Location.Y);
                                btnPaywaylist.Enabled = true;
                                btnPaywaylist.BringToFront();
                            }
                            else
                            {
                                pnlMaster.Controls.Remove(btnPaywaylist);
                                tpMaster.Controls.Add(btnPaywaylist);
                                btnPaywaylist.Location = new Point(btnPaywaylist.Location.X + 1, btnPaywaylist.Location.Y + 3);
                                btnPaywaylist.Enabled = true;
                                btnPaywaylist.BringToFront();
                            }
                        }
                    }
                    else if (_operType == "C")
                    {
                        txtPlanNo.Text = "";
                        if (_spCon.SParam.zbBranchNo != _spCon.SParam.BranchNo)
                        {
                            CheckBranch(true);
                        }
                        else
                        {
                            if (_spCon.SParam.Oper_GrantBranch.Length > 0)
                            {
                                CheckBranch(false);
                            }
                            // A copied plan covering all branches gets the full current branch
                            // list instead of the stored one.
                            if (ucBranch.OrgiValue == "ALL")
                            {
                                txtBranchList.Text = GetAllBranchList();
                            }
                        }
                        // After the copy setup, the form behaves as a new plan from here on.
                        _operType = "N";
                        ucLimit.SetEnabled(true);
                    }

                    // For each visible grid with rows, the current cell is put on the last row at
                    // the first editable column, or column 0 when none is reported. Errors here
                    // are ignored so that placing the cursor never stops the form from opening.
                    try
                    {
                        int iPos = 0;
                        if (ucData.Visible && ucData.DgvData.Rows.Count > 0)
                        {
                            iPos = ucData.GetFirstEditColIndex();
                            if (iPos < 0)
                            {
                                iPos = 0;
                            }
                            ucData.DgvData.CurrentCell = ucData.DgvData.Rows[ucData.DgvData.Rows.Count - 1].Cells[iPos];
                        }
                        if (ucSendGift.Visible && ucSendGift.DgvData.Rows.Count > 0)
                        {
                            iPos = ucSendGift.GetFirstEditColIndex();
                            if (iPos < 0)
                            {
                                iPos = 0;
                            }
                            ucSendGift.DgvData.CurrentCell = ucSendGift.DgvData.Rows[ucSendGift.DgvData.Rows.Count - 1].Cells[iPos];
                        }
                        if (ucSendItem.Visible && ucSendItem.DgvData.Rows.Count > 0)
                        {
                            iPos = ucSendItem.GetFirstEditColIndex();
                            if (iPos < 0)
                            {
                                iPos = 0;
                            }
                            ucSendItem.DgvData.CurrentCell = ucSendItem.DgvData.Rows[ucSendItem.DgvData.Rows.Count - 1].Cells[iPos];
                        }
                        if (ucExtItem.Visible && ucExtItem.DgvData.Rows.Count > 0)
                        {
                            iPos = ucExtItem.GetFirstEditColIndex();
                            if (iPos < 0)
                            {
                                iPos = 0;
                            }
                            ucExtItem.DgvData.CurrentCell = ucExtItem.DgvData.Rows[ucExtItem.DgvData.Rows.Count - 1].Cells[iPos];
                        }
                    }
                    catch (Exception)
                    { }

                }

                //促销范围和促销数据都要设置。
                SetBranchList();

               
                // The title panel repeats the window text chosen above.
                pnlTitle.Text = this.Text;
                

            }
            catch (Exception err)
            {
                MsgBox.Show("初始化促销方案失败：" + err.Message);
            }
        }

        /// <summary>
        /// 检查门店范围的合法性
        /// </summary>
        /// <param name="isBranch"></param>
        private void CheckBranch(bool isBranch)
        {
            // The check splits the list on "|" after adding one more "|", so trailing empty
            // entries appear; IndexOf finds "" at 0, so they never fail the check. Each real entry
            // counts as valid if it occurs anywhere inside the allowed list text, not only as a
            // whole number. An empty list is invalid.
            string pbl = SISString.Str2Str(txtBranchList.Text);
            bool existRule = true;
            string blist = GetAllBranchList();
            if (pbl.Length > 0)
            {
                string[] aPbl = (pbl + "|").Split('|');
                string one;
                for (int i = 0; i < aPbl.Length; i++)
                {
                    one = aPbl[i];
                    if (blist.IndexOf(one) < 0)
                    {
                        existRule = false;
                        break;
                    }
                }
            }
            else
            {
                existRule = false;
            }

            if (!existRule)
            {

                // When the range is invalid, a branch user falls back to its own branch and a
                // headquarters user to its granted branches, and either way the list is rebuilt
                // from GetAllBranchList.
                if (isBranch)
                {
                    string name = _comBll.GetBranchName(_spCon.SParam.BranchNo);
                    ucBranch.Value = name;
                    ucBranch.OrgiValue = _spCon.SParam.BranchNo;
                    txtBranchList.Text = blist;
                    InitStockQtybranchList();
                }
                else
                {
                    SetUCBranch();
                    txtBranchList.Text = blist;
                    InitStockQtybranchList();
                }
            }
        }

        /// <summary>
        /// Sets the branch picker from _dtAllBranch. With two or more rows the name is the
        /// multi-branch text and the value joins every branch_no with commas, e.g. rows 001 and 002
        /// give "001,002". One row gives that branch's name and number, and no rows clear both.
        /// </summary>
        private void SetUCBranch()
        {
            string getBranchName = string.Empty;
            if (_dtAllBranch.Rows.Count > 1)
            {
                getBranchName = "多门店";
                string branchs = string.Empty;
                foreach (DataRow dr in _dtAllBranch.Rows)
                {
                    if (branchs!="")
                    {
                        branchs+=",";
                    }
                    branchs+=dr["branch_no"].ToString();
                }
                ucBranch.OrgiValue = branchs;
            }
            else if (_dtAllBranch.Rows.Count == 1)
            {
                string branch = _dtAllBranch.Rows[0]["branch_no"].ToString();
                getBranchName = _comBll.GetBranchName(branch);
                ucBranch.OrgiValue = branch;
            }
            else
            {
                getBranchName = "";
                ucBranch.OrgiValue = "";
            }
            ucBranch.Value = getBranchName;
        }

        /// <summary>
        /// Passes the current pipe-separated branch list to the three grids that take one; the gift
        /// grid gets none.
        /// </summary>
        private void SetBranchList()
        {
            ucData.BranchList = txtBranchList.Text;
            ucSendItem.BranchList = txtBranchList.Text;
            ucExtItem.BranchList = txtBranchList.Text;
        }

        /// <summary>
        /// 初始化促销方案主记录信息
        /// </summary>
        private void InitMaster()
        {
            // The status box stays hidden unless the plan proves to be approved or stopped further
            // down.
            ucPromStats.Visible = false;

            t_pub_plan_master m = _bll.GetEntity(_planNO) as t_pub_plan_master;

            if (m != null)
            {
                _ruleNo = m.rule_no.ToString().Trim();
                _rangeFlag = m.range_flag.ToString().Trim();
                // The current rule code is the rule number followed by the range flag, and it
                // starts equal to the last rule so that no change is seen on load.
                _currentRuleNo = _ruleNo + _rangeFlag;
                _lastRuleNo = _currentRuleNo;

                _randMode = m.other3;
                _lastRandMode = _randMode;//原始模式

                txtPlanNo.Text = m.plan_no;
                txtPlanName.Text = m.plan_name;
                txtPlanMemo.Text = m.plan_memo;
                ucdtStart.DateValue = m.begin_date;
                ucdtEnd.DateValue = m.end_date;

                // week holds seven "0"/"1" characters, one per check box in order chkW1 to chkW7;
                // "1" ticks the box.
                chkW1.Checked = m.week.Substring(0, 1) == "1";
                chkW2.Checked = m.week.Substring(1, 1) == "1";
                chkW3.Checked = m.week.Substring(2, 1) == "1";
                chkW4.Checked = m.week.Substring(3, 1) == "1";
                chkW5.Checked = m.week.Substring(4, 1) == "1";
                chkW6.Checked = m.week.Substring(5, 1) == "1";
                chkW7.Checked = m.week.Substring(6, 1) == "1";
                ucscVipType.Value = m.vip_type;

                txtOperDate.Text = m.oper_date.ToString("yyyy-MM-dd HH:mm:ss");
                txtOperMan.Text = m.oper_man;
                
                txtPlanList.Text = m.mutex_plan;

                txtPaywaylist.Text =m.no_paywaylist;

                if (m.confirm_date != null)
                {
                    txtWorkDate.Text = Convert.ToDateTime(m.confirm_date).ToString("yyyy-MM-dd HH:mm:ss");

                }
                else
                {

                    txtWorkDate.Text = "";
                }
                txtConfirmMan.Text = m.confirm_man;
                if (m.stop_date.HasValue)
                {
                    txtStopDate.Text = Convert.ToDateTime(m.stop_date).ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    txtStopDate.Text = "";
                }


                txtStopMan.Text = m.stop_man;

                chkIsTime.Checked = m.is_time == "1";
                // The stored start and end times are text holding only a time of day, so today's
                // date is put in front to parse them. When parsing fails, TryParse leaves dt as
                // DateTime.MinValue, and that value is assigned.
                string nowDate = DateTime.Now.ToString("yyyy-MM-dd");
                DateTime dt;
                DateTime.TryParse(nowDate + " " + m.time_begin, out dt);
                tBegin.Value = dt;
                DateTime.TryParse(nowDate + " " + m.time_end, out dt);
                tEnd.Value = dt;


                chkNotAccFlag.Checked = m.notacc_flag == "1";

                // Single quotes in the branch number are doubled so that it stays a literal inside
                // the DataTable filter; a branch not found shows its raw number.
                DataRow[] rows = _dtAllBranch.Select("branch_no='" + (m.oper_branch ?? "").Replace("'", "''") + "'");
                if (rows.Length > 0)
                {
                    ucBranch.Value = rows[0]["branch_name"].ToString().Trim();
                }
                else
                {
                    ucBranch.Value = m.oper_branch;
                }
                ucBranch.OrgiValue = m.oper_branch;

                // A plan stored for "ALL", or with no branch, is shown with the all-branches text,
                // but OrgiValue keeps the stored value.
                if (ucBranch.Value == "ALL" || string.IsNullOrEmpty(ucBranch.Value))
                {
                    ucBranch.Value = "所有分店";
                }

                #region approve_flag

                // Approve flag "1" (approved) or "2" (stopped) turns the form read-only through
                // _operType "A", except when copying, where the copy must stay editable.
                if (m.approve_flag == "1" || m.approve_flag == "2")
                {
                    if (_operType != "C")
                    {
                        _operType = "A";
                        if (m.approve_flag == "1")
                        {
                            ucPromStats.lbStatus.Text = "已审核";
                            
                        }
                        else
                        {
                            ucPromStats.lbStatus.Text = "已终止";
                        }
                        ucPromStats.Visible = true;
                    }
                }
                #endregion

               
                _master = m;

                _planBranch = _bll.GetPromBranch(_planNO);

                // The plan's branches are joined with "|" and end with one more "|", e.g. 001 and
                // 002 become "001|002|"; with no branch rows the box keeps its earlier text.
                if (_planBranch != null && _planBranch.Rows.Count > 0)
                {
                    string pbl = "";
                    string branchNo = "";
                    for (int i = 0; i < _planBranch.Rows.Count; i++)
                    {
                        branchNo = _planBranch.Rows[i]["branch_no"].ToString().Trim();
                        if (pbl == "")
                        {
                            pbl = branchNo;
                        }
                        else
                        {
                            pbl = pbl + "|" + branchNo;
                        }
                    }
                    pbl += "|";
                    txtBranchList.Text = pbl;
                }



                // A comma in vip_type means several levels, shown as a fixed multi-level text; a
                // single type is looked up among all VIP types (type_id LIKE "%") to show its
                // name.
                if (m.vip_type.IndexOf(",") >= 0)
                {
                    ucscVipType.TexBoxObjName.Text = "多等级";
                }
                else
                {
                    ListParams lp = new ListParams();
                    lp.Add("type_id", ComparOperators.Like, ParamDataType.String, "%");
                    DataTable dtVip = _comBll.GetPromVipType2(lp);
                    if (dtVip != null && dtVip.Rows.Count > 0)
                    {
                        rows = dtVip.Select("type_id ='" + (m.vip_type ?? "").Replace("'", "''") + "'");
                        if (rows.Length > 0)
                        {
                            ucscVipType.TexBoxObjName.Text = rows[0]["type_name"].ToString().Trim();
                        }
                    }
                }

                _crossFlag = _master.cross_flag;
                SetIsTime();
                //获取送赠商品赠送方式
                if ("FIA/FII/FIC/FIB/FGA/FGI/FGC/FGB/MIM/MGM/FQI/FQC/FQB".IndexOf(_currentRuleNo)>=0)
                {
                    ucSendItem.TxtGivQty.Text = _master.et_give_qty.ToString("0");
                }

                InitStockQtybranchList();
                

                // A copy keeps no operator, confirm or stop data, and a start date already past is
                // moved up to today.
                if (_operType == "C")
                {
                    txtOperDate.Text = ""; txtOperMan.Text = ""; txtWorkDate.Text = ""; txtConfirmMan.Text = ""; txtStopMan.Text = ""; txtStopDate.Text = "";
                    if (ucdtStart.DateValue < DateTime.Today)
                    {
                        ucdtStart.DateValue = DateTime.Today;
                    }
                }
            }
            else
            {
                // When the plan number is not found, a message is shown and _master is left null.
                MsgBox.Show("无此促销方案[" + _planNO + "]信息！");
                _master = null;
            }
        }

        /// <summary>
        /// The first letter of _ruleNo picks the rule editor: "D" goes to _ucZK, "P" to _ucTJ and
        /// every other letter to _ucMM. It needs _ruleNo set by InitMaster and at least one
        /// character long.
        /// </summary>
        private void InitRuleNo()
        {
            if (_ruleNo.Substring(0, 1) == "D")
            {
                _ucZK.SetRuleType(_ruleNo);
            }
            else if (_ruleNo.Substring(0, 1) == "P")
            {
                _ucTJ.SetRuleType(_ruleNo);
            }
            else
            {
                _ucMM.SetRuleType(_ruleNo);
            }
        }
    }
}
