/*
 * Copies the promotion sheet's header controls into the shared _master entity and rebuilds the
 * shared _branchList rows for the plan number it is given. Dates, time window, weekdays, VIP type,
 * operating branch and the various flags are read from the form, and rule-specific options are
 * read from whichever option panel (_ucMM, _ucZK, _ucTJ, ucMix) goes with the current rule codes.
 * GetMulitpleFlag picks the "multiple" option by matching _currentRuleNo against slash-separated
 * code lists and _ruleNo against single codes. The value it returns becomes _master.Multiple_Flag.
 */
using System;
using System.Windows.Forms;

namespace PubConsole
{
    public partial class FrmSheetProm : FrmBase
    {
        #region 实体与控件显示转换

        private void masterDataToModel(string plan_no)
        {
            try
            {
                //促销明细
                _master.plan_no = plan_no;
                string week = "";
                string plan_name, plan_memo;
                DateTime begin_date, end_date;

                GCommonBll gcommonBll = new GCommonBll(_spCon.SParam.dbHelper);
                DateTime nowTime = gcommonBll.GetServerTime(); // 服务器时间

                plan_name = SISString.Str2Str(txtPlanName.Text);
                plan_memo = SISString.Str2Str(txtPlanMemo.Text);
                begin_date = ucdtStart.DateValue;
                end_date = ucdtEnd.DateValue;

                // Rebuilds each date from its day part so the plan covers whole days: a start
                // picked at 14:20 becomes 00:00:00 that day and the end becomes 23:59:59. If
                // parsing fails, TryParse leaves DateTime.MinValue in the variable.
                DateTime.TryParse(begin_date.ToString("yyyy-MM-dd") + " 00:00:00", out begin_date);
                DateTime.TryParse(end_date.ToString("yyyy-MM-dd") + " 23:59:59", out end_date);

                string time_begin, time_end;
                if (chkIsTime.Checked)
                {
                    time_begin = tBegin.Value.ToString("HH:mm:ss");
                    time_end = tEnd.Value.ToString("HH:mm:ss");
                }
                else
                {
                    time_begin = "";
                    time_end = "";
                }

                // Builds a seven-character mask in checkbox order chkW1 to chkW7, one '1' or '0'
                // each; ticking only chkW1 and chkW7 gives "1000001".
                week = (chkW1.Checked ? "1" : "0");
                week += (chkW2.Checked ? "1" : "0");
                week += (chkW3.Checked ? "1" : "0");
                week += (chkW4.Checked ? "1" : "0");
                week += (chkW5.Checked ? "1" : "0");                
                week += (chkW6.Checked ? "1" : "0");
                week += (chkW7.Checked ? "1" : "0");
                
                // Wrapping the text in '|' before splitting yields empty pieces at both ends, and
                // those are skipped in the loop below. For example, "001|002" splits into "",
                // "001", "002", "" and produces two branch rows.
                string branchList = "|" + SISString.Str2Str(txtBranchList.Text) + "|";
                string[] aryBranch = branchList.Split('|');

                _master.plan_name = plan_name;
                _master.plan_memo = plan_memo;
                _master.begin_date = begin_date;
                _master.end_date = end_date;
                _master.is_time = chkIsTime.Checked ? "1" : "0";
                _master.time_begin = time_begin;
                _master.time_end = time_end;
                _master.week = week;                

                _master.vip_type = SISString.TryStr(ucscVipType.Value);
                // An empty VIP type is stored as the literal "无" rather than as an empty string.
                if (_master.vip_type == "")
                {
                    _master.vip_type = "无";
                }

                _master.notacc_flag = chkNotAccFlag.Checked ? "1" : "0";

                // The list is cleared first, so calling this again replaces the branch rows
                // instead of appending duplicates.
                _branchList.Clear();
                t_pub_plan_branch model;
                foreach (string strBranch in aryBranch)
                {
                    if (SISString.Str2Str(strBranch).Length > 0)
                    {
                        model = new t_pub_plan_branch();
                        model.plan_no = plan_no;
                        model.branch_no = SISString.Str2Str(strBranch);

                        _branchList.Add(model);
                    }
                }
                // A non-empty OrgiValue is treated as a comma-separated list: one entry is used as
                // is, and several become "多门店". Otherwise a single parsed branch row wins, and if
                // there is none or more than one, ucBranch.Value is used.
                if (SISString.Str2Str(ucBranch.OrgiValue) != "")
                {
                    if (ucBranch.OrgiValue.Split(',').Length == 1)
                    {
                        _master.oper_branch = SISString.Str2Str(ucBranch.OrgiValue);
                    }
                    else
                    {
                        _master.oper_branch = "多门店";
                    }
                }
                else
                {
                    if (_branchList.Count == 1)
                    {
                        _master.oper_branch = _branchList[0].branch_no;
                    }
                    else
                    {
                        _master.oper_branch = SISString.Str2Str(SISString.TryStr(ucBranch.Value));
                    }
                }
                if (_master.oper_branch == "所有分店") _master.oper_branch = "ALL";
                // Operator and time are stamped only in "N" mode, using server time rather than
                // the local clock, and are echoed back into the read-only text boxes.
                if (_operType == "N")
                {
                    _master.oper_date = nowTime;
                    _master.oper_man = _spCon.SParam.OperId;
                    txtOperDate.Text = nowTime.ToString("yyyy-MM-dd HH:mm:ss");
                    txtOperMan.Text = _master.oper_man;
                }

                _master.approve_flag = "0";

                // The card limit is taken from the combo only when that control is visible and has
                // a selection. Otherwise _master keeps its previous card_limit.
                if (ucLimit.Visible)
                {
                    if (ucLimit.CombLimit.SelectedValue != null)
                        _master.card_limit = SISString.Str2Str(ucLimit.CombLimit.SelectedValue.ToString());
                }
                // IndexOf does a substring search, so a rule code counts as listed if it appears
                // anywhere in the string. This check runs after the combo, so these rule codes
                // always end up with card_limit "0".
                if ("FHA/FHC/FHB/FHI/MHB/MHC/MHM".IndexOf(_currentRuleNo) >= 0)
                {
                    _master.card_limit = "0";
                }

                if ("FIA/FII/FIC/FIB/FGA/FGI/FGC/FGB/MIM/MGM/FQI/FQC/FQB".IndexOf(_currentRuleNo) >= 0)
                {
                    _master.et_give_qty = SISString.TryInt(SISString.Str2Str(ucSendItem.TxtGivQty.Text));
                }
                if (_ucMM != null)
                {
                    _master.orgi_compute = _ucMM.ChkOrgiCompute.Checked;
                    _master.orgi_cond = _ucMM.ChkOrgiCond.Checked;
                    _master.VipNew_Flag = _ucMM.IsVipNew;
                    _master.VipnewInqty = _ucMM.Vipnew_Inqty;
                    _master.other1 = _ucMM.IsMultiple7;
                    _master.other2 = _ucMM.IsPlusonly;
                    if(_currentRuleNo.Contains("FW")) // 翻牌规则另外保存单双开放选项
                        _master.other3 = _ucMM.RandMode;
                }
                // This block runs after the _ucMM block, so when both panels exist the _ucTJ
                // VIP-new values are the ones kept.
                if (_ucTJ != null)
                {
                    _master.VipNew_Flag = _ucTJ.IsVipNew;
                    _master.VipnewInqty = _ucTJ.Vipnew_Inqty;
                }

                _master.Multiple_Flag = GetMulitpleFlag();

                // Both fields are reset here so they stay empty unless a DQ or DM discount rule
                // below sets them.
                _master.sect_dis = string.Empty;
                _master.over_nodis = string.Empty;

                if (_ucZK != null)
                {                    
                    if ("DQA/DQI/DQC/DQB".IndexOf(_currentRuleNo) >= 0)
                    {
                        _master.sect_dis = _ucZK.IsSectDis;
                        _master.over_nodis = _ucZK.IsOverNodis;
                    }

                    if ("DMI/DMC/DMB".IndexOf(_currentRuleNo) >= 0)
                    {
                        _master.sect_dis = _ucZK.IsSectDis1;
                        _master.over_nodis = _ucZK.IsOverNodis1;
                    }
                        

                    // DD rules take their VIP-new and plus-only options from the discount panel,
                    // overwriting any values copied from the other panels above.
                    if (_ruleNo == "DD")
                    {
                        _master.VipNew_Flag = _ucZK.IsVipNew;
                        _master.VipnewInqty = _ucZK.Vipnew_Inqty;
                        _master.other2 = _ucZK.IsPlusonly;
                    }
                }

                if (_rangeFlag == "M")
                {
                    // In mixed-range mode the amounts come from the ucMix text boxes through
                    // TryDec. Both sale_price and ex_amt1 are read from TxtPrice.
                    _master.amt = SISString.TryDec(SISString.Str2Str(ucMix.TxtJe.Text));
                    _master.ex_amt = SISString.TryDec(SISString.Str2Str(ucMix.TxtValue.Text));
                    _master.sale_price = SISString.TryDec(SISString.Str2Str(ucMix.TxtPrice.Text));

                    _master.ex_amt1 = SISString.TryDec(SISString.Str2Str(ucMix.TxtPrice.Text));
                }


                _master.rule_no = _ruleNo;
                _master.range_flag = _rangeFlag;
                _master.cross_flag = _crossFlag;

                // Stop and confirm fields are cleared on every call, so _master always leaves here
                // unconfirmed and not stopped, with approve_flag already set to "0".
                _master.stop_man = "";
                _master.confirm_man = "";
                _master.confirm_date = null;
                _master.stop_date = null;

                _master.mutex_plan = SISString.Str2Str(txtPlanList.Text);
                _master.no_paywaylist = SISString.Str2Str(txtPaywaylist.Text);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion



        /// <summary>
        /// Returns "" when no rule matches. Later independent if blocks override earlier results:
        /// with _ruleNo "FQ" the value is IsMultiple6 whatever the first blocks chose. The panel
        /// read depends on the rule, so the matching panel field must be set for that rule.
        /// </summary>
        public string GetMulitpleFlag()
        {
            string f = "";
            if ("FGA/FGB/FGC/FGI/MGB/MGC/MGM/FRA/FRC/FRB/FRI//FRS/MRM/FMA/FMC/FMB/FMI/MMM".IndexOf(_currentRuleNo) >= 0)
            {
                // Codes in the outer list that fall into none of the three inner lists, such as
                // MGB, MGC or MGM, reach the final else and use IsMultiple4.
                if ("FGA/FGB/FGC/FGI".IndexOf(_currentRuleNo) >= 0)
                {
                    f = _ucMM.IsMultiple4;

                }
                else if ("FRA/FRC/FRB/FRS/FRI/MRM".IndexOf(_currentRuleNo) >= 0)
                {
                    f = _ucMM.IsMultiple2;
                }
                else if("FMA/FMC/FMB/FMI/MMM".IndexOf(_currentRuleNo) >= 0)
                {
                    f = _ucMM.IsMultiple10;
                }else{
                    f = _ucMM.IsMultiple4;
                }
            }
            // This chain is separate from the block above, so a code matched in both places takes
            // the value from this chain.
            if ("FIA/FIB/FIC/FII/MIM".IndexOf(_currentRuleNo) >= 0)
            {
                f = _ucMM.IsMultiple3;
            }
            else if ("FPC/FPB/MPC/MPB/MPM".IndexOf(_currentRuleNo) >= 0)
            {
                f = _ucMM.IsMultiple8;
            }
            else if ("DDA/DDI/DDB/DDC/DDS".IndexOf(_currentRuleNo) >= 0)
            {
                f = _ucZK.IsMultipleVip;
            }
            else if ("FHA/FHB/FHC/FHI/MHB/MHC/MHM".IndexOf(_currentRuleNo) >= 0)
            {
                f = _ucMM.IsMultiple101;
            }
            // 普通促销，超促销
            else if (_ruleNo == "PQ")
            {
                f = _ucTJ.IsOverDis;
            }
            else if (_ruleNo == "PE")
            {
                f = _ucTJ.IsNoVip;
            }
            // 会员促销部分单
            if (_ruleNo == "FL" || _ruleNo == "ML")
            {
                f = _ucMM.IsMultiple5;
            }
            // 获赠件数单
            if (_ruleNo == "FQ")
            {
                f = _ucMM.IsMultiple6;
            }
            // 满赠VIP
            if (_ruleNo == "FV" || _ruleNo == "MV")
            {
                f = _ucMM.IsMultiple11;
            }
            return f;
        }
    }
}
