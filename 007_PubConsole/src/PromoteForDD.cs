/*
 * Rewrites the prices of a sale's lines in place to apply quantity-based and percentage
 * promotions. ExecForDQ handles threshold plans in the order range A (item lists only), B (brand),
 * C (class), then I (the currently scanned item). For each plan it totals the qualifying quantity,
 * splits multi-unit lines into single units once the threshold is met, and then discounts either
 * every qualifying line or only the lines from the threshold position onward. ExecForDD applies
 * multiplier discounts for ranges A, B, C, S (supplier) and I, with a capped new-member path that
 * can split one line at the cap. Both methods read their settings from spCont, append clone lines
 * to the caller's list, and return false when the current line carries promote_flag "N". That
 * return comes only after the range passes have already repriced the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// 主商品促销操作类 促销活动方案 10期
    /// </summary>
    public class PromoteForDD
    {
        /// <summary>
        /// 促销类
        /// </summary>
        private SpContext spCont = SpContext.GetMcContext();

        /// <summary>
        /// 处理多元素促销活动 得卡烟
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="lstPlan"></param>
        /// <param name="curSale"></param>
        /// <returns></returns>
        public bool ExecForDQ(List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, t_rm_saleflow curSale)
        {
            // Prices threshold plans. The list passed in is both read and grown: split clones are
            // appended to it and qualifying lines are repriced through PromotionHelper. This flag
            // is only a starting value, because each plan that reaches its threshold resolves it
            // again before pricing. When true, only lines from the threshold position on are
            // discounted; when false, every qualifying line is.
            bool b_Js_NsNz = spCont.SParam.IsPos_Js_NsNz;

            // Only matters in positional mode. When true, pricing stops after the line at the
            // threshold position, so one unit per plan gets the special price.
            bool b_overstep = spCont.SParam.IsPos_Js_Overstep;//是否调整超额度的计算 == "1";
            // Signed running quantity of the lines that qualify for the plan being examined. It is
            // reset per plan and reused by the locked-item pass.
            decimal saleQty = 0;
            // Candidate promotional price, computed as source_price times the plan's Result_Price.
            decimal dTemp = 0;
            // 1-based position of qualifying lines in positional mode. It is reset to 1 after each
            // plan that reaches its threshold, so every plan counts from the start of the list.
            int index = 1;
            // Holds a clone produced by a split until it can be appended. It is set back to null
            // after each append, so the null test only ever sees a fresh clone.
            t_rm_saleflow newSaleFlow = null;

            //是否存在且赎回
            bool isExistZh = false;
            bool isExistSh = false;

            // Positive quantities set isExistZh and negative ones set isExistSh; zero quantities
            // set neither. Return lines of sell_way "B" count toward plan totals only when both
            // flags are set, i.e. the sale mixes sold and returned units.
            foreach (t_rm_saleflow sflow in listSaleFlow)
            {
                //存在整卡且存在零数
                if (sflow.sale_qnty > 0)
                {
                    isExistZh = true;
                }
                else if (sflow.sale_qnty < 0)
                {
                    isExistSh = true;
                }
            }

            //存在:整卡且赎回==>要进行赎回促销的计算
            bool isUseBuySh =  isExistZh && isExistSh;

            #region 新条件得卡烟促销

            // Range A plans select items only through OnlItems and ExtItems, so with both lists
            // empty every promotable line counts. Plans are handled in list order, and a later
            // plan can only lower a price further, because discounts apply only below the current
            // sale_price.
            List<t_rm_plan_master> lstType = lstPlan.FindAll(a => a.range_flag == "A");
            foreach (t_rm_plan_master pmsterA in lstType)
            {
                // Codes of lines that this plan excludes, gathered while counting. The split and
                // pricing passes test this list rather than ExtItems, and a code appears once for
                // each matching line.
                List<string> lstExtItems = new List<string>();

                //买实物，特价数量
                saleQty = 0;
                // Reset per plan so that neither quantity nor price carries over from the previous
                // plan.
                dTemp = 0;

                #region 计算符合条件的商品的总数量

                // Lines with sell_way "C" never count, and lines flagged promote_flag "N" are
                // skipped entirely. Lines outside a non-empty OnlItems are left out of the total.
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (!isUseBuySh && sflow.sell_way=="B")
                        continue;

                    if (!sflow.promote_flag.Equals("N"))
                    {
                        //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                        //检查卖出商品编码是否不包含在促销计划允许的范围内
                        if (pmsterA.OnlItems.Count > 0 && !pmsterA.OnlItems.Contains(sflow.item_no.Trim()))
                            continue;

                        //获取排除商品编码
                        if (pmsterA.ExtItems.Count > 0 && pmsterA.ExtItems.Contains(sflow.item_no.Trim()))
                        {
                            //排除的商品数量
                            lstExtItems.Add(sflow.item_no.Trim());
                            continue;
                        }

                        // Quantities add with their sign, so returned units reduce the total. The
                        // threshold test then compares the absolute value: sold 5 and returned 2
                        // gives 3.
                        saleQty += sflow.sale_qnty;
                    }
                }

                #endregion

                //整卡的数量大于等符合条件的商品叠加后的数量
                if (pmsterA.Buy_Qty_Money <= Math.Abs(saleQty))
                {
                    #region 如果存在烟盒大于1的情况下，就拆分为1盒的烟

                    // Splitting runs only when some line anywhere in the list has more than one
                    // unit. Otherwise each line is already a single unit and positional pricing
                    // can count lines directly.
                    if (listSaleFlow.FindIndex(a => a.sale_qnty > 1) >= 0)
                    {
                        // Search start for the next split. Example: one line X of 3 units gives
                        // saleQty 3. Round 0 cuts X to 1 and appends a 2-unit clone at index 1,
                        // and indexFlow becomes 1. Round 1 finds the clone, cuts it to 1 and
                        // appends a 1-unit clone, leaving three single-unit lines.
                        int indexFlow = 0;
                        // Runs saleQty − 1 rounds because each round peels one unit off one line,
                        // and a line of n units needs n − 1 splits.
                        for (int i = 0; i < saleQty - 1; i++)
                        {
                            for (int j = indexFlow; j < listSaleFlow.Count; j++)
                            {
                                t_rm_saleflow itemFlow = listSaleFlow[j];

                                // The split pass skips sell_way "B" lines even when they were
                                // counted, so returned lines keep their quantity.
                                if (itemFlow.sell_way == "C") continue;

                                if (itemFlow.sell_way == "B") continue;

                                if (itemFlow.promote_flag.Equals("N")) continue;

                                //优惠方案中存在则使用，不存在则忽略
                                if (pmsterA.OnlItems.Count > 0 && !pmsterA.OnlItems.Contains(itemFlow.item_no.Trim()))
                                    continue;

                                //过滤掉扩展表的商品
                                if (lstExtItems.Count > 0 && lstExtItems.Contains(itemFlow.item_no.Trim()))
                                    continue;

                                // Only multi-unit lines are split. The original keeps one unit and
                                // the clone takes the remainder, so the total quantity is
                                // unchanged.
                                if (itemFlow.sale_qnty > 1)
                                {
                                    newSaleFlow = itemFlow.Clone() as t_rm_saleflow;
                                    // The clone carries flow_id 0 instead of the source line's id;
                                    // the other values come from Clone.
                                    newSaleFlow.flow_id = 0;
                                    newSaleFlow.sale_qnty = itemFlow.sale_qnty - 1;

                                    itemFlow.sale_qnty = 1;
                                    // The shortened line is passed to ResetSaleflow right after
                                    // its quantity changes. The clone goes through the same call
                                    // just before it is appended.
                                    PromotionHelper.ResetSaleflow(itemFlow, false);
                                    indexFlow = j + 1;
                                    // One split per round; the outer loop drives the next one from
                                    // indexFlow.
                                    break;
                                }
                            }

                            // The clone is added only after the scan. If a round finds no
                            // multi-unit line, nothing is added, and the rounds after it find
                            // nothing either.
                            if (newSaleFlow != null)
                            {
                                PromotionHelper.ResetSaleflow(newSaleFlow, false);
                                listSaleFlow.Add(newSaleFlow);
                                newSaleFlow = null;
                            }
                        }
                    }

                    #endregion

                    // A plan's own sect_dis counts only while the global setting is off. An empty
                    // plan value, or an enabled global flag, falls back to the global value.
                    // Example: global off and sect_dis "1" gives true; global off and sect_dis "0"
                    // gives false.
                    if (string.IsNullOrEmpty(pmsterA.sect_dis) || spCont.SParam.IsPos_Js_NsNz)
                        b_Js_NsNz = spCont.SParam.IsPos_Js_NsNz;
                    else
                        b_Js_NsNz = pmsterA.sect_dis == "1";

                    // Resolved the same way from over_nodis, so a plan can switch on
                    // stop-after-one pricing only when the global setting leaves it off.
                    if (string.IsNullOrEmpty(pmsterA.over_nodis) || spCont.SParam.IsPos_Js_Overstep)
                        b_overstep = spCont.SParam.IsPos_Js_Overstep;
                    else
                        b_overstep = pmsterA.over_nodis == "1";

                    // Pricing pass over the list, which now holds the split lines. In positional
                    // mode the threshold is counted in lines, which is why the split had to come
                    // first.
                    foreach (t_rm_saleflow sflow in listSaleFlow)
                    {
                        //是否优普
                        if (b_Js_NsNz)
                        {
                            // Positional branch: filters match the split pass, so sell_way "B" and
                            // "C" lines and promote_flag "N" lines never take a position.
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.sell_way == "B")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //过滤掉扩展表的商品
                            if (lstExtItems.Count > 0 && lstExtItems.Contains(sflow.item_no.Trim()))
                                continue;

                            // Skips lines outside a non-empty OnlItems; an empty OnlItems lets
                            // every line through.
                            if (!(pmsterA.OnlItems.Count > 0 && pmsterA.OnlItems.Contains(sflow.item_no.Trim()))
                                && !(pmsterA.OnlItems.Count == 0))
                                continue;

                            // Post-increment: the line at position Buy_Qty_Money is the first one
                            // discounted. With Buy_Qty_Money 3 and five single-unit lines,
                            // positions 1 and 2 keep their price and position 3 is discounted.
                            // Positions 4 and 5 follow only when b_overstep is false.
                            if (index++ < pmsterA.Buy_Qty_Money)
                                continue;

                            // Result_Price is a multiplier: a source_price of 20.00 and a
                            // Result_Price of 0.8 give 16.00. The result is applied only when it
                            // undercuts the current sale_price, so a deeper earlier discount is
                            // never raised.
                            dTemp = sflow.source_price * pmsterA.Result_Price;
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterA.plan_no, 2);
                                // spec_flag "dq" marks lines priced by this method; ExecForDD
                                // marks its lines "dd".
                                sflow.spec_flag = "dq";
                            }

                            // With b_overstep set, the loop ends at the first line reaching the
                            // threshold, whether or not its price was lowered.
                            if (b_overstep) break;
                            else continue;
                        }

                        // Non-positional branch: the total already met the threshold, so every
                        // qualifying line below is discounted.
                        if (sflow.sell_way == "C")
                            continue;

                        if (sflow.sell_way == "B")
                            continue;

                        if (sflow.promote_flag.Equals("N"))
                            continue;

                        //过滤掉扩展表的商品
                        if (lstExtItems.Count > 0 && lstExtItems.Contains(sflow.item_no.Trim()))
                            continue;

                        // Same OnlItems rule as the positional branch: a non-empty list must
                        // contain the trimmed code.
                        if (!(pmsterA.OnlItems.Count > 0 && pmsterA.OnlItems.Contains(sflow.item_no.Trim()))
                            && !(pmsterA.OnlItems.Count == 0))
                            continue;

                        // Same multiplier and undercut test as above, without any position check.
                        dTemp = sflow.source_price * pmsterA.Result_Price;
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterA.plan_no, 2);
                            sflow.spec_flag = "dq";
                        }
                    }

                    //重新初始化索引顺序
                    index = 1;
                }
            }

            #endregion

            #region 品牌价格得卡烟促销

            // Brand plans compare item_brand to Buy_Item ignoring case. The match is exact when
            // UseEqualForPP is set and a prefix match otherwise, so brand "AB" would also cover
            // "ABC".
            List<t_rm_plan_master> lstPB = lstPlan.FindAll(a => a.range_flag == "B");
            foreach (t_rm_plan_master pmsterB in lstPB)
            {
                // Reset per brand plan. index was last restored to 1 by the range A loop, or never
                // moved.
                dTemp = 0;
                saleQty = 0;

                #region 计算符合条件的商品的总数量

                // Counting filters mirror range A, but exclusions are tested directly against
                // ExtItems and only lines of the plan's brand add to the total.
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (!isUseBuySh && sflow.sell_way == "B")
                        continue;

                    if (!sflow.promote_flag.Equals("N"))
                    {
                        //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                        //检查卖出商品编码是否不包含在促销计划允许的范围内
                        if (pmsterB.OnlItems.Count > 0 && !pmsterB.OnlItems.Contains(sflow.item_no.Trim()))
                            continue;

                        //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                        //检查卖出商品编码是否不包含在排除范围内
                        if (pmsterB.ExtItems.Count > 0 && pmsterB.ExtItems.Contains(sflow.item_no.Trim()))
                            continue;

                        // Brand match mode is read from the setting on every line, so the count,
                        // split and pricing passes agree on which lines belong to the brand.
                        if (spCont.SParam.UseEqualForPP)
                        {
                            if (sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper()))
                            {
                                saleQty += sflow.sale_qnty;
                            }
                        }
                        else
                        {
                            if (sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper()))
                            {
                                saleQty += sflow.sale_qnty;
                            }
                        }
                    }
                }

                #endregion

                // Threshold test on the absolute total, as for range A.
                if (Math.Abs(saleQty) >= pmsterB.Buy_Qty_Money)
                {
                    #region 如果存在烟盒大于1的情况下，就拆分为1盒的烟

                    // Unlike range A, each round rescans from the first line. Lines already cut to
                    // one unit are passed over by the qty > 1 test, so each round still splits the
                    // next multi-unit line of the brand.
                    for (int i = 0; i < saleQty - 1; i++)
                    {
                        // The clone cannot be added inside this foreach, because adding to a List
                        // while it is enumerated makes the enumerator throw. It is therefore kept
                        // in newSaleFlow until the loop exits.
                        foreach (t_rm_saleflow sflow in listSaleFlow)
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.sell_way == "B")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                            //检查卖出商品编码是否不包含在促销计划允许的范围内
                            if (pmsterB.OnlItems.Count > 0 && !pmsterB.OnlItems.Contains(sflow.item_no.Trim()))
                                continue;

                            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                            //检查卖出商品编码是否不包含在促销计划允许的范围内
                            if (pmsterB.ExtItems.Count > 0 && pmsterB.ExtItems.Contains(sflow.item_no.Trim()))
                                continue;

                            if (spCont.SParam.UseEqualForPP)
                            {
                                if (sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper())
                                    && sflow.sale_qnty > 1)
                                {
                                    // The clone takes all but one unit and has flow_id 0, as in
                                    // range A; the original drops to one unit.
                                    newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                    newSaleFlow.flow_id = 0;
                                    newSaleFlow.sale_qnty = sflow.sale_qnty - 1;

                                    sflow.sale_qnty = 1;
                                    PromotionHelper.ResetSaleflow(sflow, false);

                                    break;
                                }
                            }
                            else
                            {
                                if (sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper())
                                    && sflow.sale_qnty > 1)
                                {
                                    newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                    newSaleFlow.flow_id = 0;
                                    newSaleFlow.sale_qnty = sflow.sale_qnty - 1;

                                    sflow.sale_qnty = 1;
                                    PromotionHelper.ResetSaleflow(sflow, false);

                                    break;
                                }
                            }


                        }

                        // Appends this round's clone, if any, after the enumeration has ended.
                        if (newSaleFlow != null)
                        {
                            PromotionHelper.ResetSaleflow(newSaleFlow, false);
                            listSaleFlow.Add(newSaleFlow);
                            newSaleFlow = null;
                        }
                    }

                    #endregion

                    // Pricing modes are resolved per brand plan with the same fallback rules as
                    // range A.
                    if (string.IsNullOrEmpty(pmsterB.sect_dis) || spCont.SParam.IsPos_Js_NsNz)
                        b_Js_NsNz = spCont.SParam.IsPos_Js_NsNz;
                    else
                        b_Js_NsNz = pmsterB.sect_dis == "1";

                    if (string.IsNullOrEmpty(pmsterB.over_nodis) || spCont.SParam.IsPos_Js_Overstep)
                        b_overstep = spCont.SParam.IsPos_Js_Overstep;
                    else
                        b_overstep = pmsterB.over_nodis == "1";

                    // Pricing pass for the brand. The brand filter runs before the position
                    // counter, so only lines of this brand take positions toward the threshold.
                    foreach (t_rm_saleflow sflow in listSaleFlow)
                    {
                        if (b_Js_NsNz)
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.sell_way == "B")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                            //检查卖出商品编码是否不包含在促销计划允许的范围内
                            if (pmsterB.ExtItems.Count > 0 && pmsterB.ExtItems.Contains(sflow.item_no.Trim()))
                                continue;

                            if (!(pmsterB.OnlItems.Count > 0 && pmsterB.OnlItems.Contains(sflow.item_no.Trim()))
                                && !(pmsterB.OnlItems.Count == 0))
                                continue;

                            // Brand test repeated with the same mode as in counting, so positional
                            // numbering covers exactly the lines that were counted.
                            if (spCont.SParam.UseEqualForPP)
                            {
                                if (!sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper()))
                                    continue;
                            }
                            else
                            {
                                if (!sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper()))
                                    continue;
                            }

                            // Same positional rule as range A: the Buy_Qty_Money-th matching line
                            // is the first one discounted.
                            if (index++ < pmsterB.Buy_Qty_Money)
                                continue;

                            // Multiplier discount, applied only when it lowers the line's current
                            // sale_price.
                            dTemp = sflow.source_price * pmsterB.Result_Price;
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterB.plan_no, 2);
                                sflow.spec_flag = "dq";
                            }

                            // Stops after the threshold line when stop-after-one is in force.
                            if (b_overstep) break;
                            else continue;
                        }

                        // Non-positional branch: every line of the brand that passes the filters
                        // is discounted.
                        if (sflow.sell_way == "C")
                            continue;

                        if (sflow.sell_way == "B")
                            continue;

                        if (sflow.promote_flag.Equals("N"))
                            continue;

                        //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                        //检查卖出商品编码是否不包含在促销计划允许的范围内
                        if (pmsterB.ExtItems.Count > 0 && pmsterB.ExtItems.Contains(sflow.item_no.Trim()))
                            continue;

                        if (!(pmsterB.OnlItems.Count > 0 && pmsterB.OnlItems.Contains(sflow.item_no.Trim()))
                            && !(pmsterB.OnlItems.Count == 0))
                            continue;

                        if (spCont.SParam.UseEqualForPP)
                        {
                            if (!sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper()))
                                continue;
                        }
                        else
                        {
                            if (!sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper()))
                                continue;
                        }

                        // Same multiplier and undercut test, marking the line "dq".
                        dTemp = sflow.source_price * pmsterB.Result_Price;
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterB.plan_no, 2);
                            sflow.spec_flag = "dq";
                        }
                    }

                    //重新初始化索引顺序
                    index = 1;
                }
            }

            #endregion

            #region 分类价格得卡烟促销

            // Class plans match item_clsno by case-insensitive prefix, with no exact-match option,
            // so class "01" covers "0101" and "0102".
            List<t_rm_plan_master> lstPC = lstPlan.FindAll(a => a.range_flag == "C");
            foreach (t_rm_plan_master pmsterC in lstPC)
            {
                // Reset per class plan, as in the other ranges.
                dTemp = 0;
                saleQty = 0;

                #region 计算符合条件的商品的总数量

                // Counting mirrors range B, but with the class prefix test in place of the brand
                // test.
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (!isUseBuySh && sflow.sell_way == "B")
                        continue;

                    if (!sflow.promote_flag.Equals("N"))
                    {
                        //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                        //检查卖出商品编码是否不包含在促销计划允许的范围内
                        if (pmsterC.OnlItems.Count > 0 && !pmsterC.OnlItems.Contains(sflow.item_no.Trim()))
                            continue;

                        //获取排除商品编码
                        if (pmsterC.ExtItems.Count > 0 && pmsterC.ExtItems.Contains(sflow.item_no.Trim()))
                        {
                            //排除的商品数量
                            continue;
                        }

                        // Prefix test on the class code; only matching lines add their signed
                        // quantity.
                        if (sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper()))
                        {
                            saleQty += sflow.sale_qnty;
                        }
                    }
                }

                #endregion

                // Threshold test on the absolute total.
                if (Math.Abs(saleQty) >= pmsterC.Buy_Qty_Money)
                {
                    #region 如果存在烟盒大于1的情况下，就拆分为1盒的烟

                    // Each round rescans from the first line and splits the first multi-unit line
                    // of the class.
                    for (int i = 0; i < saleQty - 1; i++)
                    {
                        foreach (t_rm_saleflow sflow in listSaleFlow)
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.sell_way == "B")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                            //检查卖出商品编码是否不包含在促销计划允许的范围内
                            if (pmsterC.OnlItems.Count > 0 && !pmsterC.OnlItems.Contains(sflow.item_no.Trim()))
                                continue;

                            //获取排除商品编码
                            if (pmsterC.ExtItems.Count > 0 && pmsterC.ExtItems.Contains(sflow.item_no.Trim()))
                            {
                                //排除的商品数量
                                continue;
                            }

                            // Splits only lines of this class with more than one unit.
                            if (sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper())
                                && sflow.sale_qnty > 1)
                            {
                                newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                newSaleFlow.flow_id = 0;
                                newSaleFlow.sale_qnty = sflow.sale_qnty - 1;

                                sflow.sale_qnty = 1;
                                PromotionHelper.ResetSaleflow(sflow, false);

                                break;
                            }

                        }

                        // Clone appended after the foreach, for the same enumerator reason as in
                        // range B.
                        if (newSaleFlow != null)
                        {
                            PromotionHelper.ResetSaleflow(newSaleFlow, false);
                            listSaleFlow.Add(newSaleFlow);
                            newSaleFlow = null;
                        }
                    }

                    #endregion

                    // Pricing modes resolved per class plan with the shared fallback rules.
                    if (string.IsNullOrEmpty(pmsterC.sect_dis) || spCont.SParam.IsPos_Js_NsNz)
                        b_Js_NsNz = spCont.SParam.IsPos_Js_NsNz;
                    else
                        b_Js_NsNz = pmsterC.sect_dis == "1";

                    if (string.IsNullOrEmpty(pmsterC.over_nodis) || spCont.SParam.IsPos_Js_Overstep)
                        b_overstep = spCont.SParam.IsPos_Js_Overstep;
                    else
                        b_overstep = pmsterC.over_nodis == "1";

                    // Pricing pass for the class. The class filter runs before the position
                    // counter, so positions count only lines of this class.
                    foreach (t_rm_saleflow sflow in listSaleFlow)
                    {
                        if (b_Js_NsNz)
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.sell_way == "B")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                            //检查卖出商品编码是否不包含在促销计划允许的范围内
                            if (pmsterC.ExtItems.Count > 0 && pmsterC.ExtItems.Contains(sflow.item_no.Trim()))
                            {
                                //排除的商品数量
                                continue;
                            }

                            if (!(pmsterC.OnlItems.Count > 0 && pmsterC.OnlItems.Contains(sflow.item_no.Trim()))
                                && !(pmsterC.OnlItems.Count == 0))
                                continue;

                            if (!sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper()))
                                continue;

                            // The line at position Buy_Qty_Money is the first discounted; earlier
                            // ones keep their price.
                            if (index++ < pmsterC.Buy_Qty_Money)
                                continue;

                            dTemp = sflow.source_price * pmsterC.Result_Price;
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterC.plan_no, 2);
                                sflow.spec_flag = "dq";
                            }

                            // Ends this plan's pricing after the threshold line when
                            // stop-after-one applies.
                            if (b_overstep) break;
                            else continue;
                        }

                        // Non-positional branch for classes: every matching line is discounted.
                        if (sflow.sell_way == "C")
                            continue;

                        if (sflow.sell_way == "B")
                            continue;

                        if (sflow.promote_flag.Equals("N"))
                            continue;

                        //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
                        //检查卖出商品编码是否不包含在促销计划允许的范围内
                        if (pmsterC.ExtItems.Count > 0 && pmsterC.ExtItems.Contains(sflow.item_no.Trim()))
                        {
                            //排除的商品数量
                            continue;
                        }

                        if (!(pmsterC.OnlItems.Count > 0 && pmsterC.OnlItems.Contains(sflow.item_no.Trim()))
                            && !(pmsterC.OnlItems.Count == 0))
                            continue;

                        if (!sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper()))
                            continue;

                        // Same multiplier and undercut test as the other ranges.
                        dTemp = sflow.source_price * pmsterC.Result_Price;
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterC.plan_no, 2);
                            sflow.spec_flag = "dq";
                        }
                    }

                    //重新初始化索引顺序
                    index = 1;
                }
            }

            #endregion
            // Checked only after ranges A, B and C have already repriced the list. A false result
            // means the locked-item step was skipped, not that nothing changed.
            if (curSale.promote_flag.Equals("N"))
            {
                return false;
            }

            #region 锁定商品促销
            // Locked-item count: only lines whose item_no equals curSale's, ignoring case. Unlike
            // the earlier passes, promote_flag is not tested and OnlItems and ExtItems play no
            // part.
            dTemp = 0;
            saleQty = 0;
            foreach (t_rm_saleflow sflow in listSaleFlow)
            {
                if (sflow.sell_way == "C")
                    continue;

                if(!isUseBuySh && sflow.sell_way == "B")
                        continue;

                // Returned "B" lines count here only when the sale mixes sold and returned units,
                // as in the other counts.
                if (sflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper()))
                {
                    saleQty += sflow.sale_qnty;
                }
            }

            List<t_rm_plan_master> lstI = lstPlan.FindAll(a => a.range_flag == "I"
                && a.Buy_Qty_Money <= Math.Abs(saleQty) && a.Buy_Item.ToUpper() == curSale.item_no.ToUpper());
            foreach (t_rm_plan_master iPlanModel in lstI)
            {
                #region 如果存在烟盒大于1的情况下，就拆分为1盒的烟
                // Splits multi-unit lines of this item into single units. Each round rescans from
                // the first line and skips "B" and "C" lines.
                for (int i = 0; i < saleQty - 1; i++)
                {
                    foreach (t_rm_saleflow sflow in listSaleFlow)
                    {
                        if (sflow.sell_way == "C")
                            continue;

                        if (sflow.sell_way == "B")
                            continue;


                        // Only lines of the current item with more than one unit are split.
                        if (sflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper())
                            && sflow.sale_qnty > 1)
                        {
                            newSaleFlow = sflow.Clone() as t_rm_saleflow;
                            newSaleFlow.flow_id = 0;
                            newSaleFlow.sale_qnty = sflow.sale_qnty - 1;

                            sflow.sale_qnty = 1;
                            PromotionHelper.ResetSaleflow(sflow, false);

                            break;
                        }
                    }

                    // Clone appended once the foreach has finished.
                    if (newSaleFlow != null)
                    {
                        PromotionHelper.ResetSaleflow(newSaleFlow, false);
                        listSaleFlow.Add(newSaleFlow);
                        newSaleFlow = null;
                    }
                }
                #endregion

                // Pricing modes resolved per matching plan with the same fallback rules.
                if (string.IsNullOrEmpty(iPlanModel.sect_dis) || spCont.SParam.IsPos_Js_NsNz)
                    b_Js_NsNz = spCont.SParam.IsPos_Js_NsNz;
                else
                    b_Js_NsNz = iPlanModel.sect_dis == "1";

                if (string.IsNullOrEmpty(iPlanModel.over_nodis) || spCont.SParam.IsPos_Js_Overstep)
                    b_overstep = spCont.SParam.IsPos_Js_Overstep;
                else
                    b_overstep = iPlanModel.over_nodis == "1";

                // Pricing pass limited to lines whose item_no equals the plan's Buy_Item, ignoring
                // case.
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (b_Js_NsNz)
                    {
                        if (sflow.sell_way == "C")
                            continue;

                        if (sflow.sell_way == "B")
                            continue;

                        if (!sflow.item_no.ToUpper().Equals(iPlanModel.Buy_Item.ToUpper()))
                            continue;

                        // Positional rule again: with Buy_Qty_Money 2 and three single lines of
                        // the item, the second and, without stop-after-one, the third are
                        // discounted.
                        if (index++ < iPlanModel.Buy_Qty_Money)
                            continue;

                        dTemp = sflow.source_price * iPlanModel.Result_Price;
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, iPlanModel.plan_no, 2);
                            sflow.spec_flag = "dq";
                        }

                        // With stop-after-one, only the threshold line of this item is repriced.
                        if (b_overstep) break;
                        else continue;
                    }

                    // Non-positional branch: every line of the item other than "B" and "C" lines
                    // is discounted.
                    if (sflow.sell_way == "C")
                        continue;

                    if (sflow.sell_way == "B")
                        continue;

                    if (!sflow.item_no.ToUpper().Equals(iPlanModel.Buy_Item.ToUpper()))
                        continue;

                    // Multiplier discount, applied only below the current sale_price and marked
                    // "dq".
                    dTemp = sflow.source_price * iPlanModel.Result_Price;
                    if (dTemp < sflow.sale_price)
                    {
                        //设置零售价为折后价格
                        PromotionHelper.SetResultToSaleflow(sflow, dTemp, iPlanModel.plan_no, 2);

                        sflow.spec_flag = "dq";

                    }
                }
                //重新初始化索引顺序
                index = 1;
            }
            #endregion
            return true;
        }

        /// <summary>
        /// 处理吸烟得买烟促销
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="lstPlan"></param>
        /// <param name="curSale">热扫商品销售表</param>
        /// <returns></returns>
        public bool ExecForDD(string stockNo, List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, t_rm_saleflow curSale, string vipType, bool byVipPrice = false, string cardId = "", DataTable specPriceDt = null)
        {
            // Applies multiplier discounts for each range, marking repriced lines "dd". dTemp
            // holds the promotional candidate price and dVipTemp the member-price candidate.
            decimal dTemp = 0;
            decimal dVipTemp = 0;
            // Total quantity of lines counted for new-member plans; a positive total triggers the
            // capped second pass of a range.
            decimal dVipnewTemp = 0;
            // Remaining new-member cap shared by the second passes of B, C and I. It is taken from
            // the plan of the last line counted.
            decimal dVipnewInqty = 0;
            // Range A: the remaining cap itself. Ranges B, C and I: the part of the cap consumed
            // by the current line.
            decimal tempVipnewInqty = 0;
            // Clone created when a line straddles the cap; it is appended only after the
            // enumeration ends.
            t_rm_saleflow newSaleFlow = null;

            //处理主商品品类促销
            var itemA = lstPlan.Find(a => a.range_flag == "A");
            // Only the first range A plan is used. Range A has no match test beyond
            // CheckItemRange, so every eligible line takes part.
            if (itemA != null)
            {
                // Reset so the range A count starts from zero.
                dVipnewTemp = 0;
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    // Lines flagged promote_flag "N" and sell_way "C" lines are never repriced
                    // here. Unlike ExecForDQ, sell_way "B" lines are not filtered out.
                    if (sflow.promote_flag.Equals("N"))
                        continue;
                    //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                    if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                        || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                    {
                        // For a fixed set of product ids, IsUnenDisNodis shuts out lines whose
                        // en_dis is not "1".
                        if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                            continue;
                    }

                    // ProductId is searched for as a substring of a lowercased, slash-separated
                    // list, so the lookup is case-sensitive against lowercase text. Matching
                    // products always require en_dis "1".
                    if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                    {
                        if (sflow.en_dis != "1")
                            continue;
                    }

                    // CheckItemRange rejects lines with a current special price and applies the
                    // plan's ExtItems and OnlItems.
                    if (!CheckItemRange(stockNo, itemA, sflow, vipType, specPriceDt))
                        continue;
                    // A new-member plan also needs the card to pass CheckVipnewFlag. A failing
                    // card leaves the line untouched.
                    if (itemA.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "A", itemA.plan_no))
                        continue;

                    // Promotional price from source_price. With byVipPrice set and Multiple_Flag
                    // "1", the lower member-price product wins. Example: source 20, member price
                    // 18, Result_Price 0.9 give 18.00 versus 16.20, so 16.20.
                    dTemp = sflow.source_price * itemA.Result_Price;
                    if (byVipPrice && itemA.Multiple_Flag.Equals("1"))
                    {
                        dVipTemp = sflow.source_vip_price * itemA.Result_Price;
                        if (dVipTemp < dTemp)
                        {
                            dTemp = dVipTemp;
                        }
                    }
                    // New-member plans only count quantity in this pass. Pricing waits until the
                    // total is known, so that the cap can be enforced.
                    if (itemA.VipNew_Flag == "1")
                    {
                        dVipnewTemp = dVipnewTemp + sflow.sale_qnty;
                    }
                    else
                    {
                        // Other plans are priced at once, but only when the result undercuts the
                        // current sale_price.
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, itemA.plan_no, 2);
                            sflow.spec_flag = "dd";
                        }
                    }
                }

                if (itemA.VipNew_Flag == "1")
                {
                    // Total within the cap, or a cap of 0 meaning no limit: every eligible line is
                    // discounted. Here the member-price alternative is taken whenever
                    // Multiple_Flag is "1", even without byVipPrice.
                    if (dVipnewTemp <= itemA.VipnewInqty || (itemA.VipnewInqty == 0))
                    {
                        foreach (t_rm_saleflow sflow in listSaleFlow)
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                                || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }

                            if (!CheckItemRange(stockNo, itemA, sflow, vipType, specPriceDt))
                                continue;
                            if (itemA.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "A", itemA.plan_no))
                                continue;

                            // Lowest of the two multiplied prices; applied only if it lowers
                            // sale_price.
                            dTemp = sflow.source_price * itemA.Result_Price;
                            if (itemA.Multiple_Flag.Equals("1"))
                            {
                                dVipTemp = sflow.source_vip_price * itemA.Result_Price;
                                if (dVipTemp < dTemp)
                                {
                                    dTemp = dVipTemp;
                                }
                            }
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, itemA.plan_no, 2);
                                sflow.spec_flag = "dd";

                            }
                        }
                    }
                    else
                    {
                        // Capped path: lines are taken in list order and draw down the cap until
                        // it runs out.
                        tempVipnewInqty = itemA.VipnewInqty;
                        foreach (t_rm_saleflow sflow in listSaleFlow)
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;
                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                                || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }

                            if (!CheckItemRange(stockNo, itemA, sflow, vipType, specPriceDt))
                                continue;
                            if (itemA.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "A", itemA.plan_no))
                                continue;

                            // The line fits within what is left: it is discounted and its quantity
                            // is subtracted from the cap.
                            if (sflow.sale_qnty <= tempVipnewInqty)
                            {
                                dTemp = sflow.source_price * itemA.Result_Price;
                                if (itemA.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * itemA.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, itemA.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                tempVipnewInqty = tempVipnewInqty - sflow.sale_qnty;
                            }

                            else if (sflow.sale_qnty > tempVipnewInqty && tempVipnewInqty > 0)
                            {
                                // The line straddles the cap. Example: cap 5 with lines of 3 and 4
                                // units. The first line is discounted, leaving 2. The second keeps
                                // 2 discounted units and a 2-unit clone takes the rest.
                                newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                newSaleFlow.flow_id = 0;
                                newSaleFlow.sale_qnty = sflow.sale_qnty - tempVipnewInqty;


                                // The overflow clone gets the source line's vip_price when that is
                                // below its sale_price, not the promotional price.
                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(newSaleFlow, sflow.vip_price, itemA.plan_no, 2);
                                }

                                // The original keeps exactly the units the cap still covers, then
                                // it is priced like a fitting line.
                                sflow.sale_qnty = tempVipnewInqty;

                                dTemp = sflow.source_price * itemA.Result_Price;
                                if (itemA.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * itemA.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, itemA.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                // The cap is used up, so at most one clone is made here and every
                                // later line falls into the vip_price branch.
                                tempVipnewInqty = 0;
                            }
                            else
                            {
                                // Lines past the cap get vip_price when lower. They are tagged
                                // with this plan_no but are not marked "dd".
                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(sflow, sflow.vip_price, itemA.plan_no, 2);
                                }
                            }


                        }
                        // The clone is added after the foreach and goes through ResetSaleflow
                        // first, as in the split passes.
                        if (newSaleFlow != null)
                        {
                            PromotionHelper.ResetSaleflow(newSaleFlow, false);
                            listSaleFlow.Add(newSaleFlow);
                            newSaleFlow = null;
                        }
                    }
                }
            }

            //处理品牌促销
            dTemp = 0;
            dVipTemp = 0;
            dVipnewTemp = 0;
            // Every brand plan is applied in turn. For plans without the new-member flag, a later
            // plan can lower a line further, because each one applies only when it undercuts the
            // current sale_price.
            List<t_rm_plan_master> lstB = lstPlan.FindAll(a => a.range_flag == "B");
            foreach (t_rm_plan_master pmsterB in lstB)
            {
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    // Same line filters as range A: "C" lines, promote_flag "N", the product-gated
                    // en_dis rules, the item range and the card check.
                    if (sflow.promote_flag.Equals("N"))
                        continue;

                    //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                    if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                        || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                    {
                        if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                            continue;
                    }

                    if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                    {
                        if (sflow.en_dis != "1")
                            continue;
                    }

                    if (!CheckItemRange(stockNo, pmsterB, sflow, vipType, specPriceDt))
                        continue;
                    if (pmsterB.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "B", pmsterB.plan_no))
                        continue;

                    // Case-insensitive brand test: prefix when UseEqualForPP is off, exact when it
                    // is on. && binds tighter than ||, so the two halves cover separate settings.
                    if (!spCont.SParam.UseEqualForPP && !sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper())
                        || spCont.SParam.UseEqualForPP && !sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper()))
                        continue;

                    // Member price is considered only with byVipPrice and Multiple_Flag "1", as in
                    // range A.
                    dTemp = sflow.source_price * pmsterB.Result_Price;
                    if (byVipPrice && pmsterB.Multiple_Flag.Equals("1"))
                    {
                        dVipTemp = sflow.source_vip_price * pmsterB.Result_Price;
                        if (dVipTemp < dTemp)
                        {
                            dTemp = dVipTemp;
                        }
                    }
                    // dVipnewTemp sums over all brand plans, while dVipnewInqty ends as the cap of
                    // the plan whose line was counted last.
                    if (pmsterB.VipNew_Flag == "1")
                    {
                        dVipnewTemp = dVipnewTemp + sflow.sale_qnty;
                        dVipnewInqty = pmsterB.VipnewInqty;
                    }
                    else
                    {
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterB.plan_no, 2);
                            sflow.spec_flag = "dd";
                        }
                    }
                }
            }
            // Second pass, run when any new-member brand line was counted. For each line every
            // brand plan is tried. Plans whose cap covers the whole total, or that have a cap of
            // 0, discount directly; the others draw on the shared remaining cap.
            if (dVipnewTemp > 0)
            {
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    // Reset per line. It records what this line takes from the cap and is
                    // subtracted once all plans have been tried.
                    tempVipnewInqty = 0;
                    foreach (t_rm_plan_master pmsterB in lstB)
                    {
                        if (dVipnewTemp <= pmsterB.VipnewInqty || (pmsterB.VipnewInqty == 0))
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                            || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }

                            if (!CheckItemRange(stockNo, pmsterB, sflow, vipType, specPriceDt))
                                continue;
                            // In this pass CheckVipnewFlag is required for every plan, including
                            // plans without VipNew_Flag.
                            if (!CheckVipnewFlag(cardId, "B", pmsterB.plan_no))
                                continue;

                            if (!spCont.SParam.UseEqualForPP && !sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper())
                                || spCont.SParam.UseEqualForPP && !sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper()))
                                continue;
                            // Member price is weighed whenever Multiple_Flag is "1", regardless of
                            // byVipPrice.
                            dTemp = sflow.source_price * pmsterB.Result_Price;
                            if (pmsterB.Multiple_Flag.Equals("1"))
                            {
                                dVipTemp = sflow.source_vip_price * pmsterB.Result_Price;
                                if (dVipTemp < dTemp)
                                {
                                    dTemp = dVipTemp;
                                }
                            }
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterB.plan_no, 2);
                                sflow.spec_flag = "dd";

                            }
                        }
                        else
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                            || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }

                            if (!CheckItemRange(stockNo, pmsterB, sflow, vipType, specPriceDt))
                                continue;
                            if (!CheckVipnewFlag(cardId, "B", pmsterB.plan_no))
                                continue;

                            if (!spCont.SParam.UseEqualForPP && !sflow.item_brand.ToUpper().StartsWith(pmsterB.Buy_Item.ToUpper())
                                || spCont.SParam.UseEqualForPP && !sflow.item_brand.ToUpper().Equals(pmsterB.Buy_Item.ToUpper()))
                                continue;

                            // The line is within the remaining cap: it is discounted and its whole
                            // quantity is charged against the cap.
                            if (sflow.sale_qnty <= dVipnewInqty)
                            {
                                dTemp = sflow.source_price * pmsterB.Result_Price;
                                if (pmsterB.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * pmsterB.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterB.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                tempVipnewInqty = sflow.sale_qnty;
                            }

                            else if (sflow.sale_qnty > dVipnewInqty && dVipnewInqty > 0)
                            {
                                // The line straddles the remaining cap: the clone takes the excess
                                // units at vip_price when lower, and the original keeps the
                                // covered units at the promotional price.
                                newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                newSaleFlow.flow_id = 0;
                                newSaleFlow.sale_qnty = sflow.sale_qnty - dVipnewInqty;


                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(newSaleFlow, sflow.vip_price, pmsterB.plan_no, 2);
                                }

                                sflow.sale_qnty = dVipnewInqty;

                                dTemp = sflow.source_price * pmsterB.Result_Price;
                                if (pmsterB.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * pmsterB.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterB.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                // Charges exactly the rest of the cap, so the subtraction below
                                // brings it to 0.
                                tempVipnewInqty = dVipnewInqty;
                            }
                            else
                            {
                                // Cap exhausted: the line gets vip_price when that is lower,
                                // tagged with the plan but not marked "dd".
                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(sflow, sflow.vip_price, pmsterB.plan_no, 2);
                                }
                            }
                        }
                    }
                    // Charges the cap once per line. Example: cap 5 with lines of 3 and 4 units of
                    // the brand. The first line charges 3, leaving 2; the second splits and
                    // charges 2, leaving 0.
                    dVipnewInqty = dVipnewInqty - tempVipnewInqty;
                }
                // Appended once after the outer loop, since the list cannot grow while foreach
                // walks it.
                if (newSaleFlow != null)
                {
                    PromotionHelper.ResetSaleflow(newSaleFlow, false);
                    listSaleFlow.Add(newSaleFlow);
                    newSaleFlow = null;
                }
            }



            //处理分类促销

            dTemp = 0;
            dVipTemp = 0;
            dVipnewTemp = 0;
            // Class plans: the same two-stage scheme as brands, matching item_clsno by
            // case-insensitive prefix.
            List<t_rm_plan_master> lstC = lstPlan.FindAll(a => a.range_flag == "C");
            foreach (t_rm_plan_master pmsterC in lstC)
            {

                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (sflow.promote_flag.Equals("N"))
                        continue;
                    //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                    if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                        || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                    {
                        if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                            continue;
                    }

                    if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                    {
                        if (sflow.en_dis != "1")
                            continue;
                    }

                    if (!CheckItemRange(stockNo, pmsterC, sflow, vipType, specPriceDt))
                        continue;
                    // This check applies for every product, unlike the product-gated check above.
                    if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                        continue;
                    if (pmsterC.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "C", pmsterC.plan_no))
                        continue;
                    // Prefix test on the class code; non-matching lines are not priced or counted.
                    if (!sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper()))
                        continue;


                    dTemp = sflow.source_price * pmsterC.Result_Price;
                    if (byVipPrice && pmsterC.Multiple_Flag.Equals("1"))
                    {
                        dVipTemp = sflow.source_vip_price * pmsterC.Result_Price;
                        if (dVipTemp < dTemp)
                        {
                            dTemp = dVipTemp;
                        }
                    }
                    // New-member class plans only add to the total here; dVipnewInqty takes this
                    // plan's cap.
                    if (pmsterC.VipNew_Flag == "1")
                    {
                        dVipnewTemp = dVipnewTemp + sflow.sale_qnty;
                        dVipnewInqty = pmsterC.VipnewInqty;

                    }
                    else
                    {
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterC.plan_no, 2);
                            sflow.spec_flag = "dd";

                        }
                    }
                }
            }
            // Capped second pass for classes, the same as for brands: direct discounts when the
            // plan's cap covers the total, otherwise a shared cap drawn down line by line.
            if (dVipnewTemp > 0)
            {
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    // Per-line charge against the cap, applied after all class plans are tried.
                    tempVipnewInqty = 0;
                    foreach (t_rm_plan_master pmsterC in lstC)
                    {
                        if (dVipnewTemp <= pmsterC.VipnewInqty || (pmsterC.VipnewInqty == 0))
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                            || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }
                            if (!CheckItemRange(stockNo, pmsterC, sflow, vipType, specPriceDt))
                                continue;
                            if (!CheckVipnewFlag(cardId, "C", pmsterC.plan_no))
                                continue;
                            if (!sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper()))
                                continue;

                            dTemp = sflow.source_price * pmsterC.Result_Price;
                            if (pmsterC.Multiple_Flag.Equals("1"))
                            {
                                dVipTemp = sflow.source_vip_price * pmsterC.Result_Price;
                                if (dVipTemp < dTemp)
                                {
                                    dTemp = dVipTemp;
                                }
                            }
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterC.plan_no, 2);
                                sflow.spec_flag = "dd";

                            }
                        }
                        else
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                            || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }

                            if (!CheckItemRange(stockNo, pmsterC, sflow, vipType, specPriceDt))
                                continue;
                            if (!CheckVipnewFlag(cardId, "C", pmsterC.plan_no))
                                continue;
                            if (!sflow.item_clsno.ToUpper().StartsWith(pmsterC.Buy_Item.ToUpper()))
                                continue;

                            // Within the remaining cap: discounted and fully charged.
                            if (sflow.sale_qnty <= dVipnewInqty)
                            {
                                dTemp = sflow.source_price * pmsterC.Result_Price;
                                if (pmsterC.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * pmsterC.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterC.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                tempVipnewInqty = sflow.sale_qnty;
                            }

                            else if (sflow.sale_qnty > dVipnewInqty && dVipnewInqty > 0)
                            {
                                // Straddles the cap: the excess goes to a clone priced at
                                // vip_price when lower.
                                newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                newSaleFlow.flow_id = 0;
                                newSaleFlow.sale_qnty = sflow.sale_qnty - dVipnewInqty;


                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(newSaleFlow, sflow.vip_price, pmsterC.plan_no, 2);
                                }

                                sflow.sale_qnty = dVipnewInqty;

                                dTemp = sflow.source_price * pmsterC.Result_Price;
                                if (pmsterC.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * pmsterC.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterC.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                tempVipnewInqty = dVipnewInqty;
                            }
                            else
                            {
                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(sflow, sflow.vip_price, pmsterC.plan_no, 2);
                                }
                            }
                        }
                    }
                    // Reduces the shared cap by what this line consumed.
                    dVipnewInqty = dVipnewInqty - tempVipnewInqty;
                }
                // The clone is added once the outer enumeration has ended.
                if (newSaleFlow != null)
                {
                    PromotionHelper.ResetSaleflow(newSaleFlow, false);
                    listSaleFlow.Add(newSaleFlow);
                    newSaleFlow = null;
                }
            }
            //处理子商品促销
            dTemp = 0;
            dVipTemp = 0;
            dVipnewTemp = 0;
            // Supplier plans match sup_no exactly, ignoring case. No card check is made in this
            // range.
            List<t_rm_plan_master> lstS = lstPlan.FindAll(a => a.range_flag == "S");
            foreach (t_rm_plan_master pmsterS in lstS)
            {
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (sflow.promote_flag.Equals("N"))
                        continue;
                    // 开狄威机，取消优惠需重置下 积分商品默认不参加活动
                    if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                        || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                    {
                        if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                            continue;
                    }

                    if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                    {
                        if (sflow.en_dis != "1")
                            continue;
                    }

                    if (!CheckItemRange(stockNo, pmsterS, sflow, vipType, specPriceDt))
                        continue;
                    // Applies for every product, as in the class range.
                    if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                        continue;

                    if (!sflow.sup_no.ToUpper().Equals(pmsterS.Buy_Item.ToUpper()))
                        continue;


                    // Same multiplier and optional member price as the other ranges.
                    dTemp = sflow.source_price * pmsterS.Result_Price;
                    if (byVipPrice && pmsterS.Multiple_Flag.Equals("1"))
                    {
                        dVipTemp = sflow.source_vip_price * pmsterS.Result_Price;
                        if (dVipTemp < dTemp)
                        {
                            dTemp = dVipTemp;
                        }
                    }
                    if (pmsterS.VipNew_Flag == "1")
                    {
                        dVipnewTemp = dVipnewTemp + sflow.sale_qnty;
                        dVipnewInqty = pmsterS.VipnewInqty;
                    }
                    else
                    {
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterS.plan_no, 2);
                            sflow.spec_flag = "dd";

                        }
                    }
                }
            }
            //处理商品促销
            dTemp = 0;
            dVipTemp = 0;
            dVipnewTemp = 0;
            tempVipnewInqty = 0;
            // Item plans here match item_no by prefix, unlike the exact match used for the locked
            // item below.
            List<t_rm_plan_master> lstI = lstPlan.FindAll(a => a.range_flag == "I");
            foreach (t_rm_plan_master pmsterI in lstI)
            {

                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (sflow.promote_flag.Equals("N"))
                        continue;

                    //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                    if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                        || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                    {
                        if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                            continue;
                    }

                    if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                    {
                        if (sflow.en_dis != "1")
                            continue;
                    }

                    if (!CheckItemRange(stockNo, pmsterI, sflow, vipType, specPriceDt))
                        continue;
                    if (pmsterI.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "I", pmsterI.plan_no))
                        continue;
                    // Prefix test: any code starting with Buy_Item, ignoring case, takes part.
                    if (!sflow.item_no.ToUpper().StartsWith(pmsterI.Buy_Item.ToUpper()))
                        continue;
                    dTemp = sflow.source_price * pmsterI.Result_Price;
                    if (byVipPrice && pmsterI.Multiple_Flag.Equals("1"))
                    {
                        dVipTemp = sflow.source_vip_price * pmsterI.Result_Price;
                        if (dVipTemp < dTemp)
                        {
                            dTemp = dVipTemp;
                        }
                    }
                    // New-member item plans only count here; the capped pass below prices them.
                    if (pmsterI.VipNew_Flag == "1")
                    {
                        dVipnewTemp = dVipnewTemp + sflow.sale_qnty;
                        dVipnewInqty = pmsterI.VipnewInqty;

                    }
                    else
                    {
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterI.plan_no, 2);
                            sflow.spec_flag = "dd";

                        }
                    }
                }
            }

            // Capped second pass for item plans, the same as for brands and classes.
            if (dVipnewTemp > 0)
            {
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    // Per-line charge against the shared cap, applied after all item plans are
                    // tried.
                    tempVipnewInqty = 0;
                    foreach (t_rm_plan_master pmsterI in lstI)
                    {
                        if (dVipnewTemp <= pmsterI.VipnewInqty || (pmsterI.VipnewInqty == 0))
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;

                            //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                            || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }
                            if (!CheckItemRange(stockNo, pmsterI, sflow, vipType, specPriceDt))
                                continue;
                            if (!CheckVipnewFlag(cardId, "I", pmsterI.plan_no))
                                continue;
                            if (!sflow.item_no.ToUpper().StartsWith(pmsterI.Buy_Item.ToUpper()))
                                continue;

                            dTemp = sflow.source_price * pmsterI.Result_Price;
                            if (pmsterI.Multiple_Flag.Equals("1"))
                            {
                                dVipTemp = sflow.source_vip_price * pmsterI.Result_Price;
                                if (dVipTemp < dTemp)
                                {
                                    dTemp = dVipTemp;
                                }
                            }
                            if (dTemp < sflow.sale_price)
                            {
                                //设置零售价为折后价格
                                PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterI.plan_no, 2);
                                sflow.spec_flag = "dd";
                            }

                        }
                        else
                        {
                            if (sflow.sell_way == "C")
                                continue;

                            if (sflow.promote_flag.Equals("N"))
                                continue;
                            // 开狄威机，取消优惠需重置下 积分商品默认不参加活动
                            if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                            || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                            {
                                if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                                    continue;
                            }

                            if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                            {
                                if (sflow.en_dis != "1")
                                    continue;
                            }

                            if (!CheckItemRange(stockNo, pmsterI, sflow, vipType, specPriceDt))
                                continue;
                            if (!CheckVipnewFlag(cardId, "I", pmsterI.plan_no))
                                continue;
                            if (!sflow.item_no.ToUpper().StartsWith(pmsterI.Buy_Item.ToUpper()))
                                continue;

                            // Within the remaining cap: discounted and fully charged.
                            if (sflow.sale_qnty <= dVipnewInqty)
                            {
                                dTemp = sflow.source_price * pmsterI.Result_Price;
                                if (pmsterI.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * pmsterI.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterI.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                tempVipnewInqty = sflow.sale_qnty;
                            }

                            else if (sflow.sale_qnty > dVipnewInqty && dVipnewInqty > 0)
                            {
                                // Straddles the cap: the clone takes the excess at vip_price when
                                // lower, and the original keeps the covered units.
                                newSaleFlow = sflow.Clone() as t_rm_saleflow;
                                newSaleFlow.flow_id = 0;
                                newSaleFlow.sale_qnty = sflow.sale_qnty - dVipnewInqty;


                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(newSaleFlow, sflow.vip_price, pmsterI.plan_no, 2);
                                }

                                sflow.sale_qnty = dVipnewInqty;

                                dTemp = sflow.source_price * pmsterI.Result_Price;
                                if (pmsterI.Multiple_Flag.Equals("1"))
                                {
                                    dVipTemp = sflow.source_vip_price * pmsterI.Result_Price;
                                    if (dVipTemp < dTemp)
                                    {
                                        dTemp = dVipTemp;
                                    }
                                }
                                if (dTemp < sflow.sale_price)
                                {
                                    //设置零售价为折后价格
                                    PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterI.plan_no, 2);
                                    sflow.spec_flag = "dd";

                                }
                                tempVipnewInqty = dVipnewInqty;
                            }
                            else
                            {
                                if (sflow.vip_price < sflow.sale_price)
                                {
                                    PromotionHelper.SetResultToSaleflow(sflow, sflow.vip_price, pmsterI.plan_no, 2);
                                }
                            }
                        }
                    }
                    // Reduces the remaining cap by this line's charge.
                    dVipnewInqty = dVipnewInqty - tempVipnewInqty;
                }
                // Single append after the enumeration, as in the other capped passes.
                if (newSaleFlow != null)
                {
                    PromotionHelper.ResetSaleflow(newSaleFlow, false);
                    listSaleFlow.Add(newSaleFlow);
                    newSaleFlow = null;
                }
            }



            //锁定商品买得卡烟促销

            if (curSale.promote_flag.Equals("N"))
            {
                // By now every range pass has already repriced the list, so false reports only
                // that the locked-item step was skipped.
                return false;
            }
            dTemp = 0;
            dVipTemp = 0;
            dVipnewTemp = 0;
            tempVipnewInqty = 0;

            t_rm_plan_master pmsterII = lstPlan.Find(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == curSale.item_no.ToUpper());
            if (pmsterII != null)
            {
                foreach (t_rm_saleflow sflow in listSaleFlow)
                {
                    if (sflow.sell_way == "C")
                        continue;

                    if (sflow.promote_flag.Equals("N"))
                        continue;

                    //开狄威机，取消优惠需重置下 积分商品默认不参加活动
                    if (spCont.SParam.ProductId == "hbposv10" || spCont.SParam.ProductId == "hbposv11"
                        || spCont.SParam.ProductId == "okbh11" || spCont.SParam.ProductId == "hbposev9")
                    {
                        if (spCont.SParam.IsUnenDisNodis && sflow.en_dis != "1")
                            continue;
                    }

                    if ("/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId) >= 0)
                    {
                        if (sflow.en_dis != "1")
                            continue;
                    }

                    if (!CheckItemRange(stockNo, pmsterII, sflow, vipType, specPriceDt))
                        continue;
                    if (pmsterII.VipNew_Flag == "1" && !CheckVipnewFlag(cardId, "I", pmsterII.plan_no))
                        continue;
                    // Exact match on the current item, not the prefix test used by the item range
                    // above.
                    if (!sflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper()))
                        continue;

                    // Same multiplier and optional member price, applied below sale_price and
                    // marked "dd".
                    dTemp = sflow.source_price * pmsterII.Result_Price;
                    if (byVipPrice && pmsterII.Multiple_Flag.Equals("1"))
                    {
                        dVipTemp = sflow.source_vip_price * pmsterII.Result_Price;
                        if (dVipTemp < dTemp)
                        {
                            dTemp = dVipTemp;
                        }
                    }
                    if (pmsterII.VipNew_Flag == "1")
                    {
                        dVipnewTemp = dVipnewTemp + sflow.sale_qnty;
                        dVipnewInqty = pmsterII.VipnewInqty;
                    }
                    else
                    {
                        if (dTemp < sflow.sale_price)
                        {
                            //设置零售价为折后价格
                            PromotionHelper.SetResultToSaleflow(sflow, dTemp, pmsterII.plan_no, 2);
                            sflow.spec_flag = "dd";

                        }
                    }
                }
            }

            // True means the locked-item step ran, whether or not a plan matched.
            return true;
        }

        /// <summary>
        /// 效验商品范围
        /// </summary>
        /// <param name="stockNo">精品货柜号</param>
        /// <param name="plan">促销方案</param>
        /// <param name="item">热扫的销售表</param>
        /// <param name="vipType">会员类型</param>
        /// <returns>true:满足范围 false:不满足 </returns>
        private bool CheckItemRange(string stockNo, t_rm_plan_master plan, t_rm_saleflow item, string vipType, DataTable specPriceDt = null)
        {
            // Decides whether a line may join the plan. With IsPsNoPu set, any line that has a row
            // in a special price source at this moment is rejected before the plan lists are
            // checked.
            if (spCont.SParam.IsPsNoPu)
            {
                //获取早市价格
                if (specPriceDt != null)
                {
                    // Quotes inside item_no are doubled so the DataTable.Select filter stays a
                    // single string literal. Any matching row rejects the line.
                    if (specPriceDt.Select("item_no = '" + (item.item_no ?? string.Empty).Replace("'", "''") + "'").Length > 0)
                    {
                        return false;
                    }
                }
                else
                {
                    // With no table supplied, the lookup is passed the current time of day as
                    // HH:mm:ss text, so the result can change during the day.
                    string curTime = DateTime.Now.ToString("HH:mm:ss");
                    DataTable dtPrice = new DataTable();
                    // The server source answers only when connected and local item lookup is not
                    // forced; otherwise the local source does.
                    if (spCont.SParam.SGConn.IsConnectServer && !spCont.SParam.IsItemQLocal)
                    {
                        dtPrice = spCont.SParam.SGConn.ServerDal.GetPSPrice(stockNo, item.item_no, curTime, vipType);
                    }
                    else
                    {
                        dtPrice = spCont.SParam.SGConn.LocalDal.GetPSPrice(stockNo, item.item_no, curTime, vipType);
                    }

                    // Any returned row counts as a special price and excludes the line from the
                    // promotion.
                    if (dtPrice != null && dtPrice.Rows.Count > 0)
                    {
                        return false;
                    }
                }
            }

            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中
            //检查卖出商品编码是否不包含在扩展促销计划允许的范围内
            if (plan.ExtItems != null && plan.ExtItems.Contains(item.item_no.Trim()))
                return false;

            //检查卖出商品编码是否包含在计划商品详情表t_rm_plan_detail的item_no字段中（该促销仅允许范围内的商品参加）
            //检查卖出商品编码是否不包含在促销计划允许的范围内
            if (plan.OnlItems != null && plan.OnlItems.Count > 0 && !plan.OnlItems.Contains(item.item_no.Trim()))
                return false;

            // Reached when no special price blocks the line, its trimmed code is not in ExtItems,
            // and OnlItems is null, empty or contains it.
            return true;
        }

        /// <summary>
        /// 检查新会员要求
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="range"></param>
        /// <param name="rangeitem"></param>
        /// <returns></returns>
        private bool CheckVipnewFlag(string cardId, string range, string rangeitem)
        {
            // Decides whether a card may use a new-member plan. A blank card id fails at once.
            if (cardId == string.Empty)
            {
                return false;
            }
            else
            {
                // The range letter and the plan_no are passed to the server's CheckVipisnew.
                // Without a server connection the check always fails, so new-member plans never
                // apply offline.
                if (spCont.SParam.SGConn.IsConnectServer)
                {
                    //检查是否新会员
                    var result = spCont.SParam.SGConn.ServerDal.CheckVipisnew(cardId, range, rangeitem);
                    // A reply that converts by SISString.TryStr to the card id itself fails the
                    // check; any other reply lets the card pass.
                    if (SISString.TryStr(result) == cardId)
                        return false;
                }
                else
                {
                    return false;
                }
            }
            // Reached only when connected and the server reply differs from the card id.
            return true;
        }
    }
}
