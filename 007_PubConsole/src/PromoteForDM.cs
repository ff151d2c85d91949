/*
 * Applies tiered "buy N items, get a rate" discounts from DM promotions to the lines of a sale.
 * For each promotion it first collects the eligible lines that match the promotion's range rules
 * by category prefix, brand or item number, and sums their quantity. Then it either splits those
 * lines into single units and prices each unit by its running position against the tier table, or
 * picks one tier from the summed quantity and applies its rate to every collected line. Prices are
 * only ever lowered, and the line objects in listSaleflow are changed in place, including the
 * units inserted by splitting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PubConsole
{
    public class PromoteForDM
    {
        /// <summary>
        /// Supplies the shared settings; here only UseEqualForPP is read, which picks exact or
        /// prefix brand matching.
        /// </summary>
        SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// 执行折扣(满金额,满件数多档促销)
        /// </summary>
        /// <param name="listSaleflow"></param>
        /// <param name="lstPromotDM"></param>
        /// <returns></returns>
        public bool ExecResultDM(List<t_rm_saleflow> listSaleflow, List<t_rm_promotion_dm> lstPromotDM)
        {
            // isSingDisPlan and IsNoQJ are overwritten on every rule visited, so after the scan
            // they hold the values of the last rule visited, not of the rule that matched.
            bool isSingDisPlan = false; //单品促销
            bool IsNoQJ = false;
            // Reused for every promotion and cleared at the start of each one. It holds the same
            // objects as listSaleflow, so prices set through it show up in the caller's list.
            List<t_rm_saleflow> listRange = new List<t_rm_saleflow>();
            foreach (t_rm_promotion_dm pro_dm in lstPromotDM)
            {
                listRange.Clear();
                decimal sumRangeQty = 0;
                foreach (t_rm_saleflow saleflow in listSaleflow)
                {
                    // Lines with sell_way "C" and lines whose promote_flag is "N" never count
                    // toward a range or receive a discount.
                    if (saleflow.sell_way == "C" || saleflow.promote_flag.Equals("N")) continue;

                    // A line matching more than one rule in ListRange is added to listRange and
                    // counted once, at its first match.
                    foreach (t_rm_plan_master rule in pro_dm.ListRange)
                    {
                        if (listRange.Contains(saleflow))
                            break; // 已计入范围 不重复计数
                        // A non-empty OnlItems list admits only its item numbers, and a non-empty
                        // ExtItems list excludes its item numbers. Both are compared against the
                        // trimmed item_no.
                        if (rule.OnlItems.Count > 0 && !rule.OnlItems.Contains(saleflow.item_no.Trim()))
                            continue; // 指定ONLY货号不匹配 则跳过

                        if (rule.ExtItems.Count > 0 && rule.ExtItems.Contains(saleflow.item_no.Trim()))
                            continue; // 指定EXCEPT商品匹配 则跳过

                        if (pro_dm.range_flag == "C")
                        {
                            // Case-insensitive prefix test, so a line with item_clsno "0102"
                            // matches a rule whose Buy_Item is "01".
                            if (saleflow.item_clsno.ToUpper().StartsWith(rule.Buy_Item.ToUpper()))
                            {
                                sumRangeQty += saleflow.sale_qnty;
                                listRange.Add(saleflow);
                            }
                        }
                        else if (pro_dm.range_flag == "B")
                        {
                            // With UseEqualForPP the brand must equal Buy_Item; without it,
                            // Buy_Item only has to be a prefix of the brand.
                            if ((!spCont.SParam.UseEqualForPP && saleflow.item_brand.ToUpper().StartsWith(rule.Buy_Item.ToUpper())) ||
                                (spCont.SParam.UseEqualForPP && saleflow.item_brand.ToUpper().Equals(rule.Buy_Item.ToUpper())))
                            {
                                sumRangeQty += saleflow.sale_qnty;
                                listRange.Add(saleflow);
                            }
                        }
                        else if (pro_dm.range_flag == "I")
                        {
                            if (saleflow.item_no.ToUpper().Equals(rule.Buy_Item.ToUpper()))
                            {
                                sumRangeQty += saleflow.sale_qnty;
                                listRange.Add(saleflow);
                            }
                        }

                        isSingDisPlan = rule.sect_dis == "1";
                        IsNoQJ = rule.over_nodis == "1";
                    }
                }//范围条件

                // Per-unit mode: each unit in the range is priced by its own position, so a third
                // unit can get a deeper rate than the first two.
                if (isSingDisPlan && listRange.Count > 0)
                {
                    #region 参与特价整数部分进行拆分
                    List<t_rm_saleflow> lstTemp = new List<t_rm_saleflow>();
                    // Walks backwards so that clones inserted after index i never shift the
                    // indexes still to be visited.
                    for (int i = listRange.Count - 1; i >= 0; i--)
                    {
                        lstTemp.Clear();

                        if (listRange[i].sale_qnty > 1)
                        {
                            decimal qQty = 0;
                            // Splits off whole units. A quantity of 3 yields two clones of
                            // quantity 1 and leaves the original at 1. A quantity of 2.5 yields
                            // one clone and leaves the original at 1.5.
                            for (int j = 1; j <= listRange[i].sale_qnty - 1; j++)
                            {
                                t_rm_saleflow singleModel = listRange[i].Clone() as t_rm_saleflow;
                                // A flow_id of 0 marks each clone as a new line rather than a copy
                                // of the stored one.
                                singleModel.flow_id = 0;
                                singleModel.sale_qnty = 1;
                                qQty++;
                                PromotionHelper.ResetSaleflow(singleModel, false);
                                lstTemp.Add(singleModel);
                            }

                            listRange[i].sale_qnty = listRange[i].sale_qnty - qQty;
                            PromotionHelper.ResetSaleflow(listRange[i], false);

                            // Each clone is placed directly after its source line, both in the
                            // sale and in the range, so that a line's units stay together in
                            // order.
                            int pos = listSaleflow.IndexOf(listRange[i]);
                            listSaleflow.InsertRange(pos + 1, lstTemp);
                            listRange.InsertRange(i + 1, lstTemp);
                        }
                    }

                    #endregion

                    // Holds the 1-based position of the next unit within the range. It is compared
                    // against the tier quantities.
                    decimal startRangeQty = 1;//分段
                    foreach (t_rm_saleflow saleflow in listRange)
                    {
                        // Lines with sell_way "B" get no discount, but they still use up positions
                        // equal to their quantity.
                        if (saleflow.sell_way == "B")
                        {
                            startRangeQty += saleflow.sale_qnty;
                        }
                        else
                        {
                            // The view keeps the tiers whose qty is at or below the current
                            // position, highest first, so row 0 is the best tier reached. With
                            // tiers 2→0.9 and 3→0.8, unit 1 matches no tier, unit 2 gets 0.9, and
                            // units 3 and 4 get 0.8.
                            pro_dm.DtCond.DefaultView.RowFilter = String.Format("qty <= {0}", startRangeQty);
                            pro_dm.DtCond.DefaultView.Sort = "qty desc";
                            if (pro_dm.DtCond.DefaultView.Count > 0)
                            {
                                // Compute works on the whole table, not the filtered view, so this
                                // value is the quantity of the highest tier.
                                decimal sumQty = SISString.TryDec(pro_dm.DtCond.Compute("max(qty)", ""));
                                // sumQty is the top tier's qty; with over_nodis set, units beyond
                                // it keep their price.
                                if (startRangeQty > sumQty)
                                {
                                    if (IsNoQJ)
                                    {
                                        startRangeQty++;
                                        continue; //区间出错,那么不执行折扣率
                                    }
                                }
                                decimal disRate = SISString.TryDec(pro_dm.DtCond.DefaultView[0]["dis"]);
                                // The rate is applied to source_price and used only when it beats
                                // the current sale_price, so a lower price set earlier is kept.
                                decimal newPrice = saleflow.source_price * disRate;
                                if (newPrice < saleflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(saleflow, newPrice, pro_dm.Plan_No, 2);
                                    saleflow.spec_flag = "dl";
                                }
                            }

                            startRangeQty++;
                        }
                    }//单项促销 满N件(金额)A折
                }
                else
                {

                    // Whole-range mode picks the highest tier not above the summed quantity. With
                    // tiers 3→0.9 and 5→0.8 and a sum of 4, every range line gets 0.9.
                    DataRow[] dr = pro_dm.DtCond.Select(string.Format(" qty <= {0} ", sumRangeQty), " qty desc ");
                    if (dr != null && dr.Length > 0)
                    {
                        decimal disRate = 1;
                        disRate = SISString.TryDec(dr[0]["dis"]);
                        // A zero rate is replaced by 1, so the lines are not priced at zero.
                        if (disRate == 0)
                        {
                            disRate = 1;
                        }

                        foreach (t_rm_saleflow saleflow in listRange)
                        {
                            decimal newPrice = saleflow.source_price * disRate;
                            if (newPrice < saleflow.sale_price)
                            {
                                PromotionHelper.SetResultToSaleflow(saleflow, newPrice, pro_dm.Plan_No, 2);
                                saleflow.spec_flag = "dl";
                            }
                        }
                    }
                }
            } // promotion_dm

            // Returns true in every case, including when no promotion matched.
            return true;
        }
    }
}
