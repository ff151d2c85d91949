/*
 * Loads promotion plans for a point-of-sale sale and turns their raw rule rows into plan objects.
 * Item and plan queries use ServerDal when connected and _isItemQLocal is false, and LocalDal
 * otherwise. GetPromoteMaster fetches the rule rows that match the sale's items, classes, brands
 * and suppliers, then drops rows outside their daily time window or failing the new-member check.
 * GetPlanMaster folds those rows into t_rm_plan_master objects and reduces overlapping plans on
 * the same item to one. The PG readers expand item groups through the recursive ReBind_Group into
 * one combination per choice of item in each group, the DM readers build range and threshold
 * tables, and the remaining methods are thin routes to ServerDal or LocalDal, many of which return
 * 0, null or an empty list when offline.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PubConsole;
using System.Linq;

namespace PubConsole
{
    public class PromoteBll
    {
        /// <summary>
        /// Context holding the connection state and the ServerDal, LocalDal and dbHelper objects.
        /// Every method reads IsConnectServer from it at call time, so a change of connection takes
        /// effect on the next call without building a new PromoteBll.
        /// </summary>
        SpContext spCont = SpContext.GetMcContext();
        
        /// <summary>
        /// When true, the methods that test it read item and plan data through LocalDal even while
        /// IsConnectServer is true. GetMClsBrand, GetSoldQty, GetPlanDetailGift and
        /// GetPromotionInvolved ignore it and decide by the connection state alone.
        /// </summary>
        public bool _isItemQLocal;            // 商品数据是否取本地数据

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="bQLocal"></param>
        public PromoteBll(bool bQLocal)
        {
            // The field is public and is read afresh by each call, so it can also be changed after
            // construction.
            this._isItemQLocal = bQLocal;
        }

        /// <summary>
        /// Parameterless form: item data follows the connection state, so the server is used
        /// whenever it is reachable.
        /// </summary>
        public PromoteBll()
        {
            this._isItemQLocal = false;
        }

        /// <summary>
        /// 取促销方案(重载)
        /// </summary>
        /// <returns></returns>
        public DataTable GetPromoteMaster(List<t_bd_item_info> lstItem, string vipType, string branchNo, string pluFlag, int select_flag,string cardId="")
        {
            // Returns the raw rule rows that apply to the given sale items, or null when the
            // chosen data layer returns null. Each row carries plan_no, row_id, rule_para and
            // rule_val, among other columns. The table is then pruned twice: first rows whose
            // daily time window excludes the current clock time, then new-member rows that fail
            // PromotionHelper.CheckVipnewFlag for cardId. The pruned table is the input
            // GetPlanMaster expects.
            LogWriter.WriteLog("执行GetPromoteMaster 开始",true);
            DataTable tbPromote = null;
            // Server path: all matching keys go to the server in one call as pipe-separated
            // strings, and select_flag is passed through unchanged.
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                // Each non-empty value is appended with a trailing pipe, so items 001 and 002 give
                // "001|002|". Items without a class, brand or supplier add nothing to those
                // strings, and duplicate values are kept.
                string itemno = string.Empty;
                string brand = string.Empty;
                string cls = string.Empty;
                string supcust = string.Empty;
                foreach (t_bd_item_info item in lstItem)
                {
                    if (!string.IsNullOrEmpty(item.item_no))
                    {
                        itemno += string.Format("{0}|", item.item_no);
                    }
                    if (!string.IsNullOrEmpty(item.item_clsno))
                    {
                        cls += string.Format("{0}|", item.item_clsno);
                    }
                    if (!string.IsNullOrEmpty(item.item_brand))
                    {
                        brand += string.Format("{0}|", item.item_brand);
                    }
                    if (!string.IsNullOrEmpty(item.main_supcust))
                    {
                        supcust += string.Format("{0}|", item.main_supcust);
                    }
                }
                // TrimEnd drops the final separator, so "001|002|" is sent as "001|002". An empty
                // item list sends empty strings for all four keys.
                tbPromote = spCont.SParam.SGConn.ServerDal.GetPromoteMaster(
                    itemno.TrimEnd('|'),
                    cls.TrimEnd('|'),
                    brand.TrimEnd('|'),
                    supcust.TrimEnd('|'),
                    vipType,branchNo,pluFlag,select_flag);
            }
            else
            {
                LogWriter.WriteLog("执行GetPromoteMaster 开始：else1", false);
                // The local query is always run with select_flag 1, whatever the caller passed.
                select_flag = 1;
                int j = 0;

                // The local path keeps one list entry per value instead of a joined string. Each
                // value is first stripped of trailing pipes and then given exactly one, so "001"
                // and "001|" both become "001|".
                List<string> lstItemNo = new List<string>();
                List<string> lstCls = new List<string>();
                List<string> lstBrand = new List<string>();
                List<string> lstSupcust = new List<string>();
                foreach (t_bd_item_info item in lstItem)
                {
                    if (!string.IsNullOrEmpty(item.item_no))
                    {
                        lstItemNo.Add(string.Format("{0}|", item.item_no.TrimEnd('|')));
                    }
                    if (!string.IsNullOrEmpty(item.item_clsno))
                    {
                        lstCls.Add(string.Format("{0}|", item.item_clsno.TrimEnd('|')));
                    }
                    if (!string.IsNullOrEmpty(item.item_brand))
                    {
                        lstBrand.Add(string.Format("{0}|", item.item_brand.TrimEnd('|')));
                    }
                    if (!string.IsNullOrEmpty(item.main_supcust))
                    {
                        lstSupcust.Add(string.Format("{0}|", item.main_supcust.TrimEnd('|')));
                    }
                }
                // LocalDal takes branchNo before vipType, the reverse of the argument order in the
                // ServerDal call above.
                DataTable dtPromote = spCont.SParam.SGConn.LocalDal.GetPromoteMaster(
                lstItemNo, lstCls, lstBrand, lstSupcust, branchNo, vipType, pluFlag, select_flag);

                // When the local query yields null, tbPromote stays null and both filters below
                // are skipped.
                if (dtPromote != null)
                {
                    if (j == 0)
                    {
                        // Clone copies only the schema; the rows are then copied in one by one
                        // with ImportRow, so tbPromote is a separate table from the one LocalDal
                        // returned.
                        tbPromote = dtPromote.Clone();
                        j++;
                    }

                    foreach (DataRow r in dtPromote.Rows)
                    {
                        tbPromote.ImportRow(r);
                    }
                }
                select_flag++;
            }

            if (tbPromote == null)
            {
                LogWriter.WriteLog("执行GetPromoteMaster 从数据库读取促销记录数:NULL", false);
            }
            else
            {
                LogWriter.WriteLog("执行GetPromoteMaster 从数据库读取促销记录数:" + tbPromote.Rows.Count, false);
            }

            //剔除没有到时间的
            if (tbPromote != null && tbPromote.Rows.Count > 0 && tbPromote.Columns.Contains("is_time"))
            {
                // Walking from the last row down keeps the indexes of rows not yet visited stable
                // while rows are deleted. Only rows whose is_time is "1" are checked; every other
                // row is valid all day.
                for (int i = tbPromote.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow r = tbPromote.Rows[i];
                    if (r["is_time"].ToString().ToUpper() == "1")
                    {
                        // time_begin and time_end hold a time of day, and prefixing today's date
                        // makes them comparable with DateTime.Now. Example: with a window of 08:00
                        // to 20:00, a lookup at 21:30 deletes the row and one at 12:00 keeps it. A
                        // time that DateTime.Parse cannot read throws out of this method.
                        DateTime dtBegin = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_begin"].ToString());
                        DateTime dtEnd = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_end"].ToString());
                        if (DateTime.Now < dtBegin || DateTime.Now > dtEnd)
                        {
                            tbPromote.Rows[i].Delete();
                        }
                    }
                }
                // AcceptChanges commits the deletions, so Rows.Count and the next loop see only
                // the surviving rows.
                tbPromote.AcceptChanges();
            }

            // Second filter: only rows with vipnew_flag "1" are tested. Such a row is removed when
            // its rule_no is one of the listed F rules and the new-member check fails for cardId,
            // the row's range_flag and its plan_no.
            if (tbPromote != null && tbPromote.Rows.Count > 0 && tbPromote.Columns.Contains("vipnew_flag"))
            {
                for (int i = tbPromote.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow r = tbPromote.Rows[i];
                    if (!tbPromote.Columns.Contains("vipnew_flag") ||
                        SISString.TryStr(r["vipnew_flag"],"").ToUpper() != "1")
                    {
                        continue;
                    }

                    if ("FS/FR/FI/FG/FL/FQ/FM/FH/FV".IndexOf(SISString.TryStr(r["rule_no"],"").ToUpper()) >= 0 &&
                        !PromotionHelper.CheckVipnewFlag(cardId, SISString.TryStr(r["range_flag"],""), SISString.TryStr(r["plan_no"],"")))
                    {
                        tbPromote.Rows[i].Delete();
                    }
                }
                tbPromote.AcceptChanges();
            }
            if (tbPromote == null)
            {
                LogWriter.WriteLog("执行GetPromoteMaster 处理后输出促销记录数:NULL", false);
            }
            else
            {
                LogWriter.WriteLog("执行GetPromoteMaster 处理后输出促销记录数:" + tbPromote.Rows.Count, false);
            }
            LogWriter.WriteLog("执行GetPromoteMaster 结束", true);
            // Can be null when the data layer returned null, or a table with no rows once both
            // filters have run.
            return tbPromote;
        }

        /// <summary>
        /// 取促销方案(按方案编号取)  
        /// </summary>
        /// <param name="planNoList">方案编号列表</param>
        /// <returns></returns> 
        public DataTable GetPromoteMasterByPlanNo(List<string> planNoList)
        {
            // Same routing rule as GetPromoteMaster, but it selects by plan number and applies
            // neither the time-window filter nor the new-member filter.
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                return spCont.SParam.SGConn.ServerDal.GetPromoteMasterByPlanNo(planNoList);
            }
            return spCont.SParam.SGConn.LocalDal.GetPromoteMasterByPlanNo(planNoList);
        }
        
        /// <summary>
        /// 提取方案主表
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public List<t_rm_plan_master> GetPlanMaster(DataTable dt, string pluFlag, string branchNo, List<t_rm_plan_master> lstTempPlanMaster)
        {
            // Folds the rule rows from GetPromoteMaster into plan objects. Each row is one
            // rule_para/rule_val pair, and rows are merged into a t_rm_plan_master keyed by
            // plan_no and row_id, or by plan_no alone for the M rules. lstTempPlanMaster holds
            // plans the caller already has; it is used to skip rows and to settle DD/PE conflicts.
            // After parsing, gift totals are derived, PS discounts are applied, and overlapping
            // plans on one item are reduced to one. Null or empty input yields null rather than an
            // empty list.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            
            LogWriter.WriteLog("执行GetPlanMaster 开始",true);

            string plan_no = string.Empty;
            int rowId = 0;
            string rule_no = string.Empty;
            string rule_para = string.Empty;
            string rule_val = string.Empty;

            List<t_rm_plan_master> lstPlanMaster = new List<t_rm_plan_master>();

            // A primary key is set only on whichever of row_id, plan_no and rule_para exist. If
            // the rows are not unique on those columns the assignment throws, the exception is
            // swallowed, and the table is left without a key. The parsing below only iterates the
            // rows and does not use the key.
            try
            {
                List<DataColumn> dcls = new List<DataColumn>();
                if (dt.Columns.Contains("row_id"))
                {
                    dcls.Add(dt.Columns["row_id"]);
                }
                if (dt.Columns.Contains("plan_no"))
                {
                    dcls.Add(dt.Columns["plan_no"]);
                }
                if (dt.Columns.Contains("rule_para"))
                {
                    dcls.Add(dt.Columns["rule_para"]);
                }
                dt.PrimaryKey = dcls.ToArray();
            }
            catch
            {
            }

            // Each pass reads one rule row. The same plan object can be revisited many times, and
            // each visit adds one parameter to it.
            foreach (DataRow r in dt.Rows)
            {
                plan_no = SISString.TryStr(r["plan_no"]);
                rowId = SISString.TryInt(r["row_id"]);
                rule_no = SISString.TryStr(r["rule_no"]);
                rule_para = SISString.TryStr(r["rule_para"]);
                rule_val = SISString.TryStr(r["rule_val"]);

                //如果已经有这个方案的那么记录不在取
                if (lstTempPlanMaster != null && lstTempPlanMaster.Count > 0)
                {
                    // Rows whose plan_no and row_id pair is already in lstTempPlanMaster are
                    // skipped entirely, so no second object is built for a plan the caller already
                    // holds.
                    if (lstTempPlanMaster.Exists(a => a.plan_no.Equals(plan_no) && a.row_id.Equals(rowId)))
                        continue;
                }

                // The lookup key decides how rows merge: per tier for MH under the listed product
                // ids, per plan for the M rules, and per plan and row for every other rule.
                t_rm_plan_master curPlanMaster = null;

                //满行赠一：最早版本很多满行满N送N都写死了一行，取bom id的时候 当做N M的处理。不能和上面的满行赠MG一样处理是有业务影响的。

                if (rule_no == "MH" && "eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
                {
                    // Under the listed product ids, an MH plan stores several tiers on one row.
                    // The tier number comes from the parameter suffix, so T3 or R3 gives row 3,
                    // and every other parameter (CLS, BRAND, EXT and so on) is attached to tier 1.
                    if (rule_para.StartsWith("T") || rule_para.StartsWith("R"))
                    {
                        rowId = SISString.TryInt(rule_para.Substring(1));
                    }
                    else
                    {
                        rowId = 1;
                    }

                    curPlanMaster = lstPlanMaster.Find(a => a.plan_no == plan_no && a.row_id == rowId);
                }
                else
                {
                    if (rule_no == "MG" || rule_no == "MI" || rule_no == "ML" || rule_no == "MR" || rule_no == "MS" || rule_no == "MP" || rule_no == "MQ" || rule_no == "MA" || rule_no == "MM" ||rule_no == "MH" || rule_no == "MT")
                    {
                        // For the M rules, all rows of a plan go to one object regardless of
                        // row_id, so range, threshold and EXT/ONL rows accumulate on it. MH is in
                        // this list too, so outside the listed product ids MH plans are also
                        // merged per plan.
                        curPlanMaster = lstPlanMaster.Find(a => a.plan_no == plan_no);
                    }
                    else
                    {
                        // Every other rule keeps one object per plan_no and row_id pair.
                        curPlanMaster = lstPlanMaster.Find(a => a.plan_no == plan_no && a.row_id == rowId);
                    }
                }

                if (curPlanMaster == null)
                {
                    // First row of a new key: the header columns are copied from this row only.
                    // Later rows with the same key add only parameters, so any header values they
                    // carry are ignored.
                    curPlanMaster = new t_rm_plan_master();
                    curPlanMaster.cross_flag = SISString.TryStr(r["cross_flag"]);
                    curPlanMaster.plan_no = plan_no;
                    curPlanMaster.plan_name = SISString.TryStr(r["plan_name"]);
                    // A blank confirm_date falls back to the current time. That makes this plan
                    // the most recently confirmed one when the DD/PE/PS/PM/FP conflict rules below
                    // compare confirm dates.
                    if (SISString.TryStr(r["confirm_date"]) == "")
                    {
                        curPlanMaster.confirm_date = DateTime.Now;
                    }
                    else
                    {
                        curPlanMaster.confirm_date = SISString.TryDateTime(r["confirm_date"]).Value;
                    }
                    curPlanMaster.rule_no = SISString.TryStr(r["rule_no"]);
                    curPlanMaster.range_flag = SISString.TryStr(r["range_flag"]);
                    curPlanMaster.vip_type = SISString.TryStr(r["vip_type"]);
                    curPlanMaster.row_id = rowId;
                    curPlanMaster.rule_describe = SISString.TryStr(r["rule_describe"]);
                    curPlanMaster.PromoteFlag = true;
                    curPlanMaster.branch_no = branchNo;
                    curPlanMaster.Multiple_Flag = SISString.TryStr(r["multiple_flag"]); //一单促销只执行一次
                    curPlanMaster.notacc_flag = SISString.TryStr(r["notacc_flag"]);
                    curPlanMaster.et_give_qty = SISString.TryDec(r["et_give_qty"]);
                    // Flag columns are text. Only the exact string "1" maps to true; any other
                    // value, including a blank, maps to false.
                    curPlanMaster.orgi_compute = SISString.TryStr(r["orgi_compute"]) == "1" ? true : false;
                    curPlanMaster.orgi_cond = SISString.TryStr(r["orgi_cond"]) == "1" ? true : false;
                    curPlanMaster.pub_flag = SISString.TryStr(r["pub_flag"]) == "1" ? true : false;
                    curPlanMaster.gift_type = SISString.TryStr(r["gift_type"]);// 多赠规则
                    curPlanMaster.sect_dis = SISString.TryStr(r["sect_dis"]); // 折上折类型
                    curPlanMaster.over_nodis = SISString.TryStr(r["over_nodis"]); // 是否作废交集优惠
                    // Optional columns are read only when the source table has them, so tables
                    // lacking them still load and the object keeps its default for those fields.
                    if (dt.Columns.Contains("mutex_plan"))
                    {
                        curPlanMaster.mutex_plan = SISString.TryStr(r["mutex_plan"]);
                    }
                    if (dt.Columns.Contains("no_paywaylist"))
                    {
                        curPlanMaster.no_paywaylist=SISString.TryStr(r["no_paywaylist"]);
                    }

                    if (dt.Columns.Contains("other2"))
                        curPlanMaster.Plusonly = SISString.TryStr(r["other2"]);//FL、FR、FQ、ML，叠加优惠标识

                    // other3 is read as pay_way only for FR plans.
                    if (curPlanMaster.rule_no == "FR" && dt.Columns.Contains("other3")) //单笔返支付方式选择
                        curPlanMaster.pay_way = SISString.TryStr(r["other3"]);

                    if (dt.Columns.Contains("vipnew_inqty"))
                    {
                        curPlanMaster.VipnewInqty = SISString.TryDec(r["vipnew_inqty"]);
                    }

                    if (dt.Columns.Contains("vipnew_flag"))
                    {
                        curPlanMaster.VipNew_Flag = SISString.TryStr(r["vipnew_flag"]);
                    }

                    // A blank gift_type is stored as "00".
                    if (string.IsNullOrEmpty(curPlanMaster.gift_type))
                    {
                        curPlanMaster.gift_type = "00";
                    }
                    if (dt.Columns.Contains("card_limit"))
                    {
                        curPlanMaster.card_limit = SISString.TryStr(r["card_limit"]);
                    }


                    // For the M rules, the thresholds come from the header row. amt becomes
                    // Buy_Qty_Money. ex_amt becomes Add_Qty_Money for MG, MI and MT, or
                    // Result_Price for MS, MR, MP, MQ, MA and MH. MM matches no case, so only its
                    // Buy_Qty_Money is set here. Exact T and R parameters handled later in the
                    // same pass overwrite these values.
                    if (curPlanMaster.rule_no == "MG" || curPlanMaster.rule_no == "MI" || curPlanMaster.rule_no == "MR" || curPlanMaster.rule_no == "MS" || 
                        rule_no == "MP" || rule_no == "MQ" || rule_no == "MA" || rule_no == "MM" || rule_no == "MH" || rule_no == "MT")//满行赠
                    {
                        switch (rule_no)
                        {
                            case "MG":
                            case "MI":
                            case "MT":
                                curPlanMaster.Add_Qty_Money = SISString.TryDec(r["ex_amt"]);//赠送条件
                                break;
                            case "MS":
                            case "MR":
                            case "MP":
                            case "MQ":
                            case "MA":
                            case "MH":
                                curPlanMaster.Result_Price = SISString.TryDec(r["ex_amt"]);
                                break;
                        }
                        curPlanMaster.Buy_Qty_Money = SISString.TryDec(r["amt"]);//购买条件
                    }

                    //对上次功能插入开头，避免插到后面被过滤掉
                    if (rule_no == "FH" || rule_no == "MH")
                    {
                        // Each FH or MH plan is inserted at index 0, so several such plans end up
                        // ahead of all other plans and in reverse order of their first rows.
                        lstPlanMaster.Insert(0, curPlanMaster);
                    }
                    else
                    {
                        lstPlanMaster.Add(curPlanMaster);
                    }
                }

                //20220216凌晨加单独加个卡送限量，保留原来的逻辑为兼容切换场景
                if (rule_para.StartsWith("VLIM") && curPlanMaster.card_limit == "8")
                {
                    // This runs before the rule-family branches, so VLIM rows apply to every rule,
                    // the M rules included. With card_limit "8" the value is stored in dLimit as
                    // an integer purchase allowance; otherwise it is stored in vip_limit as a
                    // decimal member limit.
                    curPlanMaster.dLimit = SISString.TryInt(rule_val);//允许购买数
                }
                else if (rule_para.StartsWith("VLIM"))
                {
                    curPlanMaster.vip_limit = SISString.TryDec(rule_val);//会员限购量       
                }


                // LIMI rows set the store-wide limit for every rule family, again before the
                // branch split.
                if (rule_para.StartsWith("LIMI"))
                { curPlanMaster.limit = SISString.TryInt(rule_val); }//门店限量

                /* 如果赠送的商品现金金额则暂时不处理 */
                if (curPlanMaster.rule_no == "ML" && (rule_para.StartsWith("GID") || rule_para.StartsWith("GAM") || 
                    rule_para.StartsWith("GQT")||rule_para.StartsWith("GDATE")||rule_para.StartsWith("GSTARDAY")))
                {
                }
                else if (curPlanMaster.rule_no == "MG" || curPlanMaster.rule_no == "MI" || curPlanMaster.rule_no == "ML" || curPlanMaster.rule_no == "MR" || curPlanMaster.rule_no == "MS" || 
                    rule_no == "MP" || rule_no == "MQ" ||rule_no == "MA" || rule_no == "MM" ||rule_no == "MH" || rule_no == "MT")
                {
                    bool bRangeFlag = false;

                    // Range parameters for the M rules: CLS and BRAND rows, plus ITEM rows for MH,
                    // contribute to Buy_Item. The prefix test is case-insensitive.
                    if (rule_para.ToUpper().StartsWith("CLS") || rule_para.ToUpper().StartsWith("BRAND") ||
                         (rule_no == "MH" && rule_para.ToUpper().StartsWith("ITEM")))
                    {
                        bRangeFlag = true;
                    }

                    if (bRangeFlag)
                    {
                        if (string.IsNullOrEmpty(curPlanMaster.Buy_Item))
                        {
                            curPlanMaster.Buy_Item = SISString.TryStr(rule_val);
                        }
                        else
                        {
                            // Several range rows are joined with '|', so CLS1=01 followed by
                            // CLS2=0205 gives Buy_Item "01|0205". The statement at the end of the
                            // row loop upper-cases the result.
                            curPlanMaster.Buy_Item = string.Format("{0}|{1}", curPlanMaster.Buy_Item, SISString.TryStr(rule_val));
                        }

                        //20220422 FM促销和MH满行赠N判断 商品条件具体细节一致 只有赠品不一致
                        if (curPlanMaster.range_flag.ToUpper() == "M")
                        {
                            // With range_flag M, each class or brand value is also recorded in
                            // DtMixRange, tagged "C" or "B". This keeps the kind of each value,
                            // which the joined Buy_Item string loses.
                            if (rule_para.ToUpper().StartsWith("CLS"))
                            {
                                curPlanMaster.DtMixRange.Rows.Add(new object[] { "C", rule_val });
                            }
                            else if (rule_para.ToUpper().StartsWith("BRAND"))
                            {
                                curPlanMaster.DtMixRange.Rows.Add(new object[] { "B", rule_val });
                            }
                        }
                        //20220520 FH/MH阶梯时赠品按照品类品牌赠送 这里的参数和FM一样 只有金额数量不一样
                        if (rule_no == "MH")
                        {
                            // MH plans whose range_flag is C or B also record their class and
                            // brand ranges in DtMixRange. Their ITEM rows count toward Buy_Item
                            // but are not added to DtMixRange.
                            if (curPlanMaster.range_flag.ToUpper() == "C" || curPlanMaster.range_flag.ToUpper() == "B")
                            {
                                if (rule_para.ToUpper().StartsWith("CLS"))
                                {
                                    curPlanMaster.DtMixRange.Rows.Add(new object[] { "C", rule_val });
                                }
                                else if (rule_para.ToUpper().StartsWith("BRAND"))
                                {
                                    curPlanMaster.DtMixRange.Rows.Add(new object[] { "B", rule_val });
                                }
                            }
                        }
                    }
                    //混合搭配N件折M件  折扣信息
                    if (curPlanMaster.rule_no == "MP" && rule_para.ToUpper() == "R1")
                    {
                        // MP uses R1 as the rate for the low-priced items, and a negative value is
                        // replaced by 1. The description is rebuilt from this rate with two
                        // decimals, so 0.8 appears as 0.80.
                        curPlanMaster.LowPriceItemDec = SISString.TryDec(rule_val);
                        if (curPlanMaster.LowPriceItemDec < 0)
                        {
                            curPlanMaster.LowPriceItemDec = 1;
                        }
                        curPlanMaster.rule_describe = "混合买满N个商品M个低价商品" + curPlanMaster.LowPriceItemDec.ToString("#0.00") + "折";
                    }


                     //混合搭配N件折M件  折扣信息
                    if (curPlanMaster.rule_no == "MT" && rule_para.ToUpper() == "R1")
                    {
                        // MT reads R1 the same way but keeps the description taken from the plan
                        // row.
                        curPlanMaster.LowPriceItemDec = SISString.TryDec(rule_val);
                        if (curPlanMaster.LowPriceItemDec < 0)
                        {
                            curPlanMaster.LowPriceItemDec = 1;
                        }
                    }

                    //满行赠一 多种bom门槛范围写死在一行的场景
                    if (rule_no == "MH" && "eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
                    {
                        // Tiered MH under the listed product ids: every T-prefixed row sets its
                        // tier's threshold and every R-prefixed row its result. The tier object
                        // was chosen by the same suffix, so T2 lands on tier 2.
                        if (rule_para.StartsWith("T"))
                        {
                            curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                        }
                        if (rule_para.StartsWith("R"))
                        {
                            curPlanMaster.Result_Price = SISString.TryDec(rule_val);
                        }
                    }
                    // Exact T and R parameters (no suffix) overwrite the amt or ex_amt values
                    // copied from the header row, even when both arrive in the same pass.
                    if (rule_para.ToUpper().Equals("T"))
                    {
                        //for MG and MI
                        curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                    }
                    if (rule_para.ToUpper().Equals("R"))
                    {
                        //for MG and MI
                        curPlanMaster.Result_Price = SISString.TryDec(rule_val);
                    }


                    // EXT-prefixed rows go to ExtItems and ONL-prefixed rows to OnlItems, one
                    // value per row.
                    if (rule_para.StartsWith("EXT"))
                    {
                        curPlanMaster.ExtItems.Add(rule_val);
                    }
                    else if (rule_para.StartsWith("ONL"))
                    {
                        curPlanMaster.OnlItems.Add(rule_val);
                    }
                    // Every row that entered this M-rule branch ends here, so the generic
                    // parameter switch below never runs for it.
                    continue;
                }
                
                // Generic parameters for every rule except PG. ML rows carrying GID, GAM, GQT,
                // GDATE or GSTARDAY reach this point through the empty branch above, so their
                // gifts are parsed by the same code as the F rules.
                if (rule_no != "PG" )
                {
                    // The switch compares the upper-cased parameter, so "r1" and "R1" are treated
                    // alike. The EXT/ONL, gift and save tests below compare the parameter in the
                    // case it was stored.
                    switch (rule_para.ToUpper())
                    {
                        case "R":
                            //8----任选促销目前看起来R2,R3,R4,R5等参数用不到
                            //将任选促销商品的R参数赋值给Result_Price可能会出错，因为不知道R2对应是哪个商品。这里只将固定促销商品相关的FP促销的R参数赋值给Result_Price暂时没影响
                            if (rule_no == "FP")
                                curPlanMaster.Result_Price = SISString.TryDec(rule_val);
                            break;
                        case "R1":
                            // R1 depends on the rule: for FP it is the low-price rate, for FG and
                            // FI it is ignored here, and for every other rule it is the result
                            // price.
                            if (rule_no == "FP")
                                curPlanMaster.LowPriceItemDec = SISString.TryDec(rule_val);
                            else if (rule_no != "FG" && rule_no != "FI")
                                curPlanMaster.Result_Price = SISString.TryDec(rule_val);
                            //第一行作为折扣，或者常规的加价金额（对FG促销不作为结果加价金额）

                            if (rule_no == "FL" && !String.IsNullOrEmpty(rule_val))//买返券未设置券面额时取R1
                            {
                                // For FL, when the first gift's value is still zero, R1 supplies
                                // it, so a coupon without its own amount takes the R1 amount. This
                                // needs a gift row of the plan to have been parsed before the R1
                                // row, because it reads GiftList[0].
                                Decimal field1 = curPlanMaster.GiftList[0].Value;
                                if (String.IsNullOrEmpty(field1.ToString()) || field1 == 0)
                                {
                                    curPlanMaster.GiftList[0].Value = SISString.TryDec(rule_val);
                                }
                            }
                            break;
                        // Single-value range parameters: unlike the M-rule branch, a later row
                        // replaces Buy_Item instead of being joined to it. Only the first-numbered
                        // ones match here; CLS2 or ITEM2 fall to default and are ignored.
                        case "BRAND1":
                        case "CLS1":
                        case "ITEM1":
                        case "SUP1":
                            curPlanMaster.Buy_Item = SISString.TryStr(rule_val);
                            break;
                        case "T":
                            // Plain T sets the purchase threshold only for FP.
                            if (rule_no == "FP")
                                curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                            break;
                        case "T1":
                            // T1 depends on the rule: a start time for PT, Add_Qty_Money for FI,
                            // PS and PM, and the purchase threshold Buy_Qty_Money for every other
                            // rule.
                            if (rule_no.Equals("PT"))
                            {
                                // An empty value becomes midnight.
                                curPlanMaster.Buy_Start_Time = SISString.TryStr(rule_val) == "" ? SISString.TryDateTime("00:00:00") : SISString.TryDateTime(rule_val);
                            }
                            else
                            {
                                if (rule_no.Equals("FI") || rule_no.Equals("PS")||rule_no.Equals("PM"))
                                {
                                    curPlanMaster.Add_Qty_Money = SISString.TryDec(rule_val);
                                }
                                else
                                {
                                    curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                                }
                            }
                            break;
                        case "T2":
                            // T2 depends on the rule: the end time for PT, the start time for PM,
                            // Buy_Qty_Money for FI, Add_Qty_Money for FG, and Buy_Qty_Money for
                            // the rest.
                            if (rule_no.Equals("PT"))
                            {
                                curPlanMaster.Buy_End_Time = SISString.TryStr(rule_val) == "" ? SISString.TryDateTime("00:00:00") : SISString.TryDateTime(rule_val);
                            }
                            else if(rule_no.Equals("PM"))//PM的时间
                            {
                                curPlanMaster.Buy_Start_Time = SISString.TryStr(rule_val) == "" ? SISString.TryDateTime("00:00:00") : SISString.TryDateTime(rule_val);
                            }
                            else
                            {
                                if (rule_no.Equals("FI"))
                                {
                                    curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                                }
                                else if (rule_no.Equals("FG"))
                                {
                                    curPlanMaster.Add_Qty_Money = SISString.TryDec(rule_val);
                                }
                                else
                                {
                                    curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                                }
                            }
                            break;
                        case "T3":
                            // Only PM uses T3, as its end time. Together with T2 it forms the
                            // window checked further down for item-range PM plans.
                            if (rule_no.Equals("PM"))
                            {
                                curPlanMaster.Buy_End_Time = SISString.TryStr(rule_val) == "" ? SISString.TryDateTime("00:00:00") : SISString.TryDateTime(rule_val);
                            }
                            break;
                        // The remaining fixed parameters each map one to one onto a decimal field
                        // of the plan.
                        case "DR1":
                            curPlanMaster.dec_rate = SISString.TryDec(rule_val);
                            break;
                        case "RN_NUM_S":
                            curPlanMaster.rn_num_s = SISString.TryDec(rule_val);
                            break;
                        case "RN_NUM_E":
                            curPlanMaster.rn_num_e = SISString.TryDec(rule_val);
                            break;
                        case "RN_MAX_Q":
                            curPlanMaster.rn_max_q = SISString.TryDec(rule_val);
                            break;
                        case "RN_MAX_M":
                            curPlanMaster.rn_max_m = SISString.TryDec(rule_val);
                            break;
                        case "RN_RATE":
                            curPlanMaster.rn_rate = SISString.TryDec(rule_val);
                            break;
                        case "DIS1":
                            curPlanMaster.discount = SISString.TryDec(rule_val);
                            break;
                        default:
                            // An unmatched parameter matters here only when it starts with EXT or
                            // ONL. Anything else is ignored by the switch but can still be a gift
                            // or save parameter handled below.
                            if (rule_para.StartsWith("EXT"))
                            {
                                curPlanMaster.ExtItems.Add(rule_val);
                            }
                            else if (rule_para.StartsWith("ONL"))
                            {
                                curPlanMaster.OnlItems.Add(rule_val);
                            }
                            break;
                    }

                    // Gift parameters are numbered per gift, and rows with the same number build
                    // one t_rm_plan_gift. For example, GID1, GAM1 and GQT1 fill the type, value
                    // and quantity of gift 1, while GAM2 starts gift 2.
                    if (rule_para.StartsWith("GID") || rule_para.StartsWith("GAM") || 
                        rule_para.StartsWith("GQT")||rule_para.StartsWith("GDATE")||rule_para.StartsWith("GSTARDAY"))
                    {
                        // Prefix length stripped before the number: 3 for GID, GAM and GQT, 5 for
                        // GDATE and 8 for GSTARDAY, so GSTARDAY2 yields 2.
                        int prefix = 3;
                        if (rule_para.StartsWith("GDATE"))
                            prefix = 5;
                        else if (rule_para.StartsWith("GSTARDAY"))
                            prefix = 8;

                        int ID = SISString.TryInt(rule_para.Substring(prefix));
                        // The gift is looked up by number within this plan only. On first sight it
                        // is created and tagged with the current rule_no.
                        t_rm_plan_gift gift = curPlanMaster.GiftList.Find(g => g.ID == ID);
                        if (gift == null)
                        {
                            gift = new t_rm_plan_gift();
                            gift.ID = ID;
                            gift.RuleNo = rule_no;
                            curPlanMaster.GiftList.Add(gift);
                        }

                        if (rule_para.StartsWith("GID"))
                        {
                            gift.Type = SISString.TryStr(r["rule_val"]);
                        }
                        else if (rule_para.StartsWith("GAM"))
                        {
                            gift.Value = SISString.TryDec(r["rule_val"]);
                            gift.RulePara = rule_para;
                        } 
                        else if (rule_para.StartsWith("GQT"))
                        {
                            gift.Qty = SISString.TryDec(r["rule_val"]);
                        }
                        else if (rule_para.StartsWith("GDATE"))
                        {
                            gift.VaildDayMode = SISString.TryStr(r["rule_val"]);
                        }
                        else if (rule_para.StartsWith("GSTARDAY"))
                        {
                            gift.Start_Day = SISString.TryDec(r["rule_val"]);
                        }
                    }

                    // Save parameters follow the same pattern into SaveList. SFL and SAM use a
                    // 3-character prefix and SDATE a 5-character one, so SAM3 and SDATE3 both
                    // describe save entry 3.
                    if (rule_para.StartsWith("SFL") || rule_para.StartsWith("SAM") || rule_para.StartsWith("SDATE"))
                    {
                        int prefix = 3;
                        if (rule_para.StartsWith("SDATE"))
                            prefix = 5;

                        int ID = SISString.TryInt(rule_para.Substring(prefix));
                        t_rm_plan_save save = curPlanMaster.SaveList.Find(g => g.ID == ID);
                        if (save == null)
                        {
                            save = new t_rm_plan_save();
                            save.ID = ID;
                            save.RuleNo = rule_no;
                            curPlanMaster.SaveList.Add(save);
                        }

                        if (rule_para.StartsWith("SFL"))
                        {
                            save.Type = SISString.TryStr(r["rule_val"]);
                        }
                        else if (rule_para.StartsWith("SAM"))
                        {
                            save.Value = SISString.TryDec(r["rule_val"]);
                            save.RulePara = rule_para;
                        }
                        else if (rule_para.StartsWith("SDATE"))
                        {
                            save.VaildDayMode = SISString.TryStr(r["rule_val"]);
                        }
                    }
                }
            
                // For PS and PM, a positive T1 marks the plan as carrying a limit, and a zero or
                // negative T1 clears the mark. ItemHasLimit is later part of the match when the
                // lowest-price PS/PM plan is chosen.
                if(rule_no == "PS" || rule_no == "PM")
                {
                    if(rule_para == "T1")
                    {
                        if(SISString.TryDec(rule_val, 0) > 0)
                        {
                            curPlanMaster.ItemHasLimit = true;
                        }
                        else
                        {
                            curPlanMaster.ItemHasLimit = false;
                        }
                    }
                }

                // Buy_Item is upper-cased after every row, so the Buy_Item equality tests in the
                // conflict rules below match whatever case the rows used.
                curPlanMaster.Buy_Item = curPlanMaster.Buy_Item.ToUpper();
            }

            // Second pass over the built plans. It holds the derived totals and price adjustments
            // that need every row of a plan to have been read.
            foreach (t_rm_plan_master p in lstPlanMaster)
            {
                // FL and ML get order_id 99, and their Result_Price grows by quantity times value
                // for every gift. For example, gifts of 2 x 10 and 1 x 5 add 25 to whatever R1 or
                // ex_amt already put there.
                if (p.rule_no == "FL" || p.rule_no == "ML")//买返券(满行赠的买返券需要满足门槛)
                {
                    p.order_id = 99;
                    foreach (t_rm_plan_gift g in p.GiftList)
                    {
                        p.Result_Price += g.Qty * g.Value;
                    }
                    continue;
                }
                else if (p.rule_no == "FV")
                {
                    // FV adds quantity times value of each save entry to Result_Price in the same
                    // way.
                    foreach (t_rm_plan_save g in p.SaveList)
                    {
                        p.Result_Price += g.Qty * g.Value;
                    }
                    continue;
                }
                else if (p.rule_no == "PS" && p.discount > 0)
                {
                    // A PS discount is folded into the special price and rounded to cents, with
                    // halves going away from zero. So 9.99 x 0.85 = 8.4915 gives 8.49, and 3.30 x
                    // 0.85 = 2.805 gives 2.81.
                    decimal discMoney = Math.Round(p.Result_Price * p.discount, 2, MidpointRounding.AwayFromZero);

                    LogWriter.WriteLog(string.Format("特价单[{0}]商品[{1}]特价[{2}]折扣[{3}],折扣后价格[{4}]", p.plan_no, p.Buy_Item, p.Result_Price, p.discount, discMoney), false);
                    p.Result_Price = discMoney;
                    // Once the discount is folded in, it is reset to 0, so Result_Price alone
                    // carries the final price.
                    p.discount = 0;

                    continue;
                }
            }

            /**PM特惠榜单的特殊处理：
             * 单品范围的PM方案不在有效时间段内的，设置促销失效
             **/
            if(pluFlag == "0") //是否含有赠品
            {
                // Only when pluFlag is "0": item-range PM plans are disabled and removed at once
                // when the current time falls outside their Buy_Start_Time to Buy_End_Time window,
                // which comes from T2 and T3.
                if (lstPlanMaster.FindIndex(a => a.rule_no == "PM") != -1)
                {
                    List<t_rm_plan_master> lstPM = lstPlanMaster.FindAll(a => a.rule_no == "PM" && a.range_flag == "I" &&
                    ((DateTime.Now - a.Buy_Start_Time.Value).TotalDays < 0 ||
                    (a.Buy_End_Time.Value - DateTime.Now).TotalDays < 0));

                    foreach (t_rm_plan_master master in lstPM)
                    {
                        master.PromoteFlag = false;
                    }
                    lstPlanMaster.RemoveAll(a => !a.PromoteFlag);
                }
                
                //DD、PE单处理逻辑：
                //1、PM会跟DD、PE互斥，如果Master单DD、PE在本地的临时价格方案中存在且下载的方案单确定时间比临时价格方案单确定时间晚，则去掉
                //2、如果下载的方案单是DD、PE或者PS、PM，且下载的方案单商品在方案单没有确定时间早于改方案单的则去掉

                foreach (var master in lstPlanMaster)
                {
                    // DD and PE: a downloaded plan is disabled when lstTempPlanMaster holds a plan
                    // with the same rule, item and range whose confirm_date is later, meaning the
                    // caller's plan was confirmed after this one.
                    if (master.rule_no == "DD" || master.rule_no == "PE")
                    {
                        if (master.PromoteFlag && lstTempPlanMaster != null && lstTempPlanMaster.Count > 0)
                        {
                            int index = lstTempPlanMaster.FindIndex(a => a.rule_no == master.rule_no && 
                                a.Buy_Item == master.Buy_Item && a.range_flag == master.range_flag
                                && (a.confirm_date - master.confirm_date).TotalDays > 0);
                            if (index != -1)
                                master.PromoteFlag = false;
                        }
                    }
                    
                    // Among still-active plans with the same rule, item and range, any confirmed
                    // earlier than the current one is disabled, so only the latest confirmation
                    // survives. For PS and PM the plans must also share vip_type. Example: two PS
                    // plans for item 001, the second confirmed a day later, leave only the second.
                    if (master.rule_no == "DD" || master.rule_no == "PE" || master.rule_no == "PS" || master.rule_no == "PM")
                    {
                        List<t_rm_plan_master> lstTemp = null;
                        if(master.rule_no == "PS" || master.rule_no == "PM")
                        {
                            lstTemp = lstPlanMaster.FindAll(a => a.rule_no == master.rule_no && a.Buy_Item == master.Buy_Item && a.range_flag == master.range_flag 
                                && (a.confirm_date - master.confirm_date).TotalDays < 0 && a.PromoteFlag && a.vip_type == master.vip_type);
                        }
                        else
                        {
                            lstTemp = lstPlanMaster.FindAll(a => a.rule_no == master.rule_no && a.Buy_Item == master.Buy_Item && a.range_flag == master.range_flag
                                && (a.confirm_date - master.confirm_date).TotalDays < 0 && a.PromoteFlag);
                        }

                        if (lstTemp != null && lstTemp.Count > 0)
                        {
                            foreach (t_rm_plan_master r in lstTemp)
                            {
                                r.PromoteFlag = false;
                            }
                        }
                    }
                }

                //PM、PS多个特惠个性的处理
                List<t_rm_plan_master> lstP = lstPlanMaster.FindAll(a => (a.rule_no == "PS" || a.rule_no == "PM")  && a.PromoteFlag);
                // When more than one PS/PM plan is still active, any plan with the same rule,
                // item, range and ItemHasLimit setting but a higher Result_Price than another is
                // disabled, so the cheapest is kept. With prices 5.00 and 4.50, the 5.00 plan is
                // dropped.
                if(lstP != null && lstP.Count > 1)
                {
                    foreach (t_rm_plan_master master in lstP)
                    {
                        if (!master.PromoteFlag)//如果已经方案失效了就不用排序了
                            continue;
                        List<t_rm_plan_master> l = lstP.FindAll(a => a.rule_no == master.rule_no && a.Buy_Item == master.Buy_Item
                        && a.range_flag == master.range_flag && a.Result_Price > master.Result_Price && a.PromoteFlag && a.ItemHasLimit == master.ItemHasLimit);
                        if (l != null && l.Count > 0)
                        {
                            foreach (t_rm_plan_master r in l)
                            {
                                r.PromoteFlag = false;
                            }
                        }
                    }
                }

                // The plans disabled by the DD/PE and PS/PM passes are removed only here, so each
                // pass still sees the flags set by the earlier ones.
                lstPlanMaster.RemoveAll(a => !a.PromoteFlag);
            }
            else
            {
                // Any pluFlag other than "0": under the listed product ids, each MH tier above 1
                // takes its range (Buy_Item, DtMixRange, ExtItems and OnlItems) from tier 1 of the
                // same plan, because range rows were attached only to tier 1 during parsing.
                if ("eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
                {
                    if (lstPlanMaster.FindIndex(a => a.rule_no == "MH" && a.row_id > 1) != -1)
                    {
                        //8----满行赠一的处理
                        List<t_rm_plan_master> lstMH = lstPlanMaster.FindAll(a => a.rule_no == "MH" && a.row_id > 1);
                        foreach (t_rm_plan_master master in lstMH)
                        {
                            t_rm_plan_master mFirst = lstPlanMaster.Find(a => a.plan_no == master.plan_no && a.row_id == 1);
                            if (mFirst != null)
                            {
                                master.Buy_Item = mFirst.Buy_Item;
                                master.DtMixRange = mFirst.DtMixRange;
                                master.ExtItems = mFirst.ExtItems;
                                master.OnlItems = mFirst.OnlItems;
                            }
                        }
                    }
                }

                //同一商品多个FP方案只保留最新确定的
                if (lstPlanMaster.FindIndex(a => a.rule_no == "FP") != -1)
                {
                    // FP follows the same latest-confirmation rule: among FP plans for the same
                    // item and range, earlier-confirmed plans are disabled and then removed.
                    foreach (t_rm_plan_master master in lstPlanMaster)
                    {
                        if (master.rule_no == "FP")
                        {
                            List<t_rm_plan_master> l = lstPlanMaster.FindAll(a => a.rule_no == master.rule_no && a.Buy_Item == master.Buy_Item && a.range_flag == master.range_flag
                                && (a.confirm_date - master.confirm_date).TotalDays < 0 && a.PromoteFlag);
                            if (l != null && l.Count > 0)
                            {
                                foreach (t_rm_plan_master r in l)
                                {
                                    r.PromoteFlag = false;
                                }
                            }
                        }
                    }
                    lstPlanMaster.RemoveAll(a => !a.PromoteFlag);
                }
          
            }



            if (lstPlanMaster == null)
            {
                LogWriter.WriteLog("执行GetPlanMaster 处理后输出促销方案列表:NULL",false);
            }
            else
            {
                LogWriter.WriteLog("执行GetPlanMaster 处理后输出促销方案列表:" + lstPlanMaster.Count, false);
            }
            LogWriter.WriteLog("执行GetPlanMaster 结束",true);
            // The list is never null at this point. It may be empty when every row was skipped or
            // every plan was disabled.
            return lstPlanMaster;
        }

        /// <summary>
        /// 获取PG商品(满规则n商品折扣M)
        /// </summary>
        /// <param name="saleList"></param>
        /// <param name="branchNo"></param>
        /// <param name="vipType"></param>
        /// <param name="lstPlanNo"></param>
        /// <returns></returns>
        public List<t_rm_promotion_gp> GetPromotionOfPG(List<t_rm_saleflow> saleList, string branchNo, string vipType, List<string> lstPlanNo)
        {
            // Builds item-group combinations for PG plans. All PG rows for the branch and member
            // type are fetched, ITEM rows for items not in the sale are dropped, rows are merged
            // per plan and suffix number, and each plan is expanded into combinations by
            // ReBind_Group. lstPlanNo is both input and output: every plan number seen is appended
            // to it, and the expansion runs over the whole list. Returns null when no rows remain.
            string key = "";
            if (saleList.Count > 0)
            {
                foreach (t_rm_saleflow s in saleList)
                {
                    String item = SISString.Str2Str(s.item_no);
                    if (!string.IsNullOrEmpty(item) && item.Length > 0)
                    {
                        if (key == "")
                        {
                            key = item;
                        }
                        else
                        {
                            key = key + "," + item;
                        }
                    }
                }
                if (key.Length > 0)
                {
                    // key is a comma-bounded list of sold item numbers: items 001 and 12 give
                    // ",001,12,". The surrounding commas let IndexOf match whole numbers only, so
                    // item 1 is not found inside 12.
                    key =  "," + key + ",";
                }
            }
            

            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                // key is not passed to the query; the rows are matched against it in memory below.
                dt = spCont.SParam.SGConn.ServerDal.GetPlanOfPG("", branchNo, vipType);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPlanOfPG("", branchNo, vipType);
            }

            List<string> lstItem = new List<string>();
            //开始过滤不是本店销售的商品
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                // The walk runs backwards, so Rows.Remove does not shift rows not yet visited. An
                // ITEM row survives only if its rule_val, wrapped in commas, appears in key. With
                // an empty sale, key is empty and every ITEM row is removed.
                DataRow r = dt.Rows[i];
                if (SISString.TryStr(r["rule_para"]).ToUpper().IndexOf("ITEM") >=0)
                {
                    String curItem = "," + SISString.TryStr(r["rule_val"]) + ",";
                    if (key.IndexOf(curItem) < 0)
                    {
                        string curArea = SISString.TryStr(r["rule_para"]).ToUpper();
                        dt.Rows.Remove(r);
                        curArea = SISString.Right(curArea, (curArea.Length - 4));
                        if (!lstItem.Contains(curArea))
                        {
                            lstItem.Add(curArea);
                        }
                    }
                }
            }

            //关闭条件计算
            if (dt.Select(" rule_para like 'ITEM%'").Length == 0)
            {
                // With no ITEM row left, the whole table is emptied, and the method returns null
                // below.
                dt.Rows.Clear();
            }

            //剔除没有到时间的
            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("is_time"))
            {
                // Same daily time-window filter as in GetPromoteMaster, applied after the item
                // filter.
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow r = dt.Rows[i];
                    if (SISString.Str2Str(r["is_time"].ToString().ToUpper()) == "1")
                    {
                        DateTime dtBegin = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_begin"].ToString());
                        DateTime dtEnd = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_end"].ToString());
                        if (DateTime.Now < dtBegin || DateTime.Now > dtEnd)
                        {
                            dt.Rows[i].Delete();
                        }
                    }
                }
                dt.AcceptChanges();
            }

            // Callers get null here, not an empty list, both when no PG data exists and when
            // filtering left nothing.
            if (dt == null || dt.Rows.Count == 0)
                return null;

            string plan_no = string.Empty;
            int rowId = 0;
            string rule_para = string.Empty;
            string rule_val = string.Empty;

            List<t_rm_plan_master> lstSubPlan = new List<t_rm_plan_master>();
            foreach (DataRow r in dt.Rows)
            {
                plan_no = SISString.TryStr(r["plan_no"]);
                rule_para = SISString.TryStr(r["rule_para"]);
                rule_val = SISString.TryStr(r["rule_val"]);
                // The entry number comes from the parameter's numeric suffix, found by deleting
                // the known prefixes in turn: DR2, G2, ITEM2, R2, T2, VLIM2 and LIMI2 all give 2.
                // The rows of one group entry therefore share a number even though the table's own
                // row_id column is not read.
                rowId = SISString.TryInt(rule_para.Replace("DR", "").Replace("G", "").Replace("ITEM", "").Replace("R", "").Replace("T", "").Replace("VLIM", "").Replace("LIMI", ""));
                // Plan numbers are appended to the caller's list in row order, without duplicates.
                if (!lstPlanNo.Contains(plan_no))
                {
                    lstPlanNo.Add(plan_no);
                }

                // Entries are keyed by plan number and suffix number, so ITEM3, G3 and R3 of one
                // plan all land on entry 3.
                t_rm_plan_master curPlanMaster = lstSubPlan.Find(a => a.plan_no == plan_no && a.row_id == rowId);

                if (curPlanMaster == null)
                {
                    curPlanMaster = new t_rm_plan_master();
                    curPlanMaster.plan_no = plan_no;
                    curPlanMaster.row_id = rowId;
                    curPlanMaster.PromoteFlag = true;
                    curPlanMaster.branch_no = branchNo;
                    if (dt.Columns.Contains("vipnew_flag"))
                    {
                        curPlanMaster.VipNew_Flag = SISString.TryStr(r["vipnew_flag"]);
                    }
                    lstSubPlan.Add(curPlanMaster);
                }
                // The parameter must equal a prefix plus this entry's number exactly, after
                // upper-casing, e.g. "G3" for entry 3. A parameter of any other shape leaves the
                // entry unchanged.
                if (rule_para.ToUpper() == string.Format("G{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Group_NO = SISString.TryInt(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("ITEM{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Buy_Item = rule_val;
                }
                else if (rule_para.ToUpper() == string.Format("R{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Result_Price = SISString.TryDec(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("T{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("DR{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.dec_rate = SISString.TryDec(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("VLIM{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.vip_limit = SISString.TryDec(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("LIMI{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.limit = SISString.TryInt(rule_val);
                }
            }

            //获取方案中组合的促销规则数量（如满n件打M折中n组合的数量）
            Dictionary<string, int> dicPlan = new Dictionary<string, int>();
            // Only for one specific ProductId: the number of distinct groups in each plan is
            // recorded before entries without an item are dropped.
            if (spCont.SParam.ProductId == "hbposv10")
            {
                foreach (string planNo in lstPlanNo)
                {
                    List<t_rm_plan_master> tempList = lstSubPlan.FindAll(a => a.plan_no == planNo);
                    List<int> groupList = new List<int>();
                    foreach (t_rm_plan_master r in tempList)
                    {
                        if (!groupList.Contains(r.Group_NO))
                        {
                            groupList.Add(r.Group_NO);
                        }
                    }
                    dicPlan.Add(planNo, groupList.Count);
                }
            }
            
            
            // For that same ProductId, entries with an empty Buy_Item are removed. Together with
            // dicPlan, this lets a plan be skipped below when one of its groups has lost all its
            // items.
            if (spCont.SParam.ProductId == "hbposv10")
            {
                //移除没有商品的条件，比如“满a件打b折”，下门店assistant后，用pos，因为没有换版本，就存在没有商品条件
                lstSubPlan = lstSubPlan.FindAll(a => SISString.TryStr(a.Buy_Item, "").Length > 0);
            }
            
            List<t_rm_promotion_gp> lstPromotion = new List<t_rm_promotion_gp>();

            // lstGroup is cleared and refilled for each plan. It lists the plan's group numbers in
            // order of first appearance, and ReBind_Group walks the groups in that order.
            List<int> lstGroup = new List<int>();//组编号

            foreach (string planNo in lstPlanNo)
            {
                
                List<t_rm_plan_master> curListItem = lstSubPlan.FindAll(a => a.plan_no == planNo);

                lstGroup.Clear();
                foreach (t_rm_plan_master r in curListItem)
                {
                    if (!lstGroup.Contains(r.Group_NO))
                    {
                        lstGroup.Add(r.Group_NO);
                    }
                }
                if (lstGroup.Count > 0)
                {
                    int planGroupCount = 0;
                    if (spCont.SParam.ProductId == "hbposv10")
                    {
                        planGroupCount = dicPlan.First(a => a.Key == planNo).Value;
                    }
                    // For the specific ProductId, a plan is expanded only if no group was lost.
                    // Example: a plan recorded with groups 1 and 2 whose group-2 entries had no
                    // item now shows 1 group; 1 < 2, so it is skipped. For any other ProductId, a
                    // single group is enough.
                    if ((spCont.SParam.ProductId != "hbposv10" && lstGroup.Count > 0)
                        || (spCont.SParam.ProductId == "hbposv10" && lstGroup.Count >= planGroupCount))
                    {
                        // Each entry of the first group seeds its own combination, and
                        // ReBind_Group then extends it with the following groups.
                        List<t_rm_plan_master> tempListItem = curListItem.FindAll(a => a.Group_NO == lstGroup[0]);

                        foreach (t_rm_plan_master item in tempListItem)
                        {
                            t_rm_promotion_gp gp = new t_rm_promotion_gp();
                            // Labels run in sequence across all plans in this call (g1, g2, ...)
                            // and are taken from the list size before the add.
                            gp.Ex_Group_No = string.Format("g{0}", lstPromotion.Count + 1);
                            gp.Plan_No = item.plan_no;
                            // A repeated Buy_Item within one combination sets NeedCheck to false
                            // and records the item in LstSameItemGp. ReBind_Group repeats the same
                            // bookkeeping for every item it adds.
                            if (gp.LstPromoteItem.FindIndex(a => a.Buy_Item == item.Buy_Item) >= 0)
                            {
                                gp.NeedCheck = false;
                                if (gp.LstSameItemGp.FindIndex(a => a.ToString() == item.Buy_Item) < 0)
                                {
                                    gp.LstSameItemGp.Add(item.Buy_Item);
                                }
                            }
                            gp.LstPromoteItem.Add(item);
                            lstPromotion.Add(gp);
                            // The combination is added to the list before it is extended, so the
                            // copies made inside ReBind_Group get larger labels than the
                            // combination they came from.
                            ReBind_Group(curListItem, gp, lstPromotion, item, lstGroup);
                        }
                    }
                }
            }
            return lstPromotion;
        }

        /// <summary>
        /// 获取PG商品(满规则n商品折扣M)
        /// </summary>
        /// <param name="saleList"></param>
        /// <param name="branchNo"></param>
        /// <param name="vipType"></param>
        /// <param name="lstPlanNo"></param>
        /// <returns></returns>
        public List<t_rm_promotion_gp> GetPromotionOfPGNew(List<t_rm_saleflow> saleList, string branchNo, string vipType, List<string> lstPlanNo)
        {
            // Variant of GetPromotionOfPG for rows that already carry item, group, price and
            // threshold in their own columns. The sold items are passed to the query as a quoted
            // list, and plans having a row with item_no NOITEM are discarded. Grouping and
            // expansion are the same as in GetPromotionOfPG, without the group-count check.
            string plan_no = string.Empty;
            string key = "";
            if (saleList.Count > 0)
            {
                foreach (t_rm_saleflow s in saleList)
                {
                    String item = SISString.Str2Str(s.item_no);
                    if (!string.IsNullOrEmpty(item) && item.Length > 0)
                    {
                        if (key == "")
                        {
                            // Each item number is quoted, with any single quote inside it doubled:
                            // 00'1 and 002 give ('00''1','002'). An empty sale leaves key empty.
                            key = "'" + item.Replace("'", "''") + "'";
                        }
                        else
                        {
                            key = key + ",'" + item.Replace("'", "''") + "'";
                        }
                    }
                }
                if (key.Length > 0)
                {
                    key = "(" + key + ")";
                }
            }
            

            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPlanOfPGNew(key, branchNo, vipType);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPlanOfPGNew(key, branchNo, vipType);
            }

            if (dt != null)
            {
                // The loop repeatedly takes the first NOITEM row and deletes every row of that
                // plan, until no NOITEM row is left, so a plan with such a row is dropped as a
                // whole.
                while (dt.Rows.Count > 0 && dt.Select("item_no = 'NOITEM'").Length > 0)
                {
                    DataRow[] dRows = dt.Select("item_no = 'NOITEM'");
                    if (dRows == null || dRows.Length <= 0)
                        break;
                    plan_no = SISString.TryStr(dRows[0]["plan_no"]);
                    foreach (DataRow r in dt.Rows)
                    {
                        if (SISString.TryStr(r["plan_no"]) == plan_no)
                            r.Delete();
                    }
                    dt.AcceptChanges();
                }
            }

            //剔除没有到时间的
            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("is_time"))
            {
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow r = dt.Rows[i];
                    if (SISString.Str2Str(r["is_time"].ToString().ToUpper()) == "1")
                    {
                        DateTime dtBegin = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_begin"].ToString());
                        DateTime dtEnd = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_end"].ToString());
                        if (DateTime.Now < dtBegin || DateTime.Now > dtEnd)
                        {
                            dt.Rows[i].Delete();
                        }
                    }
                }
                dt.AcceptChanges();
            }

            if (dt == null || dt.Rows.Count == 0)
                return null;

            plan_no = string.Empty;
            int rowId = 0;

            List<t_rm_plan_master> lstSubPlan = new List<t_rm_plan_master>();
            foreach (DataRow r in dt.Rows)
            {
                plan_no = SISString.TryStr(r["plan_no"]);
                // The entry number comes from flow_id, and every field is overwritten from each
                // row, so when several rows share a plan and flow_id the last one wins.
                rowId = SISString.TryInt(r["flow_id"]);
                if (!lstPlanNo.Contains(plan_no))
                {
                    lstPlanNo.Add(plan_no);
                }

                t_rm_plan_master curPlanMaster = lstSubPlan.Find(a => a.plan_no == plan_no && a.row_id == rowId);

                if (curPlanMaster == null)
                {
                    curPlanMaster = new t_rm_plan_master();
                    curPlanMaster.plan_no = plan_no;
                    curPlanMaster.row_id = rowId;
                    curPlanMaster.PromoteFlag = true;
                    curPlanMaster.branch_no = branchNo;
                    if (dt.Columns.Contains("vipnew_flag"))
                    {
                        curPlanMaster.VipNew_Flag = SISString.TryStr(r["vipnew_flag"]);
                    }
                    lstSubPlan.Add(curPlanMaster);
                }
                curPlanMaster.Group_NO = SISString.TryInt(r["group_id_r"]);
                curPlanMaster.Buy_Item = SISString.TryStr(r["item_no"]);
                curPlanMaster.Result_Price = SISString.TryDec(r["value"]);
                curPlanMaster.Buy_Qty_Money = SISString.TryDec(r["extvalue"]);
                curPlanMaster.dec_rate = SISString.TryDec(r["num1"]);
                curPlanMaster.vip_limit = SISString.TryDec(r["limit_qty"]);
                curPlanMaster.limit = SISString.TryInt(r["other2"]);
            }

            List<t_rm_promotion_gp> lstPromotion = new List<t_rm_promotion_gp>();

            List<int> lstGroup = new List<int>();//组编号

            foreach (string planNo in lstPlanNo)
            {
                List<t_rm_plan_master> curListItem = lstSubPlan.FindAll(a => a.plan_no == planNo);

                lstGroup.Clear();
                foreach (t_rm_plan_master r in curListItem)
                {
                    if (!lstGroup.Contains(r.Group_NO))
                    {
                        lstGroup.Add(r.Group_NO);
                    }
                }
                // Same expansion as in GetPromotionOfPG, always run when the plan has at least one
                // group.
                if (lstGroup.Count > 0)
                {                    
                        List<t_rm_plan_master> tempListItem = curListItem.FindAll(a => a.Group_NO == lstGroup[0]);

                        foreach (t_rm_plan_master item in tempListItem)
                        {
                            t_rm_promotion_gp gp = new t_rm_promotion_gp();
                            gp.Ex_Group_No = string.Format("g{0}", lstPromotion.Count + 1);
                            gp.Plan_No = item.plan_no;
                            if (gp.LstPromoteItem.FindIndex(a => a.Buy_Item == item.Buy_Item) >= 0)
                            {
                                gp.NeedCheck = false;
                                if (gp.LstSameItemGp.FindIndex(a => a.ToString() == item.Buy_Item) < 0)
                                {
                                    gp.LstSameItemGp.Add(item.Buy_Item);
                                }
                            }
                            gp.LstPromoteItem.Add(item);
                            lstPromotion.Add(gp);
                            ReBind_Group(curListItem, gp, lstPromotion, item, lstGroup);
                        }
                }
            }
            return lstPromotion;
        }

        /// <summary>
        /// 获取PG商品(满规则n商品折扣M)
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="lstPlanNo"></param>
        /// <returns></returns>
        public List<t_rm_promotion_gp> GetPromotionOfPGByPlanNo(string branchNo, List<string> lstPlanNo)
        {
            // Loads PG plans by plan number and builds the same combinations, with no sale,
            // time-window or NOITEM filtering. Entries are keyed by the row_id column, and only G,
            // ITEM, R, T and DR parameters whose suffix equals that row_id are read.
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPlanOfPGByPlanNo(lstPlanNo);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPlanOfPGByPlanNo(lstPlanNo);
            }

            if (dt == null || dt.Rows.Count == 0)
                return null;

            string plan_no = string.Empty;
            int rowId = 0;
            string rule_para = string.Empty;
            string rule_val = string.Empty;

            List<t_rm_plan_master> lstSubPlan = new List<t_rm_plan_master>();
            foreach (DataRow r in dt.Rows)
            {
                plan_no = SISString.TryStr(r["plan_no"]);
                rowId = SISString.TryInt(r["row_id"]);
                rule_para = SISString.TryStr(r["rule_para"]);
                rule_val = SISString.TryStr(r["rule_val"]);
                if (!lstPlanNo.Contains(plan_no))
                {
                    lstPlanNo.Add(plan_no);
                }

                t_rm_plan_master curPlanMaster = lstSubPlan.Find(a => a.plan_no == plan_no && a.row_id == rowId);

                if (curPlanMaster == null)
                {
                    curPlanMaster = new t_rm_plan_master();
                    curPlanMaster.plan_no = plan_no;
                    curPlanMaster.row_id = rowId;
                    curPlanMaster.PromoteFlag = true;
                    curPlanMaster.branch_no = branchNo;
                    if (dt.Columns.Contains("vipnew_flag"))
                    {
                        curPlanMaster.VipNew_Flag = SISString.TryStr(r["vipnew_flag"]);
                    }
                    lstSubPlan.Add(curPlanMaster);
                }
                if (rule_para.ToUpper() == string.Format("G{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Group_NO = SISString.TryInt(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("ITEM{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Buy_Item = rule_val;
                }
                else if (rule_para.ToUpper() == string.Format("R{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Result_Price = SISString.TryDec(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("T{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.Buy_Qty_Money = SISString.TryDec(rule_val);
                }
                else if (rule_para.ToUpper() == string.Format("DR{0}", curPlanMaster.row_id))
                {
                    curPlanMaster.dec_rate = SISString.TryDec(rule_val);
                }
            }

            List<t_rm_promotion_gp> lstPromotion = new List<t_rm_promotion_gp>();

            List<int> lstGroup = new List<int>();//组编号

            foreach (string planNo in lstPlanNo)
            {
                List<t_rm_plan_master> curListItem = lstSubPlan.FindAll(a => a.plan_no == planNo);

                lstGroup.Clear();
                foreach (t_rm_plan_master r in curListItem)
                {
                    if (!lstGroup.Contains(r.Group_NO))
                    {
                        lstGroup.Add(r.Group_NO);
                    }
                }
                if (lstGroup.Count > 0)
                {
                    List<t_rm_plan_master> tempListItem = curListItem.FindAll(a => a.Group_NO == lstGroup[0]);
                    foreach (t_rm_plan_master item in tempListItem)
                    {
                        t_rm_promotion_gp gp = new t_rm_promotion_gp();
                        gp.Ex_Group_No = string.Format("g{0}", lstPromotion.Count + 1);
                        gp.Plan_No = item.plan_no;
                        // Unlike the other two PG readers, no repeated-item check is made on the
                        // seed entry.
                        gp.LstPromoteItem.Add(item);
                        lstPromotion.Add(gp);
                        ReBind_Group(curListItem, gp, lstPromotion, item, lstGroup);
                    }
                }
            }
            return lstPromotion;
        }

        /// <summary>
        /// 重新构建组合促销
        /// </summary>
        /// <param name="lstTempPlan"></param>
        /// <param name="gp"></param>
        /// <param name="lstGP"></param>
        /// <param name="master"></param>
        /// <param name="lstGroup"></param>
        private void ReBind_Group(List<t_rm_plan_master> lstTempPlan, t_rm_promotion_gp gp, List<t_rm_promotion_gp> lstGP, t_rm_plan_master master, List<int> lstGroup)
        {
            // Recursively extends combination gp with the group that follows master's group in
            // lstGroup, giving one combination per choice of item in each later group. The first
            // item of the next group is appended to gp itself. Each further item gets a new
            // combination holding gp's items up to master's group plus that item. Example with
            // groups {A}, {B, C}, {D}: gp [A] becomes [A,B,D], and a copy [A,C,D] is added to
            // lstGP.
            int groupIdex = lstGroup.FindIndex(a => a.Equals(master.Group_NO));
            // Recursion stops once master's group is the last one in lstGroup.
            if ((groupIdex + 1) >= lstGroup.Count)
                return;

            // Candidates are taken from the plan's whole entry list and filtered to the next group
            // number.
            List<t_rm_plan_master> curListItem = lstTempPlan.FindAll(a => a.Group_NO == lstGroup[groupIdex + 1]);
            foreach (t_rm_plan_master item in curListItem)
            {
                // When the combination already holds an item of this group, a copy holding the
                // earlier groups' items plus this item is made, so each item of a group yields its
                // own combination; e.g. groups {A,B} and {C} give A+C and B+C.
                if (gp.LstPromoteItem.FindAll(a => a.Group_NO == item.Group_NO).Count() > 0)//有相同的组
                {
                    t_rm_promotion_gp s = new t_rm_promotion_gp();
                    s.Ex_Group_No = string.Format("g{0}", lstGP.Count + 1);
                    s.Plan_No = item.plan_no;
                    foreach (t_rm_plan_master tmp in gp.LstPromoteItem)
                    {
                        // Only items from groups up to and including master's group are copied, so
                        // items already added to gp for later groups stay out of the copy.
                        if (lstGroup.IndexOf(tmp.Group_NO) <= groupIdex)
                        {
                            if (s.LstPromoteItem.FindIndex(a => a.Buy_Item == tmp.Buy_Item) >= 0)
                            {
                                s.NeedCheck = false;
                                if (s.LstSameItemGp.FindIndex(a => a.ToString() == tmp.Buy_Item) < 0)
                                {
                                    s.LstSameItemGp.Add(tmp.Buy_Item);
                                }
                            }
                            s.LstPromoteItem.Add(tmp);
                        }
                    }
                    if (s.LstPromoteItem.FindIndex(a => a.Buy_Item == item.Buy_Item) >= 0)
                    {
                        s.NeedCheck = false;
                        if (s.LstSameItemGp.FindIndex(a => a.ToString() == item.Buy_Item) < 0)
                        {
                            s.LstSameItemGp.Add(item.Buy_Item);
                        }
                    }
                    s.LstPromoteItem.Add(item);
                    lstGP.Add(s);
                    // The copy is extended on its own from this item, so it receives its own items
                    // for the remaining groups.
                    ReBind_Group(lstTempPlan, s, lstGP, item, lstGroup);
                }
                else
                {
                    if (gp.LstPromoteItem.FindIndex(a => a.Buy_Item == item.Buy_Item) >= 0)
                    {
                        gp.NeedCheck = false;
                        if (gp.LstSameItemGp.FindIndex(a => a.ToString() == item.Buy_Item) < 0)
                        {
                            gp.LstSameItemGp.Add(item.Buy_Item);
                        }
                    }
                    gp.LstPromoteItem.Add(item);
                    // gp itself is extended from this item, and its items for later groups are
                    // added before the next item of this group is looked at.
                    ReBind_Group(lstTempPlan, gp, lstGP, item, lstGroup);
                }
            }
        }

        /// <summary>
        /// 获取商品集详细
        /// </summary>
        /// <param name="planNo">商品集编号</param>
        /// <returns></returns>
        public DataTable GetSendDetail(string planNo, int rowId, int multiCount, bool _FImultipleFlag)
        {
            // Gift details for one plan and row. Rows are merged into PromoteGift entries keyed by
            // plan_no and para_id. Rows whose parameter starts with BARCODE supply the item
            // fields, and any other row supplies the gift quantity. The result table lists each
            // gift with real_qty scaled by multiCount.
            List<PromoteGift> lstGift = new List<PromoteGift>();
            try
            {
                DataTable dt = null;
                if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
                {
                    dt = spCont.SParam.SGConn.ServerDal.GetSendDetail(planNo, rowId);
                }
                else
                {
                    dt = spCont.SParam.SGConn.LocalDal.GetSendDetail(planNo, rowId);
                }

                foreach (DataRow r in dt.Rows)
                {
                    string curPlanNo = SISString.TryStr(r["plan_no"]);
                    int curRowId = SISString.TryInt(r["para_id"]);
                    string curPara = SISString.TryStr(r["rule_para"]);
                    bool IsItem = curPara.ToUpper().StartsWith("BARCODE");
                    PromoteGift gift = lstGift.Find(a => a.Plan_No == curPlanNo && a.Row_Id == curRowId);
                    if (gift == null)
                    {
                        gift = new PromoteGift();
                        gift.Plan_No = curPlanNo;
                        gift.Row_Id = curRowId;

                        lstGift.Add(gift);
                    }
                    if (IsItem)
                    {
                        gift.Item_No = SISString.TryStr(r["item_no"]);
                        gift.Item_Name = SISString.TryStr(r["item_name"]);
                        gift.Sale_Price = SISString.TryDec(r["sale_price"]);
                        gift.Unit_No = SISString.TryStr(r["unit_no"]);
                        gift.Item_Rem = SISString.TryStr(r["item_rem"]);
                        gift.Item_Subno = SISString.TryStr(r["item_subno"]);
                    }
                    else
                    {
                        // Non-item rows overwrite the quantity, so if one gift has several such
                        // rows the last one is kept.
                        gift.Gift_Qty = SISString.TryDec(r["rule_val"]);
                    }
                }

                // The output schema is built here, and item_barcode is always written as an empty
                // string.
                DataTable dtRes = new DataTable();
                dtRes.Columns.Add("item_no", typeof(String));
                dtRes.Columns.Add("item_name", typeof(String));
                dtRes.Columns.Add("item_barcode", typeof(String));
                dtRes.Columns.Add("unit_no", typeof(String));
                dtRes.Columns.Add("sale_price", typeof(Decimal));
                dtRes.Columns.Add("real_qty", typeof(Decimal));
                dtRes.Columns.Add("base_real_qty", typeof(Decimal));
                dtRes.Columns.Add("item_rem", typeof(string));
                dtRes.Columns.Add("item_subno", typeof(String));
                foreach (PromoteGift gift in lstGift)
                {
                    DataRow rNew = dtRes.NewRow();
                    rNew["item_no"] = gift.Item_No;
                    rNew["item_name"] = gift.Item_Name;
                    rNew["item_barcode"] = String.Empty;
                    rNew["unit_no"] = gift.Unit_No;
                    rNew["sale_price"] = gift.Sale_Price;
                    // real_qty is the base quantity times multiCount: 2 per set with multiCount 3
                    // gives 6, while base_real_qty keeps the 2.
                    rNew["real_qty"] = gift.Gift_Qty * multiCount;
                    rNew["base_real_qty"] = gift.Gift_Qty;
                    rNew["item_rem"] = gift.Item_Rem;
                    rNew["item_subno"] = gift.Item_Subno;
                    dtRes.Rows.Add(rNew);
                }
                return dtRes;                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 获取商品集详细
        /// </summary>
        /// <param name="planNo">商品集编号</param>
        /// <returns></returns>
        public DataTable GetSendDetail(string planNo, int multiCount, bool _FImultipleFlag)
        {
            // Gift details for a whole plan, in the data layer's own schema. The only change made
            // here is scaling real_qty by multiCount in place, so 1.5 with multiCount 2 becomes 3.
            DataTable dt = null;

            try
            {
                dt = null;

                if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
                {
                    dt = spCont.SParam.SGConn.ServerDal.GetSendDetail(planNo, _FImultipleFlag);
                }
                else
                {
                    dt = spCont.SParam.SGConn.LocalDal.GetSendDetail(planNo, _FImultipleFlag);
                }

                foreach (DataRow r in dt.Rows)
                {
                    decimal qty = SISString.TryDec(r["real_qty"]);
                    r["real_qty"] = qty * multiCount;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// 获取商品集详细
        /// </summary>
        /// <param name="item_no">满件加赠</param>
        /// <returns></returns>
        public DataTable GetSendDetail(string branch_no,List<string> brand,List<string> cls,string item_no,decimal maxPrice,string rule_no)
        {
            // Route only: the arguments are passed unchanged to whichever data layer is selected.
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                return spCont.SParam.SGConn.ServerDal.GetSendDetail(branch_no, brand, cls, item_no, maxPrice, rule_no);
            }
            return spCont.SParam.SGConn.LocalDal.GetSendDetail(branch_no, brand, cls, item_no, maxPrice, rule_no);
        }

        /// <summary>
        /// 获取促销品牌品类范围
        /// </summary>
        /// <param name="plan_no">方案号</param>
        /// <returns></returns>
        public DataTable GetMClsBrand(string plan_no, string range_flag)
        {
            try
            {
                DataTable dt = null;

                // Unlike the item queries, this choice ignores _isItemQLocal: the server is used
                // whenever it is connected.
                if (spCont.SParam.SGConn.IsConnectServer)
                {
                    dt = spCont.SParam.SGConn.ServerDal.GetMClsBrand(plan_no, range_flag);
                }
                else
                {
                    dt = spCont.SParam.SGConn.LocalDal.GetMClsBrand(plan_no, range_flag);
                }
                return dt;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 获取促销品牌品类范围
        /// </summary>
        /// <param name="plan_no">方案号</param>
        /// <returns></returns>
        public DataTable GetMClsBrandByPlan_no(string plan_no)
        {
            // Same routing as GetMClsBrand: the connection state alone decides.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                return spCont.SParam.SGConn.ServerDal.GetMClsBrandByPlan_no(plan_no);
            }
            return spCont.SParam.SGConn.LocalDal.GetMClsBrandByPlan_no(plan_no);
        }

        /// <summary>
        /// 获取某个会员已购买该促销商品的总量（不包含当前单据:因为主体已做显示）
        /// </summary>
        /// <param name="plan_no"></param>
        /// <param name="card_id"></param>
        /// <returns></returns>
        public decimal GetSoldQty(string limitType,string plan_no, string card_id,string itemNo)
        {
            // Purchase history is read only from the server; offline, the sold quantity is
            // reported as 0.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                return spCont.SParam.SGConn.ServerDal.GetSoldQty(limitType,plan_no, card_id,itemNo);
            }

            return 0;
        }

        /// <summary>
        /// 获取满赠规则需要的多买倍数数据信息
        /// </summary>
        /// <returns></returns>
        public int UpdateMultiFlagForF()
        {
            // Always runs against the local data layer, whatever the connection state.
            return spCont.SParam.SGConn.LocalDal.UpdateMultiFlagForF();
        }

        /// <summary>
        /// 取赠送规则数据
        /// </summary>
        /// <param name="planNo"></param>
        /// <returns></returns>
        public List<t_rm_plan_gift> GetPlanDetailGift(string planNo)
        {
            // Reads only the gift parameters of a plan into t_rm_plan_gift entries. It uses the
            // same numbering as GetPlanMaster but does not set RuleNo. Missing data gives an empty
            // list, not null.
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPlanDetailGift(planNo);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPlanDetailGift(planNo);
            }
            
            List<t_rm_plan_gift> listGift = new List<t_rm_plan_gift>();
            if (dt == null || dt.Rows.Count == 0)
                return listGift;
            foreach (DataRow r in dt.Rows)
            {
                string rule_para = SISString.TryStr(r["rule_para"]);
                if (rule_para.StartsWith("GID") || rule_para.StartsWith("GAM") || 
                    rule_para.StartsWith("GQT")|| rule_para.StartsWith("GDATE")||rule_para.StartsWith("GSTARDAY"))
                {
                    int prefix = 3;
                    if (rule_para.StartsWith("GDATE"))
                        prefix = 5;
                    else if (rule_para.StartsWith("GSTARDAY"))
                        prefix = 8;
                    // Prefix lengths match GetPlanMaster, so GSTARDAY4 yields gift 4.
                    int ID = SISString.TryInt(rule_para.Substring(prefix));
                    t_rm_plan_gift gift = listGift.Find(g => g.ID == ID);
                    if (gift == null)
                    {
                        gift = new t_rm_plan_gift();
                        gift.ID = ID;
                        listGift.Add(gift);
                    }

                    if (rule_para.StartsWith("GID"))
                    {
                        gift.Type = SISString.TryStr(r["rule_val"]);
                    }
                    else if (rule_para.StartsWith("GAM"))
                    {
                        gift.Value = SISString.TryDec(r["rule_val"]);
                        gift.RulePara = rule_para;
                    }
                    else if (rule_para.StartsWith("GQT"))
                    {
                        gift.Qty = SISString.TryDec(r["rule_val"]);
                    }
                    else if (rule_para.StartsWith("GDATE"))
                    {
                        gift.VaildDayMode = SISString.TryStr(r["rule_val"]);
                    }
                    else if (rule_para.StartsWith("GSTARDAY"))
                    {
                        gift.Start_Day = SISString.TryDec(r["rule_val"]);
                    }
                }
            }

            return listGift;
        }


        /// <summary>
        /// 获取当前销售商品参与的促销设置
        /// </summary>
        /// <param name="listSaleFlow">当前单中销售商品</param>
        /// <param name="branchNo">门店编号</param>
        public List<TItemInfo> GetPromotionInvolved(List<t_rm_saleflow> listSaleFlow, string branchNo)
        {
            // Lists the current sale items that some active promotion would price lower than they
            // are sold at, each with the plans that do so. Plans valid on today's weekday are
            // loaded, and their detail rows are matched against the sale by item number and merged
            // per row_id into PlanDetail. A plan is kept for an item only if its discount or
            // special price beats the item's sale price. Returns null when no plan survives; the
            // list can still be empty when plans survive but no item benefits.
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPromotionInvolved(branchNo);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPromotionInvolved(branchNo);
            }
            
            if (dt == null || dt.Rows.Count == 0)
                return null;
            //获取的支付方式为当天的活动
            List<t_rm_plan_master> listPlan = new List<t_rm_plan_master>();
            List<string> listPlanNo = new List<string>();
            foreach (DataRow r in dt.Rows)
            {
                // A plan is dropped unless its week mask marks today; see CheckWeek.
                if (!CheckWeek(SISString.TryStr(r["week"])))
                    continue;
                t_rm_plan_master curPlan = new t_rm_plan_master();
                curPlan.plan_no = SISString.TryStr(r["plan_no"]);
                curPlan.vip_type = SISString.TryStr(r["vip_type"]);
                curPlan.rule_no = SISString.TryStr(r["rule_no"]);
                curPlan.sect_dis = SISString.TryStr(r["sect_dis"]);
                curPlan.over_nodis = SISString.TryStr(r["over_nodis"]);
                // The plan description holds the member-type name looked up through LocalDal, even
                // when the plan came from the server.
                curPlan.plan_desc = SISString.TryStr(spCont.SParam.SGConn.LocalDal.GetVipTypeName(curPlan.vip_type));
                listPlan.Add(curPlan);
                listPlanNo.Add(curPlan.plan_no);
            }
            if (dt != null)
                dt.Dispose();
            if (listPlanNo.Count == 0)
                return null;

            DataTable dtDetail = null;
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                dtDetail = spCont.SParam.SGConn.ServerDal.GetPlanDetailsByPlanNo(listPlanNo);
            }
            else
            {
                dtDetail = spCont.SParam.SGConn.LocalDal.GetPlanDetailsByPlanNo(listPlanNo);
            }
            
            if (dtDetail == null || dtDetail.Rows.Count == 0)
                return null;
            // listPlanNo is reused and now collects only plans that have an ITEM row for some sold
            // item.
            listPlanNo.Clear();
            List<TItemInfo> listItemInfo = new List<TItemInfo>();
            foreach (t_rm_saleflow saleflow in listSaleFlow)         //循环当前单销售商品
            {
                if (saleflow.sell_way == "C" || saleflow.promote_flag == "N")//水吧商品、不参与打折商品不处理
                    continue;
                // The default view is narrowed to ITEM rows whose value equals this sale line's
                // item number, and the filter string is rebuilt for each line.
                dtDetail.DefaultView.RowFilter = string.Format("rule_para LIKE 'ITEM%' AND rule_val = '{0}'", saleflow.item_no);
                foreach (DataRowView row in dtDetail.DefaultView)
                {
                    string plan_no = SISString.TryStr(row["plan_no"]);
                    if (!listPlanNo.Contains(plan_no))
                        listPlanNo.Add(plan_no);
                }
                // Sale lines are merged by item number, sale price and the line's plan_no, adding
                // their quantities, so a line with a negative quantity reduces the total.
                TItemInfo tempItem = listItemInfo.SingleOrDefault(t => t.item_no == saleflow.item_no && t.sale_price == saleflow.sale_price && t.plan_no == saleflow.plan_no);
                
                if (tempItem == null)
                {
                    tempItem = new TItemInfo();
                    tempItem.item_no = saleflow.item_no;
                    tempItem.item_name = saleflow.item_name;
                    tempItem.sale_qty = saleflow.sale_qnty;
                    tempItem.sale_price = saleflow.sale_price;
                    tempItem.source_price = saleflow.source_price;
                    tempItem.plan_no = saleflow.plan_no;
                    tempItem.InvolvedSalePlans = new List<t_rm_plan_master>();
                    listItemInfo.Add(tempItem);
                }
                else
                {
                    tempItem.sale_qty += saleflow.sale_qnty;
                }
                
            }

            // Items whose net quantity is zero or less are dropped.
            for (int i = listItemInfo.Count - 1; i >= 0; i--)
            {
                if (listItemInfo[i].sale_qty <= 0)
                    listItemInfo.RemoveAt(i);
            }

            //在没有促销商品的时候这里效率较低
            for (int i = listPlan.Count - 1; i >= 0; i--)           //循环从服务器买到促销方案，并删除本次销售商品中未涉及的方案
            {
                // Plans with no ITEM row for any sold item are removed. The loop runs backwards,
                // so RemoveAt keeps the indexes of unvisited plans valid.
                if (!listPlanNo.Contains(listPlan[i].plan_no))
                {
                    listPlan.RemoveAt(i);                       //该促销方案未涉及任何当前销售商品，移除
                    continue;
                }
                dtDetail.DefaultView.RowFilter = string.Format("plan_no = '{0}'", listPlan[i].plan_no);
                // Single needs the plan number to occur once in listPlan, and it yields the same
                // object as listPlan[i].
                t_rm_plan_master master = listPlan.Single(p=>p.plan_no==listPlan[i].plan_no);
                foreach (DataRowView r in dtDetail.DefaultView)       //循环该方案详情
                {
                    decimal rowId = SISString.TryDec(r["row_id"]);
                    // Detail rows that share a row_id are merged into one PlanDetail, so an ITEM
                    // row and the R, T or G rows with the same row_id describe one entry.
                    PlanDetail pDetail = master.Details.SingleOrDefault(d => d.row_id == rowId);
                    if (pDetail == null)
                    {
                        pDetail = new PlanDetail();
                        pDetail.row_id = rowId;
                        master.Details.Add(pDetail);
                    }
                    string para_name = SISString.TryStr(r["rule_para"]);
                    string val = SISString.TryStr(r["rule_val"]);
                    if (para_name.StartsWith("ITEM"))              //方案设置的商品类型明细的处理
                    {
                        pDetail.item_no = val;
                        pDetail.item_name = spCont.SParam.SGConn.LocalDal.GetItemName(pDetail.item_no);
                        // Each sale item with this item number gets the plan added once, even when
                        // several detail rows name the item.
                        listItemInfo.Where(t => t.item_no == val && t.InvolvedSalePlans.Count(p=>p.plan_no==master.plan_no)==0).ToList().ForEach(t => t.InvolvedSalePlans.Add(master));
                    }
                    else if (para_name.StartsWith("R"))        //方案prule_para为R开头的定义（折扣、单品价、N件任选...）的处理
                    {
                        // For R rows, the value is a discount rate for DQ and a special price for
                        // PQ and PG; for any other rule it is ignored.
                        switch (master.rule_no)
                        {
                            case "DQ": pDetail.discount = SISString.TryDec(val); break;
                            case "PQ":
                            case "PG": pDetail.spec_price = SISString.TryDec(val); break;
                        }
                    }
                    else if (para_name.StartsWith("T"))           //方案pPrule_para为T开头的定义（MN任选...）的处理
                    {
                        pDetail.buy_qty = SISString.TryDec(val);
                    }
                    else if (para_name.StartsWith("G"))
                    {
                        pDetail.group_id = SISString.TryInt(val).ToString();
                    }
                }
            }
            dtDetail.Dispose();
            if (listPlan.Count == 0)
                return null;

            for (int i = listItemInfo.Count - 1; i >= 0; i--)                   //循环当前单销售商品对象
            {
                for (int j = listItemInfo[i].InvolvedSalePlans.Count - 1; j >= 0; j--)//循环商品对象关联的促销方案
                {
                    bool andRemove = true;
                    foreach (var d in listItemInfo[i].InvolvedSalePlans[j].Details)   //循环方案详情（折扣、单品价...）
                    {
                        if (d.item_no == listItemInfo[i].item_no)
                        {
                            // A plan stays for an item only if its entry for that item beats the
                            // current sale price. Example: source price 10.00, sale price 9.00 and
                            // discount 0.8 give 8.00 < 9.00, so the plan is kept; a special price
                            // of 9.50 alone would not beat 9.00.
                            if (d.discount > 0 && d.discount * listItemInfo[i].source_price < listItemInfo[i].sale_price)    //折扣
                            {
                                andRemove = false;
                                break;
                            }
                            if (d.spec_price > 0 && d.spec_price < listItemInfo[i].sale_price)  //特价
                            {
                                andRemove = false;
                                break;
                            }
                        }
                    }
                    if (andRemove)
                        listItemInfo[i].InvolvedSalePlans.RemoveAt(j);
                }
                // Items left with no plan are removed, so the list holds only items that some plan
                // makes cheaper.
                if (listItemInfo[i].InvolvedSalePlans.Count == 0)
                    listItemInfo.RemoveAt(i);
            }
            return listItemInfo;
        }

        /// <summary>
        /// 计算星期计划是否在当前星期
        /// </summary>
        /// <param name="week"></param>
        /// <returns></returns>
        private bool CheckWeek(string week)
        {
            // The week mask is a string of at least seven characters, one per day starting with
            // Monday, where '1' means active. A blank or shorter mask counts as inactive.
            if (string.IsNullOrEmpty(week) || week.Length < 7)
                return false;
            int index = -1;
            //DayOfWeek.Monday - 1 ... DayOfWeek.Sunday - 7 于0 1 ... 6 相差1
            if (DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
                index = 6;
            else
                index = (int)DateTime.Today.DayOfWeek - 1;
            // Example: on a Wednesday DayOfWeek is 3 and the index is 2, so "0010000" is active
            // and "1100000" is not.
            return week[index] == '1';
        }

        /// <summary>
        /// 获取服务器端不参与计划的商品价格
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public DataTable GetNotAccFlag(List<string> plan_no)
        {
            // Same routing as the item queries: LocalDal when _isItemQLocal is set or the server
            // is not connected.
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                return spCont.SParam.SGConn.ServerDal.GetNotAccFlag(plan_no);
            }
            return spCont.SParam.SGConn.LocalDal.GetNotAccFlag(plan_no);
        }

        /// <summary>
        /// 判断品类是否新增列
        /// </summary>
        /// <param name="types"></param>
        /// <returns></returns>
        public bool IsColumnExists(string tablename, string types)
        {
            bool ret = false;
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                // When connected, the column is checked through dbHelper rather than ServerDal;
                // offline, LocalDal answers.
                ret = spCont.SParam.dbHelper.ColumnExists(tablename, types);
            }
            else
            {
                ret = spCont.SParam.SGConn.LocalDal.IsColumnExist(tablename, types);
            }

            return ret;
        }

        /// <summary>
        /// 获取服务器端会员日方案信息
        /// </summary>
        /// <returns></returns>
        public List<t_pub_vip_day> GetVipDay(string plan_no)
        {
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetVipDay(plan_no);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetVipDay(plan_no);
            }
            List<t_pub_vip_day> Result = new List<t_pub_vip_day>();
            if (dt == null || dt.Rows.Count == 0)
                return Result;

            foreach (DataRow r in dt.Rows)
            {
                t_pub_vip_day d = new t_pub_vip_day();
                d.plan_no = SISString.TryStr(r["plan_no"]);
                // Each flag is true only for the text "1", and a missing value defaults to "0",
                // which gives false.
                d.is_vip_day = SISString.TryStr(r["is_vip_day"],"0")=="1";
                d.vip_day_list = SISString.TryStr(r["vip_day_list"]);
                d.is_spec_day = SISString.TryStr(r["is_spec_day"], "0") == "1";
                d.spec_day_type = SISString.TryStr(r["spec_day_type"]);
                d.spec_valid_type = SISString.TryStr(r["spec_valid_type"]);
                Result.Add(d);
            }

            return Result;
        }

        /// <summary>
        /// 查询多赠规则
        /// </summary>
        /// <param name="branch_no"></param>
        /// <param name="cardId"></param>
        /// <param name="cur_items"></param>
        /// <returns></returns>
        public DataTable Get_sendfq_pos(string branch_no, string card_type, string cardId, string cur_items)
        {
            // Server-only query; offline callers get null.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                return spCont.SParam.SGConn.ServerDal.Get_sendfq_pos(branch_no, card_type, cardId, cur_items);
            }
            return null;
        }

        /// <summary>
        /// 获取FQ促销方案
        /// </summary>
        public DataTable GetPlanOfFQ(string plans)
        {
            // Server-only query; offline callers get null.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                return spCont.SParam.SGConn.ServerDal.GetPlanOfFQ(plans);
            }
            return null;
        }

        /// <summary>
        /// 更新FQ剩余量 Sql返回值
        /// </summary>
        /// <param name="planNo"></param>
        /// <param name="dec_qty"></param>
        /// <returns></returns>
        public PosSqlClass UpdateFQ_dec_qty(string cardId, string planNo, string icb_type, string icb_no, decimal dec_qty)
        {
            // Always goes to ServerDal, without checking IsConnectServer.
            return spCont.SParam.SGConn.ServerDal.UpdateFQ_dec_qty(cardId,planNo, icb_type, icb_no, dec_qty);
        }

        /// <summary>
        /// 更新FQ剩余量
        /// </summary>
        /// <param name="planNo"></param>
        /// <param name="dec_qty"></param>
        /// <param name="objTrans"></param>
        /// <returns></returns>
        public int UpdateFQ_dec_qty(string cardId, string planNo, string icb_type, string icb_no, decimal dec_qty, IDbTransaction objTrans)
        {
            // Transactional overload: the update runs inside the caller's objTrans, again on
            // ServerDal without a connection check.
            return spCont.SParam.SGConn.ServerDal.UpdateFQ_dec_qty(cardId,planNo, icb_type, icb_no, dec_qty, objTrans);
        }

        /// <summary>
        /// 满件折查询
        /// </summary>
        /// <param name="branchNo">门店编号</param>
        public List<PromoteGift> GetPromoteFQ(string branchNo)
        {
            // Collects the FQ entries that are active right now. When connected and not
            // item-local, the branch's plans come from the server; otherwise they come from
            // LocalDal.GetPromoteFQ, which takes no branch. R1, T1 and BARCODE1 rows are skipped,
            // as are rows outside their daily time or weekday. Each remaining row becomes a
            // PromoteGift with rule_val as Item_No and rule_para as Item_Name.
            DataTable dt = null;
            List<PromoteGift> lstPGift = new List<PromoteGift>();

            if (spCont.SParam.SGConn.IsConnectServer&&!_isItemQLocal)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPromoteFQ(branchNo);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPromoteFQ();
            }
            
            if (dt == null || dt.Rows.Count == 0)
                return lstPGift;

            // The current time as zero-padded HH:mm:ss, so the plain string comparison below
            // orders times correctly when time_begin and time_end use the same format: "09:05:00"
            // sorts before "18:30:00".
            string now = DateTime.Now.ToString("HH:mm:ss");
            string time_begin = string.Empty;
            string time_end = string.Empty;
            string weekDay = string.Empty;

            foreach (DataRow r in dt.Rows)
            {
                weekDay = SISString.TryStr(r["rule_para"]);
                if (weekDay == "R1" || weekDay == "T1" || weekDay == "BARCODE1")
                {
                    continue;
                }

                weekDay = SISString.TryStr(r["is_time"]);
                // Here the time-limit flag is "Y", not the "1" used by the other time filters.
                // Both bounds are inclusive, because only a strictly earlier or later time skips
                // the row.
                if (weekDay == "Y")
                {
                    time_begin = SISString.TryStr(r["time_begin"]);
                    time_end = SISString.TryStr(r["time_end"]);
                    if (string.Compare(now, time_begin) < 0 || string.Compare(now, time_end) > 0)
                    {
                        continue;
                    }
                }

                int currDayWeek;
                // The weekday comes from the row's curr_date column, not the local clock. Sunday
                // maps to 6 and Monday to 0, matching CheckWeek. A mask whose length is not
                // exactly 7 is not checked at all.
                DateTime currDate = Convert.ToDateTime(r["curr_date"]);
                currDayWeek = Convert.ToInt32(currDate.DayOfWeek);
                weekDay = SISString.TryStr(r["week"]);
                if (weekDay.Length == 7)
                {
                    if (currDayWeek == 0)
                    {
                        currDayWeek = 6;
                    }
                    else
                        currDayWeek--;
                    if (weekDay.Substring(currDayWeek, 1) != "1")
                        continue;
                }

                lstPGift.Add(new PromoteGift() { Item_No = SISString.TryStr(r["rule_val"]), Item_Name = SISString.TryStr(r["rule_para"]) });
 
            }
            dt.Dispose();
            return lstPGift;
        }

        /// <summary>
        /// 获取会员购买商品数量
        /// </summary>
        /// <returns></returns>
        public int GetVipLimitCount(string planNo, string range_flag, string buy_item, DateTime planConfirmDate, string cardId, bool byDay = false)
        {
            // Offline, or when the server returns null or DBNull, the count is 0.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                object o = spCont.SParam.SGConn.ServerDal.GetVipLimitCount(planNo, range_flag, buy_item, planConfirmDate, cardId, byDay);
                if (o == null || o == DBNull.Value)
                {
                    return 0;
                }
                return Convert.ToInt32(o);
            }
            return 0;
        }

        /// <summary>
        /// 获取这这个方案已经送了多少赠品
        /// </summary>
        /// <param name="planNo"></param>
        /// <returns></returns>
        public int GetGiftCount(string branch_no,string planNo,string giftType)
        {
            // Same null and offline handling as GetVipLimitCount.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                object o = spCont.SParam.SGConn.ServerDal.GetGiftCount(branch_no, planNo, giftType);
                if (o == null || o == DBNull.Value)
                {
                    return 0;
                }
                return Convert.ToInt32(o);
            }
            return 0;
        }

        /// <summary>
        /// 获取方案明细中的规则值
        /// </summary>
        /// <param name="planNo"></param>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public decimal GetPlanRuleValue(string planNo, string paramName)
        {
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                // A null or DBNull result becomes 0, and any other value is converted with TryDec.
                object o = spCont.SParam.SGConn.ServerDal.GetPlanRuleValue(planNo, paramName);
                if (o == null || o == DBNull.Value)
                {
                    return 0;
                }

                return SISString.TryDec(o);
            }
            return 0;
        }

        /// <summary>
        /// 获取方案的总赠送量
        /// </summary>
        /// <param name="plan_no"></param>
        /// <returns></returns>
        public decimal GetEtGiveQty(string plan_no)
        {
            // Offline gives 0; otherwise the server value is converted with TryDec.
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                return SISString.TryDec(spCont.SParam.SGConn.ServerDal.GetEtGiveQty(plan_no));
            }
            return 0;
        }

        /// <summary>
        /// 获取特价单
        /// </summary>
        /// <param name="promType"></param>
        /// <param name="branchNo"></param>
        /// <param name="vipType"></param>
        /// <returns></returns>
        public List<t_rm_spec_price> GetPromSpecPrice(string promType, string branchNo, string vipType)
        {
            // Special-price sheets come only from the server; offline or with a blank promType,
            // the list is empty. promType selects the columns mapped: "@" adds num_flag and
            // discount, "9" maps only the common ones, P or p adds num_flag, and m or M adds
            // num_flag, add_val and send_val. Any other value still queries the server but returns
            // an empty list.
            List<t_rm_spec_price> result = new List<t_rm_spec_price>();
            // 只从远程取数据
            if (!spCont.SParam.SGConn.IsConnectServer) { return result; }
            if (String.IsNullOrEmpty(promType)) return result;

            DataTable dt = spCont.SParam.SGConn.ServerDal.GetPromSpecPrice(promType, branchNo, vipType);

            if (dt == null || dt.Rows.Count == 0) { return result; }

            if (promType == "@")
            {
                foreach (DataRow r in dt.Rows)
                {
                    t_rm_spec_price per = new t_rm_spec_price();
                    per.sheet_no = SISString.TryStr(r["sheet_no"]);
                    per.cls_no = SISString.TryStr(r["cls_no"]);
                    per.pp_no = SISString.TryStr(r["pp_no"]);
                    per.reach_val = SISString.TryDec(r["reach_val"]);
                    per.vip_type = SISString.TryStr(r["vip_type"]);
                    per.num_flag = SISString.TryStr(r["num_flag"]);
                    per.discount = SISString.TryDec(r["discount"]);
                    result.Add(per);
                }
            }
            if (promType == "9")
            {
                foreach (DataRow r in dt.Rows)
                {
                    t_rm_spec_price per = new t_rm_spec_price();
                    per.sheet_no = SISString.TryStr(r["sheet_no"]);
                    per.cls_no = SISString.TryStr(r["cls_no"]);
                    per.pp_no = SISString.TryStr(r["pp_no"]);
                    per.reach_val = SISString.TryDec(r["reach_val"]);
                    per.vip_type = SISString.TryStr(r["vip_type"]);
                    result.Add(per);
                }
            }
            if (promType == "P" || promType == "p")
        {
                foreach (DataRow r in dt.Rows)
                {
                    t_rm_spec_price per = new t_rm_spec_price();
                    per.sheet_no = SISString.TryStr(r["sheet_no"]);
                    per.cls_no = SISString.TryStr(r["cls_no"]);
                    per.pp_no = SISString.TryStr(r["pp_no"]);
                    per.reach_val = SISString.TryDec(r["reach_val"]);
                    per.vip_type = SISString.TryStr(r["vip_type"]);
                    per.num_flag = SISString.TryStr(r["num_flag"]);
                    result.Add(per);
                }                
            }
            if (promType == "m" || promType == "M")
            {
                foreach (DataRow r in dt.Rows)
                {
                    t_rm_spec_price per = new t_rm_spec_price();
                    per.sheet_no = SISString.TryStr(r["sheet_no"]);
                    per.cls_no = SISString.TryStr(r["cls_no"]);
                    per.pp_no = SISString.TryStr(r["pp_no"]);
                    per.reach_val = SISString.TryDec(r["reach_val"]);
                    per.vip_type = SISString.TryStr(r["vip_type"]);
                    per.num_flag = SISString.TryStr(r["num_flag"]);
                    per.add_val = SISString.TryDec(r["add_val"]);
                    per.send_val = SISString.TryDec(r["send_val"]);
                    result.Add(per);
                }
            }

            return result;
        }

        public DataTable GetPromSpecPriceItems(string inSheetNos, string branchNo)
        {
            // Server only, with no connection check.
            return spCont.SParam.SGConn.ServerDal.GetPromSpecPriceItems(inSheetNos, branchNo);
        }

        public DataTable GetVB(string branchNo, string vipType)
        {
            // Server only, with no connection check.
            return spCont.SParam.SGConn.ServerDal.GetVB(branchNo, vipType);
        }

        public List<t_rm_promotion_dm> GetPromotionOfDM(string branchNo, string vipType, List<string> lstPlanNo)
        {
            // Builds DM plans: one t_rm_promotion_dm per plan, with its range values in ListRange
            // and its (threshold, result) pairs in DtCond. Rows outside their daily time window
            // are dropped first. EXT/ONL lists and sect_dis/over_nodis are carried onto every
            // range entry, plan numbers seen are appended to lstPlanNo, and null is returned when
            // nothing remains.
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPlanOfDM(branchNo, vipType);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPlanOfDM(branchNo, vipType);
            }

            //剔除没有到时间的
            if (dt != null && dt.Rows.Count > 0 && dt.Columns.Contains("is_time"))
            {
                for (int i = dt.Rows.Count - 1; i >= 0; i--)
                {
                    DataRow r = dt.Rows[i];
                    if (SISString.Str2Str(r["is_time"].ToString().ToUpper()) == "1")
                    {
                        DateTime dtBegin = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_begin"].ToString());
                        DateTime dtEnd = System.DateTime.Parse(System.DateTime.Now.ToString("yyyy-MM-dd ") + r["time_end"].ToString());
                        if (DateTime.Now < dtBegin || DateTime.Now > dtEnd)
                        {
                            dt.Rows[i].Delete();
                        }
                    }
                }
                dt.AcceptChanges();
            }

            if (dt == null || dt.Rows.Count == 0)
                return null;

            string plan_no = string.Empty;
            string range_flag = string.Empty;
            string rule_para = string.Empty;
            string rule_val = string.Empty;

            List<t_rm_plan_master> lstSubPlan = new List<t_rm_plan_master>();
            foreach (DataRow r in dt.Rows)
            {
                plan_no = SISString.TryStr(r["plan_no"]);
                range_flag = SISString.TryStr(r["range_flag"]);
                rule_para = SISString.TryStr(r["rule_para"]);
                rule_val = SISString.TryStr(r["rule_val"]);

                if (!lstPlanNo.Contains(plan_no))
                {
                    lstPlanNo.Add(plan_no);
                }

                // Plans are merged by plan_no alone here, and the header fields come from each
                // plan's first row.
                t_rm_plan_master curPlanMaster = lstSubPlan.Find(a => a.plan_no == plan_no);

                if (curPlanMaster == null)
                {
                    curPlanMaster = new t_rm_plan_master();
                    curPlanMaster.plan_no = plan_no;
                    curPlanMaster.range_flag = range_flag;
                    curPlanMaster.sect_dis = SISString.TryStr(r["sect_dis"]);
                    curPlanMaster.over_nodis = SISString.TryStr(r["over_nodis"]);
                    lstSubPlan.Add(curPlanMaster);
                }
                if (rule_para.StartsWith("EXT"))
                {
                    curPlanMaster.ExtItems.Add(rule_val);
                }
                else if (rule_para.StartsWith("ONL"))
                {
                    curPlanMaster.OnlItems.Add(rule_val);
                }
            }

            List<t_rm_promotion_dm> lstPromotion = new List<t_rm_promotion_dm>();

            foreach (t_rm_plan_master curPlan in lstSubPlan)
            {
                t_rm_promotion_dm dm = new t_rm_promotion_dm();
                dm.Plan_No = curPlan.plan_no;
                dm.range_flag = curPlan.range_flag;

                string rangePre = "";
                if (curPlan.range_flag == "B")
                {
                    rangePre = "BRAND";
                }
                else if (curPlan.range_flag == "C")
                {
                    rangePre = "CLS";
                }
                else if (curPlan.range_flag == "I")
                {
                    rangePre = "ITEM";
                }

                // The number of rows with that prefix bounds the loop, and rows are then fetched
                // as prefix1 to prefixN. So only rows numbered consecutively from 1 are read; CLS1
                // and CLS2 with a count of 2 are both found.
                int rangeCount = SISString.TryInt(dt.Compute("count(row_id)", string.Format("plan_no='{0}' and rule_para like '{1}%'", curPlan.plan_no, rangePre)), 0);
                for (int i = 1; i <= rangeCount; i++)
                {
                    range_flag = curPlan.range_flag.Trim().ToUpper();
                    // For a range_flag other than B, C or I, the prefix is empty, the count covers
                    // every row of the plan, and the filter looks for NONE rows by row_id instead.
                    string filter = string.Format(" plan_no='{0}' and row_id= {1} and rule_para like 'NONE%'", curPlan.plan_no, i);
                    if (range_flag == "C")
                    {
                        filter = string.Format(" plan_no='{0}' and rule_para='CLS{1}'", curPlan.plan_no, i);
                    }
                    else if (range_flag == "B")
                    {
                        filter = string.Format(" plan_no='{0}' and rule_para='BRAND{1}'", curPlan.plan_no, i);
                    }
                    else if (range_flag == "I")
                    {
                        filter = string.Format(" plan_no='{0}' and rule_para='ITEM{1}'", curPlan.plan_no, i);
                    }
                    DataRow[] rs = dt.Select(filter);
                    if (rs != null && rs.Length > 0)
                    {
                        t_rm_plan_master item = new t_rm_plan_master();
                        item.ExtItems = curPlan.ExtItems;
                        item.OnlItems = curPlan.OnlItems;
                        item.Buy_Item = rs[0]["rule_val"].ToString();
                        item.sect_dis = curPlan.sect_dis;
                        item.over_nodis = curPlan.over_nodis;
                        dm.ListRange.Add(item);
                    }
                }
                // Thresholds Tn and results Rn are paired by number up to the smaller of the two
                // counts. A pair is added only if both values are positive: T1=100 with R1=10 adds
                // the row (100, 10), while T2=200 with no R2 adds nothing.
                int countT = SISString.TryInt(dt.Compute("count(row_id)", string.Format("plan_no='{0}' and rule_para like 'T%'", curPlan.plan_no)), 0);
                int countR = SISString.TryInt(dt.Compute("count(row_id)", string.Format("plan_no='{0}' and rule_para like 'R%'", curPlan.plan_no)), 0);
                for (int i = 1; i <= Math.Min(countT, countR); i++)
                {
                    string filterT = string.Format(" plan_no='{0}' and rule_para='T{1}'", curPlan.plan_no, i);
                    DataRow[] rs = dt.Select(filterT);
                    decimal valT = 0;
                    if (rs != null && rs.Length > 0)
                    {
                        valT = SISString.TryDec(rs[0]["rule_val"].ToString());
                    }
                    string filterR = string.Format(" plan_no='{0}' and rule_para='R{1}'", curPlan.plan_no, i);
                    rs = dt.Select(filterR);
                    decimal valR = 0;
                    if (rs != null && rs.Length > 0)
                    {
                        valR = SISString.TryDec(rs[0]["rule_val"].ToString());
                    }
                    if (valT > 0 && valR > 0)
                    {
                        dm.DtCond.Rows.Add(new object[] { valT, valR });
                    }
                }

                lstPromotion.Add(dm);
            }
            return lstPromotion;
        }

        public List<t_rm_promotion_dm> GetPromotionOfDMByPlanNo(string branchNo, List<string> lstPlanNo)
        {
            // Variant of GetPromotionOfDM that selects by plan number. It has no time-window
            // filter and does not carry EXT/ONL or sect_dis onto the range entries.
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer && !_isItemQLocal)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetPlanOfDMByPlanNo(lstPlanNo);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetPlanOfDMByPlanNo(lstPlanNo);
            }

            if (dt == null || dt.Rows.Count == 0)
                return null;

            string plan_no = string.Empty;
            string range_flag = string.Empty;

            List<t_rm_plan_master> lstSubPlan = new List<t_rm_plan_master>();
            foreach (DataRow r in dt.Rows)
            {
                plan_no = SISString.TryStr(r["plan_no"]);
                range_flag = SISString.TryStr(r["range_flag"]);
                
                if (!lstPlanNo.Contains(plan_no))
                {
                    lstPlanNo.Add(plan_no);
                }

                t_rm_plan_master curPlanMaster = lstSubPlan.Find(a => a.plan_no == plan_no);

                if (curPlanMaster == null)
                {
                    curPlanMaster = new t_rm_plan_master();
                    curPlanMaster.plan_no = plan_no;
                    curPlanMaster.range_flag = range_flag;
                    lstSubPlan.Add(curPlanMaster);
                }
            }

            List<t_rm_promotion_dm> lstPromotion = new List<t_rm_promotion_dm>();

            foreach (t_rm_plan_master curPlan in lstSubPlan)
            {
                t_rm_promotion_dm dm = new t_rm_promotion_dm();
                dm.Plan_No = curPlan.plan_no;
                dm.range_flag = curPlan.range_flag;
                
                // Here the loop bounds come from max(row_id) rather than a row count, so the range
                // and T/R loops run up to the highest row number among the matching rows.
                int rangeCount = SISString.TryInt(dt.Compute("max(row_id)", string.Format("plan_no='{0}' and (rule_para not like 'T%' or rule_para not like 'R%')", curPlan.plan_no)), 0);
                for (int i = 1; i <= rangeCount; i++)
                {
                    range_flag = curPlan.range_flag.Trim().ToUpper();
                    string filter = string.Format(" plan_no='{0}' and rule_para='NONE{1}'", curPlan.plan_no, i);
                    if (range_flag == "C")
                    {
                        filter = string.Format(" plan_no='{0}' and rule_para='CLS{1}'", curPlan.plan_no, i);
                    }
                    else if (range_flag == "B")
                    {
                        filter = string.Format(" plan_no='{0}' and rule_para='BRAND{1}'", curPlan.plan_no, i);
                    }
                    else if (range_flag == "I")
                    {
                        filter = string.Format(" plan_no='{0}' and rule_para='ITEM{1}'", curPlan.plan_no, i);
                    }
                    DataRow[] rs = dt.Select(filter);
                    if (rs != null && rs.Length > 0)
                    {
                        t_rm_plan_master item = new t_rm_plan_master();
                        item.Buy_Item = rs[0]["rule_val"].ToString();
                        dm.ListRange.Add(item);
                    }
                }
                int countT = SISString.TryInt(dt.Compute("max(row_id)", string.Format("plan_no='{0}' and rule_para like 'T%'", curPlan.plan_no)), 0);
                int countR = SISString.TryInt(dt.Compute("max(row_id)", string.Format("plan_no='{0}' and rule_para like 'R%'", curPlan.plan_no)), 0);
                for (int i = 1; i <= Math.Min(countT, countR); i++)
                {
                    string filterT = string.Format(" plan_no='{0}' and rule_para='T{1}'", curPlan.plan_no, i);
                    DataRow[] rs = dt.Select(filterT);
                    decimal valT = 0;
                    if (rs != null && rs.Length > 0)
                    {
                        valT = SISString.TryDec(rs[0]["rule_val"].ToString());
                    }
                    string filterR = string.Format(" plan_no='{0}' and rule_para='R{1}'", curPlan.plan_no, i);
                    rs = dt.Select(filterR);
                    decimal valR = 0;
                    if (rs != null && rs.Length > 0)
                    {
                        valR = SISString.TryDec(rs[0]["rule_val"].ToString());
                    }
                    if (valT > 0 && valR > 0)
                    {
                        dm.DtCond.Rows.Add(new object[] { valT, valR });
                    }
                }

                lstPromotion.Add(dm);
            }
            return lstPromotion;
        }

        /// <summary>
        /// 是否符合方案赠品为礼品牌的情形
        /// </summary>
        /// <param name="item_no">赠品</param>
        /// <returns></returns>
        public bool GiftBagNoDetail(string item_no)
        {
            // Offline the answer is always false.
            return spCont.SParam.SGConn.IsConnectServer ? spCont.SParam.SGConn.ServerDal.GiftBagNoDetail(item_no) : false;
        }

        /// <summary>
        /// 获取商品在本地的销售范围
        /// </summary>
        /// <param name="item_no"></param>
        /// <param name="branch_no"></param>
        /// <returns></returns>
        public string GetItemSaleFlag(string item_no, string branch_no)
        {
            // The connection state alone picks the data layer; _isItemQLocal is not consulted.
            if (spCont.SParam.SGConn.IsConnectServer)
                return spCont.SParam.SGConn.ServerDal.GetItemSaleFlag(item_no, branch_no);
            else
                return spCont.SParam.SGConn.LocalDal.GetItemSaleFlag(item_no, branch_no);
        }

        /// <summary>
        /// 获取专柜特价的门店编号
        /// </summary>
        public List<string> GetVipSpecList(string whereIn)
        {
            DataTable dt = null;
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                dt = spCont.SParam.SGConn.ServerDal.GetVipSpecList(whereIn);
            }
            else
            {
                dt = spCont.SParam.SGConn.LocalDal.GetVipSpecList(whereIn);
            }

            // Blank plan numbers are skipped, and offline the local data is used. No data gives an
            // empty list.
            List<string> result = new List<string>();
            if (dt == null || dt.Rows.Count == 0)
                return new List<string>();
            foreach (DataRow r in dt.Rows)
            {
                if (string.IsNullOrWhiteSpace(SISString.TryStr(r["plan_no"])))
                    continue;
                result.Add(SISString.TryStr(r["plan_no"]));
            }
            return result;
        }

        /// <summary>
        /// 获取满额RN方案中RN商品的RN规则
        /// </summary>
        /// <param name="item_no"></param>
        /// <returns></returns>
        public DataTable GetPromRn(string branch_no, string plan_no, string row_id, string item_no, decimal specAmt)
        {
            // Server only; offline returns null.
            if (spCont.SParam.SGConn.IsConnectServer)
                return spCont.SParam.SGConn.ServerDal.GetPromRn(branch_no, plan_no, row_id, item_no, specAmt);
            return null;
        }
    }
}
