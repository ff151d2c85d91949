/*
 * Loads a promotion plan's saved flags into the option panels for its rule, keeps the
 * giveaway-item, gift and activity-item grids in step with the row chosen in the main grid, and
 * writes a whole plan back to the database. SetMultiple and SetLimitVip read _master together with
 * the rule codes _ruleNo and _currentRuleNo to set check boxes, then call the change handlers so
 * dependent controls follow. SaveData commits grid edits, validates, gets a plan number and builds
 * the models, then calls SavePlan. SavePlan deletes any rows already stored for that plan number
 * and inserts every table again inside one transaction, sending parameters in batches of about
 * 1500.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace PubConsole
{
    /// <summary>
    /// 新版的促销方案
    /// </summary>
    public partial class FrmSheetProm : FrmBase
    {
        #region 自定义方法

        /// <summary>
        /// Copies the option flags of the loaded plan (_master) into the panel for the current
        /// rule. A flag of "1" sets the panel's string property to "1" and checks its box; any
        /// other value sets "0" and clears the box. After many of these pairs the panel's
        /// CheckedChanged handler is called with null arguments, which re-runs the logic of a user
        /// click so that controls depending on the box are refreshed.
        /// </summary>
        private void SetMultiple()
        {
            // 会员多规则
            if (_master == null)
            {
                // Nothing has been loaded yet, so there are no flags to copy and every panel keeps
                // its current state.
                return;
            }

            // Only the first letter of the two-letter rule code is tested. For example, _ruleNo
            // "FG" yields "F", which is found at index 2, so the new-member option on _ucMM is
            // applied for every M or F rule.
            if ("M/F/".IndexOf(_ruleNo.Substring(0, 1)) >= 0)
            {
                if (_master.VipNew_Flag == "1")
                {
                    _ucMM.IsVipNew = "1";
                    _ucMM.Chkvipnew.Checked = true;
                    _ucMM.Nud_inqty.Enabled = true;
                    // The quantity is written only when the option is on. When the option is off
                    // the box is only disabled and keeps whatever value it already had.
                    _ucMM.Nud_inqty.Value = _master.VipnewInqty;
                }
                else
                {
                    _ucMM.IsVipNew = "0";
                    _ucMM.Chkvipnew.Checked = false;
                    _ucMM.Nud_inqty.Enabled = false;
                }
            }

            // P rules get the same new-member handling, but on the _ucTJ panel instead of _ucMM.
            if ("P/".IndexOf(_ruleNo.Substring(0, 1)) >= 0)
            {
                if (_master.VipNew_Flag == "1")
                {
                    _ucTJ.IsVipNew = "1";
                    _ucTJ.Chkvipnew.Checked = true;
                    _ucTJ.Nud_inqty.Enabled = true;
                    _ucTJ.Nud_inqty.Value = _master.VipnewInqty;
                }
                else
                {
                    _ucTJ.IsVipNew = "0";
                    _ucTJ.Chkvipnew.Checked = false;
                    _ucTJ.Nud_inqty.Enabled = false;
                }
            }

            // From here, one else-if chain runs at most one branch: the first list that contains
            // the three-letter _currentRuleNo wins (the ML/FL, FQ, MP/FP and MV/FV tests use the
            // two-letter _ruleNo instead). IndexOf is a substring search, so a code matches
            // wherever it sits in the slash-separated text; for example, "FGB" is found at index
            // 4.
            if ("FGA/FGB/FGC/FGI/MGB/MGC/MGM".IndexOf(_currentRuleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    // This branch calls no handler afterwards, as is also true of the FI/MI and DD
                    // branches, so only the property and the box change.
                    _ucMM.IsMultiple4 = "1";
                    _ucMM.ChkMuti4.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple4 = "0";
                    _ucMM.ChkMuti4.Checked = false;
                }
            }
            else if ("FRA/FRC/FRB/FRI/FRS/MRM".IndexOf(_currentRuleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple2 = "1";
                    _ucMM.ChkMuti2.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple2 = "0";
                    _ucMM.ChkMuti2.Checked = false;
                }
                // The handler runs with null sender and arguments so that the controls tied to
                // this box follow its new state.
                _ucMM.chkMuti2_CheckedChanged(null, null);
            }
            else if ("ML/FL".IndexOf(_ruleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple5 = "1";
                    _ucMM.ChkMuti5.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple5 = "0";
                    _ucMM.ChkMuti5.Checked = false;
                }

                _ucMM.chkMuti5_CheckedChanged(null, null);

            }

            else if ("FQ".IndexOf(_ruleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple6 = "1";
                    _ucMM.ChkMuti6.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple6 = "0";
                    _ucMM.ChkMuti6.Checked = false;
                }

                _ucMM.chkMuti6_CheckedChanged(null, null);

                // FQ rules carry a second option in other1. It is loaded into the seventh multiple
                // box independently of Multiple_Flag, and its own handler runs next.
                if (_master.other1 == "1")
                {
                    _ucMM.IsMultiple7 = "1";
                    _ucMM.ChkMuti7.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple7 = "0";
                    _ucMM.ChkMuti7.Checked = false;
                }
                _ucMM.chkMuti7_CheckedChanged(null, null);

            }
            else if ("MP/FP".IndexOf(_ruleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple8 = "1";
                    _ucMM.ChkMuti8.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple8 = "0";
                    _ucMM.ChkMuti8.Checked = false;
                }
                _ucMM.chkMuti8_CheckedChanged(null, null);


            }
            else if ("MV/FV".IndexOf(_ruleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple11 = "1";
                    _ucMM.ChkMuti11.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple11 = "0";
                    _ucMM.ChkMuti11.Checked = false;
                }

                _ucMM.chkMuti11_CheckedChanged(null, null);

                // For MV/FV, other2 drives the plus-only box. The DD discount branch below reads
                // the same field into _ucZK.
                if (_master.other2 == "1")
                {
                    _ucMM.IsPlusonly = "1";
                    _ucMM.Chkplusonly.Checked = true;
                }
                else
                {
                    _ucMM.IsPlusonly = "0";
                    _ucMM.Chkplusonly.Checked = false;
                }

            }
            else if ("FIA/FIB/FIC/FII/MIM".IndexOf(_currentRuleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple3 = "1";
                    _ucMM.ChkMuti3.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple3 = "0";
                    _ucMM.ChkMuti3.Checked = false;
                }
            }
            else if ("FMA/FMC/FMB/FMI/MMM".IndexOf(_currentRuleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple10 = "1";
                    _ucMM.ChkMuti10.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple10 = "0";
                    _ucMM.ChkMuti10.Checked = false;
                }
                _ucMM.chkMuti10_CheckedChanged(null, null);
            }
            else if ("FHA/FHC/FHB/FHI/MHB/MHC/MHM".IndexOf(_currentRuleNo) >= 0)
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucMM.IsMultiple101 = "1";
                    _ucMM.ChkMuti101.Checked = true;
                }
                else
                {
                    _ucMM.IsMultiple101 = "0";
                    _ucMM.ChkMuti101.Checked = false;
                }
                _ucMM.chkMuti101_CheckedChanged(null, null);
                
            }
            else if ("DDA/DDI/DDB/DDC/DDS".IndexOf(_currentRuleNo) >= 0)
            {
                // Discount rules use _ucZK. Multiple_Flag goes to Chk1, VipNew_Flag goes to the
                // new-member box and its quantity, and other2 goes to the plus-only box. None of
                // these calls a handler.
                if (_master.Multiple_Flag == "1")
                {
                    _ucZK.IsMultipleVip = "1";
                    _ucZK.Chk1.Checked = true;
                }
                else
                {
                    _ucZK.IsMultipleVip = "0";
                    _ucZK.Chk1.Checked = false;
                }

                if (_master.VipNew_Flag == "1")
                {
                    _ucZK.IsVipNew = "1";
                    _ucZK.Chkvipnew.Checked = true;
                    _ucZK.Nud_inqty.Enabled = true;
                    _ucZK.Nud_inqty.Value = _master.VipnewInqty;
                }
                else
                {
                    _ucZK.IsVipNew = "0";
                    _ucZK.Chkvipnew.Checked = false;
                    _ucZK.Nud_inqty.Enabled = false;
                }

                if (_master.other2 == "1")
                {
                    _ucZK.IsPlusonly = "1";
                    _ucZK.Chkplusonly.Checked = true;
                }
                else
                {
                    _ucZK.IsPlusonly = "0";
                    _ucZK.Chkplusonly.Checked = false;
                }
            }


            // 处理折扣任选
            if ("DQA/DQI/DQC/DQB".IndexOf(_currentRuleNo) >= 0)
            {

                // This test is independent of the chain above. DQ rules load sect_dis and
                // over_nodis into the first pair of discount boxes and DM rules load them into the
                // second pair, with the matching handler run after each box.
                _ucZK.ChkSectdis.Checked = (_master.sect_dis == "1");
                _ucZK.chkSectdis_CheckedChanged(null, null);
                _ucZK.ChkOvernodis.Checked = (_master.over_nodis == "1");
                _ucZK.chkOvernodis_CheckedChanged(null, null);
            }
            else if ("DMI/DMC/DMB".IndexOf(_currentRuleNo) >= 0)
            {
                _ucZK.ChkSectdis1.Checked = (_master.sect_dis == "1");
                _ucZK.chkSectdis1_CheckedChanged(null, null);
                _ucZK.ChkOvernodis1.Checked = (_master.over_nodis == "1");
                _ucZK.chkOvernodis1_CheckedChanged(null, null);
            }
            else if (_ruleNo == "PQ")
            {
                // PQ and PE reuse the Multiple_Flag column for a different _ucTJ option: the
                // over-discount box for PQ and the no-member box for PE.
                if (_master.Multiple_Flag == "1")
                {
                    _ucTJ.IsOverDis = "1";
                    _ucTJ.ChkOverDis.Checked = true;
                }
                else
                {
                    _ucTJ.IsOverDis = "0";
                    _ucTJ.ChkOverDis.Checked = false;
                }
            }
            else if (_ruleNo == "PE")
            {
                if (_master.Multiple_Flag == "1")
                {
                    _ucTJ.IsNoVip = "1";
                    _ucTJ.ChkNoVip.Checked = true;
                }
                else
                {
                    _ucTJ.IsNoVip = "0";
                    _ucTJ.ChkNoVip.Checked = false;
                }
            }


            //会员限制 2017年7月17日
            if ("FS/MS".IndexOf(_ruleNo) >= 0)
            {
                // Each of the following independent tests checks one member-limit box on _ucMM
                // when card_limit is exactly "3". Any other value, including empty, clears the
                // box, and the matching handler then refreshes the controls that depend on it.
                if (_master.card_limit == "3")
                {
                    _ucMM.ChkVipLimit0.Checked = true;
                }
                else
                {
                    _ucMM.ChkVipLimit0.Checked = false;
                }
                _ucMM.chkVipLimit0_CheckedChanged(null,null);
            }


            if ("FR/MR".IndexOf(_ruleNo) >= 0)
            {
                if (_master.card_limit == "3")
                {
                    _ucMM.ChkVipLimit1.Checked = true;
                }
                else
                {
                    _ucMM.ChkVipLimit1.Checked = false;
                }
                _ucMM.chkVipLimit1_CheckedChanged(null, null);
            }

            if ("FI/MI".IndexOf(_ruleNo) >= 0)
            {
                if (_master.card_limit == "3")
                {
                    _ucMM.ChkVipLimit2.Checked = true;
                }
                else
                {
                    _ucMM.ChkVipLimit2.Checked = false;
                }
                _ucMM.chkVipLimit2_CheckedChanged(null, null);
            }

            if ("FG/MG".IndexOf(_ruleNo) >= 0)
            {
                if (_master.card_limit == "3")
                {
                    _ucMM.ChkVipLimit3.Checked = true;
                }
                else
                {
                    _ucMM.ChkVipLimit3.Checked = false;
                }
                _ucMM.chkVipLimit3_CheckedChanged(null, null);
            }

            if ("FL/ML".IndexOf(_ruleNo) >= 0)
            {
                if (_master.card_limit == "3")
                {
                    _ucMM.ChkVipLimit4.Checked = true;
                }
                else
                {
                    _ucMM.ChkVipLimit4.Checked = false;
                }
                _ucMM.chkVipLimit4_CheckedChanged(null, null);
            }

            if ("FM/MM".IndexOf(_ruleNo) >= 0)
            {
                if (_master.card_limit == "3")
                {
                    _ucMM.ChkVipLimit5.Checked = true;
                }
                else
                {
                    _ucMM.ChkVipLimit5.Checked = false;
                }
                _ucMM.chkVipLimit5_CheckedChanged(null, null);
            }

            // For FW, other3 equal to "0" selects the first random mode and any other value
            // selects the second. One of the two radio buttons is therefore always checked before
            // the shared handler runs.
            if (_ruleNo == "FW")
            {
                if (_master.other3 == "0")
                {
                    _ucMM.RbRandMode1.Checked = true;
                }
                else
                {
                    _ucMM.RbRandMode2.Checked = true;
                }
                _ucMM.rbRandMode_CheckedChanged(null, null);
            }


            //会员多规则
            if (_ucMM != null)
            {
                // These calls come last, so each panel finishes its own multiple-rule setup with
                // every property above already in place.
                _ucMM.SetMultiple();
            }

            if (_ucZK != null)
            {
                _ucZK.SetMultiple();
            }
        }

        /// <summary>
        /// 设置会员
        /// </summary>
        private void SetLimitVip(string viptype,  bool brest)
        {
            // Decides whether the member-limit list applies to all member types (bok) and which
            // card_limit code to show, hands both to ucLimit, and keeps bok in _bFlag for the next
            // call. Only PSI and PMI rules whose main grid has a limit_vip column get this far.
            string cardLimit = string.Empty;
            bool bok = false;

            // The type is cleared before the rule test below, so for PMI it always counts as empty
            // and bok ends up true.
            if (_currentRuleNo == "PMI")
            {
                viptype = string.Empty;
            }

            // Every other rule returns here, leaving ucLimit and _bFlag untouched.
            if (_currentRuleNo != "PSI" && _currentRuleNo != "PMI")
            {
                return;
            }
            if (!ucData.DgvData.Columns.Contains("limit_vip"))
            {
                return;
            }

            //根据所有类型的
            if (viptype == "N" || viptype == "" || string.IsNullOrEmpty(viptype))
            {
                // A type of "N", empty or null means no specific member type was chosen.
                bok = true;
            }

            // When _operType is not "A" and the type is "无", _master.card_limit itself is reset to
            // "0" unless it is "2" or "7". For example, a saved "3" becomes "0" while a saved "7"
            // stays.
            if (_operType != "A" && viptype == "无")
            {
                bok = true;
                //如果以前是3=直营会员或5=专享均价则不变
                if (_master.card_limit != "2" && _master.card_limit != "7")
                {
                    _master.card_limit = "0";
                }
            }
           
            #region 设置会员限制 2017年7月16日
            // Works on a normalised copy, and an empty value defaults to code "0".
            cardLimit = SISString.Str2Str(_master.card_limit);

            if (cardLimit == "")
            {
                cardLimit = "0";
            }
            
            // The code is reset only when bok differs from the previous call's value. A switch to
            // true turns anything other than "7" or "2" into "0"; a switch to false, or no change,
            // keeps cardLimit as read. Example: _bFlag false, bok true and cardLimit "3" give "0".
            if (_bFlag != bok)
            {
                if (bok)//不拥有
                {
                    if (cardLimit != "7" && cardLimit != "2" )
                    {
                        cardLimit = "0";
                    }
                }
            }
            #endregion

           
            ucLimit.SetListData(bok,cardLimit, brest);
            // Stored after the call so the next invocation can tell whether bok changed.
            _bFlag = bok;
        }
        #endregion

        #region 2017年5月7日

        /// <summary>
        /// 设置从到时间是否可用方法
        /// </summary>
        private void SetIsTime()
        {
            // For PTI the check box and both time pickers are disabled and the handler is skipped.
            // Every other rule re-runs chkIsTime_CheckedChanged, so the pickers follow the box's
            // current state.
            if (_currentRuleNo == "PTI")
            {
                chkIsTime.Enabled = false;
                tBegin.Enabled = false;
                tEnd.Enabled = false;
                return;
            }
            chkIsTime_CheckedChanged(null, null);
        }

        private void SetItemInfo(string item_no, int row, DataGridViewEx dgv)
        {
            // Looks up one item by number and copies its master data into the given row of dgv,
            // writing only the columns that grid actually has. A blank number, or a lookup that
            // returns no rows, leaves the row unchanged.
            if (string.IsNullOrEmpty(item_no) || item_no.Trim() == "")
            {
                return;
            }

            //2017年9月11日10:11:19 只需要分公司串first或分公司，取一个分公司的代码，如果不知道哪个分公司，则取主控
            string branchNo = string.Empty;

            // Chooses the branch for the lookup. An empty field falls back to the configured
            // StockNo, a pipe-separated list uses its first entry (for example "01|02|03" gives
            // "01"), and a single code is used as it is.
            string tmpBranch = SISString.Str2Str(txtBranchList.Text.Trim());
            if (tmpBranch == "")
            {
                branchNo = _spCon.SParam.StockNo;
            }
            else if (tmpBranch.IndexOf("|") >= 0)
            {
                branchNo = tmpBranch.Substring(0, tmpBranch.IndexOf("|"));
            }
            else
            {
                branchNo = tmpBranch;
            }
            //2017-07-11 修改获取商品信息
            DataTable dtItemInfo = _bll.GetItemInfo(item_no, branchNo, _spCon.SParam.ItemStatusSQL);

            if (dtItemInfo == null || dtItemInfo.Rows.Count == 0)
            {
                return;
            }

            if (dgv.Columns.Contains("item_subno"))
            {
                // Only the first returned row is read, even if the query returns several.
                dgv.Rows[row].Cells["item_subno"].Value = SISString.Str2Str(dtItemInfo.Rows[0]["item_subno"].ToString());
            }

            if (dgv.Columns.Contains("item_name"))
            {
                dgv.Rows[row].Cells["item_name"].Value = SISString.Str2Str(dtItemInfo.Rows[0]["item_name"].ToString());
            }
            if (dgv.Columns.Contains("unit_no"))
            {
                dgv.Rows[row].Cells["unit_no"].Value = SISString.Str2Str(dtItemInfo.Rows[0]["unit_no"].ToString());
            }
            if (dgv.Columns.Contains("item_size"))
            {
                dgv.Rows[row].Cells["item_size"].Value = SISString.Str2Str(dtItemInfo.Rows[0]["item_size"].ToString());
            }
            if (dgv.Columns.Contains("sale_price"))
            {
                dgv.Rows[row].Cells["sale_price"].Value = SISString.TryDec(dtItemInfo.Rows[0]["sale_price"].ToString());
            }

            
            // spec_price is seeded with the item's sale price, but only when that column is
            // editable, so a read-only special price keeps its existing value.
            if (dgv.Columns.Contains("spec_price") && !dgv.Columns["spec_price"].ReadOnly)
            {
                dgv.Rows[row].Cells["spec_price"].Value = SISString.TryDec(dtItemInfo.Rows[0]["sale_price"].ToString()); //2017年6月3日 判断是否可编辑再赋值
            }
        }

        /// <summary>
        /// 基本优惠情况的单号改变事件
        /// </summary>
        public void ucData_DataRowEnterCallBack(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Runs when a row of the main grid is entered. That row's row_id links it to rows in
            // the giveaway-item, gift and activity-item grids, and each of those grids is filtered
            // to show only its linked rows. This guard returns only when the row and column index
            // are both negative.
            if (e.RowIndex < 0 && e.ColumnIndex < 0)
            {
                return;
            }
            // Events raised by any control other than a DataGridViewEx are ignored.
            DataGridViewEx dgvDate = (sender as DataGridViewEx);
            if (dgvDate == null)
            {
                return;
            }

            if (dgvDate.Columns.Contains("row_id"))
            {
                int row_id = -1;
                // Only a positive row_id drives the child grids; zero or a negative value leaves
                // their filters and focus as they were.
                row_id = SISString.TryInt(SISString.Str2Str(SISString.TryStr(dgvDate.Rows[e.RowIndex].Cells["row_id"].Value)));
                if (row_id > 0)
                {

                    //回到赠送
                    if (ucSendItem.Visible && ucSendItem.DgvData.DtSource != null && ucSendItem.ExistsCol("row_id"))
                    {

                        //回到赠送单品折扣，进入指定行
                        string filter = "row_id =" + row_id.ToString();
                        // A DefaultView filter such as "row_id =7" hides other parent rows' data
                        // without removing it, so moving to another parent row only swaps the
                        // filter. DataBind then refreshes the grid display.
                        ucSendItem.DgvData.DtSource.DefaultView.RowFilter = filter;
                        ucSendItem.DgvData.DataBind();


                        // The panel keeps the parent row id that its rows are currently filtered
                        // by.
                        ucSendItem.RowId = row_id;

                        //让赠送单品进入最后一行的第一个可编辑列
                        int firstColIndex = ucSendItem.GetFirstEditColIndex();
                        if (firstColIndex >= 0 && ucSendItem.DgvData.Rows.Count > 0)
                        {
                            // Focus moves to the last visible row at the first editable column.
                            // This is skipped when the filter leaves no rows or no column is
                            // editable.
                            ucSendItem.DgvData.CurrentCell = ucSendItem.DgvData.Rows[ucSendItem.DgvData.Rows.Count - 1].Cells[firstColIndex];
                        }
                    }

                    //回到赠送赠品
                    if (ucSendGift.Visible && ucSendGift.DgvData.DtSource != null && ucSendGift.ExistsCol("row_id"))
                    {

                        //回到赠品，进入指定行
                        string filter = "row_id =" + row_id.ToString();
                        ucSendGift.DgvData.DtSource.DefaultView.RowFilter = filter;
                        ucSendGift.DgvData.DataBind();


                        ucSendGift.RowId = row_id;

                        //让赠品进入最后一行的第一个可编辑列
                        int firstColIndex = ucSendGift.GetFirstEditColIndex();
                        if (firstColIndex >= 0 && ucSendGift.DgvData.Rows.Count > 0)
                        {
                            ucSendGift.DgvData.CurrentCell = ucSendGift.DgvData.Rows[ucSendGift.DgvData.Rows.Count - 1].Cells[firstColIndex];
                        }
                    }

                    //回到活动商品明细
                    if (ucExtItem.Visible && ucExtItem.DgvData.DtSource != null && ucExtItem.ExistsCol("row_id"))
                    {

                        //回到活动商品，进入指定行
                        string filter = "row_id =" + row_id.ToString();
                        ucExtItem.DgvData.DtSource.DefaultView.RowFilter = filter;
                        ucExtItem.DgvData.DataBind();


                        ucExtItem.RowId = row_id;

                        if (ucExtItem.DgvData.Rows.Count > 0)
                        {
                            // The first row's flag decides the mode for the whole grid: "E" checks
                            // the exclude radio button, and any other value, including empty,
                            // checks the include-only one.
                            string flag = SISString.Str2Str(SISString.TryStr(ucExtItem.DgvData.Rows[0].Cells["flag"].Value));
                            // PTI/PFI/NFI:参加活动的商品类别 X-参加活动商品，E-排除的商品
                            if (flag == "E")//排除
                            {
                                ucExtItem.RbExtItem.Checked = true;
                            }
                            else
                            {
                                ucExtItem.RbOnlItem.Checked = true;
                            }
                        }

                        //让活动商品进入最后一行的第一个可编辑列
                        int firstColIndex = ucExtItem.GetFirstEditColIndex();
                        if (firstColIndex >= 0 && ucExtItem.DgvData.Rows.Count > 0)
                        {
                            ucExtItem.DgvData.CurrentCell = ucExtItem.DgvData.Rows[ucExtItem.DgvData.Rows.Count - 1].Cells[firstColIndex];
                        }

                        // Cleared to -1 because any earlier found index referred to rows of the
                        // previous filter.
                        ucExtItem.CurFindRowIndex = -1;
                    }

                }
            }
            else//没有row_id 只有  参加活动的时候有可能
            {
                //回到活动商品明细
                if (ucExtItem.Visible && ucExtItem.DgvData.DtSource != null)
                {
                    // Without a row_id column nothing is filtered. The activity grid keeps all its
                    // rows, and only the radio mode and the focus are updated.
                    if (ucExtItem.DgvData.Rows.Count > 0)
                    {
                        string flag = SISString.Str2Str(SISString.TryStr(ucExtItem.DgvData.Rows[0].Cells["flag"].Value));
                        // PTI/PFI/NFI:参加活动的商品类别 X-参加活动商品，E-排除的商品
                        if (flag == "E")//排除
                        {
                            ucExtItem.RbExtItem.Checked = true;
                        }
                        else
                        {
                            ucExtItem.RbOnlItem.Checked = true;
                        }
                    }

                    //让活动商品进入最后一行的第一个可编辑列
                    int firstColIndex = ucExtItem.GetFirstEditColIndex();
                    if (firstColIndex >= 0 && ucExtItem.DgvData.Rows.Count > 0)
                    {
                        ucExtItem.DgvData.CurrentCell = ucExtItem.DgvData.Rows[ucExtItem.DgvData.Rows.Count - 1].Cells[firstColIndex];
                    }
                }
            }
        }
        #endregion

        public void ucSendGift_DataRowEnterCallBack(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
            // Entering a gift row changes which validity columns LockCumon acts on, according to
            // that row's valid_day_mode.
            if (e.RowIndex < 0 && e.ColumnIndex < 0)
            {
                return;
            }
            DataGridViewEx dgvDate = (sender as DataGridViewEx);
            if (dgvDate == null)
            {
                return;
            }

            //有效日期
            if (ucSendGift.ExistsCol("valid_day_mode"))
            {
                //有效日期
                string valid_day_mode = SISString.Str2Str(SISString.TryStr(dgvDate.Rows[e.RowIndex].Cells["valid_day_mode"].Value));
                // Mode "0" passes false for valid_day and true for both date columns. Every other
                // value, including empty, passes the opposite flags, so valid_day and the date
                // pair always receive opposite flags.
                if (valid_day_mode == "0")//0：指定时间段  1：领取后有效
                {
                    ucSendGift.LockCumon(false, "valid_day");

                    ucSendGift.LockCumon(true, "valid_begin_date");
                    ucSendGift.LockCumon(true, "valid_end_date");
                }
                else
                {
                    ucSendGift.LockCumon(true, "valid_day");

                    ucSendGift.LockCumon(false, "valid_begin_date");
                    ucSendGift.LockCumon(false, "valid_end_date");
                }
            }
        }

        public void DelSendExtDataByRowID(int row_id)
        {
            //赠送单品
            if (ucSendItem.Visible && ucSendItem.ExistsCol("row_id"))
            {
                // Removes every row linked to the given parent row_id from each visible child
                // grid. The loop runs from the end so that, when Delete drops a newly added row
                // from the collection at once, the indexes still to be visited stay valid.
                for (int i = ucSendItem.DgvData.DtSource.Rows.Count - 1; i >= 0; i--)
                {
                    if (SISString.TryInt(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()) == row_id)
                    {
                        ucSendItem.DgvData.DtSource.Rows[i].Delete();
                    }
                }
                // AcceptChanges physically removes the rows marked Deleted and sets every
                // remaining row to Unchanged.
                ucSendItem.DgvData.DtSource.AcceptChanges();
            }

            //赠品
            if (ucSendGift.Visible && ucSendGift.ExistsCol("row_id"))
            {
                for (int i = ucSendGift.DgvData.DtSource.Rows.Count - 1; i >= 0; i--)
                {
                    if (SISString.TryInt(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()) == row_id)
                    {
                        ucSendGift.DgvData.DtSource.Rows[i].Delete();
                    }
                }
                ucSendGift.DgvData.DtSource.AcceptChanges();
            }

            //排除的商品
            if (ucExtItem.Visible && ucExtItem.ExistsCol("row_id"))
            {
                for (int i = ucExtItem.DgvData.DtSource.Rows.Count - 1; i >= 0; i--)
                {
                    if (SISString.TryInt(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()) == row_id)
                    {
                        ucExtItem.DgvData.DtSource.Rows[i].Delete();
                    }
                }
                ucExtItem.DgvData.DtSource.AcceptChanges();
            }
        }

        private bool SaveData()
        {
            // Returns true only after the plan has been written. A failed check, a missing plan
            // number or any exception gives false; an exception is also shown to the user and
            // logged.
            try
            {
                //两个表连的，保存失败，单品明细还是beginedit状态
                ucData.DgvData.EndEdit();
                // Each visible grid's table is accepted before validation, so its rows are
                // Unchanged however the save ends.
                ucData.DgvData.DtSource.AcceptChanges();
                if (ucSendItem.Visible)
                {
                    ucSendItem.DgvData.DtSource.AcceptChanges();
                }
                if (ucSendGift.Visible)
                {
                    ucSendGift.DgvData.DtSource.AcceptChanges();
                }
                if (ucExtItem.Visible)
                {
                    ucExtItem.DgvData.DtSource.AcceptChanges();
                }

                // Validation runs after the pending cell edit has been ended, so it sees the value
                // just typed.
                if (!CheckSave())
                {
                    return false;
                }

                string planNo = SISString.Str2Str(GetPlanNo());//2017年7月4日12:12:33 判断是否获取到，否则与t_pub_plan_tran主键限制有关

                // An empty plan number aborts the save before any model is built or any database
                // call is made.
                if (planNo == "")
                {
                    MsgBox.Show("单号获取失败，不能保存数据！");
                    return false;
                }

                // The number is shown on the form before the write starts.
                txtPlanNo.Text = planNo;



                // Builds the models for this plan number from the form. SavePlan inserts only what
                // _master and the lists already hold, so these calls must come first.
                masterDataToModel(planNo);
                detailDataToModel(planNo);
                ToFlowModel(planNo);

                SavePlan(planNo);

                #region 2017年5月16日

                // With a non-empty _newStyleRuleNo and a menu model that grants approval, the
                // success message is not shown; otherwise it is.
                if (_newStyleRuleNo.Length > 0 && _menuModel != null && _menuModel.GrantApprove)
                {

                }
                else
                {
                    MsgBox.Show("促销方案保存成功！");
                }
                
                #endregion

                // Marks the form as editing an existing plan, which SetLimitVip checks through
                // _operType; _bdataChanged records that data was written.
                _operType = "M";
                _bdataChanged = true;
                return true;

            }
            catch (Exception ex)
            {
                // An exception from SavePlan arrives here after its transaction has been rolled
                // back.
                MsgBox.Show("保存数据失败：" + ex.Message);
                LogWriter.WriteLog("保存促销方案失败:" + _currentRuleNo, false);
                LogWriter.WriteErrLog(ex);
                return false;
            }
        }

        void SavePlan(string plan_no)
        {
            // Replaces everything stored for plan_no. Existing rows in all six plan tables are
            // deleted, and the master, detail, branch, flow, detail_b and sendext rows are
            // inserted again.
            string sql = "";
            string masterSql = "";
            string detailSql = "";
            string flowSql = "";
            string detailbSql = "";
            string sendExtSql = "";
            int count = 0;
            int record_count = 0;
            SqlParameter[] delParam = null;

            try
            {
                // The existence check runs before the transaction opens. A new plan skips the
                // delete, and sql stays empty.
                if (_bll.ExistsPlan(plan_no))
                {
                    #region 如果曾经保存过 则执行删除
                    sql =
@"delete from t_pub_plan_master where plan_no=@plan_no;
delete from t_pub_plan_branch where plan_no=@plan_no;
delete from t_pub_plan_detail where plan_no=@plan_no;
delete from t_pub_plan_detail_b where plan_no=@plan_no;
delete from t_pub_plan_sendext where plan_no=@plan_no;
delete from t_pub_plan_flow where plan_no=@plan_no";
                    // One parameter array serves all six delete statements, since they share
                    // @plan_no.
                    delParam = new SqlParameter[] { new SqlParameter("@plan_no", plan_no) };

                    #endregion
                }
                else
                {
                    //不保存
                    sql = "";

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Everything from here to Commit runs on pubTran, so the deletes and all the inserts
            // succeed or fail together.
            System.Data.IDbTransaction pubTran = this._spCon.SParam.dbHelper.BeginSQLTrans();
            try
            {
                if (sql.Length > 0)
                {
                    _spCon.SParam.dbHelper.ExecuteSql(sql, delParam, pubTran);
                }

                // The master row uses index 0, while each child table numbers its rows from 1. The
                // same index goes to GetInsertSql and GetInsertParamete, so each statement is
                // paired with parameters built for that index.
                masterSql = _bll.GetInsertSql(_master, 0);
                SqlParameter[] mast_param = _bll.GetInsertParamete(_master, 0);

                /*
                 * 考虑到T_SQL参数化的数据不能超过2100个，分批插入
                 * */

                List<SqlParameter> param_detail = new List<SqlParameter>();

                {
                    // Statements and their parameters accumulate until at least 1500 parameters
                    // are pending, then the batch is sent, keeping each request under SQL Server's
                    // limit of 2100 parameters. The check runs after a whole record is added, so a
                    // batch can exceed 1500 by up to one record's parameter count minus one. For
                    // example, with 12 parameters per detail, the first flush comes after 125
                    // details with exactly 1500 parameters.
                    record_count = 1;

                    count = 0;
                    detailSql = "";
                    foreach (t_pub_plan_detail detail in _detailList)
                    {
                        //保存明细
                        detailSql += _bll.GetInsertSql(detail, record_count) + "\r\n";

                        foreach (SqlParameter sql_temp in _bll.GetInsertParamete(detail, record_count))
                        {
                            param_detail.Add(sql_temp);
                            count++;
                        }
                        // record_count is not reset between batches, so the numbering keeps rising
                        // across the whole table.
                        record_count++;
                        if (count >= 1500)//2017年9月19日18:25:17 表不能限制一次插入行数为1000行，因为插入语句不能过长
                        {
                            // The master insert goes out with the first detail batch, and
                            // masterSql is cleared afterwards, so the header is written once and
                            // before any detail row.
                            if (!string.IsNullOrEmpty(masterSql))
                            {
                                _spCon.SParam.dbHelper.ExecuteSql(masterSql, mast_param, pubTran);//没有大量数据的时候一次插入表头。
                            }

                            _spCon.SParam.dbHelper.ExecuteSqlEx(detailSql, param_detail, pubTran);
                            masterSql = string.Empty;
                            detailSql = string.Empty;
                            param_detail.Clear();
                            count = 0;
                        }
                    }//end foreach
                    // Reached with masterSql still set when no batch was flushed, including when
                    // the detail list is empty, so the master row is always written.
                    if (!string.IsNullOrEmpty(masterSql))
                    {
                        _spCon.SParam.dbHelper.ExecuteSql(masterSql, mast_param, pubTran);//没有大量数据的时候一次插入表头。
                    }

                    // Sends the remainder that stayed under the threshold.
                    if (!string.IsNullOrEmpty(detailSql))
                    {
                        _spCon.SParam.dbHelper.ExecuteSqlEx(detailSql, param_detail, pubTran);
                    }
                }
                {
                    //保存分公司
                    List<SqlParameter> param_branch = new List<SqlParameter>();

                    // Branch rows repeat the detail batching: the index and counter are reset,
                    // statements accumulate, a batch is flushed at 1500 parameters, and any
                    // remainder is sent.
                    record_count = 1;

                    count = 0;
                    string branchSql = "";
                    foreach (t_pub_plan_branch branch in _branchList)
                    {
                        //保存明细
                        branchSql += _bll.GetInsertSql(branch, record_count) + "\r\n";

                        foreach (SqlParameter sql_temp in _bll.GetInsertParamete(branch, record_count))
                        {
                            param_branch.Add(sql_temp);
                            count++;
                        }
                        record_count++;
                        if (count >= 1500)//2017年9月19日18:25:17 表不能限制一次插入行数为1000行，因为插入语句不能过长
                        {
                            //插入分公司
                            _spCon.SParam.dbHelper.ExecuteSqlEx(branchSql, param_branch, pubTran);
                            branchSql = string.Empty;
                            param_branch.Clear();
                            count = 0;
                        }
                    }
                    if (!string.IsNullOrEmpty(branchSql))
                    {
                        _spCon.SParam.dbHelper.ExecuteSqlEx(branchSql, param_branch, pubTran);
                    }
                }
                {
                    //保存流程
                    List<SqlParameter> param_flow = new List<SqlParameter>();

                    // Flow rows follow the same pattern, with their own parameter list, counter
                    // and numbering from 1.
                    record_count = 1;

                    count = 0;
                    flowSql = "";
                    foreach (t_pub_plan_flow flow in _flowList)
                    {
                        //保存明细
                        flowSql += _bll.GetInsertSql(flow, record_count) + "\r\n";

                        foreach (SqlParameter sql_temp in _bll.GetInsertParamete(flow, record_count))
                        {
                            param_flow.Add(sql_temp);
                            count++;
                        }
                        record_count++;
                        if (count >= 1500)//2017年9月19日18:25:17 表不能限制一次插入行数为1000行，因为插入语句不能过长
                        {
                            //插入流程表
                            _spCon.SParam.dbHelper.ExecuteSqlEx(flowSql, param_flow, pubTran);
                            flowSql = string.Empty;
                            param_flow.Clear();
                            count = 0;
                        }
                    }
                    if (!string.IsNullOrEmpty(flowSql))
                    {
                        _spCon.SParam.dbHelper.ExecuteSqlEx(flowSql, param_flow, pubTran);
                    }

                }
                {
                    //保存买一送一表
                    List<SqlParameter> param_detailb = new List<SqlParameter>();

                    // The detail_b rows are batched in the same way.
                    record_count = 1;

                    count = 0;
                    detailbSql = "";
                    foreach (t_pub_plan_detail_b detail_b in _detailList_b)
                    {
                        //保存明细
                        detailbSql += _bll.GetInsertSql(detail_b, record_count) + "\r\n";

                        foreach (SqlParameter sql_temp in _bll.GetInsertParamete(detail_b, record_count))
                        {
                            param_detailb.Add(sql_temp);
                            count++;
                        }
                        record_count++;
                        if (count >= 1500)//2017年9月19日18:25:17 表不能限制一次插入行数为1000行，因为插入语句不能过长
                        {
                            //插入买一送一
                            _spCon.SParam.dbHelper.ExecuteSqlEx(detailbSql, param_detailb, pubTran);
                            detailbSql = string.Empty;
                            param_detailb.Clear();
                            count = 0;
                        }
                    }
                    if (!string.IsNullOrEmpty(detailbSql))
                    {
                        _spCon.SParam.dbHelper.ExecuteSqlEx(detailbSql, param_detailb, pubTran);
                    }

                }

                #region 保存扩展
                {

                    // The sendext rows are batched in the same way, and they are the last table
                    // written before the commit.
                    List<SqlParameter> param_ext = new List<SqlParameter>();

                    record_count = 1;

                    count = 0;
                    sendExtSql = "";
                    foreach (t_pub_plan_sendext sendext in _sendExtList)
                    {
                        //保存明细
                        sendExtSql += _bll.GetInsertSql(sendext, record_count) + "\r\n";

                        foreach (SqlParameter sql_temp in _bll.GetInsertParamete(sendext, record_count))
                        {
                            param_ext.Add(sql_temp);
                            count++;
                        }
                        record_count++;
                        if (count >= 1500)//2017年9月19日18:25:17 表不能限制一次插入行数为1000行，因为插入语句不能过长
                        {
                            //插入扩展
                            _spCon.SParam.dbHelper.ExecuteSqlEx(sendExtSql, param_ext, pubTran);
                            sendExtSql = string.Empty;
                            param_ext.Clear();
                            count = 0;
                        }
                    }
                    if (!string.IsNullOrEmpty(sendExtSql))
                    {
                        _spCon.SParam.dbHelper.ExecuteSqlEx(sendExtSql, param_ext, pubTran);
                    }

                }
                #endregion
                // Committed only after every table has been written.
                pubTran.Commit();
            }
            catch (Exception ex)
            {
                // Any failure, including one in the deletes, rolls back the whole transaction and
                // is rethrown for SaveData to report.
                pubTran.Rollback();
                throw ex;
            }
        }
    }
}
