/*
 * Turns what the user entered in the promotion form into plan-detail data for one plan number. It
 * reads the ucData, ucExtItem, ucSendItem and ucSendGift grids and the ucMix text boxes.
 * detailDataToModel works in three passes. The first clears _detailList and, branching on
 * _currentRuleNo and the range flag, makes AddDetail calls that pair a key code such as "R1",
 * "T1", "GID2" or "EXT3" with a cell's text. The second rebuilds _detailList_b with one
 * t_pub_plan_detail_b per ucData row, and the third rebuilds _sendExtList from the send-item, gift
 * and extra-item grids. The passes read the same grid rows separately, so a new grid column may
 * need handling in more than one pass.
 */
using System;
using System.Data.Common;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace PubConsole
{
    public partial class FrmSheetProm : FrmBase
    {
        #region 读取TXT至数据

        /// <summary>
        /// Reads the current grid and text box contents for plan_no and fills the form's lists
        /// instead of returning a value. Many key codes get a numeric suffix from the row's
        /// position in its grid (i + 1), so grid row order decides names such as GID1 and GID2. The
        /// row id comes from a row_id column when ucData has one. Otherwise each branch uses either
        /// a fixed 1 or the row position.
        /// </summary>
        private void detailDataToModel(string plan_no)
        {
            try
            {
                // Scratch variables shared by every branch. v_txt and v_val in particular are
                // overwritten by several loops, so a value read into them must be used before the
                // next loop that writes them.
                String v_txt, v_icb_no, v_icb_type, v_item_no, v_key, v_val,v_brand_no;
                int v_row_id, i;
                decimal v_rate;
                Boolean bExistRowId,bExistIcbType;
                // pFlag is a local copy of _rangeFlag and picks which ucData column identifies a
                // row's scope: S reads sup_no, C item_clsno, B brand_no and M icb_no, while other
                // values mostly fall through to item_no. A copy is used because the second pass
                // overwrites pFlag row by row from icb_type, while _rangeFlag itself is left
                // unchanged.
                String pFlag = _rangeFlag;
                // Emptied first, so each call starts from an empty list rather than adding to
                // entries left by an earlier call.
                _detailList.Clear();
                // Checked on ucData once. In this first pass the same answer also decides whether
                // row_id is read from ucExtItem, ucSendGift and ucSendItem rows. Those grids are
                // read by that column name whenever ucData has it.
                bExistRowId = ucData.ExistsCol("row_id");
                // DDA writes no scope key. Every ucData row is recorded under row id 1, with one
                // R1 from its rate column and, when dec_rate has text, one DR1.
                if (_currentRuleNo == "DDA")
                {//[正价优惠][按整单优惠]DDA
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        // With several ucData rows, R1 is added once per row, and all of them
                        // share row id 1.
                        v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString());
                        AddDetail(-1, plan_no, 1, "R1", v_txt);
                        //调价红字金额
                        v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                        // An empty dec_rate cell adds no DR1 key at all, rather than one with an
                        // empty value.
                        if (!string.IsNullOrEmpty(v_txt))
                            AddDetail(-1, plan_no, 1, "DR1", v_txt);
                    }
                    // Extra item rows become keys named by flag and grid position. A flag of E in
                    // either case gives EXT, and anything else, including a blank flag, gives ONL.
                    // For example, the third row flagged "e" becomes EXT3 and a blank flag on the
                    // fourth row becomes ONL4. In this branch the row id is fixed at 1.
                    for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                        v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        // ToUpper makes the flag test case-insensitive. Only the exact single
                        // letter E counts, so any other text maps to ONL.
                        if ((v_val.ToUpper() == "E"))
                            v_val = "EXT";
                        else
                            v_val = "ONL";
                        AddDetail(-1, plan_no, 1, v_val + (i + 1).ToString(), v_txt);
                    }
                }
                else if (_currentRuleNo == "DAA" || _currentRuleNo == "DQA")
                {//[正价优惠][整单满减]DAA,[正价优惠][整单满送]DQA
                    // DAA and DQA store one threshold pair per ucData row: T1 from the value
                    // column and R1 from the rate column, both under that row's id.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString());
                        v_key = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString());

                        // Without a row_id column every row falls back to row id 1. Two rows then
                        // write two T1/R1 pairs under the same id, distinguished only by the order
                        // of the AddDetail calls.
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;


                        // T1 is written before R1 for each row, so pairs stay adjacent in call
                        // order.
                        AddDetail(-1, plan_no, v_row_id, "T1", v_txt);
                        AddDetail(-1, plan_no, v_row_id, "R1", v_key);
                    }
                    // Extra items use the same E→EXT, other→ONL mapping. Here, unlike DDA, each
                    // row takes its own row_id when ucData has that column.
                    for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                        v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        if ((v_val.ToUpper() == "E"))
                            v_val = "EXT";
                        else
                            v_val = "ONL";
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                    }
                }else if ("DDC/DAC/DQC/DDB/DAB/DQB/DDI/DAI/DQI/DDS".IndexOf(_currentRuleNo) >= 0)
                {//[正价优惠][区域]DDC,[正价优惠][品牌]DDB,[正价优惠][单品]DDI,[正价优惠][供应商]DDS
                    //[正价优惠][区域满减]DAC,[正价优惠][区域满送]DQC,[正价优惠][品牌满减]DAB,[正价优惠][品牌满送]DQB,[正价优惠][满减]DAI,[正价优惠][满送]DQI
                    bExistIcbType = ucData.ExistsCol("icb_type");
                    // For each ucData row this writes four kinds of key in turn. First comes one
                    // scope key chosen by pFlag. Then R1 from rate, T1 from value for the
                    // threshold codes, and DR1 when dec_rate exists and has text. The outer test
                    // is a substring search in a slash-separated list, so a code matches wherever
                    // its text appears in the list.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        // pFlag is tested as S, C, B in that order. Any other value, including I,
                        // writes ITEM1 from the item_no column, so that column must exist for such
                        // rows.
                        if(pFlag.Equals("S"))
                            AddDetail(-1, plan_no, v_row_id, "SUP1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sup_no"].ToString()));
                        else if (pFlag.Equals("C"))
                            AddDetail(-1, plan_no, v_row_id, "CLS1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString()));
                        else if (pFlag.Equals("B"))
                            AddDetail(-1, plan_no, v_row_id, "BRAND1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString()));
                        else
                            AddDetail(-1, plan_no, v_row_id, "ITEM1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString()));
                        // rate is read without an ExistsCol check, so every code in this branch
                        // needs a rate column in ucData.
                        v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString());
                        AddDetail(-1, plan_no, v_row_id, "R1", v_txt);
                            
                        // Only the threshold codes DAC, DQC, DAB, DQB, DAI and DQI read the value
                        // column. The plain discount codes DDC, DDB, DDI and DDS get no T1.
                        if ("DAC/DQC/DAB/DQB/DAI/DQI".IndexOf(_currentRuleNo) >= 0)
                        {
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString());
                            AddDetail(-1, plan_no, v_row_id, "T1", v_txt);
                        }

                        //调价红字金额
                        if (ucData.ExistsCol("dec_rate"))
                        {
                            // ExistsCol("dec_rate") is evaluated on every row, unlike row_id,
                            // which was checked once before the loop.
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                            if (!string.IsNullOrEmpty(v_txt))
                                AddDetail(-1, plan_no, v_row_id, "DR1", v_txt);
                        }
                    }
                    // Extra items are written for the class, brand and supplier codes, but not for
                    // the item-level DDI, DAI and DQI. No visibility check is made on ucExtItem
                    // here.
                    if ("DDC/DAC/DQC/DDB/DAB/DQB/DDS".IndexOf(_currentRuleNo) >= 0)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());
                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }
                    }
                }
                else if ("PSI/PQI/PEI/PTI/PMI".IndexOf(_currentRuleNo) >= 0)
                {//[特价优惠]PSI,[买一赠一特价]PQI
                    // Special-price codes. When there is no row_id column the row position (i + 1)
                    // is used as the id, so the first row gets 1 and the second 2, and each row
                    // keeps its own group of keys.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = (i + 1);
                        // Every special-price row gets ITEM1 from item_no and R1 from spec_price.
                        // The keys after these depend on the exact code.
                        AddDetail(-1, plan_no, v_row_id, "ITEM1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["spec_price"].ToString()));
                        
                        // PSI adds T1 from limit_vip.
                        if (_currentRuleNo.Equals("PSI"))
                        {
                            AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            // DIS1 from rate is added only when the UseSpecPriceDis setting is on
                            // and the grid also has a rate column. Both conditions must hold.
                            if (_spCon.SParam.UseSpecPriceDis && ucData.ExistsCol("rate"))
                                AddDetail(-1, plan_no, v_row_id, "DIS1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                        }
                        else if (_currentRuleNo.Equals("PQI"))
                        {
                            //[买一赠一特价]PQI
                            AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            // PQI puts qty in T1, limit_vip in VLIM1 and limit in LIMI1, so T1
                            // holds a quantity here, not a VIP limit as it does for PSI.
                            AddDetail(-1, plan_no, v_row_id, "VLIM1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "LIMI1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit"].ToString()));

                        }else if (_currentRuleNo.Equals("PTI"))
                        {
                            // PTI stores the time window as text exactly as entered: T1 from
                            // begin_time, T2 from end_time, and VLIM1 from time_limit.
                            AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["begin_time"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "T2", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["end_time"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "VLIM1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["time_limit"].ToString()));

                        }
                        else if (_currentRuleNo.Equals("PMI"))
                        {
                            // The current time is read once per PMI row and passed as
                            // TryDateTime's second argument for both from_date and to_date.
                            var dt = DateTime.Now;

                            AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            // Dates are cut to yyyy-MM-dd and widened to whole days. from_date
                            // gets 00:00:00 and to_date gets 23:59:59, so equal from and to dates
                            // cover that single day from its first to its last second.
                            AddDetail(-1, plan_no, v_row_id, "T2", SISString.Str2Str(SISString.TryDateTime(ucData.DgvData.DtSource.Rows[i]["from_date"], dt).ToString("yyyy-MM-dd")) + " 00:00:00");
                            AddDetail(-1, plan_no, v_row_id, "T3", SISString.Str2Str(SISString.TryDateTime(ucData.DgvData.DtSource.Rows[i]["to_date"], dt).ToString("yyyy-MM-dd")) + " 23:59:59");
                            // T4 carries exp_sale_qty as text. The second pass stores the same
                            // column as extvalue for PMI.
                            AddDetail(-1, plan_no, v_row_id, "T4", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["exp_sale_qty"].ToString()));
                        }

                        //调价红字金额
                        if (ucData.ExistsCol("dec_rate"))
                        {
                            // PEI gets no code-specific keys, only ITEM1, R1 and this optional
                            // DR1.
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                            if (!string.IsNullOrEmpty(v_txt))
                                AddDetail(-1, plan_no, v_row_id, "DR1", v_txt);
                        }
                    }
                }
                else if ("PGI".IndexOf(_currentRuleNo) >= 0)
                {//[组合特价]PGI
                    // Grouped special price. Unlike the other special-price codes, every key name
                    // carries the row position. Row 1 writes ITEM1, T1, R1, G1, VLIM1 and LIMI1,
                    // and row 2 writes ITEM2, T2 and so on. The row id falls back to 1 when there
                    // is no row_id column.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        // T here is a quantity from qty and R the special price, and G names the
                        // row's group_id.
                        AddDetail(-1, plan_no, v_row_id, "ITEM" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "T" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["qty"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["spec_price"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "G" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["group_id"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "VLIM" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "LIMI" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit"].ToString()));
                        
                        //调价红字金额
                        if (ucData.ExistsCol("dec_rate"))
                        {
                            // DR keys follow the same position numbering, e.g. DR2 for the second
                            // row's dec_rate, and are skipped when the cell is empty.
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                            if (!string.IsNullOrEmpty(v_txt))
                                AddDetail(-1, plan_no, v_row_id, "DR" + (i + 1).ToString(), v_txt);
                        }
                    }
                }
                else if ("FSA/FRA/FLA/FMA/FHA/FVA".IndexOf(_currentRuleNo) >= 0)
                {//[会员满减]FSA,[会员满赠]FRA,[会员梯度]FLA,[会员满积]FMA,[会员特价]FHA,[V卡满积]FVA
                    // Whole-order member rules write T1 from value for each ucData row. The row id
                    // falls back to 1.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        // value is read with no ExistsCol check, while the je and vip_time_limit
                        // columns below are optional.
                        AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        
                        // R1 from je is written only when the grid has a je column, so a code
                        // whose grid lacks it gets no R1.
                        if(ucData.ExistsCol("je"))
                            AddDetail(-1, plan_no, v_row_id, "R1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));

                        // Only FLA and FVA record a VIP time limit, as VLIM1.
                        if(_currentRuleNo == "FLA"|| _currentRuleNo == "FVA")
                        {
                            if (ucData.ExistsCol("vip_time_limit"))
                                AddDetail(-1, plan_no, v_row_id, "VLIM1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                        }
                    }
                    // Tier gifts for FLA are written only while ucSendGift is visible, so a hidden
                    // gift grid adds nothing even if it holds rows. Gift row n gets GIDn, GQTn,
                    // GAMn and GSTARDAYn from gift_type, qty, sale_price and start_day, plus
                    // GDATEn.
                    if (_currentRuleNo == "FLA" && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, "GID" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GQT" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GSTARDAY" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));                            
                            // GetGiftValidDate is given the grid position i, not the row id.
                            AddDetail(-1, plan_no, v_row_id, "GDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // FVA uses a separate gift layout with no quantity: SFL from send_flag, SAM
                    // from sale_price and SDATE from GetGiftValidDate.
                    if (_currentRuleNo == "FVA" && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, "SFL" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["send_flag"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "SAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "SDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // This test repeats the branch condition, so these six codes write extra items
                    // whether or not ucExtItem is visible.
                    if ("FSA/FRA/FLA/FMA/FHA/FVA".IndexOf(_currentRuleNo) >= 0)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }
                    }
                }
                else if ("FIA/FGA".IndexOf(_currentRuleNo) >= 0)
                {//[会员满减]FIA,[V卡满积]FGA
                    // FIA and FGA store a threshold pair and a VIP time limit per ucData row, with
                    // row id 1 as fallback.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        // The two codes use the same columns in swapped slots. FIA writes T1 from
                        // je and T2 from value, while FGA writes T1 from value and T2 from je.
                        if (_currentRuleNo == "FIA")
                        {
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString());
                            v_val = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString());
                        }
                        else
                        {
                            v_val = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString());
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString());
                        }
                        AddDetail(-1, plan_no, v_row_id, "T1", v_val);
                        AddDetail(-1, plan_no, v_row_id, "T2", v_txt);
                        // The VLIM suffix is the row id, not the grid position: a row with row_id
                        // 3 writes VLIM3. vip_time_limit is read without an ExistsCol check.
                        AddDetail(-1, plan_no, v_row_id, "VLIM" + v_row_id, SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                    }
                    // Send item rows write BARCODE and R keys numbered by grid position, from
                    // item_no and qty; the second row gives BARCODE2 and R2. ucSendItem visibility
                    // is not checked here.
                    for (i = 0; i <= ucSendItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        AddDetail(-1, plan_no, v_row_id, "BARCODE" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["item_no"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["qty"].ToString()));
                    }
                    // Gift rows are written only for FGA with a visible gift grid. FIA writes
                    // none.
                    if (_currentRuleNo == "FGA" && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, "GID" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GQT" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GSTARDAY" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // This condition tests _ruleNo rather than _currentRuleNo, and it also
                    // requires ucExtItem to be visible.
                    if (("FG/FI".IndexOf(_ruleNo) >= 0) && ucExtItem.Visible)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }
                    }
                }
                else if ("FSC/FRC/FSB/FRB/FRS/FSI/FRI/FLI/FLB/FLC/FMC/FMB/FMI/FHC/FHB/FHI/FVI/FVB/FVC"
                    .IndexOf(_currentRuleNo) >= 0)
                {
                    //[会员满减][区域]FSC,[会员满赠][区域]FRC,[会员满积][区域]FMC,[会员特价][区域]FHC
                    //[会员满减][品牌]FSB,[会员满赠][品牌]FRB,[会员满积][品牌]FMB,[会员特价][品牌]FHB
                    //[会员满减][供应商]FSS,[会员满赠][供应商]FRS
                    //[会员满减][单品]FSI,[会员满赠][单品]FRI,[会员梯度][单品]FLI,[会员梯度][品牌]FLB,[会员梯度][区域]FLC,[会员满积][单品]FMI,[会员特价][单品]FHI,[V卡满积][单品]FVI,[V卡满积][品牌]FVB,[V卡满积][区域]FVC
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        // Scoped member rules. The row position (i + 1) is the fallback row id
                        // here, so rows stay apart even without a row_id column.
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = (i + 1);

                        // Same scope choice as the discount branch, but tested as S, B, C. The
                        // result is kept in v_icb_type and v_icb_no and written as one key.
                        if (pFlag.Equals("S"))
                        {
                            v_icb_type = "SUP1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sup_no"].ToString());
                        }
                        else if (pFlag.Equals("B"))
                        {
                            v_icb_type = "BRAND1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if (pFlag.Equals("C"))
                        {
                            v_icb_type = "CLS1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }
                        else
                        {
                            v_icb_type = "ITEM1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        }
                        // One scope key per row, e.g. BRAND1 with the row's brand_no when pFlag is
                        // B.
                        AddDetail(-1, plan_no, v_row_id, v_icb_type, v_icb_no);
                        
                        // R1 from je and VLIM from vip_time_limit are both optional and depend on
                        // those columns existing.
                        if (ucData.ExistsCol("je"))
                            AddDetail(-1, plan_no, v_row_id, "R1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                        // The VLIM suffix is the row id, e.g. VLIM2 for a row whose row_id is 2.
                        if (ucData.ExistsCol("vip_time_limit"))
                            AddDetail(-1, plan_no, v_row_id, "VLIM" + v_row_id, SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                        // T1 from value is written for every row regardless of code, and it must
                        // exist as a column.
                        AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        //调价红字金额
                        if (ucData.ExistsCol("dec_rate"))
                        {
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                            // A dec_rate with text adds DR1, and empty text adds nothing.
                            if (!string.IsNullOrEmpty(v_txt))
                                AddDetail(-1, plan_no, v_row_id, "DR1", v_txt);
                        }
                    }
                    // Tier gifts for FLI, FLB and FLC use the GID/GQT/GAM/GSTARDAY/GDATE layout
                    // and need a visible gift grid. The row position is the fallback id.
                    if ("FLI/FLB/FLC".IndexOf(_currentRuleNo) >= 0 && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = (i + 1);
                            AddDetail(-1, plan_no, v_row_id, "GID" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GQT" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GSTARDAY" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // FVI, FVB and FVC gifts use the SFL/SAM/SDATE layout and also need a visible
                    // gift grid.
                    if ("FVI/FVB/FVC".IndexOf(_currentRuleNo) >= 0 && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = (i + 1);

                            // SFL holds send_flag where the other gift layout holds gift_type, and
                            // there is no quantity key.
                            AddDetail(-1, plan_no, v_row_id, "SFL" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["send_flag"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "SAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "SDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // Extra items are added only when _ruleNo is one of these prefixes and
                    // ucExtItem is visible.
                    if (("FH/FS/FR/FL/FM/FV".IndexOf(_ruleNo) >= 0) && ucExtItem.Visible)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }
                    }
                }
                else if ("FIC/FGC/FQC/FIB/FGB/FQB/FII/FGI/FQI".IndexOf(_currentRuleNo) >= 0)
                {//[会员满减][区域]FIC,[会员满赠][区域]FGC,[会员满送][区域]FQC,[会员满减][品牌]FIB,[会员满赠][品牌]FGB,[会员满送][品牌]FQB
                    //[会员满减][单品]FII,[会员满赠][单品]FGI,[会员满送][单品]FQI
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        // Scoped FI/FG/FQ codes fall back to the row position as id.
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = (i + 1);

                        // There is no supplier option here, so pFlag S falls through to the item
                        // case and reads item_no.
                        if (pFlag.Equals("B"))
                        {
                            v_icb_type = "BRAND1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if (pFlag.Equals("C"))
                        {
                            v_icb_type = "CLS1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }
                        else
                        {
                            v_icb_type = "ITEM1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        }

                        AddDetail(-1, plan_no, v_row_id, v_icb_type, v_icb_no);

                        // _ruleNo picks the slot order. FI writes T1 from je and T2 from value, FG
                        // writes T1 from value and T2 from je, and FQ writes only T1 from value
                        // with no VLIM. Here VLIM uses the grid position, unlike the FIA/FGA
                        // branch, which uses the row id.
                        if (_ruleNo == "FI")
                        {
                            AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "T2", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "VLIM" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                        }
                        else
                        {
                            AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            if (_ruleNo == "FG")
                            {
                                AddDetail(-1, plan_no, v_row_id, "T2", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                                AddDetail(-1, plan_no, v_row_id, "VLIM" + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                            }
                        }
                    }
                    // Send items become BARCODEn and Rn, numbered by grid position, with the row
                    // position as fallback id.
                    for (i = 0; i <= ucSendItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = (i + 1);
                        AddDetail(-1, plan_no, v_row_id, "BARCODE" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["item_no"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["qty"].ToString()));
                    }
                    // FG and FQ write gift rows when the gift grid is visible. FI does not.
                    if ("FG/FQ".IndexOf(_ruleNo) >= 0 && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = (i + 1);
                            AddDetail(-1, plan_no, v_row_id, "GID" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GQT" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GSTARDAY" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // FG and FI write extra items when ucExtItem is visible. FQ does not.
                    if (("FG/FI".IndexOf(_ruleNo) >= 0) && ucExtItem.Visible)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";

                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }
                    }
                }
                else if ("FWA/FWC/FWB".IndexOf(_currentRuleNo) >= 0)
                {
                    //[会员随机赠][单品]FWA|[会员随机赠][区域]FWC|[会员随机赠][品牌]FWB
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        // Random-gift codes; the row position is the fallback row id.
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = (i + 1);

                        // For pFlag A no scope key is written. B, C and any other value write
                        // BRAND1, CLS1 or ITEM1 respectively.
                        if (pFlag != "A")
                        {
                            if (pFlag == "B")
                            {
                                v_icb_type = "BRAND1";
                                v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                            }
                            else if (pFlag == "C")
                            {
                                v_icb_type = "CLS1";
                                v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                            }
                            else
                            {
                                v_icb_type = "ITEM1";
                                v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                            }
                            AddDetail(-1, plan_no, v_row_id, v_icb_type, v_icb_no);
                        }
                        // T1 from value is written for every row, even when no scope key was.
                        AddDetail(-1, plan_no, v_row_id, "T1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        // The number range and caps (RN_NUM_S, RN_NUM_E, RN_MAX_Q, RN_MAX_M) are
                        // written only while the gift grid is hidden. When it is visible, the gift
                        // rows below are written instead.
                        if (!ucSendGift.Visible)
                        {
                            AddDetail(-1, plan_no, v_row_id, "RN_NUM_S", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["num_start"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "RN_NUM_E", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["num_end"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "RN_MAX_Q", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["max_qty"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "RN_MAX_M", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["max_money"].ToString()));
                        }
                        // RN_RATE is written in both cases, after the optional range keys.
                        AddDetail(-1, plan_no, v_row_id, "RN_RATE", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                    }
                    // Gift rows replace the range keys whenever ucSendGift is visible, using the
                    // GID/GQT/GAM/GSTARDAY/GDATE layout.
                    if (ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, "GID" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GQT" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GSTARDAY" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "GDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // Extra items are written only while ucExtItem is visible.
                    if (ucExtItem.Visible)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }

                    }
                }else if ("FPC/FPB".IndexOf(_currentRuleNo) >= 0)
                {//[会员积分折扣][区域]FPC |[会员积分折扣][品牌]FPB

                    // Point-discount codes, with row id 1 as fallback.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        // Type and number are reset to empty on each row. When pFlag is neither B
                        // nor C they stay empty and are passed to AddDetail that way.
                        v_icb_type = string.Empty;
                        v_icb_no = string.Empty;
                        if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;


                        if (pFlag == "B")
                        {
                            v_icb_type = "BRAND1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if (pFlag == "C")
                        {
                            v_icb_type = "CLS1";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }

                        // This call is made on every row, even when the type and number are empty.
                        AddDetail(-1, plan_no, v_row_id, v_icb_type, v_icb_no);

                        // These keys have no number except R1: T from value, R from limit_qty and
                        // R1 from rate.
                        AddDetail(-1, plan_no, v_row_id, "T", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_qty"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R1", SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                    }

                    if (ucExtItem.Visible)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }

                    }
                }
                else if ("MGB/MGC/MIB/MIC/MLB/MLC/MRB/MRC/MSB/MSC/MGM/MIM/MLM/MRM/MSM/MPB/MPC/MPM/MAB/MAC/MAM/MQB/MQC/MQM/MMM/MHB/MHC/MHM".IndexOf(_currentRuleNo) >= 0)
                {//[条件组合优惠][品牌满减任意件]MGB,[条件组合优惠][品类满赠任意件]MGC,[条件组合优惠][满赠任意件]MGM,[条件组合优惠][品牌满减任意X件]MIB,[条件组合优惠][品类满减任意X件]MIC,[条件组合优惠][满减任意X件]MIM
                 //[条件组合优惠][品牌梯度买X送Y件]MLB,[条件组合优惠][品类梯度买X送Y件]MLC,[条件组合优惠][梯度买X送Y件]MLM,[条件组合优惠][品牌满赠折扣]MRB,[条件组合优惠][品类满赠折扣]MRC,[条件组合优惠][满赠折扣]MRM
                 //[条件组合优惠][品牌组合特价]MSB,[条件组合优惠][品类组合特价]MSC,[条件组合优惠][组合特价]MSM,[条件组合优惠][品牌组合买X赠Y]MPB,[条件组合优惠][品类组合买X赠Y]MPC,[条件组合优惠][混合组合买X赠Y]MPM
                 //[条件组合优惠][品牌合并特价]MAB,[条件组合优惠][品类合并特价]MAC,[条件组合优惠][合并特价]MAM,[条件组合优惠][品牌合并买x送y]MQB,[条件组合优惠][品类合并买x送y]MQC,[条件组合优惠][合并买X送Y]MQM
                 //[条件组合优惠][品牌混合满减]MHB,[条件组合优惠][品类混合满减]MHC,[条件组合优惠][混合满减]MHM
                    v_val = SISString.Str2Str(ucMix.TxtJe.Text);
                    // Combination codes take their header values from the ucMix text boxes, not
                    // from grid rows. TxtJe goes to key T and TxtValue to key R, both at row id 1.
                    // The second pass maps them the other way round: value from TxtValue and
                    // extvalue from TxtJe.
                    v_txt = SISString.Str2Str(ucMix.TxtValue.Text);
                    //插入赠送主表数据
                    AddDetail(-1, plan_no, 1, "T", v_val);
                    // v_val and v_txt keep these two header texts for the MPB/MPC step below,
                    // unless a step in between replaces v_txt.
                    AddDetail(-1, plan_no, 1, "R", v_txt);
                    //插入赠送赠品扩展表数据
                    if (_currentRuleNo == "MLM" || _ruleNo == "MG")
                    {
                        // Gifts are written for MLM or any rule whose _ruleNo is MG, and only
                        // while the gift grid is visible.
                        if (ucSendGift.Visible)
                        {
                            for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                            {
                                if (bExistRowId)
                                    v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                                else
                                    v_row_id = 1;
                                AddDetail(-1, plan_no, v_row_id, "GID" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString()));
                                AddDetail(-1, plan_no, v_row_id, "GQT" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                                AddDetail(-1, plan_no, v_row_id, "GAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                                AddDetail(-1, plan_no, v_row_id, "GSTARDAY" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));
                                AddDetail(-1, plan_no, v_row_id, "GDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                            }
                        }
                    }
                    if (_currentRuleNo == "MVM" && ucSendGift.Visible)
                    {
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, "SFA" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["send_flag"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "SAM" + (i + 1).ToString(), SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "SDATE" + (i + 1).ToString(), GetGiftValidDate(i));
                        }
                    }
                    // For _ruleNo MA or MQ, TxtPrice becomes key P at row id 1. This replaces
                    // v_txt, which held TxtValue until now.
                    if (("MA/MQ".IndexOf(_ruleNo) >= 0))
                    {
                        v_txt = SISString.Str2Str(ucMix.TxtPrice.Text);
                        AddDetail(-1, plan_no, 1, "P", v_txt);
                        //插入换购商品扩展表数据
                        for (i = 0; i <= ucSendItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            v_icb_type = SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["icb_type"].ToString());
                            // The key joins ICB, the row's icb_type and its grid position. For
                            // example, icb_type B on the second row gives ICBB2, with the value
                            // from icb_no.
                            AddDetail(-1, plan_no, v_row_id, "ICB" + v_icb_type + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["icb_no"].ToString()));
                        }
                    }
                    else if (_ruleNo == "MG" || _ruleNo == "MI")
                    {
                        //[条件组合优惠][满赠任意件]MGM,[条件组合优惠][满减任意X件]MIM
                        for (i = 0; i <= ucSendItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            // MG and MI send items become BARCODEn and Rn from item_no and qty.
                            AddDetail(-1, plan_no, v_row_id, "BARCODE" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["item_no"].ToString()));
                            AddDetail(-1, plan_no, v_row_id, "R" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["qty"].ToString()));
                        }
                    }
                    // Mixed scope: each ucData row names its own type in icb_type, and icb_no
                    // gives the number.
                    if (pFlag == "M")
                    {
                        for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            // C maps to a CLS key and anything else, including an empty cell, to
                            // BRAND. Numbering follows grid position, so a C row first gives CLS1
                            // and a brand row second gives BRAND2.
                            v_icb_type = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["icb_type"].ToString());
                            if (v_icb_type == "C")
                                v_brand_no = "CLS";
                            else
                                v_brand_no = "BRAND";
                            AddDetail(-1, plan_no, v_row_id, v_brand_no + (i + 1).ToString(), SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["icb_no"].ToString()));

                            // For MPM a single R1 from TxtPrice is written at row id 1, on the
                            // first grid row only.
                            if (_currentRuleNo == "MPM" && i == 0)
                            {
                                //混合折扣仅需要插入一个参数
                                v_txt = SISString.Str2Str(ucMix.TxtPrice.Text);
                                AddDetail(-1, plan_no, i + 1, "R1", v_txt);
                            }
                        }
                    }
                    else
                    {
                        //按品类品牌处理
                        for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;

                            // With a fixed scope the rule code decides, not pFlag. Codes in the
                            // brand list read brand_no, and every other code reads item_clsno.
                            if ("MGB/MIB/MLB/MRB/MSB/MPB/MAB/MQB/MHB".IndexOf(_currentRuleNo) >= 0)
                            {
                                v_icb_type = "BRAND";
                                v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                            }
                            else
                            {
                                v_icb_type = "CLS";
                                v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                            }
                            // The key is type plus grid position, e.g. BRAND3 for the third row.
                            AddDetail(-1, plan_no, v_row_id, v_icb_type + (i + 1).ToString(), v_icb_no);

                            // MPB and MPC repeat the header T and R on every row under that row's
                            // id, using v_val and v_txt as set earlier in this branch, and add R1
                            // from TxtPrice. The extra-item loop below overwrites v_val and v_txt,
                            // so it has to stay after this loop.
                            if (_currentRuleNo == "MPB" || _currentRuleNo == "MPC")
                            {
                                AddDetail(-1, plan_no, v_row_id, "T", v_val);
                                AddDetail(-1, plan_no, v_row_id, "R", v_txt);
                                v_key = SISString.Str2Str(ucMix.TxtPrice.Text);
                                AddDetail(-1, plan_no, v_row_id, "R1", v_key);
                            }

                        }
                    }
                    // Extra items are written only while ucExtItem is visible. They reuse v_val
                    // and v_txt as scratch values.
                    if (ucExtItem.Visible)
                    {
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);
                        }

                    }
                }
                else if ("DMB/DMC/DMI".IndexOf(_currentRuleNo) >= 0)
                {//[正价优惠][品牌满赠完]DMB|[正价优惠][品类满赠完]DMC
                    // DMB, DMC and DMI, with row id 1 as fallback.
                    for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                    {

					   if (bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;

                        if (pFlag == "B")
                        {
                            v_icb_type = "BRAND";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                        }
                        else if (pFlag == "C")
                        {
                            v_icb_type = "CLS";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                        }
                        else
                        {
                            v_icb_type = "ITEM";
                            v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        }
                        // The key is type plus grid position, giving BRAND1, CLS2, ITEM3 and so
                        // on. pFlag values other than B and C read item_no.
                        AddDetail(-1, plan_no, v_row_id, v_icb_type + (i + 1),
                            v_icb_no);
                        
                        //调价红字金额
                        if (ucData.ExistsCol("dec_rate"))
                        {
                            v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                            if (!string.IsNullOrEmpty(v_txt))
                                AddDetail(-1, plan_no, v_row_id, "DR" + (i + 1), v_txt);
                        }
                    }
                    // Send item rows hold the tiers: Tn from value and Rn from rate, numbered by
                    // grid position.
                    for (i = 0; i <= ucSendItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        if(bExistRowId)
                            v_row_id = SISString.TryInt(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            v_row_id = 1;
                        AddDetail(-1, plan_no, v_row_id, "T" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["value"].ToString()));
                        AddDetail(-1, plan_no, v_row_id, "R" + (i + 1).ToString(), SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["rate"].ToString()));
                    }
                    //插入扩展表数据
                    if (pFlag != "I")
                    {
                        //如果是按单品变价就没有ExtItem控件
                        for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            // This loop is skipped when pFlag is I. Otherwise it runs without a
                            // visibility check on ucExtItem.
                            v_val = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                            v_txt = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());

                            if ((v_val.ToUpper() == "E"))
                                v_val = "EXT";
                            else
                                v_val = "ONL";
                            if (bExistRowId)
                                v_row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                v_row_id = 1;
                            AddDetail(-1, plan_no, v_row_id, v_val + (i + 1).ToString(), v_txt);

                        }
                    }
                }

                // Second pass: one t_pub_plan_detail_b per ucData row, built separately from the
                // keys above.
                _detailList_b.Clear();
                bExistRowId = ucData.ExistsCol("row_id");
                bExistIcbType = ucData.ExistsCol("icb_type");
                // The loop runs over the same ucData rows as the first pass, so a grid with no
                // rows leaves _detailList_b empty.
                for (i = 0; i <= ucData.DgvData.DtSource.Rows.Count - 1; i++)
                {
                    var detail = new t_pub_plan_detail_b();
                    // Without a row_id column every object gets row id 1. This pass does not use
                    // the row-position fallback that some first-pass branches use.
                    if (!bExistRowId)
                    {
                        v_row_id = 1;
                    }
                    else
                    {
                        v_row_id = SISString.TryInt(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                    }
                    detail.row_id = v_row_id;
                    detail.plan_no = plan_no;
                    // When ucData has icb_type, each row's own type replaces pFlag. Without that
                    // column every row gets _rangeFlag, because the first pass never changes
                    // pFlag.
                    if (bExistIcbType)
                    {
                        v_icb_type = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["icb_type"].ToString());
                        // An empty icb_type cell counts as C.
                        if (v_icb_type == "")
                            v_icb_type = "C";
                        pFlag = v_icb_type;
                    }
                    // range_flag can therefore differ from row to row only when icb_type exists.
                    detail.range_flag = pFlag;

                    // The identifying number is still chosen by _rangeFlag, not by the per-row
                    // pFlag. With _rangeFlag M, for example, the row's icb_no is used whatever its
                    // icb_type says.
                    if (_rangeFlag == "A")
                    {
                        v_icb_no = "";
                    }
                    else if (_rangeFlag == "I")
                    {
                        v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        // Item scope also copies sale_price to num2 and in_price to num3 when
                        // those columns exist. The FWA case below can replace both.
                        if (ucData.DgvData.DtSource.Columns.Contains("sale_price"))
                        {
                            detail.num2 = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                        }
                        if (ucData.DgvData.DtSource.Columns.Contains("in_price"))
                        {
                            detail.num3 = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["in_price"].ToString()));
                        }
                        // memo is copied only for item scope, and only when that column exists.
                        if (ucData.ExistsCol("memo"))
                        {
                            detail.memo = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["memo"].ToString());
                        }
                    }
                    else if (_rangeFlag == "C")
                    {
                        v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["item_clsno"].ToString());
                    }
                    else if (_rangeFlag == "B")
                    {
                        v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["brand_no"].ToString());
                    }
                    else if (_rangeFlag == "S")
                    {
                        v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["sup_no"].ToString());
                    }
                    else if (_rangeFlag == "M")
                    {
                        v_icb_no = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["icb_no"].ToString());
                    }
                    else
                    {
                        v_icb_no = "";
                    }
                    // item_no holds whichever number the range flag selected, or an empty string
                    // for A and unknown flags.
                    detail.item_no = v_icb_no;

                    // PGI keeps its group_id, PTI its time window as text, and PMI its whole-day
                    // date bounds in other2 and other3, formatted as in the first pass.
                    if(_currentRuleNo == "PGI")
                    {
                        detail.group_id = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["group_id"].ToString());
                    }
                    else if (_currentRuleNo == "PTI")
                    {
                        detail.begin_time = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["begin_time"].ToString());
                        detail.end_time = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["end_time"].ToString());
                    }
                    else if (_currentRuleNo == "PMI")
                    {
                        var now = DateTime.Now;
                        // The same date widening as the PMI keys: the from date gets 00:00:00 and
                        // the to date gets 23:59:59, using the current time as TryDateTime's
                        // second argument.
                        detail.other2 = SISString.TryDateTime(ucData.DgvData.DtSource.Rows[i]["from_date"], now).ToString("yyyy-MM-dd") + " 00:00:00";
                        detail.other3 = SISString.TryDateTime(ucData.DgvData.DtSource.Rows[i]["to_date"], now).ToString("yyyy-MM-dd") + " 23:59:59";
                    }


                    //调价红字金额
                    if (ucData.ExistsCol("dec_rate"))
                    {
                        // When dec_rate exists, num1 takes the parsed amount, or -1 when the cell
                        // is empty. other1 is set to "1" to record that the column existed.
                        // Without the column both fields keep whatever the new object started
                        // with.
                        v_txt = SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["dec_rate"].ToString());
                        // Length is tested after Str2Str, so only an empty result counts as empty.
                        if (v_txt.Length > 0)
                        {
                            detail.num1 = SISString.TryDec(v_txt);
                        }
                        else
                        {
                            detail.num1 = -1;
                        }
                        detail.other1 = "1";
                    }

                    // The switch picks which ucData columns fill value, extvalue and limit_qty.
                    // Codes not listed, such as the combination M codes and DMB, DMC and DMI,
                    // reach default and read the ucMix text boxes for every row.
                    switch (_currentRuleNo)
                    {
                        case "DDA":
                        case "DDC":
                        case "DDB":
                        case "DDS":
                        case "DDI":
                            //[正价优惠][按整单优惠]DDA|[正价优惠][区域]DDC|[正价优惠][品牌]DDB|[正价优惠][供应商]DDS|[正价优惠][单品]DDI
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                            // Plain discount codes store only the rate, in value.
                            detail.value = v_rate;
                            break;
                        case "DAA":
                        case "DAC":
                        case "DAB":
                        case "DAI":
                        case "DQA":
                        case "DQC":
                        case "DQB":
                        case "DQI":
                            //[正价优惠][整单满减]DAA|[正价优惠][区域满减]DAC|[正价优惠][品牌满减]DAB|[正价优惠][满减]DAI
                            //[正价优惠][整单满送]DQA|[正价优惠][区域满送]DQC|[正价优惠][品牌满送]DQB|[正价优惠][满送]DQI
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            // Threshold codes store the value column as value and the rate column
                            // as extvalue.
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                            detail.extvalue = v_rate;
                            break;
                        case "PSI"://特价优惠
                        case "PMI"://满送特价
                            // PSI and PMI store spec_price as value and limit_vip as limit_qty.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["spec_price"].ToString()));
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            detail.limit_qty = v_rate;

                            // PMI adds exp_sale_qty as extvalue. PSI adds rate as extvalue only
                            // under the same two conditions that gate its DIS1 key.
                            if(_currentRuleNo == "PMI")
                            {
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["exp_sale_qty"].ToString()));
                                detail.extvalue = v_rate;
                            }
                            else if(_currentRuleNo=="PSI" &&_spCon.SParam.UseSpecPriceDis && ucData.ExistsCol("rate"))
                            {
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                                detail.extvalue = v_rate;
                            }

                            break;
                        case "PQI"://买一赠一特价
                        case "PGI"://组合特价
                            // PQI and PGI store spec_price, qty and limit_vip as value, extvalue
                            // and limit_qty.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["spec_price"].ToString()));
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            detail.extvalue = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_vip"].ToString()));
                            detail.limit_qty = v_rate;
                            // limit is copied as its raw cell text into other2, without the
                            // SISString conversion used for the numeric fields.
                            var limit = ucData.DgvData.DtSource.Rows[i]["limit"].ToString();
                            if (limit == string.Empty || limit == ""){
                                limit = "";
                            }
                            detail.other2 = limit;
                            break;

                        case "PEI":
                        case "PTI"://限时特价
                            // PEI and PTI store spec_price as value. Only PTI adds time_limit as
                            // limit_qty.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["spec_price"].ToString()));
                            detail.value = v_rate;
                            if(_currentRuleNo == "PTI")
                            {
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["time_limit"].ToString()));
                                detail.limit_qty = v_rate;
                            }
                            break;
                        case "FSA":
                        case "FRA":
                        case "FMA":
                        case "FHA":
                        case "FSC":
                        case "FRC":
                        case "FMC":
                        case "FHC":
                        case "FSB":
                        case "FRB":
                        case "FMB":
                        case "FRS":
                        case "FRI":
                        case "FSI":
                        case "FMI":
                        case "FHB":
                        case "FHI":
                            // Member full-reduction, gift, points and special-price codes store
                            // value and je as value and extvalue, with no limit.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                            detail.extvalue = v_rate;
                            break;
                        case "FIA":
                        case "FGA":
                        case "FIC":
                        case "FGC":
                        case "FIB":
                        case "FGB":
                        case "FII":
                        case "FGI":
                            // FI and FG codes also store vip_time_limit as limit_qty, read without
                            // an ExistsCol check.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                            detail.extvalue = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                            detail.limit_qty = v_rate;
                            break;
                        case "FQC":
                        case "FQB":
                        case "FQI":
                            // FQ codes store only value.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.value = v_rate;
                            break;
                        case "FLC":
                        case "FLB":
                        case "FLI":
                        case "FLA":
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.value = v_rate;
                            // Tiered codes store je as extvalue only when the giftFlag setting is
                            // not "1". Otherwise extvalue is left unset.
                            if (_spCon.SParam.giftFlag != "1")
                            {
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["je"].ToString()));
                                detail.extvalue = v_rate;
                            }
                            // vip_time_limit is read for every tiered code, regardless of
                            // giftFlag.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                            detail.limit_qty = v_rate;
                            break;
                        case "FVA":
                        case "FVI":
                        case "FVC":
                        case "FVB":
                            // V-card codes store value and vip_time_limit, with no je.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["vip_time_limit"].ToString()));
                            detail.limit_qty = v_rate;
                            break;
                        case "FWA":
                        case "FWC":
                        case "FWB":
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.value = v_rate;
                            // When _randMode is "0" the range and caps go into num1, num2,
                            // limit_qty and num3. This runs after the dec_rate and item-scope
                            // steps, so for these rows num1 from dec_rate and num2/num3 from
                            // sale_price/in_price are replaced.
                            if (_randMode == "0")
                            {
                                //L1,FWA|[会员随机赠][区域]FWC|[品牌]FWB
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["num_start"].ToString()));
                                detail.num1 = v_rate;
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["num_end"].ToString()));
                                detail.num2 = v_rate;
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["max_qty"].ToString()));
                                detail.limit_qty = v_rate;
                                v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["max_money"].ToString()));
                                detail.num3 = v_rate;
                            }
                            // extvalue takes rate whatever _randMode is.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                            detail.extvalue = v_rate;
                            break;
                        case "FPC":
                        case "FPB":
                            // FPC and FPB fill the fields in a different order from the other
                            // cases: extvalue from value, value from limit_qty and limit_qty from
                            // rate.
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["value"].ToString()));
                            detail.extvalue = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["limit_qty"].ToString()));
                            detail.value = v_rate;
                            v_rate = SISString.TryDec(SISString.Str2Str(ucData.DgvData.DtSource.Rows[i]["rate"].ToString()));
                            detail.limit_qty = v_rate;
                            break;
						default:                           
                            // The default ignores the grid row's cells and copies the same three
                            // ucMix texts into every object, so all rows get identical value,
                            // extvalue and limit_qty.
                            detail.value = SISString.TryDec(SISString.Str2Str(ucMix.TxtValue.Text));
                            detail.extvalue = SISString.TryDec(SISString.Str2Str(ucMix.TxtJe.Text));
                            detail.limit_qty = SISString.TryDec(SISString.Str2Str(ucMix.TxtPrice.Text));
                            break;
                    }
                    // Added once per ucData row, in grid order.
                    _detailList_b.Add(detail);
                }
                // Third pass: _sendExtList is emptied and rebuilt from visible grids only. Unlike
                // parts of the first pass, every grid here is gated on its own Visible flag.
                _sendExtList.Clear();
                //发送扩展表
                if (ucSendItem.Visible)
                {
                    // Each grid now checks its own row_id column, unlike the first pass, which
                    // used the ucData check for all grids.
                    bExistRowId = ucSendItem.ExistsCol("row_id");
                    Boolean bExistItemNo = ucSendItem.ExistsCol("item_no");
                    for (i = 0; i <= ucSendItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        var t_sendext = new t_pub_plan_sendext();
                        if (bExistRowId)
                            t_sendext.row_id = SISString.TryInt(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            t_sendext.row_id = 1;
                        t_sendext.plan_no = plan_no;
                        if (bExistItemNo)
                        {
                            t_sendext.item_flag = "I";
                            t_sendext.item_no = SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["item_no"].ToString());
                            t_sendext.qty = SISString.TryDec(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["qty"].ToString()));//qty
                        }
                        else
                        {
                            // For R rows the value and rate columns fill qty and amt, so those
                            // columns must exist when item_no does not.
                            t_sendext.item_flag = "R";
                            t_sendext.item_no = "";
                            t_sendext.qty = SISString.TryDec(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["value"].ToString()));//qty
                            t_sendext.amt = SISString.TryDec(SISString.Str2Str(ucSendItem.DgvData.DtSource.Rows[i]["rate"].ToString()));//amt
                        }
                        _sendExtList.Add(t_sendext);

                    }
                }
                // Gift rows are stored with item_flag G. The columns used depend on _ruleNo.
                if (ucSendGift.Visible)
                {
                    // FV and MV gifts store send_flag where others store gift_type, and they set
                    // neither qty nor start_day.
                    if (_ruleNo == "FV" || _ruleNo == "MV")
                    {
                        bExistRowId = ucSendGift.ExistsCol("row_id");
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            var t_sendext = new t_pub_plan_sendext();
                            if (bExistRowId)
                                t_sendext.row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                t_sendext.row_id = 1;
                            t_sendext.plan_no = plan_no;
                            t_sendext.item_flag = "G";
                            // The gift identifier goes into item_no, so item_no does not hold an
                            // item code for G rows.
                            t_sendext.item_no = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["send_flag"].ToString());
                            t_sendext.amt = SISString.TryDec(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            // Validity settings are copied for both gift layouts: mode and day
                            // count as text and number, and begin and end dates parsed by
                            // TryDateTime.
                            t_sendext.valid_day_mode = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["valid_day_mode"].ToString());
                            t_sendext.valid_day = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["valid_day"].ToString()));
                            t_sendext.valid_begin_date = SISString.TryDateTime(ucSendGift.DgvData.DtSource.Rows[i]["valid_begin_date"].ToString());
                            t_sendext.valid_end_date = SISString.TryDateTime(ucSendGift.DgvData.DtSource.Rows[i]["valid_end_date"].ToString());

                            // 增加赠送是否计收可光 #issabmyv7 #62 #isszmv10 #48
                            if (("/issabmyv7/62/isszmv10/48/".IndexOf(_spCon.SParam.ProductId.ToLower()) >= 0))
                            {
                                t_sendext.is_Specsav = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["is_Specsav"].ToString());
                                t_sendext.send_Specsav = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["send_Specsav"].ToString());
                                t_sendext.check_cls = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["check_cls"].ToString());
                                t_sendext.pay_rate = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["pay_rate"].ToString()));
                            }
                            _sendExtList.Add(t_sendext);
                        }

                    }
                    else
                    {
                        // The other gift layout; row_id is checked on ucSendGift itself.
                        bExistRowId = ucSendGift.ExistsCol("row_id");
                        for (i = 0; i <= ucSendGift.DgvData.DtSource.Rows.Count - 1; i++)
                        {
                            var t_sendext = new t_pub_plan_sendext();
                            if (bExistRowId)
                                t_sendext.row_id = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                            else
                                t_sendext.row_id = 1;
                            t_sendext.plan_no = plan_no;
                            t_sendext.item_flag = "G";
                            // gift_type goes into item_no and qty into qty, unlike the FV/MV
                            // layout.
                            t_sendext.item_no = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["gift_type"].ToString());
                            t_sendext.qty = SISString.TryDec(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["qty"].ToString()));
                            t_sendext.amt = SISString.TryDec(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["sale_price"].ToString()));
                            t_sendext.valid_day_mode = SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["valid_day_mode"].ToString());
                            t_sendext.valid_day = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["valid_day"].ToString()));
                            t_sendext.valid_begin_date = SISString.TryDateTime(ucSendGift.DgvData.DtSource.Rows[i]["valid_begin_date"].ToString());
                            t_sendext.valid_end_date = SISString.TryDateTime(ucSendGift.DgvData.DtSource.Rows[i]["valid_end_date"].ToString());
                            // start_day is stored only for this layout.
                            t_sendext.start_day = SISString.TryInt(SISString.Str2Str(ucSendGift.DgvData.DtSource.Rows[i]["start_day"].ToString()));
                            _sendExtList.Add(t_sendext);
                        }

                    }
                }
                // Extra items are stored once per visible ucExtItem row.
                if (ucExtItem.Visible)
                {
                    bExistRowId = ucExtItem.ExistsCol("row_id");
                    for (i = 0; i <= ucExtItem.DgvData.DtSource.Rows.Count - 1; i++)
                    {
                        var t_sendext = new t_pub_plan_sendext();
                        if (bExistRowId)
                            t_sendext.row_id = SISString.TryInt(SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["row_id"].ToString()));
                        else
                            t_sendext.row_id = 1;
                        t_sendext.plan_no = plan_no;
                        // item_flag keeps the raw flag text from the grid, not the EXT/ONL key
                        // names used in the first pass.
                        t_sendext.item_flag = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["flag"].ToString());
                        t_sendext.item_no = SISString.Str2Str(ucExtItem.DgvData.DtSource.Rows[i]["item_no"].ToString());
                        _sendExtList.Add(t_sendext);
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception is passed to the caller. The lists cleared above are left as far
                // as they had been filled when the error occurred.
                throw ex;
            }
        }
        #endregion

    }
}
