/*
 * Checks a promotion plan form before it is saved: the header fields, member-level rules, detail
 * grid rows, gift-item and gift-voucher grids, the links between them by row_id, and the size of
 * the extra-item grid. CheckSave runs the checks in a fixed order. It stops at the first failure,
 * shows a message, moves the tab control (page 0 for header fields, page 2 for grids) and the
 * focus or current cell to the offending input, and returns false. It returns true only when every
 * check passes. Along the way it also writes vip_type, VipNew_Flag and card_limit on _master and
 * deletes rows from several grids. After a call, those fields and grids reflect the form as it was
 * checked, not as it was first entered.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;

    public partial class FrmSheetProm : FrmBase
    {
        /// <summary>
        /// Returns true when the form may be saved. Every early return false is preceded by a
        /// message box and, in most cases, a move of the tab and focus. A caller therefore needs to
        /// do nothing more than stop on false. The method is not read-only: it removes rows through
        /// DeleteBadRow, deletes orphaned extra-item rows, and sets RowFilter on the extra-item
        /// table.
        /// </summary>
        private bool CheckSave()
        {
            // startTime and endTime are shared by several stages. They first hold the header date
            // pickers, then serve as out targets of DateTime.TryParse for PTI row times and for
            // gift validity dates. Each later comparison therefore uses whatever the most recent
            // parse wrote.
            DateTime startTime;
            DateTime endTime;
            string value;
            string header;
            string itemNo;
            decimal rate;
            decimal amount;
            int rowId;
            // rowId, rowIndex and byRowId are reused by every send-item and gift check. Each
            // failing check recomputes them before use, so no value carries meaning from one check
            // to the next.
            int rowIndex;
            bool byRowId;
            // Built lazily in the extra-item clean-up below, and only once. It captures the local
            // rowId rather than a copy, so each call compares against the rowId assigned in the
            // current loop pass.
            Predicate<int> match = null;

            // An empty plan number skips the approval lookup, so a plan without a number can pass
            // this stage. When a number exists, a null flag or "0" lets the save continue. Any
            // other flag value blocks it with the "approved or terminated" message.
            string planNo = SISString.Str2Str(this.txtPlanNo.Text);
            if (planNo.Length > 0)
            {
                string approveFlag = this._bll.GetApproveFlag(planNo);
                if ((approveFlag != null) && (approveFlag != "0"))
                {
                    MsgBox.Show("方案已审核或终止，不能保存！");
                    return false;
                }
            }
            if (this._rangeFlag == "M")
            {
                base.ucData.DeleteBadRow("icb_type");
                base.ucData.DeleteBadRow("icb_no");
            }
            else if (this._rangeFlag == "C")
            {
                base.ucData.DeleteBadRow("item_clsno");
            }
            else if (this._rangeFlag == "B")
            {
                base.ucData.DeleteBadRow("brand_no");
            }
            else if (this._rangeFlag == "I")
            {
                base.ucData.DeleteBadRow("item_no");
            }
            // The plan name and the memo are both required. Each failure switches to tab 0 and
            // focuses the empty text box, so the user lands on the field to fill.
            string planName = SISString.Str2Str(this.txtPlanName.Text);
            if (planName == "")
            {
                MsgBox.Show("方案名称不能为空，请输入后再保存！");
                this.tcnMain.SelectedIndex = 0;
                this.txtPlanName.Focus();
                return false;
            }
            string planMemo = SISString.Str2Str(this.txtPlanMemo.Text);
            if (planMemo == "")
            {
                MsgBox.Show("方案摘要不能为空，请输入后再保存！");
                this.tcnMain.SelectedIndex = 0;
                this.txtPlanMemo.Focus();
                return false;
            }
            // A branch list that is empty or just "|" counts as no branch chosen.
            string branchList = SISString.Str2Str(this.txtBranchList.Text);
            if ((branchList == "") || (branchList == "|"))
            {
                MsgBox.Show("请选择要参与促销的门店！");
                this.tcnMain.SelectedIndex = 0;
                return false;
            }
            startTime = this.ucdtStart.DateValue;
            endTime = this.ucdtEnd.DateValue;
            // The date-range checks are skipped entirely for rule "PM". For every other rule, both
            // dates are turned into yyyyMMdd strings and compared as numbers, which drops the time
            // of day. For example, a start picked earlier today gives the same eight-digit number
            // as DateTime.Now and passes, while a start on any earlier day gives a smaller number
            // and fails.
            if (this._ruleNo != "PM")
            {
                if (SISString.TryLong(startTime.ToString("yyyyMMdd")) < SISString.TryLong(DateTime.Now.ToString("yyyyMMdd")))
                {
                    MsgBox.Show("促销开始日期必须大于当前日期！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
                if (SISString.TryLong(endTime.ToString("yyyyMMdd")) < SISString.TryLong(DateTime.Now.ToString("yyyyMMdd")))
                {
                    MsgBox.Show("促销结束日期必须大于当前日期！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
                // Start and end may fall on the same day, since only a strictly larger start
                // number is rejected.
                if (SISString.TryLong(startTime.ToString("yyyyMMdd")) > SISString.TryLong(endTime.ToString("yyyyMMdd")))
                {
                    MsgBox.Show("促销开始日期不能大于结束日期！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
            }
            // With a daily time window enabled, both clock values are formatted as HHmmss and
            // compared as numbers. For example, 08:30:00 becomes 83000 and 17:00:00 becomes
            // 170000, which passes. An equal pair fails, because the check uses >=.
            if (this.chkIsTime.Checked)
            {
                string beginClock = this.tBegin.Value.ToString("HHmmss");
                string endClock = this.tEnd.Value.ToString("HHmmss");
                if (SISString.TryLong(beginClock) >= SISString.TryLong(endClock))
                {
                    MsgBox.Show("促销时段开始时间不能大于或等于结束时间！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
            }
            // For FQ, an empty member level is stored as "无" before the test, so an unset level is
            // rejected the same way as an explicit "无" or "N". A comma anywhere in the value means
            // several levels were picked, and that is refused too.
            if (this._ruleNo == "FQ")
            {
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    MsgBox.Show("当前促销方案的会员等级不能是“无”或“非会员”，请重新选择！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
                if (this._master.vip_type.IndexOf(",") >= 0)
                {
                    MsgBox.Show("当前促销方案的会员等级不支持多选，请重新选择！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
            }
            // This applies only when UseSpecPriceDis is on and the rule is PS. The loop looks for
            // any detail row whose rate is above 0 and stops at the first such row. The member
            // level is required only when one exists; with no positive rate, the level is not even
            // copied into _master here.
            if (this._spCon.SParam.UseSpecPriceDis && (this._ruleNo == "PS"))
            {
                bool hasRate = false;
                for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                {
                    if (SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["rate"].Value) > 0M)
                    {
                        hasRate = true;
                        break;
                    }
                }
                if (hasRate)
                {
                    this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                    if (this._master.vip_type == "")
                    {
                        this._master.vip_type = "无";
                    }
                    if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                    {
                        MsgBox.Show("当前促销方案存在特价折扣，会员等级不能是“无”或“非会员”，请重新选择！");
                        this.tcnMain.SelectedIndex = 0;
                        return false;
                    }
                }
            }
            // FV and MV need a real member level regardless of any other setting. Blank is
            // normalised to "无" first, as above.
            if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
            {
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    MsgBox.Show("当前促销方案的会员等级不能是“无”或“非会员”，请重新选择！");
                    this.tcnMain.SelectedIndex = 0;
                    return false;
                }
            }
            // For DD the member level may be "无" or "N", but not when the new-member box on _ucZK
            // is ticked. VipNew_Flag is stored as "1" or "0" whether or not the check fails.
            if (this._ruleNo == "DD")
            {
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                this._master.VipNew_Flag = this._ucZK.Chkvipnew.Checked ? "1" : "0";
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    if (this._master.VipNew_Flag == "1")
                    {
                        MsgBox.Show("当前促销方案的会员等级不能是“无”或“非会员”，请重新选择！");
                        this.tcnMain.SelectedIndex = 0;
                        return false;
                    }
                }
            }
            // This block matches any rule code whose first character is M or F, which includes FQ,
            // FV and MV already handled above. For those codes, vip_type is reassigned to the same
            // value and VipNew_Flag is taken from _ucMM. A ticked new-member box there requires a
            // real member level.
            if ("M/F/".IndexOf(this._ruleNo.Substring(0, 1)) >= 0)
            {
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                this._master.VipNew_Flag = this._ucMM.Chkvipnew.Checked ? "1" : "0";
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    if (this._master.VipNew_Flag == "1")
                    {
                        MsgBox.Show("当前促销方案的会员等级不能是“无”或“非会员”，请重新选择！");
                        this.tcnMain.SelectedIndex = 0;
                        return false;
                    }
                }
            }
            // This block matches any code starting with P, including PS and PM. It uses the
            // new-member box on _ucTJ and applies the same rule as the M/F block above.
            if ("P/".IndexOf(this._ruleNo.Substring(0, 1)) >= 0)
            {
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                this._master.VipNew_Flag = this._ucTJ.Chkvipnew.Checked ? "1" : "0";
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    if (this._master.VipNew_Flag == "1")
                    {
                        MsgBox.Show("当前促销方案的会员等级不能是“无”或“非会员”，请重新选择！");
                        this.tcnMain.SelectedIndex = 0;
                        return false;
                    }
                }
            }
            // This branch is keyed on _currentRuleNo, not _ruleNo. It counts detail rows where
            // limit_vip or limit is above 0. For example, rows with (0,0), (2,0) and (0,5) give
            // limitCount 2. Any non-zero count makes "无" or "N" an invalid member level.
            if ((this._currentRuleNo == "PQI") || (this._currentRuleNo == "PGI"))
            {
                decimal limitCount = 0M;
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                {
                    decimal limitVip = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["limit_vip"].Value.ToString());
                    decimal limit = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["limit"].Value.ToString());
                    if ((limitVip > 0M) || (limit > 0M))
                    {
                        limitCount += 1M;
                    }
                }
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    if (limitCount > 0M)
                    {
                        MsgBox.Show("当前促销方案已启用会员限次，会员等级不能是“无”或“非会员”，请重新选择！");
                        this.tcnMain.SelectedIndex = 0;
                        return false;
                    }
                }
            }
            // This is a substring search of _ruleNo in the slash-separated list, so any listed
            // two-letter code matches. Each pair below maps one code pair to one _ucMM checkbox. A
            // ticked box sets card_limit to "3", an unticked box sets "0". A card_limit of "3"
            // then demands a real member level.
            if ("FR/FS/FI/FG/FL/FM/MR/MS/MI/MG/ML/MM".IndexOf(this._ruleNo) >= 0)
            {
                this._master.vip_type = SISString.TryStr(this.ucscVipType.Value);
                if (this._master.vip_type == "")
                {
                    this._master.vip_type = "无";
                }
                if ("FR/MR".IndexOf(this._ruleNo) >= 0)
                {
                    this._master.card_limit = this._ucMM.ChkVipLimit1.Checked ? "3" : "0";
                }
                else if ("FS/MS".IndexOf(this._ruleNo) >= 0)
                {
                    this._master.card_limit = this._ucMM.ChkVipLimit0.Checked ? "3" : "0";
                }
                else if ("FI/MI".IndexOf(this._ruleNo) >= 0)
                {
                    this._master.card_limit = this._ucMM.ChkVipLimit2.Checked ? "3" : "0";
                }
                else if ("FG/MG".IndexOf(this._ruleNo) >= 0)
                {
                    this._master.card_limit = this._ucMM.ChkVipLimit3.Checked ? "3" : "0";
                }
                else if ("FL/ML".IndexOf(this._ruleNo) >= 0)
                {
                    this._master.card_limit = this._ucMM.ChkVipLimit4.Checked ? "3" : "0";
                }
                else if ("FM/MM".IndexOf(this._ruleNo) >= 0)
                {
                    this._master.card_limit = this._ucMM.ChkVipLimit5.Checked ? "3" : "0";
                }
                if ((this._master.vip_type == "无") || (this._master.vip_type == "N"))
                {
                    if (this._master.card_limit == "3")
                    {
                        MsgBox.Show("当前促销方案的会员等级不能是“无”或“非会员”，请重新选择！");
                        this.tcnMain.SelectedIndex = 0;
                        return false;
                    }
                }
            }
            // The detail grid is validated by _currentRuleNo. The four named cases validate their
            // own columns. Every other code falls to default, which clears itemRule so that the
            // generic column checks after the switch run instead.
            bool itemRule = true;
            switch (this._currentRuleNo)
            {
                case "PTI":
                    // Rows are checked top to bottom, and each row's fields in a fixed order. The
                    // message and the focused cell point at the first failing field of the first
                    // failing row, numbered from 1 for the user.
                    for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                    {
                        itemNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["item_no"].Value.ToString());
                        if (itemNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[货号]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["item_no"];
                            return false;
                        }
                        string beginText = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["begin_time"].Value.ToString());
                        string endText = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["end_time"].Value.ToString());
                        if (beginText == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[开始时间]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["begin_time"];
                            return false;
                        }
                        // begin_time must be exactly 8 characters. It is parsed with today's date
                        // in front and the result is written into startTime. For example,
                        // "08:00:00" parses, while "8:00" is rejected by the length test before
                        // parsing. The result is used only for the start/end comparison below.
                        if (!((beginText.Length == 8) && DateTime.TryParse(DateTime.Now.ToString("yyyy-MM-dd") + " " + beginText, out startTime)))
                        {
                            MsgBox.Show("第" + (index + 1) + "行[开始时间]非标准时间，请重新输入!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["begin_time"];
                            return false;
                        }
                        if (endText == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[结束时间]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["end_time"];
                            return false;
                        }
                        if (!((endText.Length == 8) && DateTime.TryParse(DateTime.Now.ToString("yyyy-MM-dd") + " " + endText, out endTime)))
                        {
                            MsgBox.Show("第" + (index + 1) + "行[结束时间]非标准时间，请重新输入!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["end_time"];
                            return false;
                        }
                        // Both times are anchored to the same day, so this is a pure time-of-day
                        // comparison. An end equal to the start fails.
                        if (startTime >= endTime)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[开始时间]不能大于或等于[结束时间]，请重新输入!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["end_time"];
                            return false;
                        }
                        // A special price of 0 is allowed here; only negative values are rejected.
                        decimal specPrice = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["spec_price"].Value.ToString());
                        if (specPrice < 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[特价]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["spec_price"];
                            return false;
                        }
                        // dec_rate is checked only when the column exists and the cell is not
                        // empty. Its allowed range depends on the column header. When the header
                        // is "联营扣率", 0 through 1 inclusive is accepted. For any other header, 0
                        // itself is rejected. For example, 0 passes under "联营扣率" and fails
                        // otherwise, while 1 passes both and 1.2 fails both.
                        if (base.ucData.ExistsCol("dec_rate"))
                        {
                            value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString());
                            if (value.Length > 0)
                            {
                                rate = SISString.TryDec(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString()));
                                header = SISString.Str2Str(base.ucData.DgvData.Columns["dec_rate"].HeaderText);
                                if (header == "联营扣率")
                                {
                                    if ((rate < 0M) || (rate > 1M))
                                    {
                                        MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                        this.tcnMain.SelectedIndex = 2;
                                        base.ucData.DgvData.Focus();
                                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                        return false;
                                    }
                                }
                                else if ((rate <= 0M) || (rate > 1M))
                                {
                                    MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                    this.tcnMain.SelectedIndex = 2;
                                    base.ucData.DgvData.Focus();
                                    base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                    return false;
                                }
                            }
                            else
                            {
                                rate = -1M;
                            }
                        }
                        // time_limit is optional. An empty or unparsable cell is read through
                        // TryDec and passes unless it yields a negative number.
                        if (base.ucData.ExistsCol("time_limit"))
                        {
                            decimal timeLimit = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["time_limit"].Value.ToString());
                            if (timeLimit < 0M)
                            {
                                MsgBox.Show("第" + (index + 1) + "行[每单限量]不能小于0!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["time_limit"];
                                return false;
                            }
                        }
                    }
                    break;

                // PSI, PEI and PMI share one loop. It covers item number, special price, dec_rate,
                // member limits, the per-row date range, and overlap between rows for the same
                // item.
                case "PSI":
                case "PEI":
                case "PMI":
                    for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                    {
                        itemNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["item_no"].Value.ToString());
                        if (itemNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[货号]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["item_no"];
                            return false;
                        }
                        decimal specPrice = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["spec_price"].Value.ToString());
                        if (specPrice < 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[特价]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["spec_price"];
                            return false;
                        }
                        // This is the same header-dependent dec_rate range test as in the PTI
                        // branch: inclusive 0 to 1 for "联营扣率", otherwise strictly above 0 and at
                        // most 1.
                        if (base.ucData.ExistsCol("dec_rate"))
                        {
                            value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString());
                            if (value.Length > 0)
                            {
                                rate = SISString.TryDec(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString()));
                                header = SISString.Str2Str(base.ucData.DgvData.Columns["dec_rate"].HeaderText);
                                if (header == "联营扣率")
                                {
                                    if ((rate < 0M) || (rate > 1M))
                                    {
                                        MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                        this.tcnMain.SelectedIndex = 2;
                                        base.ucData.DgvData.Focus();
                                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                        return false;
                                    }
                                }
                                else if ((rate <= 0M) || (rate > 1M))
                                {
                                    MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                    this.tcnMain.SelectedIndex = 2;
                                    base.ucData.DgvData.Focus();
                                    base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                    return false;
                                }
                            }
                            else
                            {
                                rate = -1M;
                            }
                        }
                        // An empty limit_vip cell is skipped. A negative value is rejected. A
                        // positive value requires the limit-type combo box to hold a value other
                        // than empty or "0"; in that case the combo is focused instead of a grid
                        // cell.
                        if (base.ucData.ExistsCol("limit_vip"))
                        {
                            string limitText = SISString.TryStr(base.ucData.DgvData.Rows[index].Cells["limit_vip"].Value);
                            if (limitText.Length > 0)
                            {
                                decimal limitVip = SISString.TryDec(limitText);
                                if (limitVip < 0M)
                                {
                                    MsgBox.Show("第" + (index + 1) + "行[限量/次数]不能小于0!");
                                    this.tcnMain.SelectedIndex = 2;
                                    base.ucData.DgvData.Focus();
                                    base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["limit_vip"];
                                    return false;
                                }
                                string limitType = SISString.TryStr(this.ucLimit.CombLimit.SelectedValue);
                                if (limitVip > 0M)
                                {
                                    if (string.IsNullOrEmpty(limitType) || (limitType == "0"))
                                    {
                                        MsgBox.Show("明细有输入[限量/次数]时，必须选择[限量类型]，且不能为[无]！");
                                        this.tcnMain.SelectedIndex = 2;
                                        this.ucLimit.CombLimit.Focus();
                                        return false;
                                    }
                                }
                            }
                        }
                        // from_date is required. Once converted by TryDateTime (with DateTime.Now
                        // as fallback) and compared as yyyyMMdd, it may not be before today. Today
                        // itself passes.
                        if (base.ucData.ExistsCol("from_date"))
                        {
                            string fromDate = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["from_date"].Value.ToString());
                            if (fromDate == "")
                            {
                                MsgBox.Show("请输入第" + (index + 1) + "行[开始日期]!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["from_date"];
                                return false;
                            }
                            if (SISString.TryLong(SISString.TryDateTime(fromDate, DateTime.Now).ToString("yyyyMMdd")) < SISString.TryLong(DateTime.Now.ToString("yyyyMMdd")))
                            {
                                MsgBox.Show("第" + (index + 1) + "行[开始日期]必须大于当前日期！");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["from_date"];
                                return false;
                            }
                        }
                        // to_date is required. The row's from_date, converted the same way, may
                        // not be later than to_date. Equal days pass.
                        if (base.ucData.ExistsCol("to_date"))
                        {
                            string fromDate = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["from_date"].Value.ToString());
                            string toDate = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["to_date"].Value.ToString());
                            if (toDate == "")
                            {
                                MsgBox.Show("请输入第" + (index + 1) + "行[结束日期]!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["to_date"];
                                return false;
                            }
                            if (SISString.TryLong(SISString.TryDateTime(fromDate, DateTime.Now).ToString("yyyyMMdd")) > SISString.TryLong(SISString.TryDateTime(toDate, DateTime.Now).ToString("yyyyMMdd")))
                            {
                                MsgBox.Show("第" + (index + 1) + "行[开始日期]不能大于[结束日期]！");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["from_date"];
                                return false;
                            }
                        }
                        // Each row's from_date is checked against the inclusive range of every
                        // other row with the same item number. For example, an item with one row
                        // covering days 1 to 10 and another starting on day 5 fails on the second
                        // row. Only the start of the current row is tested against the other
                        // range, and each ordered pair of rows is visited, so the check works from
                        // both sides.
                        if (base.ucData.ExistsCol("from_date") && base.ucData.ExistsCol("to_date"))
                        {
                            DateTime rowFrom = SISString.TryDateTime(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["from_date"].Value.ToString()), DateTime.Now);
                            for (int otherIndex = 0; otherIndex < base.ucData.DgvData.Rows.Count; otherIndex++)
                            {
                                if (index != otherIndex)
                                {
                                    string otherItemNo = SISString.Str2Str(base.ucData.DgvData.Rows[otherIndex].Cells["item_no"].Value.ToString());
                                    if (itemNo == otherItemNo)
                                    {
                                        DateTime otherFrom = SISString.TryDateTime(SISString.Str2Str(base.ucData.DgvData.Rows[otherIndex].Cells["from_date"].Value.ToString()), DateTime.Now);
                                        DateTime otherTo = SISString.TryDateTime(SISString.Str2Str(base.ucData.DgvData.Rows[otherIndex].Cells["to_date"].Value.ToString()), DateTime.Now);
                                        if ((rowFrom >= otherFrom) && (rowFrom <= otherTo))
                                        {
                                            MsgBox.Show("第" + (index + 1) + "行跟第" + (otherIndex + 1) + "行货号[" + itemNo + "]相同,日期不允许交叉，请核实！");
                                            this.tcnMain.SelectedIndex = 2;
                                            base.ucData.DgvData.Focus();
                                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["from_date"];
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // PQI rows need an item number and a buy-quantity above 0. Special price and
                // dec_rate are checked as in the branches above.
                case "PQI":
                    for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                    {
                        itemNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["item_no"].Value.ToString());
                        if (itemNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[货号]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["item_no"];
                            return false;
                        }
                        // A quantity of 0, or a cell that TryDec cannot read as a positive number,
                        // stops the save here.
                        decimal qty = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["qty"].Value.ToString());
                        if (qty <= 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[买满数量]必须大于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["qty"];
                            return false;
                        }
                        decimal specPrice = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["spec_price"].Value.ToString());
                        if (specPrice < 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[特价]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["spec_price"];
                            return false;
                        }
                        if (base.ucData.ExistsCol("dec_rate"))
                        {
                            value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString());
                            if (value.Length > 0)
                            {
                                rate = SISString.TryDec(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString()));
                                header = SISString.Str2Str(base.ucData.DgvData.Columns["dec_rate"].HeaderText);
                                if (header == "联营扣率")
                                {
                                    if ((rate < 0M) || (rate > 1M))
                                    {
                                        MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                        this.tcnMain.SelectedIndex = 2;
                                        base.ucData.DgvData.Focus();
                                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                        return false;
                                    }
                                }
                                else if ((rate <= 0M) || (rate > 1M))
                                {
                                    MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                    this.tcnMain.SelectedIndex = 2;
                                    base.ucData.DgvData.Focus();
                                    base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                    return false;
                                }
                            }
                            else
                            {
                                rate = -1M;
                            }
                        }
                    }
                    break;

                // PGI validates groups of items. An empty grid leaves the case without error. A
                // single row is refused, because at least two groups are needed.
                case "PGI":
                {
                    string firstGroup = string.Empty;
                    List<string> groups = new List<string>();
                    int groupChanges = 0;
                    if (base.ucData.DgvData.Rows.Count == 0)
                    {
                        break;
                    }
                    if (base.ucData.DgvData.Rows.Count == 1)
                    {
                        MsgBox.Show("条件组合促销必须至少为2组商品！");
                        this.tcnMain.SelectedIndex = 2;
                        base.ucData.DgvData.Focus();
                        return false;
                    }
                    for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                    {
                        itemNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["item_no"].Value.ToString());
                        if (itemNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[货号]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["item_no"];
                            return false;
                        }
                        string groupId = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["group_id"].Value.ToString());
                        if (groupId == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[组号]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["group_id"];
                            return false;
                        }
                        // The first row's group_id becomes the reference. Every later row with a
                        // different group_id adds to groupChanges. For example, groups A, A, B, C
                        // give groupChanges 2. Groups A, A, A give 0, which the check after the
                        // loop rejects.
                        if (index == 0)
                        {
                            if (groupId.Length > 0)
                            {
                                firstGroup = groupId;
                            }
                        }
                        else if ((firstGroup != groupId) && (groupId.Length > 0))
                        {
                            groupChanges++;
                        }
                        decimal qty = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["qty"].Value.ToString());
                        if (qty <= 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[数量]必须大于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["qty"];
                            return false;
                        }
                        // The quantity must lie in the range above 0 and at most 99999.
                        if (qty > 99999M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[数量]不能大于99999!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["qty"];
                            return false;
                        }
                        decimal specPrice = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["spec_price"].Value.ToString());
                        if (specPrice < 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[特价]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["spec_price"];
                            return false;
                        }
                        if (base.ucData.ExistsCol("dec_rate"))
                        {
                            value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString());
                            if (value.Length > 0)
                            {
                                rate = SISString.TryDec(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString()));
                                header = SISString.Str2Str(base.ucData.DgvData.Columns["dec_rate"].HeaderText);
                                if (header == "联营扣率")
                                {
                                    if ((rate < 0M) || (rate > 1M))
                                    {
                                        MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                        this.tcnMain.SelectedIndex = 2;
                                        base.ucData.DgvData.Focus();
                                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                        return false;
                                    }
                                }
                                else if ((rate <= 0M) || (rate > 1M))
                                {
                                    MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                    this.tcnMain.SelectedIndex = 2;
                                    base.ucData.DgvData.Focus();
                                    base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                    return false;
                                }
                            }
                            else
                            {
                                rate = -1M;
                            }
                        }
                        // Distinct group ids are collected so they can be counted. Eleven or more
                        // distinct groups are refused after the loop.
                        if (!groups.Contains(groupId))
                        {
                            groups.Add(groupId);
                        }
                    }
                    // Both group failures point at the first row's group_id cell, since neither
                    // belongs to a single row.
                    if (groupChanges == 0)
                    {
                        MsgBox.Show("组号不能相同，请输入不同的组号！");
                        this.tcnMain.SelectedIndex = 2;
                        base.ucData.DgvData.Focus();
                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[0].Cells["group_id"];
                        return false;
                    }
                    if (groups.Count > 10)
                    {
                        MsgBox.Show("组数不能超过10组，请重新输入！");
                        this.tcnMain.SelectedIndex = 2;
                        base.ucData.DgvData.Focus();
                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[0].Cells["group_id"];
                        return false;
                    }
                    break;
                }

                default:
                    itemRule = false;
                    break;
            }
            // These generic checks run only for rule codes not handled by a named case. CheckHMix
            // runs first, and its false result ends the save without any message from this method.
            if (!itemRule)
            {
                if (!this.CheckHMix())
                {
                    return false;
                }
                // PSI and PMI are handled by a named case above, which always sets itemRule to
                // true, so this block is reached only as the code stands.
                if ((this._currentRuleNo == "PSI") || (this._currentRuleNo == "PMI"))
                {
                    if (SISString.Str2Str(this.ucLimit.CombLimit.SelectedValue.ToString()) == "")
                    {
                        MsgBox.Show("限量类型必须选择！");
                        this.tcnMain.SelectedIndex = 2;
                        this.ucLimit.Focus();
                        return false;
                    }
                }
                // Each present column is checked in turn for every row. The column set depends on
                // how the grid was built for the current rule, which is why every test is guarded
                // by ExistsCol.
                for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                {
                    if (base.ucData.ExistsCol("item_clsno"))
                    {
                        string clsNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["item_clsno"].Value.ToString());
                        if (clsNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[类别编码]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["item_clsno"];
                            return false;
                        }
                    }
                    if (base.ucData.ExistsCol("brand_no"))
                    {
                        string brandNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["brand_no"].Value.ToString());
                        if (brandNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[品牌编码]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["brand_no"];
                            return false;
                        }
                    }
                    if (base.ucData.ExistsCol("item_no"))
                    {
                        itemNo = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["item_no"].Value.ToString());
                        if (itemNo == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[货号]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["item_no"];
                            return false;
                        }
                    }
                    // The value column must be filled and not negative. Its header text is used in
                    // the message, so the wording follows whatever the grid shows for this rule.
                    if (base.ucData.ExistsCol("value"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["value"].Value.ToString());
                        if (value == "")
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["value"].HeaderText);
                            MsgBox.Show("请输入第" + (index + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["value"];
                            return false;
                        }
                        amount = SISString.TryDec(value);
                        if (amount < 0M)
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["value"].HeaderText);
                            MsgBox.Show("第" + (index + 1) + "行[" + header + "]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["value"];
                            return false;
                        }
                    }
                    // rate has three ranges. Under rule FP it must be at least 0 and strictly
                    // below 1. With the header "联营扣率" it runs from 0 to 1 inclusive. Otherwise it
                    // must be above 0 and at most 1. For example, 1 is refused for FP but accepted
                    // in the other two cases, and 0 is accepted for FP and "联营扣率" only.
                    if (base.ucData.ExistsCol("rate"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["rate"].Value.ToString());
                        if (value == "")
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["rate"].HeaderText);
                            MsgBox.Show("请输入第" + (index + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["rate"];
                            return false;
                        }
                        rate = SISString.TryDec(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["rate"].Value.ToString()));
                        header = SISString.Str2Str(base.ucData.DgvData.Columns["rate"].HeaderText);
                        if (this._ruleNo == "FP")
                        {
                            if ((rate < 0M) || (rate >= 1M))
                            {
                                MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间(不含1)]!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["rate"];
                                return false;
                            }
                        }
                        else if (header == "联营扣率")
                        {
                            if ((rate < 0M) || (rate > 1M))
                            {
                                MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["rate"];
                                return false;
                            }
                        }
                        else if ((rate <= 0M) || (rate > 1M))
                        {
                            MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["rate"];
                            return false;
                        }
                    }
                    // In this generic path, dec_rate uses a single inclusive 0 to 1 range whatever
                    // its header says, and an empty cell passes.
                    if (base.ucData.ExistsCol("dec_rate"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString());
                        if (value.Length > 0)
                        {
                            rate = SISString.TryDec(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["dec_rate"].Value.ToString()));
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["dec_rate"].HeaderText);
                            if ((rate < 0M) || (rate > 1M))
                            {
                                MsgBox.Show("第" + (index + 1) + "行[" + header + "值不正确，只能介于0与1之间]!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["dec_rate"];
                                return false;
                            }
                        }
                    }
                    // je is required and may not be negative, except for FL and FV, or when the
                    // send-item grid is shown.
                    if ((this._ruleNo != "FL") && (this._ruleNo != "FV") && base.ucData.ExistsCol("je") && !this.ucSendItem.Visible)
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["je"].Value.ToString());
                        if (value == "")
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["je"].HeaderText);
                            MsgBox.Show("请输入第" + (index + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["je"];
                            return false;
                        }
                        decimal je = SISString.TryDec(value);
                        if (je < 0M)
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["je"].HeaderText);
                            MsgBox.Show("第" + (index + 1) + "行[" + header + "]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["je"];
                            return false;
                        }
                    }
                    // For rules outside the listed codes, je may not exceed value in the same row.
                    // For example, value 100 with je 30 passes, while je 120 fails. An empty je
                    // cell reads through TryDec and is compared as that result.
                    if (("FI/FG/FM/FH/FL/FV".IndexOf(this._ruleNo) < 0) && base.ucData.ExistsCol("value") && base.ucData.ExistsCol("je"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["value"].Value.ToString());
                        amount = SISString.TryDec(value);
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["je"].Value.ToString());
                        decimal je = SISString.TryDec(value);
                        if (je > amount)
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["value"].HeaderText);
                            string jeHeader = SISString.Str2Str(base.ucData.DgvData.Columns["je"].HeaderText);
                            MsgBox.Show("第" + (index + 1) + "行[" + jeHeader + "]不能大于[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["je"];
                            return false;
                        }
                    }
                    // When the product id is "estore10" and the rule is FI, a filled je cell may
                    // not be negative. An empty je cell is allowed here.
                    if ((this._spCon.SParam.ProductId == "estore10") && (this._ruleNo == "FI") && base.ucData.ExistsCol("je"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["je"].Value.ToString());
                        if (value != "")
                        {
                            decimal je = SISString.TryDec(value);
                            if (je < 0M)
                            {
                                header = SISString.Str2Str(base.ucData.DgvData.Columns["je"].HeaderText);
                                MsgBox.Show("第" + (index + 1) + "行[" + header + "]不能小于0!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["je"];
                                return false;
                            }
                        }
                    }
                    // Under FP, value must be above 0 and limit_qty must be filled, above 0, and
                    // not above value. For example, value 5 with limit_qty 3 passes, limit_qty 6
                    // fails, and limit_qty 0 fails.
                    if ((this._ruleNo == "FP") && base.ucData.ExistsCol("value") && base.ucData.ExistsCol("limit_qty"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["value"].Value.ToString());
                        header = SISString.Str2Str(base.ucData.DgvData.Columns["value"].HeaderText);
                        amount = SISString.TryDec(value);
                        if (amount <= 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[" + header + "]必须大于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["value"];
                            return false;
                        }
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["limit_qty"].Value.ToString());
                        string limitHeader = SISString.Str2Str(base.ucData.DgvData.Columns["limit_qty"].HeaderText);
                        if (value == "")
                        {
                            MsgBox.Show("请输入第" + (index + 1) + "行[" + limitHeader + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["limit_qty"];
                            return false;
                        }
                        decimal limitQty = SISString.TryDec(value);
                        if (limitQty <= 0M)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[" + limitHeader + "]必须大于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["limit_qty"];
                            return false;
                        }
                        if (limitQty > amount)
                        {
                            MsgBox.Show("第" + (index + 1) + "行[" + limitHeader + "]不能大于[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["limit_qty"];
                            return false;
                        }
                    }
                    // num_start must be filled and not negative.
                    if (base.ucData.ExistsCol("num_start"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["num_start"].Value.ToString());
                        if (value == "")
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["num_start"].HeaderText);
                            MsgBox.Show("请输入第" + (index + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["num_start"];
                            return false;
                        }
                        amount = SISString.TryDec(value);
                        if (amount < 0M)
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["num_start"].HeaderText);
                            MsgBox.Show("第" + (index + 1) + "行[" + header + "]不能小于0!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["num_start"];
                            return false;
                        }
                    }
                    // num_end must be filled and at least num_start. For example, a start of 50
                    // and an end of 50 passes, while an end of 40 fails.
                    if (base.ucData.ExistsCol("num_end"))
                    {
                        value = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["num_end"].Value.ToString());
                        if (value == "")
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["num_end"].HeaderText);
                            MsgBox.Show("请输入第" + (index + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["num_end"];
                            return false;
                        }
                        decimal numStart = SISString.TryDec(base.ucData.DgvData.Rows[index].Cells["num_start"].Value.ToString());
                        decimal numEnd = SISString.TryDec(value);
                        if (numEnd < numStart)
                        {
                            header = SISString.Str2Str(base.ucData.DgvData.Columns["num_end"].HeaderText);
                            MsgBox.Show("第" + (index + 1) + "行[" + header + "]不能小于[立减金额起]!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells["num_end"];
                            return false;
                        }
                    }
                }
            }
            // With range M and cross flag "1", the rows must carry at least two different icb_type
            // values. The first non-empty type becomes the reference, and the loop stops at the
            // first row that differs. For example, types 1, 1, 2 pass, while 1, 1, 1 or a single
            // row fail with one message.
            if ((this._rangeFlag == "M") && (this._crossFlag == "1") && base.ucData.ExistsCol("icb_type"))
            {
                string firstType = "";
                string icbType = string.Empty;
                bool mixed = false;
                for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                {
                    icbType = SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["icb_type"].Value.ToString());
                    if (firstType == "")
                    {
                        firstType = icbType;
                    }
                    else if (firstType != icbType)
                    {
                        mixed = true;
                        break;
                    }
                }
                if (!mixed)
                {
                    MsgBox.Show("必须同时录入类别及品牌信息！");
                    this.tcnMain.SelectedIndex = 2;
                    base.ucData.DgvData.Focus();
                    return false;
                }
            }
            // These checks run only while the send-item grid is shown. They read its DataTable
            // (DtSource) rather than the grid rows.
            if (this.ucSendItem.Visible)
            {
                // MA and MQ remove rows by the icb_no key and then need at least one remaining
                // row. For these two codes, the per-row checks further down are skipped.
                if ((this._ruleNo == "MA") || (this._ruleNo == "MQ"))
                {
                    this.ucSendItem.DeleteBadRow("icb_no");
                    if (this.ucSendItem.DgvData.DtSource.Rows.Count == 0)
                    {
                        MsgBox.Show("请录入赠送的类别及品牌信息！");
                        this.tcnMain.SelectedIndex = 2;
                        this.ucSendItem.DgvData.Focus();
                        return false;
                    }
                }
                // For FG, MG and FQ, gift items are required when giftFlag is "0". Otherwise items
                // or gift vouchers are enough. FQ additionally refuses vouchers without items.
                if ("FG/MG/FQ".IndexOf(this._ruleNo) >= 0)
                {
                    if ((this._spCon.SParam.giftFlag == "0") && (this.ucSendItem.DgvData.DtSource.Rows.Count == 0))
                    {
                        MsgBox.Show("请录入赠品信息！");
                        this.tcnMain.SelectedIndex = 2;
                        return false;
                    }
                    if ((this.ucSendItem.DgvData.DtSource.Rows.Count == 0) && (this.ucSendGift.DgvData.DtSource.Rows.Count == 0))
                    {
                        MsgBox.Show("请录入赠品或赠送礼券信息！");
                        this.tcnMain.SelectedIndex = 2;
                        return false;
                    }
                    if ((this._ruleNo == "FQ") && (this.ucSendItem.DgvData.DtSource.Rows.Count == 0) && (this.ucSendGift.DgvData.DtSource.Rows.Count > 0))
                    {
                        MsgBox.Show("请录入赠品信息！");
                        this.tcnMain.SelectedIndex = 2;
                        return false;
                    }
                }
                else if (this._ruleNo == "DM")
                {
                    // DM uses the send-item grid for its discount rows, so it has its own
                    // empty-grid message.
                    if (this.ucSendItem.DgvData.DtSource.Rows.Count == 0)
                    {
                        MsgBox.Show("请录入折扣信息！");
                        this.tcnMain.SelectedIndex = 2;
                        this.ucSendItem.DgvData.Focus();
                        return false;
                    }
                }
                else if (this.ucSendItem.DgvData.DtSource.Rows.Count == 0)
                {
                    // Every other rule that shows the send-item grid must have at least one row.
                    MsgBox.Show("请录入赠送商品！");
                    this.tcnMain.SelectedIndex = 2;
                    this.ucSendItem.DgvData.Focus();
                    return false;
                }
                // Per-row checks of the send-item table. byRowId decides how a failing row is
                // located. Without a row_id column, the DataTable index is used as the grid row.
                // With one, the row's row_id is passed to SetCurentCellByRowID on the main grid,
                // and GetDefautViewRowIndex on the send-item control supplies the row to report
                // and highlight.
                if ((this._ruleNo != "MA") && (this._ruleNo != "MQ"))
                {
                    byRowId = this.ucSendItem.ExistsCol("row_id");
                    for (int index = 0; index < this.ucSendItem.DgvData.DtSource.Rows.Count; index++)
                    {
                        if (this.ucSendItem.ExistsCol("item_no"))
                        {
                            itemNo = SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["item_no"].ToString());
                            if (itemNo == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("item_no", "", "0");
                                }
                                MsgBox.Show("请输入赠送商品第" + (rowIndex + 1) + "行[货号]!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["item_no"];
                                return false;
                            }
                        }
                        // qty must be filled and above 0. The last argument passed to
                        // GetDefautViewRowIndex differs between the empty case ("0") and the range
                        // case ("1").
                        if (this.ucSendItem.ExistsCol("qty"))
                        {
                            value = SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["qty"].ToString());
                            header = SISString.Str2Str(this.ucSendItem.DgvData.Columns["qty"].HeaderText);
                            if (value == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("qty", "", "0");
                                }
                                MsgBox.Show("请输入第" + (rowIndex + 1) + "行[" + header + "]!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["qty"];
                                return false;
                            }
                            decimal qty = SISString.TryDec(value);
                            if (qty <= 0M)
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("qty", "", "1");
                                }
                                MsgBox.Show("第" + (rowIndex + 1) + "行[" + header + "]必须大于0!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["qty"];
                                return false;
                            }
                        }
                        // value must be filled and above 0; unlike the main grid, a value of 0 is
                        // refused here.
                        if (this.ucSendItem.ExistsCol("value"))
                        {
                            value = SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["value"].ToString());
                            header = SISString.Str2Str(this.ucSendItem.DgvData.Columns["value"].HeaderText);
                            if (value == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("value", "", "0");
                                }
                                MsgBox.Show("请输入第" + (rowIndex + 1) + "行[" + header + "]!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["value"];
                                return false;
                            }
                            amount = SISString.TryDec(value);
                            if (amount <= 0M)
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("value", "", "2");
                                }
                                MsgBox.Show("第" + (rowIndex + 1) + "行[" + header + "]必须大于0!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["value"];
                                return false;
                            }
                        }
                        // rate must be filled and lie in the range above 0 and at most 1. For
                        // example, 0.8 passes, while 0 and 1.5 fail.
                        if (this.ucSendItem.ExistsCol("rate"))
                        {
                            value = SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["rate"].ToString());
                            header = SISString.Str2Str(this.ucSendItem.DgvData.Columns["rate"].HeaderText);
                            if (value == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("rate", "", "0");
                                }
                                MsgBox.Show("请输入第" + (rowIndex + 1) + "行[" + header + "]!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["rate"];
                                return false;
                            }
                            amount = SISString.TryDec(value);
                            if ((amount <= 0M) || (amount > 1M))
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendItem.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendItem.GetDefautViewRowIndex("rate", "", "3");
                                }
                                MsgBox.Show("第" + (rowIndex + 1) + "行[" + header + "]只能介于0和1之间!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendItem.DgvData.Focus();
                                this.ucSendItem.DgvData.CurrentCell = this.ucSendItem.DgvData.Rows[rowIndex].Cells["rate"];
                                return false;
                            }
                        }
                    }
                }
            }
            // The voucher (gift) grid is checked whenever it is shown, except for MA and MQ. Under
            // ML the failing row is always located by its DataTable index, even when a row_id
            // column exists.
            if (this.ucSendGift.Visible && (this._ruleNo != "MA") && (this._ruleNo != "MQ"))
            {
                if (this._ruleNo == "ML")
                {
                    byRowId = false;
                }
                else
                {
                    byRowId = this.ucSendGift.ExistsCol("row_id");
                }
                for (int index = 0; index < this.ucSendGift.DgvData.DtSource.Rows.Count; index++)
                {
                    // gift_type is required on every row when the column exists.
                    if (this.ucSendGift.ExistsCol("gift_type"))
                    {
                        value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["gift_type"].ToString());
                        if (value == "")
                        {
                            rowIndex = index;
                            if (byRowId)
                            {
                                rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                base.ucData.SetCurentCellByRowID(rowId);
                                rowIndex = this.ucSendGift.GetDefautViewRowIndex("gift_type", "", "0");
                            }
                            MsgBox.Show("请输入赠送礼券第" + (rowIndex + 1) + "行[礼券类型]!");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucSendGift.DgvData.Focus();
                            this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["gift_type"];
                            return false;
                        }
                    }
                    // For FV and MV the gift grid holds stored-value entries, so send_flag is
                    // required and the messages use the stored-value wording.
                    if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                    {
                        if (this.ucSendGift.ExistsCol("send_flag"))
                        {
                            value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["send_flag"].ToString());
                            if (value == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("send_flag", "", "0");
                                }
                                MsgBox.Show("请输入赠送储值第" + (rowIndex + 1) + "行[赠送方式]!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["send_flag"];
                                return false;
                            }
                        }
                    }
                    // A row with is_Specsav "1" must have check_cls filled and pay_rate between 0
                    // and 100 inclusive. The message allows 0 or empty to stand for 100, and an
                    // empty pay_rate reads through TryDec.
                    if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                    {
                        if (this.ucSendGift.ExistsCol("is_Specsav"))
                        {
                            value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["is_Specsav"].ToString());
                            if (value == "1")
                            {
                                rowIndex = index;
                                string checkCls = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["check_cls"].ToString());
                                decimal payRate = SISString.TryDec(this.ucSendGift.DgvData.DtSource.Rows[index]["pay_rate"].ToString());
                                if (checkCls == "")
                                {
                                    MsgBox.Show("请输入赠送储值第" + (rowIndex + 1) + "行[消费范围]!");
                                    this.tcnMain.SelectedIndex = 2;
                                    this.ucSendGift.DgvData.Focus();
                                    this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_day_mode"];
                                    return false;
                                }
                                if ((payRate < 0M) || (payRate > 100M))
                                {
                                    MsgBox.Show("赠送储值第" + (rowIndex + 1) + "行请录入正确的付款比率范围(0到100的正整数，0或者置空表示100)!");
                                    this.tcnMain.SelectedIndex = 2;
                                    this.ucSendGift.DgvData.Focus();
                                    this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_day_mode"];
                                    return false;
                                }
                            }
                        }
                    }
                    // valid_day_mode chooses between two validity forms. "0" means a day count:
                    // valid_day must be a whole number above 0, and start_day, when present, may
                    // not be negative. Any other non-empty mode means a date range: both dates
                    // must parse and the start may not fall after the end.
                    if (this.ucSendGift.ExistsCol("valid_day_mode"))
                    {
                        value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["valid_day_mode"].ToString());
                        if (value == "")
                        {
                            rowIndex = index;
                            if (byRowId)
                            {
                                rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                base.ucData.SetCurentCellByRowID(rowId);
                                rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_day_mode", "", "0");
                            }
                            if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                            {
                                MsgBox.Show("请输入赠送储值第" + (rowIndex + 1) + "行[有效期方式]!");
                            }
                            else
                            {
                                MsgBox.Show("请输入赠送礼券第" + (rowIndex + 1) + "行[有效期方式]!");
                            }
                            this.tcnMain.SelectedIndex = 2;
                            this.ucSendGift.DgvData.Focus();
                            this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_day_mode"];
                            return false;
                        }
                        if (value == "0")
                        {
                            value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["valid_day"].ToString());
                            if (value == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_day", "", "0");
                                }
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("请输入赠送储值第" + (rowIndex + 1) + "行[有效天数]!");
                                }
                                else
                                {
                                    MsgBox.Show("请输入赠送礼券第" + (rowIndex + 1) + "行[有效天数]!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_day"];
                                return false;
                            }
                            // For example, valid_day "30" passes, while "0" or a negative number
                            // fails.
                            if (SISString.TryInt(value) <= 0)
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_day", "", "1");
                                }
                                MsgBox.Show("第" + (rowIndex + 1) + "行[有效天数]必须大于0!");
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_day"];
                                return false;
                            }
                            if (this.ucSendGift.ExistsCol("start_day"))
                            {
                                value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["start_day"].ToString());
                                if (SISString.TryInt(value) < 0)
                                {
                                    rowIndex = index;
                                    if (byRowId)
                                    {
                                        rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                        base.ucData.SetCurentCellByRowID(rowId);
                                        rowIndex = this.ucSendGift.GetDefautViewRowIndex("start_day", "", "1");
                                    }
                                    MsgBox.Show("第" + (rowIndex + 1) + "行[几天后可使用]不能小于0!");
                                    this.tcnMain.SelectedIndex = 2;
                                    this.ucSendGift.DgvData.Focus();
                                    this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["start_day"];
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            string beginDate = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["valid_begin_date"].ToString());
                            if (beginDate == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_begin_date", "", "0");
                                }
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("请输入赠送储值第" + (rowIndex + 1) + "行[开始日期]!");
                                }
                                else
                                {
                                    MsgBox.Show("请输入赠送礼券第" + (rowIndex + 1) + "行[开始日期]!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_begin_date"];
                                return false;
                            }
                            // The begin date is parsed into startTime and the end date into
                            // endTime. The two are then compared as yyyyMMdd numbers, so a
                            // same-day range passes.
                            if (!DateTime.TryParse(beginDate, out startTime))
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_begin_date", "", "0");
                                }
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("赠送储值第" + (rowIndex + 1) + "行[开始日期]非标准时间，请重新输入!");
                                }
                                else
                                {
                                    MsgBox.Show("赠送礼券第" + (rowIndex + 1) + "行[开始日期]非标准时间，请重新输入!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_begin_date"];
                                return false;
                            }
                            string endDate = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["valid_end_date"].ToString());
                            if (endDate == "")
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_end_date", "", "0");
                                }
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("请输入赠送储值第" + (rowIndex + 1) + "行[结束日期]!");
                                }
                                else
                                {
                                    MsgBox.Show("请输入赠送礼券第" + (rowIndex + 1) + "行[结束日期]!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_end_date"];
                                return false;
                            }
                            if (!DateTime.TryParse(endDate, out endTime))
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_end_date", "", "0");
                                }
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("赠送储值第" + (rowIndex + 1) + "行[结束日期]非标准时间，请重新输入!");
                                }
                                else
                                {
                                    MsgBox.Show("赠送礼券第" + (rowIndex + 1) + "行[结束日期]非标准时间，请重新输入!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_end_date"];
                                return false;
                            }
                            if (SISString.TryLong(startTime.ToString("yyyyMMdd")) > SISString.TryLong(endTime.ToString("yyyyMMdd")))
                            {
                                rowIndex = index;
                                if (byRowId)
                                {
                                    rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                    base.ucData.SetCurentCellByRowID(rowId);
                                    rowIndex = this.ucSendGift.GetDefautViewRowIndex("valid_begin_date", "", "0");
                                }
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("赠送储值第" + (rowIndex + 1) + "行[开始日期]不能大于[结束日期]!");
                                }
                                else
                                {
                                    MsgBox.Show("赠送礼券第" + (rowIndex + 1) + "行[开始日期]不能大于[结束日期]!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                this.ucSendGift.DgvData.Focus();
                                this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["valid_begin_date"];
                                return false;
                            }
                        }
                    }
                    // Voucher quantity must be a positive whole number. The decimal reading must
                    // equal the int reading. "3" passes, while "2.5" can never equal any int and
                    // fails. "0" and negatives fail the first test.
                    if (this.ucSendGift.ExistsCol("qty"))
                    {
                        value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["qty"].ToString());
                        header = SISString.Str2Str(this.ucSendGift.DgvData.Columns["qty"].HeaderText);
                        if (value == "")
                        {
                            rowIndex = index;
                            if (byRowId)
                            {
                                rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                base.ucData.SetCurentCellByRowID(rowId);
                                rowIndex = this.ucSendGift.GetDefautViewRowIndex("qty", "", "0");
                            }
                            MsgBox.Show("请输入第" + (rowIndex + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucSendGift.DgvData.Focus();
                            this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["qty"];
                            return false;
                        }
                        amount = SISString.TryDec(value);
                        int wholeQty = SISString.TryInt(value);
                        if ((amount <= 0M) || (amount != wholeQty))
                        {
                            rowIndex = index;
                            if (byRowId)
                            {
                                rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                base.ucData.SetCurentCellByRowID(rowId);
                                rowIndex = this.ucSendGift.GetDefautViewRowIndex("qty", "", "4");
                            }
                            MsgBox.Show("第" + (rowIndex + 1) + "行[" + header + "]必须为正整数值!");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucSendGift.DgvData.Focus();
                            this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["qty"];
                            return false;
                        }
                    }
                    // sale_price must be filled and above 0.
                    if (this.ucSendGift.ExistsCol("sale_price"))
                    {
                        value = SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["sale_price"].ToString());
                        header = SISString.Str2Str(this.ucSendGift.DgvData.Columns["sale_price"].HeaderText);
                        if (value == "")
                        {
                            rowIndex = index;
                            if (byRowId)
                            {
                                rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                base.ucData.SetCurentCellByRowID(rowId);
                                rowIndex = this.ucSendGift.GetDefautViewRowIndex("sale_price", "", "0");
                            }
                            MsgBox.Show("请输入第" + (rowIndex + 1) + "行[" + header + "]!");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucSendGift.DgvData.Focus();
                            this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["sale_price"];
                            return false;
                        }
                        amount = SISString.TryDec(value);
                        if (amount <= 0M)
                        {
                            rowIndex = index;
                            if (byRowId)
                            {
                                rowId = SISString.TryInt(SISString.Str2Str(this.ucSendGift.DgvData.DtSource.Rows[index]["row_id"].ToString()));
                                base.ucData.SetCurentCellByRowID(rowId);
                                rowIndex = this.ucSendGift.GetDefautViewRowIndex("sale_price", "", "2");
                            }
                            MsgBox.Show("第" + (rowIndex + 1) + "行[" + header + "]必须大于0!");
                            this.tcnMain.SelectedIndex = 2;
                            this.ucSendGift.DgvData.Focus();
                            this.ucSendGift.DgvData.CurrentCell = this.ucSendGift.DgvData.Rows[rowIndex].Cells["sale_price"];
                            return false;
                        }
                    }
                }
            }
            // Each main-grid row is linked to gift rows by row_id. When a row has no matching
            // send-item row and the voucher grid is hidden, the save stops. The same applies the
            // other way round. When both grids are shown, FQ still requires a send-item row, and
            // every rule needs at least one of the two.
            if (base.ucData.ExistsCol("row_id"))
            {
                bool hasSendItem = true;
                bool hasSendGift = true;
                // The failure cell is the first editable column. When GetFirstEditColIndex gives a
                // negative result, column 1 is used instead.
                int editCol = base.ucData.GetFirstEditColIndex();
                if (editCol < 0)
                {
                    editCol = 1;
                }
                for (int index = 0; index < base.ucData.DgvData.Rows.Count; index++)
                {
                    rowId = SISString.TryInt(SISString.Str2Str(base.ucData.DgvData.Rows[index].Cells["row_id"].Value.ToString()));
                    // ExistsRowIdValue returning a negative number is taken to mean the row_id has
                    // no match. hasSendItem and hasSendGift are reset to true for each row, so a
                    // miss on one row does not carry into the next.
                    if (this.ucSendItem.Visible && this.ucSendItem.ExistsCol("row_id"))
                    {
                        hasSendItem = true;
                        if (this.ucSendItem.ExistsRowIdValue(rowId) < 0)
                        {
                            hasSendItem = false;
                            if (!this.ucSendGift.Visible)
                            {
                                MsgBox.Show("第" + (index + 1) + "行未设置对应赠品信息!");
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells[editCol];
                                return false;
                            }
                        }
                    }
                    if (this.ucSendGift.Visible && this.ucSendGift.ExistsCol("row_id"))
                    {
                        hasSendGift = true;
                        if (this.ucSendGift.ExistsRowIdValue(rowId) < 0)
                        {
                            hasSendGift = false;
                            if (!this.ucSendItem.Visible)
                            {
                                if ((this._ruleNo == "FV") || (this._ruleNo == "MV"))
                                {
                                    MsgBox.Show("第" + (index + 1) + "行未设置对应赠送储值信息!");
                                }
                                else
                                {
                                    MsgBox.Show("第" + (index + 1) + "行未设置对应赠送礼券信息!");
                                }
                                this.tcnMain.SelectedIndex = 2;
                                base.ucData.DgvData.Focus();
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells[editCol];
                                return false;
                            }
                        }
                    }
                    if (this.ucSendItem.Visible && this.ucSendGift.Visible)
                    {
                        if ((this._ruleNo == "FQ") && !hasSendItem)
                        {
                            MsgBox.Show("第" + (index + 1) + "行未设置对应赠品信息!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells[editCol];
                            return false;
                        }
                        if (!hasSendItem && !hasSendGift)
                        {
                            MsgBox.Show("第" + (index + 1) + "行，请设置对应赠品或赠送礼券信息!");
                            this.tcnMain.SelectedIndex = 2;
                            base.ucData.DgvData.Focus();
                            base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[index].Cells[editCol];
                            return false;
                        }
                    }
                }
            }
            // The extra-item grid is cleaned and checked only while it is shown.
            if (this.ucExtItem.Visible)
            {
                this.ucExtItem.DeleteBadRow("item_no");
                // For the listed rule codes, extra-item rows whose row_id matches no main-grid row
                // are deleted. For example, main rows with row_id 1 and 2, and extra rows with 1
                // and 3, lose the row with 3. Select() returns an array, so deleting inside the
                // foreach does not disturb the enumeration. AcceptChanges then commits the
                // deletions in the table.
                if (("FH/FS/FR/FL/FM/DD/DA/DQ/FV/FI".IndexOf(this._ruleNo) >= 0) && this.ucExtItem.Visible && this.ucExtItem.ExistsCol("row_id"))
                {
                    List<int> rowIds = new List<int>();
                    foreach (DataGridViewRow gridRow in base.ucData.DgvData.Rows)
                    {
                        rowIds.Add(SISString.TryInt(SISString.Str2Str(SISString.TryStr(gridRow.Cells["row_id"].Value))));
                    }
                    foreach (DataRow extRow in this.ucExtItem.DgvData.DtSource.Select())
                    {
                        rowId = -1;
                        rowId = SISString.TryInt(extRow["row_id"].ToString());
                        if (match == null)
                        {
                            // Created only on the first pass. Because the lambda reads the shared
                            // rowId variable, it still tests the value assigned on each later
                            // pass.
                            match = a => a == rowId;
                        }
                        if (rowIds.FindAll(match).Count == 0)
                        {
                            extRow.Delete();
                        }
                    }
                    this.ucExtItem.DgvData.DtSource.AcceptChanges();
                }
                // CheckExtItemCount runs for every rule once the extra-item grid is visible.
                // CheckExtItem runs for the listed codes with range B or C, and CheckExtItem2 runs
                // for DM with range B or C. Any false result ends the save.
                if (!this.CheckExtItemCount())
                {
                    return false;
                }
                if (("FH/FS/FR/FL/FM/DD/DA/DQ/FV/FI/FP".IndexOf(this._ruleNo) >= 0) && ((this._rangeFlag == "B") || (this._rangeFlag == "C")))
                {
                    if (!this.CheckExtItem())
                    {
                        return false;
                    }
                }
                else if (("DM".IndexOf(this._ruleNo) >= 0) && ((this._rangeFlag == "B") || (this._rangeFlag == "C")))
                {
                    if (!this.CheckExtItem2())
                    {
                        return false;
                    }
                }
            }
            // CheckRepeatData runs after all the per-grid checks and the extra-item clean-up,
            // whatever the rule.
            if (!this.CheckRepeatData())
            {
                return false;
            }
            if (this.ucExtItem.Visible)
            {
                // When both grids carry row_id, each main row with a positive row_id filters the
                // extra-item table to its own rows. The grid's RowCount after the filter is taken
                // as that row's extra-item count, and more than 500 fails unless _noCheckExtCnt is
                // set. Without row_id, the whole extra-item grid is tested against 2000 rows
                // instead, and the user can choose to continue.
                if (base.ucData.ExistsCol("row_id") && this.ucExtItem.ExistsCol("row_id"))
                {
                    // The current row is remembered before the loop, so focus can be returned to
                    // it afterwards. A missing current row or a negative index falls back to row
                    // 0.
                    int currentIndex = (base.ucData.DgvData.CurrentRow != null) ? base.ucData.DgvData.CurrentRow.Index : 0;
                    if (currentIndex < 0)
                    {
                        currentIndex = 0;
                    }
                    // This block falls back to column 0 when no editable column is found, not
                    // column 1 as the row_id check above does.
                    int editCol = base.ucData.GetFirstEditColIndex();
                    if (editCol < 0)
                    {
                        editCol = 0;
                    }
                    foreach (DataGridViewRow row in base.ucData.DgvData.Rows)
                    {
                        rowId = -1;
                        rowId = SISString.TryInt(SISString.Str2Str(SISString.TryStr(row.Cells["row_id"].Value)));
                        if (rowId > 0)
                        {
                            string filter = "row_id =" + rowId.ToString();
                            // Each pass replaces the previous filter, so after the loop the
                            // extra-item view shows the rows of the last main row that had a
                            // positive row_id.
                            this.ucExtItem.DgvData.DtSource.DefaultView.RowFilter = filter;
                            if ((this.ucExtItem.DgvData.RowCount > 500) && !this._noCheckExtCnt)
                            {
                                MsgBox.Show("保存失败：参与或不参与商品记录数超过500行，为保证前台促销计算性能，请缩小商品范围或使用商品类促销变通实现！！!");
                                if (!base.ucData.DgvData.Focused)
                                {
                                    base.ucData.DgvData.Focus();
                                }
                                base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[currentIndex].Cells[editCol];
                                return false;
                            }
                        }
                    }
                    if (!base.ucData.DgvData.Focused)
                    {
                        base.ucData.DgvData.Focus();
                    }
                    // The bound check guards the restore of the current cell, since currentIndex
                    // came from before the loop.
                    if (currentIndex < base.ucData.DgvData.Rows.Count)
                    {
                        base.ucData.DgvData.CurrentCell = base.ucData.DgvData.Rows[currentIndex].Cells[editCol];
                    }
                }
                else if (this.ucExtItem.DgvData.RowCount > 2000)
                {
                    // Answering No cancels the save. Answering Yes lets the check end with true.
                    DialogResult answer = MsgBox.Show("注意：参与或不参与商品记录数超过2000行，前台执行此促销时可能非常慢，确定继续保存吗？", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer == DialogResult.No)
                    {
                        return false;
                    }
                }
            }
            // Reached only when no check above has returned false.
            return true;
        }
    }
}
