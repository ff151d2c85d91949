/*
 * Applies time-window special prices to curSale's item on one ticket. ExecForPT keeps only item
 * plans whose buy window contains the current time and applies each in list order to listSaleFlow.
 * Per plan, a unit limit from vip_limit (999 when not set) is consumed line by line, whole lines
 * are repriced and marked pt, and at most one line is split at the limit. Each split remainder is
 * appended after that plan's pass, so later plans see it.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;

    public class PromoteForPT
    {
        /// <summary>
        /// Supplies SParam.ProductId for the estore10 branch of the price test.
        /// </summary>
        private SpContext spCont = SpContext.GetMcContext();

        /// <summary>
        /// Returns false only when curSale has promote_flag N; otherwise true, whether or not any
        /// plan matched.
        /// </summary>
        public bool ExecForPT(List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, t_rm_saleflow curSale, string cardId = "")
        {
            t_rm_saleflow leftSale1;
            decimal limitQty;
            decimal vipLimit;
            if (curSale.promote_flag.Equals("N"))
            {
                return false;
            }
            // Today's date with the current time of day at short-time precision; each plan's
            // Buy_Start_Time and Buy_End_Time must have values or .Value throws.
            DateTime dtNow = Convert.ToDateTime(DateTime.Now.ToShortTimeString());

            List<t_rm_plan_master> currItemPlans = lstPlan.FindAll( (a) =>
            {
                if (a.range_flag == "I" && a.Buy_Item.ToUpper() == curSale.item_no.ToUpper())
                {
                    // Non-negative TotalDays on both sides means start <= now <= end, both ends
                    // inclusive.
                    if ((((dtNow - a.Buy_Start_Time.Value).TotalDays >= 0.0) && ((a.Buy_End_Time.Value - dtNow).TotalDays >= 0.0)))
                    {
                        return true;
                    }
                }
                return false;
            });
            foreach (t_rm_plan_master master in currItemPlans)
            {
                leftSale1 = null;
                // The limit is reset for each plan, so every plan spends its own quota.
                limitQty = 999M;
                vipLimit = master.vip_limit;
                if (vipLimit > 0M)
                {
                    limitQty = vipLimit;
                }
                // New-member plans apply only if CheckVipnewFlag accepts the card; other plans
                // always apply.
                if ((master.VipNew_Flag != "1") || PromotionHelper.CheckVipnewFlag(cardId, "I", master.plan_no))
                {
                    foreach (t_rm_saleflow sale in listSaleFlow)
                    {
                        // Unlike the PS path, sell_way B lines and the per-line promote_flag are
                        // not filtered here.
                        if (!(sale.sell_way == "C")
                            && sale.item_no.ToUpper().Equals(curSale.item_no.ToUpper()))
                        {
                            // A line above the remaining limit is split; limitQty becomes 0 after
                            // a split, so later lines only reach the pt fallback, giving at most
                            // one split per plan.
                            if (sale.sale_qnty > limitQty)
                            {
                                if (((master.Result_Price < sale.sale_price) 
                                    || ((!string.IsNullOrEmpty(cardId) 
                                    && (master.Result_Price == sale.sale_price)) 
                                    && (master.Result_Price == sale.vip_price) 
                                    && (sale.source_price != sale.sale_price)) 
                                    || (((this.spCont.SParam.ProductId.ToLower() == "estore10") 
                                    && (sale.spec_flag == "pv")) 
                                    && (sale.IsSpecNoDis == "1") 
                                    && (sale.sale_way == "0")))
                                    && (limitQty > 0M))
                                {
                                    // Example: vip_limit 2 and a line of 5 at 10 with plan price 8
                                    // give 2 at 8 marked pt and a clone of 3 with flow_id 0, which
                                    // is not repriced here but reset after the loop.
                                    leftSale1 = sale.Clone() as t_rm_saleflow;
                                    leftSale1.flow_id = 0M;
                                    leftSale1.sale_qnty = sale.sale_qnty - limitQty;
                                    sale.sale_qnty = limitQty;
                                    PromotionHelper.SetResultToSaleflow(sale, master.Result_Price, master.plan_no, 2);
                                    sale.spec_flag = "pt";
                                    sale.dec_rate = master.dec_rate;
                                    limitQty = 0M;
                                }
                                else if (sale.spec_flag.ToLower() == "pt")
                                {
                                    if (limitQty > 0M)
                                    {
                                        leftSale1 = sale.Clone() as t_rm_saleflow;
                                        leftSale1.flow_id = 0M;
                                        leftSale1.sale_qnty = sale.sale_qnty - limitQty;
                                        sale.sale_qnty = limitQty;
                                        PromotionHelper.SetResultToSaleflow(sale, master.Result_Price, master.plan_no, 2);
                                        sale.spec_flag = "pt";
                                        sale.dec_rate = master.dec_rate;
                                        if (leftSale1.source_vip_price > 0M)
                                        {
                                            leftSale1.spec_flag = "pv";
                                            leftSale1.sale_price = leftSale1.source_vip_price;
                                            leftSale1.sale_money = leftSale1.sale_price * leftSale1.sale_qnty;
                                            leftSale1.plan_no = string.Empty;
                                        }
                                        else
                                        {
                                            PromotionHelper.ResetSaleflow(leftSale1, true);
                                        }
                                        limitQty = 0M;
                                    }
                                    else if (sale.source_vip_price > 0M)
                                    {
                                        sale.spec_flag = "pv";
                                        sale.sale_price = sale.source_vip_price;
                                        sale.sale_money = sale.sale_price * sale.sale_qnty;
                                        sale.plan_no = string.Empty;
                                    }
                                    else
                                    {
                                        PromotionHelper.ResetSaleflow(sale, true);
                                    }
                                }
                            }
                            else if ((master.Result_Price < sale.sale_price)
                                || (((!string.IsNullOrEmpty(cardId) 
                                && (master.Result_Price == sale.sale_price)) 
                                && (master.Result_Price == sale.vip_price)) 
                                && (sale.source_price != sale.sale_price)) 
                                || (((this.spCont.SParam.ProductId.ToLower() == "estore10") 
                                && (sale.spec_flag == "pv")) 
                                && (sale.IsSpecNoDis == "1") 
                                && (sale.sale_way == "0")))
                            {
                                PromotionHelper.SetResultToSaleflow(sale, master.Result_Price, master.plan_no, 2);
                                sale.spec_flag = "pt";
                                sale.dec_rate = master.dec_rate;
                                limitQty -= sale.sale_qnty;
                            }
                        }
                    }
                    // Added after the inner foreach, since adding to listSaleFlow during its
                    // enumeration would throw.
                    if (leftSale1 != null)
                    {
                        PromotionHelper.ResetSaleflow(leftSale1, false);
                        listSaleFlow.Add(leftSale1);
                    }
                }
            }
            return true;
        }
    }
}
