/*
 * Turns the promotion sheet's grid rows into a list of t_pub_plan_flow records, choosing the
 * columns to read from the current rule code. Each record first takes the plan's header fields
 * from _master through MasterToflow. It then takes its item, class or brand key through icbToFlow,
 * or by direct assignment, and finally the rule-specific amounts, rates and limits. The work
 * relies on shared form state: _flowList, _master, _currentRuleNo, _rangeFlag, _randMode and the
 * ucData and ucSendItem grids. GetGiftValidDate encodes one gift-voucher row's validity as a
 * delimited string, and AddDetail appends or updates entries in _detailList.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Data;
namespace PubConsole
{
    public partial class FrmSheetProm : FrmBase
    {
        #region 主-从
        /// <summary>
        /// Rebuilds _flowList from the grids according to _currentRuleNo. Rule lists are tested by
        /// searching the slash-separated string for the code, and the first branch whose list
        /// contains it wins. A code that no branch contains leaves _flowList empty.
        /// </summary>
        private void ToFlowModel(string plan_no)
        {
            try
            {
                // Clears the list first so that each call replaces the earlier flows instead of
                // adding to them.
                _flowList.Clear();
                // These keys are declared once, outside every loop. In branches that set only one
                // of them, the other two keep their empty initial values and go into every flow as
                // empty strings.
                string val = "",item="",brand="",cls="";
                // These hold snapshots of the master amounts and are used only by the mixed
                // brand/class branch near the end.
                decimal masterAmt, masterExAmt;
                if (_currentRuleNo == "DDA")
                {
                    t_pub_plan_flow f = new t_pub_plan_flow();
                    // Only the first grid row is read, so this rule yields exactly one flow with
                    // no item, class or brand key. The grid must hold at least one row.
                    f.rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[0]["rate"].ToString()));
                    MasterToflow(f);
                    icbToFlow(f,"","","");
                    _flowList.Add(f);
                }
                else if ("DAA/DQA/DAC/DDC/DQC/DAB/DDB/DQB/DAI/DDI/DQI/DDS".IndexOf(_currentRuleNo)>= 0)
                {             
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        val = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString());
                        f.rate = SISString.TryDec(val);
                        // Only the codes listed here read the value column. DDC, DDB, DDI and DDS
                        // leave amt at its default.
                        if ("DAA/DQA/DAC/DQC/DAB/DQB/DAI/DQI".IndexOf(_currentRuleNo)>=0)
                        {
                            val = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString());
                            f.amt = SISString.TryDec(val);
                        }
                        if ("DAI/DDI/DQI".IndexOf(_currentRuleNo) >= 0)
                        {
                            val = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sale_price"].ToString());
                            f.sale_price = SISString.TryDec(val);
                        }
                        if ("DAC/DDC/DQC".IndexOf(_currentRuleNo) >= 0)
                        {
                            // Only one of cls, brand or item is assigned for a given rule, and the
                            // other two stay empty for every row.
                            cls = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());                           
                        }
                        else if ("DAB/DDB/DQB".IndexOf(_currentRuleNo) >= 0)
                        {
                            brand = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if ("DAI/DDI/DQI".IndexOf(_currentRuleNo) >= 0)
                        {
                            item = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        }
                        else if("DDS".IndexOf(_currentRuleNo)>=0)
                        {
                            // The supplier number is carried in the item slot, so for DDS item_no
                            // holds a sup_no.
                            item = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sup_no"].ToString());
                        }
                        // MasterToflow does not touch rate, amt or sale_price, so setting them
                        // earlier in the loop is safe.
                        MasterToflow(f);
                        icbToFlow(f, item,cls,brand);
                        _flowList.Add(f);
                    }
                }
                else if ("DMB/DMC/DMI".IndexOf(_currentRuleNo)>=0)
                {
                    // Builds the cross product of send-item rows and range rows. For example, 2
                    // send rows and 3 range rows give 6 flows, with each send row's value and rate
                    // repeated across all 3 range keys.
                    for (int j = 0; j < ucSendItem.DgvData.DtSource.Rows.Count; j++)
                    {
                        for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                        {
                            t_pub_plan_flow f = new t_pub_plan_flow();
                            MasterToflow(f);
                            // icbToFlow is not used here, so the three keys are blanked by hand
                            // before the range flag fills one of them.
                            f.item_no = "";
                            f.item_brandno = "";
                            f.item_clsno = "";
                            // A _rangeFlag of B selects brand and C selects class. Any other flag
                            // is treated as an item range, which also reads that row's sale_price.
                            if (_rangeFlag == "B")
                            {
                                f.item_brandno = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                            }
                            else if (_rangeFlag == "C")
                            {
                                f.item_clsno = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                            }
                            else
                            {
                                f.item_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                                f.sale_price= SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            }
                            // Amount and rate come from the outer send-item row j, not from the
                            // range row.
                            val = SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[j]["value"].ToString());
                            f.amt = SISString.TryDec(val);
                            val = SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[j]["rate"].ToString());
                            f.rate = SISString.TryDec(val);
                            _flowList.Add(f);
                        }                       
                    }
                }
                else if ("PSI/PQI/PEI/PTI/PGI/PMI".IndexOf(_currentRuleNo) >= 0)
                {
                    // Each row is an item with its sale and special price. Brand and class are
                    // forced empty, and the rule code then adds its own extra columns.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        f.item_brandno = "";
                        f.item_clsno = "";                        
                        f.item_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        f.sale_price= SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                        f.price= SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["spec_price"].ToString()));
                        if (_currentRuleNo == "PSI")
                        {
                            f.limit_vip = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            // Under PSI the general limit simply mirrors the member limit.
                            f.limit = f.limit_vip;
                            // The rate column is read into ex_amt only when the parameter is on
                            // and the grid actually has that column, so a missing column does not
                            // cause a lookup error.
                            if (_spCon.SParam.UseSpecPriceDis && ucData.ExistsCol("rate"))
                            {
                                f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                            }
                        }
                        else if (_currentRuleNo == "PTI")
                        {
                            f.begin_time = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["begin_time"].ToString());
                            f.end_time = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["end_time"].ToString());
                        }
                        else if (_currentRuleNo == "PGI")
                        {
                            f.group_no = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["group_id"].ToString()));
                        }
                        else if (_currentRuleNo == "PMI")
                        {
                            // Now is captured once, so every row in this loop passes the same
                            // value to TryDateTime.
                            DateTime d = DateTime.Now;
                            // The row date is cut to its day and given 00:00:00 here and 23:59:59
                            // on the end date, so each row's range covers whole days. This runs
                            // after MasterToflow and replaces the master dates it copied.
                            f.begin_date=SISString.TryDateTime(SISString.TryDateTime(ucData.DgvData.DtSource.Rows[i]["from_date"],d).ToString("yyyy-MM-dd") +" 00:00:00");
                            f.end_date = SISString.TryDateTime(SISString.TryDateTime(ucData.DgvData.DtSource.Rows[i]["to_date"],d).ToString("yyyy-MM-dd") +" 23:59:59");
                            f.limit_vip= SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            f.limit = f.limit_vip;
                            f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["exp_sale_qty"].ToString()));
                        }

                        // For PQI and PGI, limit_vip and limit come from separate columns. For PGI
                        // the group_no set above is kept as well.
                        if ("PQI/PGI".IndexOf(_currentRuleNo) >= 0)
                        {
                            f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            f.limit_vip = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            f.limit= SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit"].ToString()));
                        }

                        _flowList.Add(f);
                    }
                    // The count check ensures that Min and Max run over at least one flow.
                    if("PMI".IndexOf(_currentRuleNo)>=0&&_flowList.Count>0)
                    {
                        // Widens the master's date range to run from the earliest row begin to the
                        // latest row end.
                        _master.begin_date = SISString.TryDateTime(_flowList.Min(fl=>fl.begin_date),DateTime.Now);
                        _master.end_date = SISString.TryDateTime(_flowList.Max(fl => fl.end_date), DateTime.Now);
                        // Per-row dates replace the daily time window, so the master's time-of-day
                        // settings are switched off and cleared.
                        _master.is_time = "0";
                        _master.time_begin = "";
                        _master.time_end = "";
                    }
                }
                else if("FIA/FRA/FSA/FLA/FMA/FHA/FGA/FVA".IndexOf(_currentRuleNo)>=0)
                {
                    // Whole-range rules: each row is a threshold with no item, class or brand key.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        icbToFlow(f,"","","");
                        f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        // FLA and FVA read only value. The other codes in the list also read the
                        // je column into ex_amt.
                        if (_currentRuleNo != "FLA" && _currentRuleNo!= "FVA")
                            f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        _flowList.Add(f);
                    }
                }
                else if ("FIC/FRC/FSC/FLC/MIC/MRC/MSC/MLC/MPC/MAC/MQC/FMC/FHC/FVC/MHC".IndexOf(_currentRuleNo) >= 0)
                {                    
                    // Each row gives a class key. F codes read their amounts from the row, and M
                    // codes copy the master amounts to every class.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();                       
                        MasterToflow(f);
                        cls = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        icbToFlow(f, "", cls,"");
                        if ("FIC/FRC/FSC/FLC/FMC/FHC/FVC".IndexOf(_currentRuleNo) >= 0)
                        {
                            f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            // FLC and FVC leave ex_amt unset, while the other F codes read it from
                            // je.
                            if (_currentRuleNo != "FLC" && _currentRuleNo != "FVC")
                                f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        }
                        else
                        {
                            // M codes copy amt, ex_amt and ex_amt1 from the master, so every class
                            // flow carries identical amounts.
                            f.amt = _master.amt;
                            f.ex_amt = _master.ex_amt;
                            f.ex_amt1 = _master.ex_amt1;
                        }
                        // Only MAC and MQC also copy the master's sale_price.
                        if ("MAC/MQC".IndexOf(_currentRuleNo) >= 0)
                        {
                            f.sale_price = _master.sale_price;
                        }
                        _flowList.Add(f);
                    }
                }
                else if (@"FIB/FRB/FSB/FLB/MIB/MRB/MSB/MLB/MPB/MAB/MQB/FMB/FHB/FVB/MHB".IndexOf(_currentRuleNo) >= 0)
                {
                    // Same as the class branch above, but each row gives a brand key from brand_no
                    // instead of a class key.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        brand= SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        icbToFlow(f, "",  "", brand);
                        if ("FIB/FRB/FSB/FLB/FMB/FHB/FVB".IndexOf(_currentRuleNo) >= 0)
                        {
                            f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            // FLB and FVB leave ex_amt unset, while the other F codes read it from
                            // je.
                            if (_currentRuleNo != "FLB" && _currentRuleNo != "FVB")
                                f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        }
                        else
                        {
                            f.amt = _master.amt;
                            f.ex_amt = _master.ex_amt;
                            f.ex_amt1 = _master.ex_amt1;
                        }
                        if ("MAB/MQB".IndexOf(_currentRuleNo) >= 0)
                        {
                            f.sale_price = _master.sale_price;
                        }
                        _flowList.Add(f);
                    }
                }
                else if ("FRS".IndexOf(_currentRuleNo) >= 0)
                {
                    // Each row is a supplier, and its sup_no is stored in item_no through
                    // icbToFlow.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        item = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sup_no"].ToString());
                        icbToFlow(f,item,"","");
                        f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        f.ex_amt=SISString.TryDec( SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        _flowList.Add(f);
                    }
                }
                else if("FGC/MGC/FQC/FGB/MGB/FQB".IndexOf(_currentRuleNo)>=0)
                {
                    // A _rangeFlag of B reads brand. Any other flag reads class, so this branch
                    // always fills exactly one of the two.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        if (_rangeFlag == "B")
                        {
                            brand = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else
                        {
                            cls= SISString.Str2Str( ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }
                        icbToFlow(f, "",cls,brand);
                        // The F and FQ codes read the amount from the row, and MGC and MGB copy
                        // the master amount.
                        if ("FGC/FQC/FGB/FQB".IndexOf(_currentRuleNo)>=0)
                        {
                            f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        }
                        else
                        {
                            f.amt = _master.amt;
                        }
                        // Only FGC and FGB read je into ex_amt.
                        if ("FGC/FGB".IndexOf(_currentRuleNo)>=0)
                        {
                            f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        }
                        _flowList.Add(f);
                    }
                }
                else if ("FII/FRI/FSI/FLI/FMI/FHI/FGI/FQI/FVI".IndexOf(_currentRuleNo) >= 0)
                {
                    // Each row is an item with its own sale price and value.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        item = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        icbToFlow(f,item,"","");
                        f.sale_price = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                        f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        // FQI, FLI and FVI leave ex_amt unset, while the other codes read it from
                        // je.
                        if(_currentRuleNo!="FQI"&&_currentRuleNo!="FLI"&&_currentRuleNo!="FVI")
                            f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        _flowList.Add(f);
                    }
                }
                else if(@"FWA/FWC/FWB".IndexOf(_currentRuleNo)>=0)
                {
                    // Unlike the branch above, a flag other than B or C fills neither key, so such
                    // rows carry only amounts.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        if (_rangeFlag == "B")
                        {
                            brand = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if(_rangeFlag == "C")
                        {
                            cls = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }
                        icbToFlow(f,"",cls,brand);
                        f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        // When _randMode is "0", the row's start and end numbers go into ex_amt
                        // and ex_amt1, max_qty goes into limit and max_money goes into limit_vip.
                        // Any other mode leaves these four fields unset.
                        if (_randMode == "0")
                        {
                            f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["num_start"].ToString()));
                            f.ex_amt1 = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["num_end"].ToString()));
                            f.limit = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["max_qty"].ToString()));
                            f.limit_vip = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["max_money"].ToString()));
                        }
                        f.rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                        _flowList.Add(f);
                    }
                }
                else if ("FPC/FPB".IndexOf(_currentRuleNo) >= 0)
                {
                    // Same key selection as the FW branch. Here limit_qty is stored in ex_amt and
                    // rate in rate.
                    for (int i = 0; i < ucData.DgvData.DtSource.Rows.Count; i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow();
                        MasterToflow(f);
                        if (_rangeFlag == "B")
                        {
                            brand = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if (_rangeFlag == "C")
                        {
                            cls = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }
                        icbToFlow(f, "", cls, brand);
                        f.amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        f.ex_amt = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_qty"].ToString()));
                        f.rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                        _flowList.Add(f);
                    }
                }
                else if ("MGM/MIM/MLM/MRM/MSM/MPM/MAM/MQM/MMM/MHM".IndexOf(_currentRuleNo) >= 0)
                {
                    // The master amounts are captured once before the loop and then copied into
                    // every flow.
                    masterAmt = _master.amt;
                    masterExAmt = _master.ex_amt;
                    // A sorted copy is taken so that the grid's own row order stays unchanged.
                    DataTable dt = ucData.DgvData.DtSource.Copy();
                    // After the ascending sort on icb_type, the rows before the first C row are
                    // treated as brands and the rows from that row on as classes.
                    dt.DefaultView.Sort = "icb_type ASC";
                    dt = dt.DefaultView.ToTable();
                    int iStartB = -1, iCountB = dt.Rows.Count, iCountC = dt.Rows.Count;
                    //寻找起始对照
                    for(int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Stops at the first C row, so its index equals the number of brand rows.
                        if(SISString.Str2Str(dt.Rows[i]["icb_type"].ToString())=="C")
                        {
                            iStartB = i;
                            break;
                        }
                    }
                    // For example, with sorted types B, B, C, C, C the first C is at index 2, so
                    // iStartB becomes 3. That gives iCountB = 2 and iCountC = 3. With no C row,
                    // iStartB becomes 0.
                    iStartB = iStartB + 1;
                    // This branch runs only when there is no "C" row. Every
                    // row is then a brand and iCountC is 0. Otherwise the brand count is iStartB -
                    // 1 and the class count is the rest.
                    if (iStartB <= 0)
                    {
                        iCountB = dt.Rows.Count;
                        iCountC = iStartB;
                    }
                    else
                    {
                        iCountB = iStartB - 1;
                        iCountC = dt.Rows.Count - iCountB;
                    }
                    // Runs max(iCountB, iCountC) times and pairs brand row i with class row
                    // iCountB + i. In the B, B, C, C, C example the third flow has class row 4 and
                    // an empty brand.
                    for (int i = 0; i < SISString.TryInt(Math.Max(SISString.TryDec(iCountC.ToString()),
                             SISString.TryDec(iCountB.ToString()))); i++)
                    {
                        t_pub_plan_flow f = new t_pub_plan_flow(); 
                        MasterToflow(f);
                        brand = "";
                        cls = "";
                        // Once i reaches the brand count, brand stays empty for the remaining
                        // class-only flows.
                        if(i< iCountB)
                        {
                            brand= SISString.Str2Str(dt.Rows[i]["icb_no"].ToString());
                        }
                        if (i<iCountC)
                        {                           
                            // Class rows start right after the brand rows, hence the offset by
                            // iCountB.
                            cls = SISString.Str2Str(dt.Rows[iCountB+i]["icb_no"].ToString());
                        }
                        icbToFlow(f,"", cls,brand);
                        f.amt = masterAmt;
                        // This list holds the same codes as the branch condition, so every flow
                        // here gets the master ex_amt.
                        if ("MIM/MRM/MSM/MLM/MPM/MAM/MQM/MGM/MMM/MHM".IndexOf(_currentRuleNo) >= 0)
                        {
                            f.ex_amt = masterExAmt;
                        }
                        if("MAM/MQM".IndexOf(_currentRuleNo)>=0)
                        {
                            f.sale_price = _master.sale_price;
                        }
                        _flowList.Add(f);
                    }
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the plan header fields shared by every flow. It does not touch amounts, keys,
        /// rate or sale_price, so callers can set those before or after this call.
        /// </summary>
        private void MasterToflow(t_pub_plan_flow flow)
        {
            flow.rule_no = _currentRuleNo;
            flow.plan_no = _master.plan_no;
            flow.plan_name = _master.plan_name;
            // The master's plan_memo is stored in the flow's plan_desc field.
            flow.plan_desc = _master.plan_memo;
            flow.begin_date = _master.begin_date;
            flow.end_date = _master.end_date;
            flow.week = _master.week;
            flow.vip_type = _master.vip_type;
            // Every flow takes the branch list from the form's text box, not from _master.
            flow.branch_no = SISString.Str2Str(txtBranchList.Text);
        }

        /// <summary>
        /// Sets all three keys at once, so callers pass "" for the ones a rule does not use. For
        /// supplier rules, item carries the supplier number.
        /// </summary>
        private void icbToFlow(t_pub_plan_flow flow,string item,string cls,string brand)
        {
            flow.item_no = item;
            flow.item_clsno = cls;
            flow.item_brandno = brand;
        }
        /// <summary>
        /// /处理礼券信息
        /// </summary>
        private string GetGiftValidDate(int row)
        {
            // Both branches below overwrite this initial value before the method returns.
            string sResult = "0&30";
            string d = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["valid_day_mode"].ToString());
            // A valid_day_mode of "0" encodes a relative validity, "0$" followed by the day count,
            // so 30 days gives "0$30". Any other mode encodes a fixed range.
            if (d == "0")
            {
                sResult = "0$" + SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["valid_day"].ToString());
            }
            else
            {
                // If either date fails to parse, TryParse leaves DateTime.MinValue, which formats
                // as 0001-01-01.
                DateTime.TryParse(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["valid_begin_date"].ToString()), out DateTime dtBegin);
                DateTime.TryParse(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["valid_end_date"].ToString()), out DateTime dtEnd);
                // The fixed range is encoded as "1$" plus the begin date, "#" and the end date,
                // each formatted as yyyy-MM-dd.
                sResult = "1$" + dtBegin.ToString("yyyy-MM-dd") + "#" + dtEnd.ToString("yyyy-MM-dd");
            }
            // The lower-cased product id is searched for inside the slash-separated list, and only
            // when _ruleNo is also "FV" are four more "#"-separated fields appended.
            if ("/issabmyv7/62/isszmv10/48/".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0 && _ruleNo == "FV")
            {
                // Fields are appended in a fixed order: is_Specsav, send_Specsav, check_cls, then
                // pay_rate. Whatever reads this string depends on that order.
                sResult = sResult + "#" + SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["is_Specsav"].ToString());
                sResult = sResult + "#" + SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["send_Specsav"].ToString());
                sResult = sResult + "#" + SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["check_cls"].ToString());
                sResult = sResult + "#" + SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[row]["pay_rate"].ToString());
            }
            return sResult;
        }

        /// <summary>
        /// 添加促销辅助表
        /// </summary>
        /// <param name="row">-1新增，大于等于0update</param>
        /// <param name="plan_no">促销流水号</param>
        private void AddDetail(int row, string plan_no, int row_id, string para, string val)
        {
            t_pub_plan_detail d = null;
            // A non-negative row updates the existing _detailList entry in place and must be a
            // valid index. Any negative row creates a new entry and appends it.
            if (row >= 0)
            {
                d = _detailList[row];
            }
            else
            {
                d = new t_pub_plan_detail();
                _detailList.Add(d);
            }
            // All four fields are written in both cases, so an update fully overwrites the earlier
            // values. para and val are passed through Str2Str first.
            d.row_id = row_id;
            d.plan_no = plan_no;
            d.rule_para = SISString.Str2Str(para);
            d.rule_val = SISString.Str2Str(val);
        }
        #endregion
    }
}
