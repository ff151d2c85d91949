/*
 * Applies group promotions. Each plan row of a group names an item and a quantity per set, and the
 * number of whole sets is the smallest count across the rows. That many sets' worth of units is
 * then claimed from matching lines, marked Is_Select with the row's Group_NO, and priced at
 * Result_Price when cheaper. Claimed lines are skipped by later groups, so groups earlier in
 * lstPromotGP take priority. One overload works on Clone() copies and keeps a snapshot after each
 * applied group; the other changes the caller's list in place.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// 组合促销
    /// </summary>
    public class PromoteForPG
    {
        private SpContext spCont = SpContext.GetMcContext();

        #region  结算组合促销，生成临时组合促销数据
        /// <summary>
        /// 结算组合促销，生成临时组合促销数据
        /// </summary>
        /// <param name="listSaleflow">促销销售单据行数据</param>
        /// <param name="lstPromotGP">组合促销方案列表</param>
        /// <param name="LstTempPromPG">临时组合促销数据集合列表 </param>
        /// <param name="cardId">会员卡号</param>
        public bool ExecResultPG(List<t_rm_saleflow> listSaleflow, List<t_rm_promotion_gp> lstPromotGP, List<PromPG_saleflow> LstTempPromPG, string cardId = "")
        {
            // All work happens on the Clone() copies collected here. Splits are appended to this
            // list rather than to listSaleflow, and selections made by one group carry over into
            // the next.
            List<t_rm_saleflow> lstSaleFlows = new List<t_rm_saleflow>();
            foreach (t_rm_saleflow saleFlowItem in listSaleflow)
            {
                t_rm_saleflow tempSaleFlow = saleFlowItem.Clone() as t_rm_saleflow;
                lstSaleFlows.Add(tempSaleFlow);
            }
            foreach (t_rm_promotion_gp curProItem in lstPromotGP)
            {
                // 检查是否可以进入此组合促销
                if (!curProItem.NeedCheck)
                {
                    bool bo = true;
                    foreach (string str in curProItem.LstSameItemGp)
                    {
                        decimal saleQty = 0;
                        List<t_rm_saleflow> lstFlow = lstSaleFlows.FindAll(a => a.item_no == str && a.sell_way != "C" && !a.Is_Select && !a.promote_flag.Equals("N"));
                        if (lstFlow == null || lstFlow.Count == 0)
                        {
                            bo = false;
                            break;
                        }

                        // planQty sums every row for the item, so availability is checked against
                        // the full demand of one set.
                        saleQty = lstFlow.Sum(a => a.sale_qnty);
                        decimal planQty = 0;
                        List<t_rm_plan_master> lstMaster = curProItem.LstPromoteItem.FindAll(a => a.Buy_Item == str);
                        if (lstMaster != null && lstMaster.Count > 0)
                        {
                            planQty = lstMaster.Sum(a => a.Buy_Qty_Money);
                        }

                        if (planQty > saleQty)
                        {
                            bo = false;
                            break;
                        }
                    }
                    if (!bo)
                    {
                        continue;
                    }
                }

                // increasecount ends as the number of whole sets the sale supports; 0 means the
                // group is not applied.
                bool isCalc = true;
                int increasecount = 0;
                int curCount = 0;
                foreach (t_rm_plan_master plan in curProItem.LstPromoteItem)
                {
                    // Rows restricted to new members are skipped for other cards and do not lower
                    // the set count; they are skipped again when claiming.
                    if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
                    {//新会员专享
                        continue;
                    }
                    decimal actualQty = 0;
                    // Only unselected lines count, and a matching line counts only if both limit
                    // checks pass. A failed check or a missing card leaves actualQty at 0, which
                    // ends the group below. CheckVipusetime is called once per line.
                    foreach (t_rm_saleflow saleflow in lstSaleFlows)
                    {
                        if (saleflow.sell_way == "C") continue;
                        if (saleflow.Is_Select) continue;
                        if (plan.vip_limit <= 0 || CheckVipusetime(cardId, "0",plan.plan_no,plan.Buy_Item, plan.vip_limit))
                        {//每会员限次
                            if (plan.limit <= 0 || CheckVipusetime(cardId, "1",plan.plan_no,plan.Buy_Item, plan.limit))
                            {//会员每日限次
                                if (saleflow.item_no.ToUpper().Equals(plan.Buy_Item.ToUpper()))
                                {
                                    // Any matching line flagged not to take promotions stops the
                                    // whole group: both loops are left with increasecount at 0.
                                    if (saleflow.promote_flag.Equals("N"))
                                    {//不用继续了
                                        isCalc = false;
                                        increasecount = 0;
                                        break;
                                    }
                                    actualQty += saleflow.sale_qnty;
                                }
                            }
                        }
                    }
                    if (!isCalc)
                        break;

                    //是否几组
                    curCount = (int)(actualQty / plan.Buy_Qty_Money);
                    if (!curProItem.NeedCheck)//特殊标志，例：换购，如果为True，不用检查是否为几组
                    {
                        if (curProItem.LstSameItemGp.Exists(a => a.ToString() == plan.Buy_Item))
                        {
                            decimal alllBuyQty = curProItem.LstPromoteItem.FindAll(a => a.Buy_Item == plan.Buy_Item).Sum(a => a.Buy_Qty_Money);
                            curCount = (int)(actualQty / alllBuyQty);
                        }
                    }
                    // A row with no full set means the group cannot be formed at all.
                    if (curCount <= 0) 
                    {
                        increasecount = 0; 
                        break; 
                    }
                    // The first row sets the count and later rows can only lower it. For example,
                    // rows giving 2 and 1 sets yield 1 set overall.
                    if (increasecount == 0)
                    {
                        increasecount = curCount;
                        continue;
                    }
                    else if (increasecount > curCount)
                    {
                        increasecount = curCount;
                    }
                }
                //获取完了组合总数
                if (increasecount > 0)
                {
                    PromPG_saleflow saleFlow = new PromPG_saleflow();
                    foreach (t_rm_plan_master plan in curProItem.LstPromoteItem)
                    {
                        if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
                        {//新会员专享
                            continue;
                        }
                        // Units to claim for this row are the per-set quantity times the set
                        // count, e.g. 2 × 1 = 2. Lines are taken in list order until this reaches
                        // 0.
                        decimal  changeqty = plan.Buy_Qty_Money * increasecount;
                        t_rm_saleflow temsaleflow = null;
                        foreach (t_rm_saleflow saleflow in lstSaleFlows)
                        {
                            if (changeqty <= 0)
                                break;
                            // Claiming uses the same filters as counting, except that an "N" line
                            // is skipped here rather than stopping the group.
                            if (saleflow.sell_way == "C") continue;
                            if (saleflow.promote_flag.Equals("N")) continue;
                            if (saleflow.item_no.ToUpper().Equals(plan.Buy_Item.ToUpper()) && !saleflow.Is_Select)
                            {
                                // The limit checks repeat per line; a line that fails them stays
                                // unclaimed, and the row may end short of changeqty.
                                if (plan.vip_limit <= 0 || CheckVipusetime(cardId, "0", plan.plan_no, plan.Buy_Item, plan.vip_limit))
                                {//每会员限次
                                    if (plan.limit <= 0 || CheckVipusetime(cardId, "1", plan.plan_no, plan.Buy_Item, plan.limit))
                                    {//会员每日限次
                                        // A line larger than what is still needed is split. It
                                        // keeps exactly changeqty units, and a clone with flow_id
                                        // 0 holds the rest for later rows or groups. Example: with
                                        // 2 needed and lines of 1 and 3, the first is taken whole
                                        // and the second becomes 1 claimed + 2 remainder.
                                        // sale_money is recomputed for the reduced quantity,
                                        // rounded to 2 decimals with halves away from zero.
                                        if (saleflow.sale_qnty > changeqty)
                                        {
                                            temsaleflow = saleflow.Clone() as t_rm_saleflow;
                                            temsaleflow.flow_id = 0;
                                            temsaleflow.sale_qnty = saleflow.sale_qnty - changeqty;
                                            saleflow.sale_qnty = changeqty;
                                            saleflow.pro_id = plan.Group_NO;
                                            // Is_Select and pro_id mark the line as used, so later
                                            // groups and the counting loops skip it.
                                            saleflow.Is_Select = true;
                                            saleflow.sale_money = Math.Round(saleflow.sale_price * saleflow.sale_qnty, 2, MidpointRounding.AwayFromZero);
                                            // The promotion price is set only when it is lower, or
                                            // for a member when it equals both sale_price and
                                            // vip_price while sale_price differs from
                                            // source_price. Otherwise the line is still claimed
                                            // for the group at its own price.
                                            if (plan.Result_Price < saleflow.sale_price || (!string.IsNullOrEmpty(cardId) && plan.Result_Price == saleflow.sale_price && plan.Result_Price == saleflow.vip_price && saleflow.source_price != saleflow.sale_price))
                                            {
                                                PromotionHelper.SetResultToSaleflow(saleflow, plan.Result_Price, plan.plan_no, 2);
                                                saleflow.spec_flag = "pg";
                                                saleflow.dec_rate = plan.dec_rate;
                                            }
                                            // Setting changeqty to 0 ends the line loop, so each
                                            // row splits at most one line.
                                            changeqty = 0;
                                        }
                                        else
                                        {
                                            saleflow.pro_id = plan.Group_NO;
                                            saleflow.Is_Select = true;
                                            if (plan.Result_Price < saleflow.sale_price || (!string.IsNullOrEmpty(cardId) && plan.Result_Price == saleflow.sale_price && plan.Result_Price == saleflow.vip_price && saleflow.source_price != saleflow.sale_price))
                                            {
                                                PromotionHelper.SetResultToSaleflow(saleflow, plan.Result_Price, plan.plan_no, 2);
                                                saleflow.spec_flag = "pg";
                                                saleflow.dec_rate = plan.dec_rate;
                                            }

                                            // A whole line is claimed, and its quantity is counted
                                            // against what is still needed.
                                            changeqty -= saleflow.sale_qnty;
                                        }
                                    }
                                }
                            }
                        }
                        // The remainder is reset and appended only after the foreach ends, because
                        // adding during enumeration would throw. Being unselected, it can join a
                        // later row or group.
                        if (temsaleflow != null)
                        {
                            PromotionHelper.ResetSaleflow(temsaleflow, false);
                            lstSaleFlows.Add(temsaleflow);
                        }
                    }
                    // The snapshot copies every working line, claimed or not, including the
                    // effects of groups applied earlier in this call.
                    foreach (t_rm_saleflow lstsaleflow in lstSaleFlows)
                    {
                        t_rm_saleflow tempsaleflow = lstsaleflow.Clone() as t_rm_saleflow;
                        saleFlow.LstPromoteSaleFlow.Add(tempsaleflow);
                    }
                    LstTempPromPG.Add(saleFlow);
                }
            }

            // Always returns true; the results are in LstTempPromPG.
            return true;
        }
        #endregion

        #region  结算组合促销
        /// <summary>
        /// 结算组合促销
        /// </summary>
        /// <param name="listSaleflow">促销销售单据行数据</param>
        /// <param name="lstPromotGP">组合促销方案列表</param>
        /// <param name="cardId">会员卡号</param>
        public bool ExecResultPG(List<t_rm_saleflow> listSaleflow, List<t_rm_promotion_gp> lstPromotGP, string cardId = "")
        {
            // Follows the same steps as the overload above, but on the caller's list directly.
            // Claimed lines, new prices and split remainders land in listSaleflow itself, and no
            // snapshots are kept.
            foreach (t_rm_promotion_gp curProItem in lstPromotGP)
            {
                // 检查是否可以进入此组合促销
                if (!curProItem.NeedCheck)
                {
                    bool bo = true;
                    foreach (string str in curProItem.LstSameItemGp)
                    {
                        decimal saleQty = 0;
                        // Counts only unselected lines of the caller's list, so lines claimed by
                        // an earlier group are not reused.
                        List<t_rm_saleflow> lstFlow = listSaleflow.FindAll(a => a.item_no == str && a.sell_way != "C" && !a.Is_Select && !a.promote_flag.Equals("N"));
                        if (lstFlow == null || lstFlow.Count == 0)
                        {
                            bo = false;
                            break;
                        }

                        saleQty = lstFlow .Sum(a => a.sale_qnty);
                        decimal planQty = 0;
                        List<t_rm_plan_master> lstMaster = curProItem.LstPromoteItem.FindAll(a => a.Buy_Item == str);
                        if (lstMaster != null && lstMaster.Count > 0)
                        {
                            planQty = lstMaster.Sum(a => a.Buy_Qty_Money);
                        }

                        if (planQty > saleQty)
                        {
                            bo = false;
                            break;
                        }
                    }
                    if (!bo)
                    {
                        continue;
                    }
                }

                bool isCalc = true;
                int increasecount = 0;
                int curCount = 0;
                // Set counting and claiming below match the first overload step for step, with
                // listSaleflow in place of the working copy.
                foreach (t_rm_plan_master plan in curProItem.LstPromoteItem)
                {
                    if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
                    {//新会员专享
                        continue;
                    }
                    decimal actualQty = 0;
                    foreach (t_rm_saleflow saleflow in listSaleflow)
                    {
                        if (saleflow.sell_way == "C") continue;
                        if (saleflow.Is_Select) continue;
                        if (plan.vip_limit <= 0 || CheckVipusetime(cardId, "0",plan.plan_no,plan.Buy_Item, plan.vip_limit))
                        {//每会员限次
                            if (plan.limit <= 0 || CheckVipusetime(cardId, "1",plan.plan_no,plan.Buy_Item, plan.limit))
                            {//会员每日限次
                                if (saleflow.item_no.ToUpper().Equals(plan.Buy_Item.ToUpper()))
                                {
                                    if (saleflow.promote_flag.Equals("N"))
                                    {//不用继续了
                                        isCalc = false;
                                        increasecount = 0;
                                        break;
                                    }
                                    actualQty += saleflow.sale_qnty;
                                }
                            }
                        }
                    }
                    if (!isCalc)
                        break;

                    //是否几组
                    curCount = (int)(actualQty / plan.Buy_Qty_Money);
                    if (!curProItem.NeedCheck)//特殊标志，例：换购，如果为True，不用检查是否为几组
                    {
                        if (curProItem.LstSameItemGp.Exists(a => a.ToString() == plan.Buy_Item))
                        {
                            decimal alllBuyQty = curProItem.LstPromoteItem.FindAll(a => a.Buy_Item == plan.Buy_Item).Sum(a => a.Buy_Qty_Money);
                            curCount = (int)(actualQty / alllBuyQty);
                        }
                    }
                    if (curCount <= 0) 
                    {
                        increasecount = 0;
                        break; 
                    }
                    if (increasecount == 0)
                    {
                        increasecount = curCount;
                        continue;
                    }
                    else if (increasecount > curCount)
                    {
                        increasecount = curCount;
                    }
                }
                //获取完了组合总数
                if (increasecount > 0)
                {
                    foreach (t_rm_plan_master plan in curProItem.LstPromoteItem)
                    {
                        if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
                        {//新会员专享
                            continue;
                        }
                        decimal changeqty = plan.Buy_Qty_Money * increasecount;
                        t_rm_saleflow temsaleflow = null;
                        // Lines appended by earlier splits in this call are walked here too, so a
                        // remainder can be claimed by a later row or group.
                        foreach (t_rm_saleflow saleflow in listSaleflow)
                        {
                            if (changeqty <= 0)
                                break;
                            if (saleflow.sell_way == "C") continue;
                            if (saleflow.promote_flag.Equals("N")) continue;
                            if (saleflow.item_no.ToUpper().Equals(plan.Buy_Item.ToUpper()) && !saleflow.Is_Select)
                            {
                                if (plan.vip_limit <= 0 || CheckVipusetime(cardId, "0", plan.plan_no, plan.Buy_Item, plan.vip_limit))
                                {//每会员限次
                                    if (plan.limit <= 0 || CheckVipusetime(cardId, "1", plan.plan_no, plan.Buy_Item, plan.limit))
                                    {//会员每日限次
                                        if (saleflow.sale_qnty > changeqty)
                                        {
                                            temsaleflow = saleflow.Clone() as t_rm_saleflow;
                                            temsaleflow.flow_id = 0;
                                            temsaleflow.sale_qnty = saleflow.sale_qnty - changeqty;
                                            saleflow.sale_qnty = changeqty;
                                            saleflow.pro_id = plan.Group_NO;
                                            saleflow.Is_Select = true;
                                            saleflow.sale_money = Math.Round(saleflow.sale_price * saleflow.sale_qnty, 2, MidpointRounding.AwayFromZero);
                                            if (plan.Result_Price < saleflow.sale_price || (!string.IsNullOrEmpty(cardId) && plan.Result_Price == saleflow.sale_price && plan.Result_Price == saleflow.vip_price && saleflow.source_price != saleflow.sale_price))
                                            {
                                                PromotionHelper.SetResultToSaleflow(saleflow, plan.Result_Price, plan.plan_no, 2);
                                                saleflow.spec_flag = "pg";
                                                saleflow.dec_rate = plan.dec_rate;
                                            }

                                            changeqty = 0;
                                        }
                                        else
                                        {
                                            saleflow.pro_id = plan.Group_NO;
                                            saleflow.Is_Select = true;
                                            if (plan.Result_Price < saleflow.sale_price || (!string.IsNullOrEmpty(cardId) && plan.Result_Price == saleflow.sale_price && plan.Result_Price == saleflow.vip_price && saleflow.source_price != saleflow.sale_price))
                                            {
                                                PromotionHelper.SetResultToSaleflow(saleflow, plan.Result_Price, plan.plan_no, 2);
                                                saleflow.spec_flag = "pg";
                                                saleflow.dec_rate = plan.dec_rate;
                                            }

                                            changeqty -= saleflow.sale_qnty;
                                        }
                                    }
                                }
                            }
                        }
                        if (temsaleflow != null)
                        {
                            PromotionHelper.ResetSaleflow(temsaleflow, false);
                            listSaleflow.Add(temsaleflow);
                        }
                    }
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// 判断会员可用
        /// </summary>
        /// <returns></returns>
        private bool CheckVipusetime(string cardId ,string range, string planno, string item ,decimal time)
        {
            // Limit checks fail without a card number, so plans with vip_limit or limit set give
            // no discount to non-members. The callers pass range "0" with the per-member limit and
            // "1" with the daily limit.
            if (cardId == string.Empty)
            {
                // Each refusal is logged with range, plan number, item and limit.
                LogWriter.WriteLog("会员为空:" + range + "/" + planno + "/" + item + "/" + time.ToString(), false);
                return false;
            }
            //门店屏蔽WCF调用
            if ("isszmbalv8".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
            {
                //查询前台公用参数
                GCommonBll cdbl = new GCommonBll(this.spCont.SParam.dbHelper);
                // When the lowercased product id occurs within the literal string above, the
                // branch parameter pos_enable_scs (default "0") decides; "1" makes every limited
                // plan fail.
                string enable_scs = cdbl.GetSysParm(this.spCont.SParam.BranchNo , "pos_enable_scs","0");
                if (enable_scs == "1")
                {
                    return false;
                }
            }
            else
            {
                // For other products, enabled_wcf "1" likewise makes every limited plan fail.
                if (this.spCont.SParam.enabled_wcf == "1")
                {
                    return false;
                }
            }


            // The usage count comes from the server, and the plan is allowed only while that count
            // is below the limit: limit 3 with 2 uses passes, while 3 uses fails. Offline, the
            // check always fails.
            if (this.spCont.SParam.SGConn.IsConnectServer)
            {
                object ds = this.spCont.SParam.SGConn.ServerDal.CheckVipusetime(cardId, range, planno, item);
                if (SISString.TryInt(ds) >= time)
                {
                    LogWriter.WriteLog("销售超次:" + range + "/" + planno + "/" + item + "/" + time.ToString() + "/" + ds.ToString(), false);
                    return false;
                }
            }
            else
            {
                LogWriter.WriteLog("断网:" + range + "/" + planno + "/" + item + "/" + time.ToString(), false);
                return false;
            }
            return true;
        }
    }
}
