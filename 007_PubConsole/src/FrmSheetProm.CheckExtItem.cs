/*
 * Validates the promotion detail grid ucData and its side grids ucSendItem and ucExtItem before a
 * plan is accepted, and handles closing, resizing, key navigation and branch selection for the
 * same form. CheckRepeatData picks its comparison columns from _currentRuleNo and _rangeFlag and
 * scans row pairs for duplicates. CheckExtItemCount caps how many ucExtItem entries belong to each
 * detail row through row_id. CheckExtItem and CheckExtItem2 look items up through _bll.GetItemInfo
 * and require each item's class or brand code to start with a detail row's code. Each check
 * reports only its first failure in a MsgBox and returns false, most of them also switching
 * tcnMain to tab index 2 and placing the cursor on the offending cell; the area selector builds a
 * deduplicated branch list from chosen areas, limited to branches found in _dtAllBranch.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;

namespace PubConsole
{
    /// <summary>
    /// 促销方案维护窗体
    /// </summary>
    public partial class FrmSheetProm : FrmBase
    {
        /// <summary>
        /// 检查录入数据的重复性
        /// </summary>
        /// <returns></returns>
        private bool CheckRepeatData()
        {
            // A grid with no rows fails at once; Rows is tested for null before Count is read. For
            // rule DDA a blank row is also added through the DtSource default view, which gives
            // the grid an empty line to fill before focus moves to it.
            if (ucData.DgvData.Rows == null || ucData.DgvData.Rows.Count == 0)
            {
                MsgBox.Show("请录入促销明细数据！");
                if (_currentRuleNo == "DDA")
                {
                    this.ucData.DgvData.DtSource.DefaultView.AddNew();
                }
                this.tcnMain.SelectedIndex = 2;
                this.ucData.DgvData.Focus();
                return false;
            }
            string item1 = "", item2 = "", colField = "", icbNo = "", icbType = "";
            string field1, field2;
            string icbType1, icbType2;
            decimal fieldVal1 = 0, fieldVal2 = 0, fieldVal3 = 0, fieldVal4 = 0;
            int i, j, m, n, k, k1, k2;
            int n1;
            string colName;
            // Rule numbers are matched by finding them as a substring of a slash-separated list,
            // and the branches form an else-if chain, so only the first list that matches is
            // checked. This group compares each row's range key with one numeric field: qty for
            // PQI, rate for DDC/DDB/DDI/DDS, and value for all the others.
            if ("DDC/DDB/DDI/DDS/FSC/FRC/FLC/FSB/FRB/FRS/FLB/FSI/FRI/FLI/DAC/DAB/DQC/DQB/PQI/FVI".IndexOf(this._currentRuleNo) >= 0)
            {
                // 优惠券
                if (_currentRuleNo == "PQI")
                {
                    field1 = "qty";
                }
                else if ("DDC/DDB/DDI/DDS".IndexOf(this._currentRuleNo) >= 0)
                {
                    field1 = "rate";
                }
                else
                {
                    field1 = "value";
                }
                // _rangeFlag picks the key column: S uses sup_no, C uses item_clsno, B uses
                // brand_no, and any other flag uses item_no.
                if (this._rangeFlag == "S")
                {
                    colField = "sup_no";
                }
                else if (this._rangeFlag == "C")
                {
                    colField = "item_clsno";
                }
                else if (this._rangeFlag == "B")
                {
                    colField = "brand_no";
                }
                else
                {
                    colField = "item_no";
                }
                // Every pair (i, j) with j > i is compared once, so n rows take n(n-1)/2
                // comparisons. The first duplicate ends the method, reporting row j+1 against row
                // i+1 in 1-based numbering and putting the cursor on a cell of the later row j.
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    // Keys pass through Str2Str and are compared in upper case, so a01 and A01
                    // count as the same key; numeric cells pass through TryDec, so they are
                    // compared as decimals rather than as text.
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                    fieldVal1 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field1].Value.ToString()));
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                        fieldVal2 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field1].Value.ToString()));
                        // For the DD* rules a repeated key is rejected whatever its rate, so one
                        // key cannot carry two rates. The other rules here reject a pair only when
                        // key and field1 both match: two FSI rows for item 1001 at values 10 and
                        // 20 pass, but 10 and 10 fail.
                        if ("DDC/DDB/DDI/DDS".IndexOf(this._currentRuleNo) >= 0)
                        {
                            if (item1.ToUpper() == item2.ToUpper())
                            {
                                colName = this.ucData.DgvData.Columns[colField].HeaderText;
                                MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + "]重复！");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucData.DgvData.Focus();
                                // The cursor lands on the rate cell of the later row, while the
                                // message names the key column.
                                this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                                return false;
                            }
                        }
                        else if ((item1.ToUpper() == item2.ToUpper()) && fieldVal1 == fieldVal2)
                        {
                            colName = this.ucData.DgvData.Columns[colField].HeaderText;
                            string colName2 = this.ucData.DgvData.Columns[field1].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + " " + colName2 + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                            return false;
                        }
                    }
                }
            }
            else if ("DMB/DMC/DMI/PSI/PEI/PTI".IndexOf(this._currentRuleNo) >= 0)
            {
                // 促销品
                if (this._rangeFlag == "C")
                {
                    colField = "item_clsno";
                }
                else if (this._rangeFlag == "B")
                {
                    colField = "brand_no";
                }
                else
                {
                    colField = "item_no";
                }
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                        if (item1.ToUpper() == item2.ToUpper())
                        {
                            colName = this.ucData.DgvData.Columns[colField].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + "]重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[colField];
                            return false;
                        }
                    }
                }
                // For DMB and DMC a second pass rejects codes where one is the leading part of the
                // other, such as class 01 alongside 0103. The first pass only catches exact
                // equals, and equal-length codes never reach the prefix test because it needs the
                // lengths to differ.
                if ("DMB/DMC".IndexOf(this._currentRuleNo) >= 0)
                {
                    for (m = 0; m < this.ucData.DgvData.Rows.Count; m++)
                    {
                        item1 = SISString.Str2Str(this.ucData.DgvData.Rows[m].Cells[colField].Value.ToString());
                        // Blank codes are skipped on both sides; a zero-length code would
                        // otherwise count as the leading part of every other code.
                        if (item1.Length == 0)
                        {
                            continue;
                        }
                        for (n = m + 1; n < this.ucData.DgvData.Rows.Count; n++)
                        {
                            item2 = SISString.Str2Str(this.ucData.DgvData.Rows[n].Cells[colField].Value.ToString());
                            if (item2.Length == 0)
                            {
                                continue;
                            }
                            // The shorter code is compared with the same-length start of the
                            // longer one. The length test runs first, so Substring is never asked
                            // for more characters than the string holds. Example: item1 = 01 and
                            // item2 = 0103 give item2.Substring(0, 2) = 01, a match.
                            if ((item2.Length > item1.Length && item2.Substring(0, item1.Length).ToUpper() == item1.ToUpper())
                                || (item2.Length < item1.Length && item1.Substring(0, item2.Length).ToUpper() == item2.ToUpper()))
                            {
                                colName = this.ucData.DgvData.Columns[colField].HeaderText;
                                // The {0} slot is used twice and gets the class wording when
                                // _rangeFlag is C, otherwise the brand wording; the cursor then
                                // goes to the key cell of the later row n.
                                string msgStr = string.Format("同一促销方案中不允许上级{0}与下级{0}同时存在，第[" + (n + 1).ToString() + "]行[" + colName + "][" + item2 + "]与第[" + (m + 1).ToString() + "]行[" + colName + "][" + item1 + "]不符合规则！",
                                    this._rangeFlag == "C" ? "类别" : "品牌");
                                MsgBox.Show(msgStr);
                                this.tcnMain.SelectedIndex = 2;
                                this.ucData.DgvData.Focus();
                                this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[n].Cells[colField];
                                return false;
                            }
                        }
                    }
                }
            }
            else if ("PGI".IndexOf(this._currentRuleNo) >= 0)
            {
                // 促销品
                colField = "item_no";
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                    // icbNo and icbType are reused here to hold the group_id values of row i and
                    // row j.
                    icbNo = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells["group_id"].Value.ToString());
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                        icbType = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells["group_id"].Value.ToString());
                        if ((item1.ToUpper() == item2.ToUpper()) && icbNo == icbType)
                        {
                            colName = this.ucData.DgvData.Columns[colField].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[组号 " + colName + "]数据重复！");  //商品编码
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[colField];
                            return false;
                        }
                    }
                }
            }
            else if ("FIC/FIB/FII/FGC/FGB/FGI".IndexOf(this._currentRuleNo) >= 0)
            {
                // 满赠
                if (this._rangeFlag == "C")
                {
                    colField = "item_clsno";
                }
                else if (_rangeFlag == "B")
                {
                    colField = "brand_no";
                }
                else
                {
                    colField = "item_no";
                }
                field1 = "value";
                field2 = "je";
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                    fieldVal1 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field1].Value.ToString()));
                    fieldVal3 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field2].Value.ToString()));
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                        fieldVal2 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field1].Value.ToString()));
                        fieldVal4 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field2].Value.ToString()));
                        if ((item1.ToUpper() == item2.ToUpper()) && fieldVal1 == fieldVal2 && fieldVal3 == fieldVal4)
                        {
                            colName = this.ucData.DgvData.Columns[colField].HeaderText;
                            string colName2 = this.ucData.DgvData.Columns[field1].HeaderText;
                            string colName3 = this.ucData.DgvData.Columns[field2].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + " " + colName2 + " " + colName3 + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                            return false;
                        }
                    }
                }
            }
            else if ("MGC/MIC/MLC/MRC/MSC/MPC/MAC/MQC/MGB/MIB/MLB/MRB/MSB/MPB/MAB/MQB/FQB/FQC/FQI/MHB/MHC".IndexOf(this._currentRuleNo) >= 0)
            {
                // 买免(赠)/满赠
                if (this._rangeFlag == "C")
                {
                    colField = "item_clsno";
                }
                else if (_rangeFlag == "B")
                {
                    colField = "brand_no";
                }
                else
                {
                    colField = "item_no";
                }
                // The scan runs only when ucData has the column named by colField; without it
                // these rules pass with no duplicate check.
                if (this.ucData.ExistsCol(colField))
                {
                    for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                    {
                        item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                        for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                        {
                            item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                            if ((item1.ToUpper() == item2.ToUpper()))
                            {
                                colName = this.ucData.DgvData.Columns[colField].HeaderText;
                                MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + "]数据重复！");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucData.DgvData.Focus();
                                this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[colField];
                                return false;
                            }
                        }
                    }
                }
            }
            else if ("FHI/FHB/FHC".IndexOf(this._currentRuleNo) >= 0)
            {
                // 换购
                if (this._rangeFlag == "C")
                {
                    colField = "item_clsno";
                }
                else if (_rangeFlag == "B")
                {
                    colField = "brand_no";
                }
                else
                {
                    colField = "item_no";
                }
                field1 = "value";
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                    fieldVal1 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field1].Value.ToString()));
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                        fieldVal2 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field1].Value.ToString()));
                        if ((item1.ToUpper() == item2.ToUpper()) && fieldVal1 == fieldVal2)
                        {
                            colName = this.ucData.DgvData.Columns[colField].HeaderText;
                            string colName2 = this.ucData.DgvData.Columns[field1].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + " " + colName2 + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                            return false;
                        }
                    }
                }
            }
            else if ("FIA/FGA".IndexOf(this._currentRuleNo) >= 0)
            {
                // 满赠
                field1 = "value";
                field2 = "je";
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    fieldVal1 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field1].Value.ToString()));
                    fieldVal3 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field2].Value.ToString()));
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        fieldVal2 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field1].Value.ToString()));
                        fieldVal4 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field2].Value.ToString()));
                        if (fieldVal1 == fieldVal2 && fieldVal3 == fieldVal4)
                        {
                            string colName2 = this.ucData.DgvData.Columns[field1].HeaderText;
                            string colName3 = this.ucData.DgvData.Columns[field2].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName2 + " " + colName3 + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                            return false;
                        }
                    }
                }
            }
            else if ("FSA/FRA/FLA/DQA/FMA/FHA/FVA".IndexOf(this._currentRuleNo) >= 0)
            {
                // 单笔......
                field1 = "value";
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    fieldVal1 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field1].Value.ToString()));
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        fieldVal2 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field1].Value.ToString()));
                        if (fieldVal1 == fieldVal2)
                        {
                            string colName2 = this.ucData.DgvData.Columns[field1].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName2 + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                            return false;
                        }
                    }
                }
            }
            else if ("FPB/FPC".IndexOf(this._currentRuleNo) >= 0)
            {
                // 积分
                if (this._rangeFlag == "C")
                {
                    colField = "item_clsno";
                }
                else if (_rangeFlag == "B")
                {
                    colField = "brand_no";
                }
                else
                {
                    colField = "";
                }
                field1 = "value";
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[colField].Value.ToString());
                    fieldVal1 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[field1].Value.ToString()));
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[colField].Value.ToString());
                        fieldVal2 = SISString.TryDec(SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[field1].Value.ToString()));
                        if ((item1.ToUpper() == item2.ToUpper()) && fieldVal1 == fieldVal2)
                        {
                            colName = this.ucData.DgvData.Columns[colField].HeaderText;
                            string colName2 = this.ucData.DgvData.Columns[field1].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName + " " + colName2 + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[field1];
                            return false;
                        }
                    }
                }
            }
            else if (this._currentRuleNo.Substring(0, 1) == "M" && _currentRuleNo.Substring(_currentRuleNo.Length - 1, 1) == "M")
            {
                // 买断组(买免M,满赠M)
                icbNo = "icb_no";
                icbType = "icb_type";
                // 检查商品重复性
                for (i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    item1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[icbNo].Value.ToString());
                    icbType1 = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells[icbType].Value.ToString());
                    for (j = i + 1; j < this.ucData.DgvData.Rows.Count; j++)
                    {
                        item2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[icbNo].Value.ToString());
                        icbType2 = SISString.Str2Str(this.ucData.DgvData.Rows[j].Cells[icbType].Value.ToString());
                        if ((item1.ToUpper() == item2.ToUpper()) && icbType1 == icbType2)
                        {
                            colName = this.ucData.DgvData.Columns[icbNo].HeaderText;
                            string colName2 = this.ucData.DgvData.Columns[icbType].HeaderText;
                            MsgBox.Show("第[" + (j + 1).ToString() + "]行与第[" + (i + 1).ToString() + "]行[" + colName2 + "  " + colName + "]数据重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucData.DgvData.Focus();
                            // The cursor goes to the type cell of the later row, and the message
                            // lists the type header before the number header.
                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[j].Cells[icbType];
                            return false;
                        }
                    }
                }
            }
            // Once the rule-specific check has passed, MG and MI plans with a visible ucSendItem
            // grid also have its item_no column checked for repeats. This test reads _ruleNo, not
            // _currentRuleNo.
            if (this._ruleNo == "MG" || _ruleNo == "MI")
            {
                // 购赠/易赠
                if (this.ucSendItem.Visible)
                {
                    colField = "item_no";
                    for (k1 = 0; k1 < this.ucSendItem.DgvData.Rows.Count; k1++)
                    {
                        item1 = SISString.Str2Str(this.ucSendItem.DgvData.Rows[k1].Cells[colField].Value.ToString());
                        for (k2 = k1 + 1; k2 < this.ucSendItem.DgvData.Rows.Count; k2++)
                        {
                            item2 = SISString.Str2Str(this.ucSendItem.DgvData.Rows[k2].Cells[colField].Value.ToString());
                            if ((item1.ToUpper() == item2.ToUpper()))
                            {
                                colName = this.ucSendItem.DgvData.Columns[colField].HeaderText;
                                MsgBox.Show("第[" + (k2 + 1).ToString() + "]行与第[" + (k1 + 1).ToString() + "]行[" + colName + "]重复！");
                                this.tcnMain.SelectedIndex = 2;
                                // Focus moves to the ucSendItem grid rather than to ucData, while
                                // the same tab index 2 is selected.
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[k2].Cells[colField];
                                return false;
                            }
                        }
                    }
                }
            }
            // 参与/不参与 商品
            if (this.ucExtItem.Visible)
            {
                // This check runs for every rule number, last of all, whenever ucExtItem is
                // visible: item_no must not repeat across the rows of its grid.
                colField = "item_no";
                for (k = 0; k < this.ucExtItem.DgvData.Rows.Count; k++)
                {
                    item1 = SISString.Str2Str(this.ucExtItem.DgvData.Rows[k].Cells[colField].Value.ToString());
                    for (n1 = k + 1; n1 < this.ucExtItem.DgvData.Rows.Count; n1++)
                    {
                        item2 = SISString.Str2Str(this.ucExtItem.DgvData.Rows[n1].Cells[colField].Value.ToString());
                        if ((item1.ToUpper() == item2.ToUpper()))
                        {
                            colName = this.ucExtItem.DgvData.Columns[colField].HeaderText;
                            MsgBox.Show("第[" + (n1 + 1).ToString() + "]行与第[" + (k + 1).ToString() + "]行[" + colName + "]重复！");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucExtItem.DgvData.Focus();
                            this.ucExtItem.DgvData.CurrentCell = this.ucExtItem.DgvData.Rows[n1].Cells[colField];
                            return false;
                        }
                    }
                }
            }
            // Reaching this point means no duplicate was found, which includes rule numbers that
            // matched no branch at all.
            return true;
        }

        /// <summary>
        /// Limits how many entries ucExtItem may hold. When both grids have row_id, each ucData row
        /// is checked against the ucExtItem DtSource rows with the same row_id; otherwise the
        /// table's total row count is checked. A hidden ucExtItem always passes, and when
        /// _noCheckExtCnt is true an over-limit count passes too.
        /// </summary>
        private bool CheckExtItemCount()
        {
            // The limit is exclusive: 500 entries pass and 501 fail.
            int maxItemCnt = 500;
            if (!this.ucExtItem.Visible)
            {
                return true;
            }
            if (this.ucData.ExistsCol("row_id") && this.ucExtItem.ExistsCol("row_id"))
            {
                int firstEditCol = ucData.GetFirstEditColIndex();
                // When GetFirstEditColIndex returns a negative index, column 1 is used to place
                // the cursor instead.
                if (firstEditCol < 0) firstEditCol = 1;
                for (int i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    int itemCnt = 0;
                    // Detail rows are linked to ucExtItem entries by the integer value of row_id,
                    // parsed with TryInt on both sides.
                    int rowID = SISString.TryInt(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells["row_id"].Value.ToString()));
                    // The count comes from the ucExtItem DtSource table rather than from its grid
                    // rows. Counting stops at maxItemCnt + 1, which already proves the limit is
                    // exceeded: 600 entries with row_id 3 stop at 501 and fail.
                    for (int j = 0; j < this.ucExtItem.DgvData.DtSource.Rows.Count; j++)
                    {
                        if (SISString.TryInt(this.ucExtItem.DgvData.DtSource.Rows[j]["row_id"].ToString()) == rowID)
                        {
                            itemCnt++;
                            if (itemCnt > maxItemCnt)
                            {
                                break;
                            }
                        }
                    }
                    // The current cell is set on the offending ucData row before focus moves to
                    // ucExtItem, marking which detail line owns the oversized list.
                    if (itemCnt > maxItemCnt && !this._noCheckExtCnt)
                    {
                        MsgBox.Show("为免影响前台促销执行效率，不参与或参与商品个数不能超过" + maxItemCnt.ToString() + "个！");
                        this.tcnMain.SelectedIndex = 2;
                        this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[i].Cells[firstEditCol];
                        this.ucExtItem.DgvData.Focus();
                        return false;
                    }
                }
            }
            else if (this.ucExtItem.DgvData.DtSource.Rows.Count > maxItemCnt && !this._noCheckExtCnt)
            {
                MsgBox.Show("为免影响前台促销执行效率，不参与或参与商品个数不能超过" + maxItemCnt.ToString() + "个！");
                this.tcnMain.SelectedIndex = 2;
                this.ucExtItem.DgvData.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires every ucExtItem entry to fall inside the class or brand of the ucData row it is
        /// linked to by row_id. Each linked item_no is looked up through _bll.GetItemInfo, one
        /// lookup per linked entry per detail row. Items the lookup does not return, and ranges
        /// other than C or B, are not checked; the method returns true when ucData has no row_id
        /// column.
        /// </summary>
        private bool CheckExtItem()
        {
            // 检查不参与/参与 商品的归属
            if (this.ucData.ExistsCol("row_id"))
            {
                int firstEditCol = ucData.GetFirstEditColIndex();
                if (firstEditCol < 0) firstEditCol = 1;
                for (int i = 0; i < this.ucData.DgvData.Rows.Count; i++)
                {
                    // The row's range code is read in upper case from item_clsno when _rangeFlag
                    // is C, or from brand_no when it is B; the other code stays empty.
                    int rowID = SISString.TryInt(SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells["row_id"].Value.ToString()));
                    string clsNo = "", brandNo = "";
                    if (_rangeFlag == "C")
                    {
                        clsNo = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells["item_clsno"].Value.ToString().ToUpper());
                    }
                    else if (_rangeFlag == "B")
                    {
                        brandNo = SISString.Str2Str(this.ucData.DgvData.Rows[i].Cells["brand_no"].Value.ToString().ToUpper());
                    }
                    if (this.ucExtItem.Visible && this.ucExtItem.ExistsCol("row_id"))
                    {
                        for (int j = 0; j < this.ucExtItem.DgvData.DtSource.Rows.Count; j++)
                        {
                            if (SISString.TryInt(this.ucExtItem.DgvData.DtSource.Rows[j]["row_id"].ToString()) == rowID)
                            {
                                string itemNo = SISString.Str2Str(this.ucExtItem.DgvData.DtSource.Rows[j]["item_no"].ToString());
                                // The lookup uses the stock number and item-status filter from
                                // _spCon.SParam, and only the first returned row is used, its
                                // item_clsno and item_brand trimmed and upper-cased.
                                DataTable dtItem = this._bll.GetItemInfo(itemNo, _spCon.SParam.StockNo, _spCon.SParam.ItemStatusSQL);
                                if (dtItem != null && dtItem.Rows.Count > 0)
                                {
                                    string clsNo1 = SISString.Str2Str(dtItem.Rows[0]["item_clsno"].ToString().Trim().ToUpper());
                                    string brandNo1 = SISString.Str2Str(dtItem.Rows[0]["item_brand"].ToString().Trim().ToUpper());
                                    if (this._rangeFlag == "C")
                                    {
                                        // An item belongs when its class starts with the row's
                                        // class. IndexOf with start 0 and count clsNo.Length
                                        // searches only the first clsNo.Length characters of
                                        // clsNo1, where the code can fit only at position 0.
                                        // Example: row class 01 accepts item class 0102 and
                                        // rejects 0201. The length test runs first, so IndexOf is
                                        // never given a count past the end of the string.
                                        if (clsNo1.Length < clsNo.Length || clsNo1.IndexOf(clsNo, 0, clsNo.Length) == -1)
                                        {
                                            MsgBox.Show("商品[" + itemNo + "]不在类别[" + clsNo + "]中!");
                                            this.tcnMain.SelectedIndex = 2;
                                            this.ucData.DgvData.Focus();
                                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[i].Cells[firstEditCol];
                                            return false;
                                        }
                                    }
                                    if (this._rangeFlag == "B")
                                    {
                                        // Brands follow the same starts-with rule: brand code B1
                                        // accepts item brand B1 or B12 but rejects 1B1.
                                        if (brandNo1.Length < brandNo.Length || brandNo1.IndexOf(brandNo, 0, brandNo.Length) == -1)
                                        {
                                            MsgBox.Show("商品[" + itemNo + "]不在品牌[" + brandNo + "]中!");
                                            this.tcnMain.SelectedIndex = 2;
                                            this.ucData.DgvData.Focus();
                                            this.ucData.DgvData.CurrentCell = this.ucData.DgvData.Rows[i].Cells[firstEditCol];
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks each ucExtItem grid row against all ucData rows at once: an item passes when its
        /// class (flag C) or brand (flag B) starts with the code of any detail row. Unlike
        /// CheckExtItem it ignores row_id links and does not move focus or switch tabs on failure.
        /// </summary>
        private bool CheckExtItem2()
        {
            string classNo1 = "";
            for (int j = 0; j < this.ucExtItem.DgvData.Rows.Count; j++)
            {
                string itemNo = SISString.Str2Str(this.ucExtItem.DgvData.Rows[j].Cells["item_no"].Value.ToString());
                string clsNo1 = "", brandNo1 = "";
                // classNo1 is cleared for each item; it collects the codes of the detail rows the
                // item did not match, so they can be listed in the message.
                classNo1 = "";
                DataTable dtItem = this._bll.GetItemInfo(itemNo, _spCon.SParam.StockNo, _spCon.SParam.ItemStatusSQL);
                if (dtItem != null && dtItem.Rows.Count > 0)
                {
                    clsNo1 = SISString.Str2Str(dtItem.Rows[0]["item_clsno"].ToString().Trim().ToUpper());
                    brandNo1 = SISString.Str2Str(dtItem.Rows[0]["item_brand"].ToString().Trim().ToUpper());
                }
                int n = 0;
                // The first detail row that matches ends the scan with n set to 1; until then each
                // non-matching code is appended with a comma separator. Example: detail classes 01
                // and 02 with item class 0301 leave n at 0 and the list at 01,02, so the item
                // fails.
                foreach (DataRow newRow in this.ucData.DgvData.DtSource.Rows)
                {
                    if (this._rangeFlag == "C")
                    {
                        string clsNo = SISString.Str2Str(newRow["item_clsno"].ToString().ToUpper());
                        if (clsNo1.Length >= clsNo.Length && clsNo1.IndexOf(clsNo, 0, clsNo.Length) >= 0)
                        {
                            n++;
                            break;
                        }
                        else
                        {
                            if (classNo1 != "")
                            {
                                classNo1 += ",";
                            }
                            classNo1 += clsNo;
                        }
                    }
                    else if (this._rangeFlag == "B")
                    {
                        string brandNo = SISString.Str2Str(newRow["brand_no"].ToString().ToUpper());
                        if (brandNo1.Length >= brandNo.Length && brandNo1.IndexOf(brandNo, 0, brandNo.Length) >= 0)
                        {
                            n++;
                            break;
                        }
                        else
                        {
                            if (classNo1 != "")
                            {
                                classNo1 += ",";
                            }
                            classNo1 += brandNo;
                        }
                    }
                }
                // An item fails only when nothing matched and at least one code was collected.
                // With a flag other than C or B, or with no detail rows, nothing is collected, so
                // every item passes.
                if (n == 0 && classNo1 != "")
                {
                    if (this._rangeFlag == "C")
                    {
                        MsgBox.Show("商品[" + itemNo + "]不在类别[" + classNo1 + "]中!");
                        return false;
                    }
                    if (this._rangeFlag == "B")
                    {
                        MsgBox.Show("商品[" + itemNo + "]不在品牌[" + classNo1 + "]中!");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the flag cell of each ucExtItem grid row in its own message box, one after
        /// another.
        /// </summary>
        private void buttonEx1_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.ucExtItem.DgvData.Rows.Count; i++)
            {
                MsgBox.Show(SISString.Str2Str(this.ucExtItem.DgvData.Rows[i].Cells["flag"].Value.ToString()));
            }
        }

        private void btnTClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnTMin_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void FrmSheetProm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A running operation cancels the close, and nothing else is done then.
            if (this._strWorkingInfo.Length > 0)
            {
                MsgBox.Show("正在" + this._strWorkingInfo + "，请稍后再退出！");
                e.Cancel = true;
                return;
            }
            // Closing is also refused when CheckChanged returns false. Only when the close goes
            // ahead is kh.UnHook called, if kh is set, and OnQueryData raised, and the latter only
            // when _bdataChanged is true.
            if (!CheckChanged())
            {
                e.Cancel = true;
            }
            else
            {
                if (kh != null)
                {
                    kh.UnHook();
                }
                if (_bdataChanged && this.OnQueryData != null)
                {
                    OnQueryData.Invoke();   // 通知PubMDIForm(FrmPubMain)重新加载查询列表数据
                }

            }
        }

        /// <summary>
        /// Stacks the panels under pnlTitle at full form width. With _pnlMenu set, the menu sits 1
        /// pixel below the title and pnlPromData 1 pixel below the menu, filling the remaining
        /// height minus 1: a title at Y 0 with height 30 and a menu of height 40 put the menu at Y
        /// 31 and the data panel at Y 72 with height Height - 73. Without the menu, the data panel
        /// starts directly under the title and reaches 1 pixel past the top of pnlBottom.
        /// </summary>
        private void FrmSheetProm_SizeChanged(object sender, EventArgs e)
        {
            if (_pnlMenu != null)
            {
                this._pnlMenu.Location = new Point(pnlTitle.Location.X, pnlTitle.Location.Y + pnlTitle.Height + 1);
                this._pnlMenu.Width = this.Width;
                pnlPromData.Location = new Point(_pnlMenu.Location.X, _pnlMenu.Location.Y + _pnlMenu.Height + 1);
                pnlPromData.Size = new Size(this.Width, this.Height - pnlPromData.Location.Y - 1);
            }
            else
            {
                pnlPromData.Location = new Point(pnlTitle.Location.X, pnlTitle.Location.Y + pnlTitle.Height);
                pnlPromData.Size = new Size(this.Width, pnlBottom.Location.Y - pnlPromData.Location.Y + 1);
            }
        }

        /// <summary>
        /// Shows txtBranchList's contents in a separate window; an empty list only gets a message.
        /// Any window held in _frmBranchShow from an earlier click is closed and disposed before
        /// the new one is created and shown without blocking.
        /// </summary>
        private void btnBranchList_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtBranchList.Text))
            {
                MsgBox.Show("列表为空！");
                return;
            }
            if (_frmBranchShow != null)
            {
                _frmBranchShow.Close();
                _frmBranchShow.Dispose();
            }
            _frmBranchShow = new FrmPromBranchListShow(this.txtBranchList.Text);
            _frmBranchShow.Show();
        }

        /// <summary>
        /// Return and Tab act alike: from the plan name focus moves to the memo, and from the memo
        /// to the start date control. Other keys and other senders are ignored.
        /// </summary>
        private void txtObj_keyDown(object sender, KeyEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (e.KeyData == System.Windows.Forms.Keys.Return)
            {
                if (sender.Equals(this.txtPlanName))
                {
                    this.txtPlanMemo.Focus();
                }
                else if (sender.Equals(this.txtPlanMemo))
                {
                    this.ucdtStart.Focus();
                }
            }
            else if (e.KeyData == System.Windows.Forms.Keys.Tab)
            {
                if (sender.Equals(this.txtPlanName))
                {
                    this.txtPlanMemo.Focus();
                }
                else if (sender.Equals(this.txtPlanMemo))
                {
                    this.ucdtStart.Focus();
                }
            }
        }

        private void FrmSheetProm_Shown(object sender, EventArgs e)
        {
            // Puts the cursor in the plan name box once the form has been shown.
            this.txtPlanName.Focus();
        }

        /// <summary>
        /// 选择区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAreaSel_Click(object sender, EventArgs e)
        {
            // The dialog returns the chosen area codes as one comma-separated string in f.Value.
            // Nothing is applied when the dialog is cancelled, when the value is empty or when
            // _dtAllBranch is null, yet ChangeToEditingStatus still runs at the end in every case.
            FrmSearchCode f = new FrmSearchCode(SearchCodeFlag.BranchArea, "选择区域", true, InterfaceFlag.Prom);
            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (f.Value != "")
                {
                    if (_dtAllBranch != null)
                    {
                        string sBranchNo = string.Empty;
                        string sBranchName = string.Empty;
                        string sResult = f.Value;
                        foreach (string sArea in sResult.Split(','))
                        {
                            string sArea1 = sArea.Trim();
                            if (sArea1.Length > 0)
                            {
                                // Each area's branches are fetched, and only those also found in
                                // _dtAllBranch are kept; single quotes in a code are doubled so
                                // the Select filter expression stays a valid string literal.
                                DataTable dtBranch = _comBll.GetBranchList(sArea1);
                                if (dtBranch != null && dtBranch.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dtBranch.Rows)
                                    {
                                        string sBranchNo1 = SISString.TryStr(dr["branch_no"]);
                                        DataRow[] drsBranch = _dtAllBranch.Select("branch_no='" + sBranchNo1.Replace("'", "''") + "'");
                                        if (drsBranch.Length > 0)
                                        {
                                            // Codes are joined with |. The first branch keeps its
                                            // own name, and any further distinct branch switches
                                            // the name to the multi-store label. Wrapping both
                                            // sides in | makes the repeat test match whole codes,
                                            // so B01 is not taken as present just because B010 is.
                                            // Example: areas A1 (B01, B02) and A2 (B02) give
                                            // B01|B02.
                                            if (sBranchNo == "")
                                            {
                                                sBranchNo = sBranchNo1;
                                                sBranchName = _comBll.GetBranchName(sBranchNo1);
                                            }
                                            else if (("|" + sBranchNo + "|").IndexOf("|" + sBranchNo1 + "|") < 0)
                                            {
                                                sBranchNo += "|" + sBranchNo1;
                                                sBranchName = "多门店";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The branch control gets the name and, in OrgiValue, the comma form of
                        // the list, while txtBranchList keeps the | form before SetBranchList is
                        // called.
                        if (sBranchNo != "")
                        {
                            this.ucBranch.Value = sBranchName;
                            this.ucBranch.OrgiValue = sBranchNo.Replace('|', ',');
                            this.txtBranchList.Text = sBranchNo;
                            this.SetBranchList();
                        }
                    }
                }
            }
            ChangeToEditingStatus();
        }

    }    // Cl end
}
