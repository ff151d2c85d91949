/*
 * Applies a fixed-total group price to sale lines: it keeps the lines inside a plan's range, finds
 * a set whose quantity equals the plan's quantity and whose money reaches the plan's total, and
 * scales each chosen price so the set sells for that total. Both ExecResultFH overloads run this
 * pipeline, one from arguments and one from the ListSaleFlow and Master fields; each calls
 * GetPromotionItems, which falls back to SplitItem, then prices the set, moves leftover rounding
 * onto one line, and repeats when Multiple_Flag is 1. Splits add rows to the sale list and change
 * originals in place. Every exit sets Finish under flock.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace PubConsole
{
    /// <summary>
    /// 带折扣
    /// </summary>
    public class PromoteForFH
    {
        /// <summary>
        /// 符合条件的数据
        /// </summary>
        public List<t_rm_saleflow> ListSaleFlow;

        /// <summary>
        /// 促销方案
        /// </summary>
        public t_rm_plan_master Master;

        /// <summary>
        /// Set to true under flock on every return and again in each finally block, also after an
        /// exception; nothing in this class sets it back to false.
        /// </summary>
        public bool Finish;

        /// <summary>
        /// Settings object read throughout (special-price joining, ProductId, brand matching mode,
        /// rounding flag), fetched once by the field initializer when the instance is built; one
        /// pricing branch of the first overload writes IsPromCaculate4Decimal on it for the length
        /// of a call.
        /// </summary>
        SpContext spCont = SpContext.GetMcContext();

        /// <summary>
        /// Lock object guarding the writes to Finish; it is public, so code outside the class can
        /// take the same lock when reading Finish.
        /// </summary>
        public object flock = new object();

        /// <summary>
        /// Returns true once its own group is found and priced, and false when no group qualifies,
        /// the basis total is zero or the plan total is not below it. Lines in listSaleFlow are
        /// repriced in place and split rows may be appended to it. newqty counts applications
        /// already made in this recursion chain and defaults to 0. Exceptions from the helpers are
        /// not caught here.
        /// </summary>
        public bool ExecResultFH(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master,int newqty = 0)
        {
            try
            {

                // Candidate lines for this plan: a line from listSaleFlow is added only if none of
                // the checks below skips it, so the checks act as one AND chain. The same list is
                // later searched again during fine-tuning for a line that can absorb a remainder.
                List<t_rm_saleflow> items = new List<t_rm_saleflow>();
                foreach (t_rm_saleflow t in listSaleFlow)
                {
                    //特价商品、积分换购商品不做促销 与PR
                    if (t.sell_way == "C" || t.is_sale_gift || t.sell_way == "B")
                    {
                        continue;
                    }
                    //是否参与特价商品促促销
                    if (!spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && t.sale_price < t.source_price)
                    {
                        continue;
                    }
                    //组隔断是否不参与特价商品
                    if (!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex 
                        && t.spec_flag != "pv" && t.spec_flag != "^pv" 
                        && t.sale_price < t.source_price)
                    {
                        // Discounted lines (sale_price below source_price): with
                        // IsSpePriceJoinFull and IsSpePriceJoinFullex both off the check above
                        // drops them; with only IsSpePriceJoinFullex on this check keeps them only
                        // when spec_flag is pv or ^pv; with IsSpePriceJoinFull on neither check
                        // drops them.
                        continue;
                    }
                    //原价商品参与折扣
                    if (t.promote_flag == "N")
                    {
                        continue;
                    }
                    //已参与此促销的商品
                    if (t.plan_no == master.plan_no)
                    {
                        // Lines already carrying this plan's plan_no are left out, so a repeat
                        // pass under Multiple_Flag works only on lines without this plan_no,
                        // matching the totals test near the end.
                        continue;
                    }
                    //estore10不处理已参见过组隔断的商品
                    if (spCont.SParam.ProductId.ToLower() == "estore10" && !spCont.SParam.is_PopSel && !string.IsNullOrEmpty(t.spec_flag) && (t.spec_flag == "fh" || t.spec_flag == "mh"))
                    { 
                        // For the ProductId tested here, without is_PopSel, lines whose spec_flag
                        // is fh or mh are skipped; those are the values the pricing loop writes
                        // into spec_flag (rule_no in lower case) for FH and MH plans, so such
                        // lines are not priced again by a plan of either rule.
                        continue;
                    }
                    //条件为品牌则全匹配
                    if (master.range_flag == "B")
                    {
                        if (master.rule_no == "MH")
                        {
                            // MH rules match class and brand against the DtMixRange table instead
                            // of Buy_Item; the class range below uses the same call for MH.
                            if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (spCont.SParam.UseEqualForPP)
                            {
                                if (!t.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                {
                                    continue;
                                }

                            }
                            else
                            {
                                if (!t.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    //条件为类则全匹配
                    if (master.range_flag == "C")
                    {
                        if (master.rule_no == "MH")
                        {
                            if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Class ranges on non-MH rules always use a case-insensitive prefix
                            // match, whatever UseEqualForPP says: Buy_Item 01 admits class 0102
                            // and 01 but not 1001.
                            if (!t.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                            {
                                continue;
                            }
                        }
                    }
                    //条件为货品则匹配
                    if (master.range_flag == "I")
                    {
                        if (master.rule_no == "MH" && master.range_flag == "I")
                        {
                            // For MH item ranges, Buy_Item holds several item numbers joined
                            // by "|", and the item number must equal one of them.
                            if (!PromotionHelper.IsExists(t.item_no, master.Buy_Item, true))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Other rules need item_no to equal Buy_Item ignoring case, so such a
                            // plan admits exactly one item number.
                            if (!t.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                            {
                                continue;
                            }
                        }
                    }
                    // Mixed ranges check class and brand against DtMixRange for every rule;
                    // cross_flag 1 switches to the IsExistsForCrossCB helper.
                    if (master.range_flag == "M")
                    {
                        if (master.cross_flag == "1")
                        {
                            if (!PromotionHelper.IsExistsForCrossCB(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                    }
                    // When OnlItems has entries, only those item numbers qualify; item_no is
                    // trimmed and upper-cased before the lookup, so entries must be held in that
                    // form to match.
                    if (master.OnlItems.Count > 0)
                    {
                        if (!master.OnlItems.Contains(t.item_no.Trim().ToUpper()))
                        {
                            continue;
                        }
                    }
                    // ExtItems removes item numbers, compared in the same trimmed upper-case form;
                    // it runs after the range checks, so an excluded item is dropped even when its
                    // range matches, and an item in both lists is dropped.
                    if (master.ExtItems.Count > 0)
                    {
                        if (master.ExtItems.Contains(t.item_no.Trim().ToUpper()))
                        {
                            continue;
                        }
                    }
                    items.Add(t);
                }
                // Buy_Qty_Money is passed as the required quantity and Result_Price as the amount
                // the group's sale_money must reach; null means no group. The search sorts items
                // in place and may split lines, appending the split rows to listSaleFlow.
                List<t_rm_saleflow> result = GetPromotionItems(items, master.Buy_Qty_Money, master.Result_Price, listSaleFlow);
                if (result == null)
                {
                    {
                        // Second attempt when the first search fails and IsSpePriceJoinFull is on:
                        // listSaleFlow is scanned again for discounted lines only, with the same
                        // gift, flag, range and item-list checks, and new ones are appended to
                        // items before searching once more.
                        if (result == null && spCont.SParam.IsSpePriceJoinFull)
                        {
                            foreach (t_rm_saleflow t in listSaleFlow)
                            {
                                //特价商品、积分换购商品不做促销 与PR
                                if (t.sell_way == "C" || t.is_sale_gift || t.sell_way == "B")
                                {
                                    continue;
                                }
                                //只处理特价商品
                                if (t.sale_price >= t.source_price)
                                {
                                    // Inverse of the main filter's price test: lines at or above
                                    // source_price are skipped because this pass exists only to
                                    // add discounted lines.
                                    continue;
                                }
                                //原价商品参与折扣
                                if (t.promote_flag == "N")
                                {
                                    continue;
                                }
                                //已参与此促销的商品
                                if (t.plan_no == master.plan_no)
                                {
                                    continue;
                                }
                                //estore10不处理已参见过组隔断的商品
                                if (spCont.SParam.ProductId.ToLower() == "estore10" && !spCont.SParam.is_PopSel && !string.IsNullOrEmpty(t.spec_flag) && (t.spec_flag == "fh" || t.spec_flag == "mh"))
                                { 
                                    continue;
                                }
                                //条件为品牌则全匹配
                                if (master.range_flag == "B")
                                {
                                    if (master.rule_no == "MH")
                                    {
                                        if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                    else 
                                    {
                                        if (spCont.SParam.UseEqualForPP)
                                        {
                                            if (!t.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                            {
                                                continue;
                                            }

                                        }
                                        else
                                        {
                                            if (!t.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                                //条件为类则全匹配
                                if (master.range_flag == "C")
                                {
                                    if (master.rule_no == "MH")
                                    {
                                        if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!t.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                //条件为货品则匹配
                                if (master.range_flag == "I")
                                {
                                    if (master.rule_no == "MH" && master.range_flag == "I")
                                    {
                                        if (!PromotionHelper.IsExists(t.item_no, master.Buy_Item, true))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!t.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                if (master.range_flag == "M")
                                {
                                    if (master.cross_flag == "1")
                                    {
                                        if (!PromotionHelper.IsExistsForCrossCB(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                if (master.OnlItems.Count > 0)
                                {
                                    if (!master.OnlItems.Contains(t.item_no.Trim().ToUpper()))
                                    {
                                        continue;
                                    }
                                }
                                if (master.ExtItems.Count > 0)
                                {
                                    if (master.ExtItems.Contains(t.item_no.Trim().ToUpper()))
                                    {
                                        continue;
                                    }
                                }


                                // A line is appended only if items has no entry with the same
                                // flow_id and item_no, so lines the first pass already holds are
                                // not counted twice in the quantity and money totals.
                                if (items.FindIndex(a => a.flow_id == t.flow_id && a.item_no == t.item_no) < 0)
                                {
                                    items.Add(t);
                                }
                            }
                            result = GetPromotionItems(items, master.Buy_Qty_Money, master.Result_Price, listSaleFlow);
                        }
                    }
                }
                // No group even after the second attempt: Finish is set and false is returned
                // without touching prices.
                if (result == null)
                {
                    lock (flock)
                    {
                        Finish = true;
                    }
                    return false;
                }
                // rule_no in lower case becomes spec_flag on every priced line; the
                // ProductId-specific filter above reads fh and mh from it.
                string spec_flag = master.rule_no.ToLower();
                decimal totalAmt = 0;
                // Pricing basis: source money when pub_flag and IsPromotionSourceCx are both true,
                // or pub_flag is false and orgi_compute is true; otherwise current sale money. The
                // same test picks source_price or sale_price per line below, so the total and the
                // unit prices share one basis.
                if ((master.pub_flag && spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute))
                {
                    totalAmt = result.Sum(t =>
                    {
                        return t.source_money;
                    });
                }
                else
                {
                    totalAmt = result.Sum(t =>
                    {
                        return t.sale_money;
                    });

                }
                // A zero basis total would make the rate a division by zero, so the plan is
                // declined instead.
                if (totalAmt == 0)
                {
                    lock (flock)
                    {
                        Finish = true;
                    }
                    return false;
                }
                // Scale factor for every chosen line: a group worth 150 under a Result_Price of
                // 100 gives 100 / 150 = 0.6667 (decimal division), so a line priced 60 drops to
                // about 40.
                decimal rate = master.Result_Price / totalAmt;
                // A rate of 1 or more means the group already costs no more than the plan price on
                // this basis, so applying it would keep or raise prices; the plan is declined.
                if (rate >= 1)
                {
                    lock (flock)
                    {
                        Finish = true;
                    }
                    return false;
                }
                decimal resultAmt = 0;
                // Each chosen line passes its basis unit price times rate, with plan_no, to
                // SetResultToSaleflow; ProductId decides whether the extra argument 4 is added.
                for (int i = 0; i < result.Count; i++)
                {
                    if ((master.pub_flag && spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute))
                    {
                        resultAmt = result[i].source_price * rate;
                    }
                    else
                    {
                        resultAmt = result[i].sale_price * rate;
                    }
                    // ProductId is matched by substring search in a slash-separated list, so any
                    // id that appears inside a listed name also takes that branch; the numeric id
                    // in the next test is compared by exact equality.
                    if ("estore10/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
                    {
                        PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no);
                    }
                    else if ("hbposv10/hbposv11/okbh11/issabmyv7/isszmv10/hbposev9/hbposepro".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0 || spCont.SParam.ProductId == "62")
                    {
                        //10用户反映时数量少折扣不同 不报错临时修改
                        if (spCont.SParam.IsPromCaculate4Decimal && result.Count > 1)
                        {
                            // With IsPromCaculate4Decimal on and more than one line in the group,
                            // the setting is switched off around this one call and switched back
                            // on afterwards; a one-line group keeps it on.
                            spCont.SParam.IsPromCaculate4Decimal = false;
                            PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no);
                            spCont.SParam.IsPromCaculate4Decimal = true;
                        }
                        else
                        {
                            PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no);
                        }
                    }
                    else if (spCont.SParam.ProductId == "sxposflag10")
                    {
                        // For the ProductId in this branch the extra 4 is passed when the group
                        // has one line or Result_Price has a fractional part, e.g. 99.5 gives 99.5
                        // - 99 > 0; a whole total such as 100 over several lines uses the call
                        // without it.
                        if (result.Count == 1)
                        {
                            PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no, 4);
                        }
                        else
                        {
                            if(master.Result_Price-(int)master.Result_Price >0)
                            {
                                PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no, 4);
                            }
                            else
                            {
                                PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no);
                            }
                        }
                    }
                    else
                    {
                        PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no, 4);
                    }
                    result[i].spec_flag = spec_flag;//组隔断
                }
                // Recomputed after pricing because the per-line results need not add up exactly to
                // Result_Price; the branch below moves any remainder onto one line.
                decimal saleAmt = result.Sum(t =>
                {
                    return t.sale_money;
                });
                // Fine-tuning tries, in order: a direct tweak of a lone line, a quantity-1 group
                // line, splitting one unit off a larger group line, the same two moves on any line
                // in items, and finally a re-rounded price on the first group line; only the first
                // move that applies is made.
                if (saleAmt != master.Result_Price)
                {
                    LogWriter.WriteLog("微调开始," + "微调金额：" + (master.Result_Price - saleAmt) + ",plan_no:" + master.plan_no + ",Result_Price:" + 
                        master.Result_Price + ",saleAmt:" + saleAmt);

                    bool success = false;
                    // First move, only for a one-line group whose difference is under 0.01: the
                    // difference goes into sale_money and pref_amt is rebuilt from source_money,
                    // while sale_price stays as it was, e.g. 99.996 becomes 100. A sum of exactly
                    // zero is skipped, leaving success false for the later moves.
                    if (Math.Abs(saleAmt - master.Result_Price) < 0.01M && result.Count == 1)
                    {
                        decimal amt = master.Result_Price - saleAmt;

                        for (int i = 0; i < result.Count; i++)
                        {
                            if (Math.Abs(result[i].sale_money + amt) > 0)
                            {
                                result[i].sale_money += amt;
                                result[i].pref_amt = result[i].source_money - result[i].sale_money;
                                success = true;
                                break;
                            }
                        }
                    }
                    if (!success)
                    {
                        // Second move: the first group line with quantity exactly 1 absorbs the
                        // whole difference and its unit price follows its money. E.g. lines of
                        // 33.33 (qty 1) and 66.66 (qty 2) sum to 99.99 against 100, so the first
                        // becomes 33.34 and pref_amt is recomputed from prices.
                        int index = -1;
                        for (int i = 0; i < result.Count; i++)
                        {
                            if (result[i].sale_qnty == 1)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index != -1)
                        {
                            result[index].sale_money += master.Result_Price - saleAmt;
                            result[index].sale_price = result[index].sale_money / result[index].sale_qnty;
                            result[index].pref_amt = (result[index].source_price - result[index].sale_price) * result[index].sale_qnty;
                            LogWriter.WriteLog("标识1：货号," + result[index].item_no);
                        }
                        else
                        {
                            // Third move: no group line has quantity 1, so one unit of the first
                            // line with quantity above 1 becomes a new row (flow_id 0) carrying
                            // the difference. E.g. a single line of qty 3 at 33.33 (99.99) against
                            // 100 becomes qty 2 at 66.66 plus a new row of 33.34.
                            index = result.FindIndex(a => a.sale_qnty > 1);
                            if (index != -1)
                            {
                                t_rm_saleflow model = result[index].Clone() as t_rm_saleflow;
                                model.flow_id = 0;
                                model.sale_qnty = 1;
                                model.sale_money = model.sale_qnty * model.sale_price + (master.Result_Price - saleAmt);
                                model.sale_price = model.sale_money;
                                model.source_money = model.sale_qnty * model.source_price;
                                model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                                // The split row is added to listSaleFlow only, not to result or
                                // items.
                                listSaleFlow.Add(model);
                                // The remaining row keeps its unit price; its quantity, money,
                                // source money and pref_amt are rebuilt for one unit fewer.
                                result[index].sale_qnty--;
                                result[index].sale_money = result[index].sale_qnty * result[index].sale_price;
                                result[index].source_money = result[index].sale_qnty * result[index].source_price;
                                result[index].pref_amt = result[index].sale_qnty * (result[index].source_price - result[index].sale_price);
                                LogWriter.WriteLog("标识2：货号," + result[index].item_no);
                            }
                            else
                            {
                                //折扣单价为0 数量大于1
                                index = items.FindIndex(a => a.sale_qnty == 1 && a.sale_money - Math.Abs(master.Result_Price - saleAmt) > 0);
                                // Fourth move, reached only when no group line has quantity 1 or
                                // more: a quantity-1 line anywhere in items whose sale_money
                                // exceeds the size of the difference absorbs it, so its money
                                // stays above zero after the change.
                                if (index != -1)
                                {
                                    items[index].sale_money += master.Result_Price - saleAmt;
                                    items[index].sale_price = items[index].sale_money / items[index].sale_qnty;
                                    items[index].source_money = items[index].sale_qnty * items[index].source_price;
                                    items[index].pref_amt = (items[index].source_price - items[index].sale_price) * items[index].sale_qnty;
                                    // A candidate outside the group may carry no plan; it is then
                                    // stamped with this plan_no and spec_flag so it is marked as
                                    // priced by this plan, while a line already under another plan
                                    // keeps that plan.
                                    if (string.IsNullOrEmpty(items[index].plan_no))
                                    {
                                        items[index].plan_no = master.plan_no;
                                        items[index].spec_flag = spec_flag;
                                    }
                                    LogWriter.WriteLog("标识3：货号," + items[index].item_no);
                                }
                                else
                                {
                                    // Fifth move: the same one-unit split as the third, on a
                                    // candidate line with quantity above 1 whose money covers the
                                    // difference; the new row is stamped with this plan_no and
                                    // spec_flag, while the reduced original keeps its own.
                                    index = items.FindIndex(a => a.sale_qnty > 1 && a.sale_money - Math.Abs(master.Result_Price - saleAmt) > 0);
                                    if (index != -1)
                                    {
                                        t_rm_saleflow model = items[index].Clone() as t_rm_saleflow;
                                        model.flow_id = 0;
                                        model.sale_qnty = 1;
                                        model.sale_money = model.sale_qnty * model.sale_price + (master.Result_Price - saleAmt);
                                        model.sale_price = model.sale_money;
                                        model.source_money = model.sale_qnty * model.source_price;
                                        model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                                        model.plan_no = master.plan_no;
                                        model.spec_flag = spec_flag;
                                        listSaleFlow.Add(model);
                                        items[index].sale_qnty--;
                                        items[index].sale_money = items[index].sale_qnty * items[index].sale_price;
                                        items[index].source_money = items[index].sale_qnty * items[index].source_price;
                                        items[index].pref_amt = items[index].sale_qnty * (items[index].source_price - items[index].sale_price);
                                        LogWriter.WriteLog("标识4：货号," + items[index].item_no);
                                    }
                                    else
                                    {
                                        // Last move: the first group line takes the difference,
                                        // its unit price is rounded to 4 places away from zero and
                                        // its money rebuilt from that price, so the total can
                                        // still differ slightly. E.g. qty 0.3 with money 10 gives
                                        // price 33.3333 and money 9.99999.
                                        LogWriter.WriteLog("标识5：" + result[0].sale_money + "," + result[0].sale_price + "," + result[0].sale_qnty);
                                        result[0].sale_money += master.Result_Price - saleAmt;
                                        result[0].sale_price = Math.Round(result[0].sale_money / result[0].sale_qnty, 4,MidpointRounding.AwayFromZero);
                                        //update5.5.7.0701-因订单单价精度只有4位 此处的直接四舍五入后相等的情况
                                        result[0].sale_money = result[0].sale_price * result[0].sale_qnty;
                                        result[0].source_money = result[0].sale_qnty * result[0].source_price;
                                        result[0].pref_amt = (result[0].source_price - result[0].sale_price) * result[0].sale_qnty;
                                        LogWriter.WriteLog("标识5：货号," + result[0].item_no+ "," + result[0].sale_money + "," + result[0].sale_price);
                                    }
                                }
                            }
                        }
                    }
                    LogWriter.WriteLog("微调结束");
                }
                // Multiple_Flag 1 lets the plan apply again to the rest of the sale: quantity and
                // money of lines that are not C, B, gifts or already under this plan are totaled,
                // and when they reach Buy_Qty_Money and exceed Result_Price the method calls
                // itself. These totals ignore range and item lists, so the repeat can still find
                // no group.
                if (master.Multiple_Flag == "1")
                {
                    decimal totalqty = 0;
                    decimal totalamt = 0;
                    foreach (t_rm_saleflow flow in listSaleFlow)
                    {
                        if (flow.sell_way == "C" || flow.is_sale_gift || flow.sell_way == "B" || flow.plan_no == master.plan_no)
                            continue;

                        totalqty += flow.sale_qnty;
                        totalamt += flow.sale_money;
                    }
                    if (totalqty >= master.Buy_Qty_Money && (totalamt > master.Result_Price))
                    {

                        // VipNew_Flag 1 with a positive VipnewInqty caps the applications: newqty
                        // is incremented before each repeat and the chain stops once it reaches
                        // the cap. With VipnewInqty 2 the first call applies and recurses with 1,
                        // the second applies and stops at 2, so the plan applies twice.
                        if (master.VipNew_Flag == "1" && master.VipnewInqty > 0)
                        {
                            newqty++;
                            if (newqty >= master.VipnewInqty)
                            {
                                lock (flock)
                                {
                                    Finish = true;
                                }
                                return true;
                            }

                        }
                        
                        // The repeat's return value is ignored, so this call returns true for its
                        // own group whatever the repeat finds; each repeat adds one level of
                        // recursion.
                        ExecResultFH(listSaleFlow, master, newqty);

                     }
                }

                return true;
            }
            finally 
            {
                // Runs on every exit, including an exception from a helper, which then reaches the
                // caller after Finish is set.
                lock (flock)
                {
                    Finish = true;
                }
            }
        }

        /// <summary>
        /// Same pipeline as the overload above, reading its list and plan from ListSaleFlow and
        /// Master, so both fields must be set before the call. newqty is cast with (int), so it
        /// must hold a boxed int. Nothing is returned and every exception is swallowed, so results
        /// show only in the edited lines and in Finish.
        /// </summary>
        public void ExecResultFH(object newqty)
        {
            try
            {
                List<t_rm_saleflow> listSaleFlow = this.ListSaleFlow;//目的是为了减少直接存取临时变量的时间 
                t_rm_plan_master master = this.Master;//目的是为了减少直接存取临时变量的时间  

                // The checks in this filter are the same as in the other overload, line for line;
                // both copies must stay alike for the two entry points to select the same lines.
                List<t_rm_saleflow> items = new List<t_rm_saleflow>();
                foreach (t_rm_saleflow t in listSaleFlow)
                {
                    //特价商品、积分换购商品不做促销 与PR
                    if (t.sell_way == "C" || t.is_sale_gift || t.sell_way == "B")
                    {
                        continue;
                    }
                    //是否参与特价商品促促销
                    if (!spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && t.sale_price < t.source_price)
                    {
                        continue;
                    }
                    //组隔断是否不参与特价商品
                    if (!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex 
                        && t.spec_flag != "pv" && t.spec_flag != "^pv" 
                        && t.sale_price < t.source_price)
                    {
                        continue;
                    }
                    //原价商品参与折扣
                    if (t.promote_flag == "N")
                    {
                        continue;
                    }
                    //已参与此促销的商品
                    if (t.plan_no == master.plan_no)
                    {
                        continue;
                    }
                    //estore10不处理已参见过组隔断的商品
                    if (spCont.SParam.ProductId.ToLower() == "estore10" && !spCont.SParam.is_PopSel && !string.IsNullOrEmpty(t.spec_flag) && (t.spec_flag == "fh" || t.spec_flag == "mh"))
                    { 
                        continue;
                    }
                    //条件为品牌则全匹配
                    if (master.range_flag == "B")
                    {
                        if (master.rule_no == "MH")
                        {
                            if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (spCont.SParam.UseEqualForPP)
                            {
                                if (!t.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                {
                                    continue;
                                }

                            }
                            else
                            {
                                if (!t.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    //条件为类则全匹配
                    if (master.range_flag == "C")
                    {
                        if (master.rule_no == "MH")
                        {
                            if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!t.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                            {
                                continue;
                            }
                        }
                    }
                    //条件为货品则匹配
                    if (master.range_flag == "I")
                    {
                        if (master.rule_no == "MH")
                        {
                            if (!PromotionHelper.IsExists(t.item_no, master.Buy_Item, true))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!t.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                            {
                                continue;
                            }
                        }
                    }
                    if (master.range_flag == "M")
                    {
                        if (master.cross_flag == "1")
                        {
                            if (!PromotionHelper.IsExistsForCrossCB(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            {
                                continue;
                            }
                        }
                    }
                    if (master.OnlItems.Count > 0)
                    {
                        if (!master.OnlItems.Contains(t.item_no.Trim().ToUpper()))
                        {
                            continue;
                        }
                    }
                    if (master.ExtItems.Count > 0)
                    {
                        if (master.ExtItems.Contains(t.item_no.Trim().ToUpper()))
                        {
                            continue;
                        }
                    }

                    items.Add(t);
                }
                List<t_rm_saleflow> result = GetPromotionItems(items, master.Buy_Qty_Money, master.Result_Price, listSaleFlow);
                if (result == null)
                {
                    {
                        if (result == null && spCont.SParam.IsSpePriceJoinFull)
                        {
                            foreach (t_rm_saleflow t in listSaleFlow)
                            {
                                //特价商品、积分换购商品不做促销 与PR
                                if (t.sell_way == "C" || t.is_sale_gift || t.sell_way == "B")
                                {
                                    continue;
                                }
                                //只处理特价商品
                                if (t.sale_price >= t.source_price)
                                {
                                    continue;
                                }
                                //原价商品参与折扣
                                if (t.promote_flag == "N")
                                {
                                    continue;
                                }
                                //已参与此促销的商品
                                if (t.plan_no == master.plan_no)
                                {
                                    continue;
                                }
                                //estore10不处理已参见过组隔断的商品
                                if (spCont.SParam.ProductId.ToLower() == "estore10" && !spCont.SParam.is_PopSel && !string.IsNullOrEmpty(t.spec_flag) && (t.spec_flag == "fh" || t.spec_flag == "mh"))
                                { 
                                    continue;
                                }
                                //条件为品牌则全匹配
                                if (master.range_flag == "B")
                                {
                                    if (master.rule_no == "MH")
                                    {
                                        if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (spCont.SParam.UseEqualForPP)
                                        {
                                            if (!t.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                            {
                                                continue;
                                            }

                                        }
                                        else
                                        {
                                            if (!t.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                                //条件为类则全匹配
                                if (master.range_flag == "C")
                                {
                                    if (master.rule_no == "MH")
                                    {
                                        if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!t.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                //条件为货品则匹配
                                if (master.range_flag == "I")
                                {
                                    if (master.rule_no == "MH" && master.range_flag == "I")
                                    {
                                        if (!PromotionHelper.IsExists(t.item_no, master.Buy_Item, true))
                                        {
                                            continue;
                                        }
                                    }
                                    else 
                                    {
                                        if (!t.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                if (master.range_flag == "M")
                                {
                                    if (master.cross_flag == "1")
                                    {
                                        if (!PromotionHelper.IsExistsForCrossCB(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (!PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                                        {
                                            continue;
                                        }
                                    }
                                }
                                if (master.OnlItems.Count > 0)
                                {
                                    if (!master.OnlItems.Contains(t.item_no.Trim().ToUpper()))
                                    {
                                        continue;
                                    }
                                }
                                if (master.ExtItems.Count > 0)
                                {
                                    if (master.ExtItems.Contains(t.item_no.Trim().ToUpper()))
                                    {
                                        continue;
                                    }
                                }
                                if (items.FindIndex(a => a.flow_id == t.flow_id && a.item_no == t.item_no) < 0)
                                {
                                    items.Add(t);
                                }
                            }
                            result = GetPromotionItems(items, master.Buy_Qty_Money, master.Result_Price, listSaleFlow);
                        }
                    }
                }
                // No group after the search and its second attempt: Finish is set and the call
                // ends with no other signal.
                if (result == null)
                {
                    lock (flock)
                    {
                        Finish = true;
                    }
                    return;
                }
                string spec_flag = master.rule_no.ToLower();
                decimal totalAmt = 0;
                if ((master.pub_flag && spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute))
                {
                    totalAmt = result.Sum(t =>
                    {
                        return t.source_money;
                    });
                }
                else
                {
                    totalAmt = result.Sum(t =>
                    {
                        return t.sale_money;
                    });

                }
                if (totalAmt == 0)
                {
                    lock (flock)
                    {
                        Finish = true;
                    }
                    return;
                }

                decimal rate = master.Result_Price / totalAmt;
                if (rate >= 1)
                {
                    lock (flock)
                    {
                        Finish = true;
                    }
                    return;
                }
                decimal resultAmt = 0;
                for (int i = 0; i < result.Count; i++)
                {
                    if ((master.pub_flag && spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute))
                    {
                        resultAmt = result[i].source_price * rate;
                    }
                    else
                    {
                        resultAmt = result[i].sale_price * rate;
                    }
                    if ("estore10/eshop5/eweight5/eBeauty5/eybaby6/eShopXN6/eShopFS5/".ToLower().IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
                    {
                        PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no);
                    }
                    else if ("sxposflag10/hbposv10/hbposv11/okbh11/hbposev9/hbposepro".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0) 
                    {
                        // Unlike the first overload, the ProductId handled there in its own branch
                        // takes the call without the extra 4 here, and neither the numeric id nor
                        // the IsPromCaculate4Decimal toggle is handled, so the two overloads can
                        // price the same group differently for those ids.
                        PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no);
                    }
                    else
                    {
                        PromotionHelper.SetResultToSaleflow(result[i], resultAmt, master.plan_no, 4);
                    }
                    result[i].spec_flag = spec_flag;//组隔断
                }
                decimal saleAmt = result.Sum(t =>
                {
                    return t.sale_money;
                });
                // Fine-tuning here starts at the quantity-1 move with no separate one-line,
                // under-0.01 step, so a lone line of quantity 1 takes the difference with a
                // rebuilt unit price, and a lone line of another quantity goes to the later moves.
                if (saleAmt != master.Result_Price)
                {
                    LogWriter.WriteLog("微调开始," + "微调金额：" + (master.Result_Price - saleAmt) + ",plan_no:" + master.plan_no + ",Result_Price:" +
                        master.Result_Price + ",saleAmt:" + saleAmt);

                    int index = -1;
                    for (int i = 0; i < result.Count; i++)
                    {
                        if (result[i].sale_qnty == 1)
                        {
                            index = i;
                            break;
                        }
                    }
                    if (index != -1)
                    {
                        result[index].sale_money += master.Result_Price - saleAmt;
                        result[index].sale_price = result[index].sale_money / result[index].sale_qnty;
                        result[index].pref_amt = (result[index].source_price - result[index].sale_price) * result[index].sale_qnty;
                        LogWriter.WriteLog("标识1：货号," + result[index].item_no);
                    }
                    else
                    {
                        index = result.FindIndex(a => a.sale_qnty > 1);
                        if (index != -1)
                        {
                            t_rm_saleflow model = result[index].Clone() as t_rm_saleflow;
                            model.flow_id = 0;
                            model.sale_qnty = 1;
                            model.sale_money = model.sale_qnty * model.sale_price + (master.Result_Price - saleAmt);
                            model.sale_price = model.sale_money;
                            model.source_money = model.sale_qnty * model.source_price;
                            model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                            listSaleFlow.Add(model);
                            result[index].sale_qnty--;
                            result[index].sale_money = result[index].sale_qnty * result[index].sale_price;
                            result[index].source_money = result[index].sale_qnty * result[index].source_price;
                            result[index].pref_amt = result[index].sale_qnty * (result[index].source_price - result[index].sale_price);
                            LogWriter.WriteLog("标识2：货号," + result[index].item_no);
                        }
                        else
                        {

                            index = items.FindIndex(a => a.sale_qnty == 1 && a.sale_money - Math.Abs(master.Result_Price - saleAmt) > 0);
                            if (index != -1)
                            {
                                items[index].sale_money += master.Result_Price - saleAmt;
                                items[index].sale_price = items[index].sale_money / items[index].sale_qnty;
                                items[index].source_money = items[index].sale_qnty * items[index].source_price;
                                items[index].pref_amt = (items[index].source_price - items[index].sale_price) * items[index].sale_qnty;
                                if (string.IsNullOrEmpty(items[index].plan_no))
                                {
                                    items[index].plan_no = master.plan_no;
                                    items[index].spec_flag = spec_flag;
                                }
                                LogWriter.WriteLog("标识3：货号," + items[index].item_no);
                            }
                            else
                            {

                                index = items.FindIndex(a => a.sale_qnty > 1 && a.sale_money - Math.Abs(master.Result_Price - saleAmt) > 0);
                                if (index != -1)
                                {
                                    t_rm_saleflow model = items[index].Clone() as t_rm_saleflow;
                                    model.flow_id = 0;
                                    model.sale_qnty = 1;
                                    model.sale_money = model.sale_qnty * model.sale_price + (master.Result_Price - saleAmt);
                                    model.sale_price = model.sale_money;
                                    model.source_money = model.sale_qnty * model.source_price;
                                    model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                                    model.plan_no = master.plan_no;
                                    model.spec_flag = spec_flag;
                                    listSaleFlow.Add(model);
                                    items[index].sale_qnty--;
                                    items[index].sale_money = items[index].sale_qnty * items[index].sale_price;
                                    items[index].source_money = items[index].sale_qnty * items[index].source_price;
                                    items[index].pref_amt = items[index].sale_qnty * (items[index].source_price - items[index].sale_price);
                                    LogWriter.WriteLog("标识4：货号," + items[index].item_no);
                                }
                                else
                                {
                                    LogWriter.WriteLog("标识5：" + result[0].sale_money + "," + result[0].sale_price + "," + result[0].sale_qnty);
                                    result[0].sale_money += master.Result_Price - saleAmt;
                                    result[0].sale_price = Math.Round(result[0].sale_money / result[0].sale_qnty, 4,MidpointRounding.AwayFromZero);
                                  
                                    //update5.5.7.0701-因订单单价精度只有4位 此处的直接四舍五入后相等的情况
                                    result[0].sale_money = result[0].sale_price * result[0].sale_qnty;
                                    result[0].source_money = result[0].sale_qnty * result[0].source_price;
                                    result[0].pref_amt = (result[0].source_price - result[0].sale_price) * result[0].sale_qnty;
                                    LogWriter.WriteLog("标识5：货号," + result[0].item_no+ "," + result[0].sale_money + "," + result[0].sale_price);
                                }
                            }
                        }
                    }
                    LogWriter.WriteLog("微调结束");
                }
                if (master.Multiple_Flag == "1")
                {
                    decimal totalqty = 0;
                    decimal totalamt = 0;
                    foreach (t_rm_saleflow flow in listSaleFlow)
                    {
                        if (flow.sell_way == "C" || flow.is_sale_gift || flow.sell_way == "B" || flow.plan_no == master.plan_no)
                            continue;

                        totalqty += flow.sale_qnty;
                        totalamt += flow.sale_money;
                    }
                    if (totalqty >= master.Buy_Qty_Money && (totalamt > master.Result_Price))
                    {
                        
                        if (master.VipNew_Flag == "1" && master.VipnewInqty > 0)
                        {
                            // newqty arrives boxed, so it is unboxed, incremented and boxed again;
                            // a value that is not an int makes the cast throw, and the catch below
                            // swallows it.
                            newqty = (int)newqty + 1;
                            if ((int)newqty >= master.VipnewInqty)
                            {
                                lock (flock)
                                {
                                    Finish = true;
                                }
                                return ;
                            }

                        }
                        
                        // The repeat reads the same ListSaleFlow and Master fields, whose list now
                        // holds the lines this pass repriced and split.
                        ExecResultFH(newqty);

                    }
                }
            }
            catch (Exception)
            { 
            }
            finally 
            {
                // After the empty catch, any failure, such as an unset field or a bad newqty, ends
                // here with Finish set and nothing else reported.
                lock (flock)
                {
                    Finish = true;
                }
            }
        }

        /// <summary>
        /// 获取符合促销的项目（有权重）
        /// </summary>
        /// <param name="items">结果集</param>
        /// <param name="promotionQty">要求数量</param>
        /// <param name="promotionAmt">要求金额</param>
        /// <param name="listSaleFlow">原数据</param>
        /// <returns></returns>
        private List<t_rm_saleflow> GetPromotionItems(List<t_rm_saleflow> items, decimal promotionQty, decimal promotionAmt, List<t_rm_saleflow> listSaleFlow)
        {
            // Quick rejection: if all candidates together hold less quantity than promotionQty or
            // less money than promotionAmt, no subset can qualify and null is returned at once,
            // e.g. candidates totaling 2 units for a 3-unit plan.
            decimal totalAmt = 0;
            decimal totalQty = 0;
            foreach (t_rm_saleflow t in items)
            {
                totalQty += t.sale_qnty;
                totalAmt += t.sale_money;
            }
            if (totalQty < promotionQty || totalAmt < promotionAmt)
            {
                return null;
            }

            //1、数量与金额匹配 满足
            //2、数量满足，金额不满足 拆分（必须是小数）
            //3、数量小于最小数量，金额满足 拆分（必须是小数）
            //4、数量与金额都不满足，拆分可以满足
            //5、数量与金额都不满足，拆分不可以满足
            List<t_rm_saleflow> result = new List<t_rm_saleflow>();
            // The search below accepts a set only when its quantities sum exactly to promotionQty
            // and its money is strictly above promotionAmt; result holds the chosen line objects
            // themselves, so the later pricing edits those lines.
            List<t_rm_saleflow> temp = new List<t_rm_saleflow>();
            bool find = false;
            // i is the first line of a trial set and x its size; the search stops at the first set
            // found, so earlier start lines and smaller sets win. With promotionQty 2 and
            // Result_Price 100, lines A (qty 1, 60) and B (qty 1, 50) give no single-line match,
            // then the pair A+B with qty 2 and money 110 is taken.
            for (int i = 0; i < items.Count; i++)
            {
                for (int x = 1; x <= items.Count; x++)
                {
                    for (int j = i; j < items.Count; j++)
                    {
                        // For pairs only j = i is needed, because the while loop below already
                        // pairs items[i] with every later line.
                        if (x == 2 && j > i)
                            break;
                        // Size 1: items[i] alone qualifies if its quantity equals promotionQty and
                        // its money exceeds promotionAmt; the j loop is left either way.
                        if (x == 1)
                        {
                            if (items[i].sale_qnty == promotionQty && items[i].sale_money > promotionAmt)
                            {
                                result.Add(items[i]);
                                find = true;
                            }
                            break;
                        }

                        // For sizes of 3 or more, temp holds items[i] plus the x - 2 lines right
                        // after j, and the while loop fills the last slot with each later line k.
                        // Size 3 covers every triple starting at i; larger sizes try sets whose
                        // middle lines are consecutive.
                        temp.Add(items[i]);
                        int k = j + 1;
                        for (int z = 0; z < x - 2; z++)
                        {
                            // If that consecutive run would pass the end of items, temp stays
                            // short and k is already past the end, so the while loop does not run
                            // for this j.
                            if (k >= items.Count)
                                break;
                            temp.Add(items[k]);
                            k++;
                        }
                        while (k < items.Count)
                        {
                            result.AddRange(temp);
                            for (int m = k; m < items.Count && result.Count < x; m++)
                            {
                                result.Add(items[m]);
                            }
                            // A trial counts only at exactly x lines; after a miss result is
                            // cleared so the next k starts again from temp.
                            if (result.Count == x)
                            {
                                //数量匹配
                                if (result.Sum(t => t.sale_qnty) == promotionQty)
                                {
                                    //金额符合
                                    if (result.Sum(t => t.sale_money) > promotionAmt)
                                    {
                                        find = true;
                                        break;
                                    }
                                }
                            }
                            result.Clear();
                            k++;
                        }
                        temp.Clear();
                        if (find)
                        {
                            break;
                        }
                    }
                    if (find)
                    {
                        break;
                    }
                }
                if (find)
                {
                    break;
                }
            }
            // No exact-match set: SplitItem may split lines to reach the quantity, trying
            // cheapest-first (asc true) before dearest-first.
            if (result.Count > 0)
                return result;
            return SplitItem(items, promotionQty, promotionAmt, listSaleFlow, true);
        }

        /// <summary>
        /// 将数量在0到1之间的数据单独处理，依次按单价取数满足促销条件
        /// 如果数量大于，且金额满足则拆分（只拆分大于促销数量的记录）
        /// </summary>
        /// <param name="items"></param>
        /// <param name="promotionQty"></param>
        /// <param name="promotionAmt"></param>
        /// <returns></returns>
        private List<t_rm_saleflow> SplitItem(List<t_rm_saleflow> items, decimal promotionQty, decimal promotionAmt, List<t_rm_saleflow> listSaleFlow,bool asc)
        {
            // count and price total the whole units taken in the first pass; they drive the stop
            // test only, while the final checks recompute quantity and money from result.
            decimal price = 0;
            decimal count = 0;
            List<t_rm_saleflow> result = new List<t_rm_saleflow>();

            List<t_rm_saleflow> star = new List<t_rm_saleflow>();
            // items is sorted in place by sale_price, so the caller's list order changes; the
            // descending retry sorts the same list again.
            if (asc)
            {
                items.Sort(delegate(t_rm_saleflow a, t_rm_saleflow b)
                {
                    return a.sale_price > b.sale_price ? 1 : a.sale_price < b.sale_price ? -1 : 0;
                });
            }
            else 
            {
                items.Sort(delegate(t_rm_saleflow a, t_rm_saleflow b)
                {
                    return a.sale_price > b.sale_price ? -1 : a.sale_price < b.sale_price ? 1 : 0;
                });
            }
            // Lines with a quantity strictly between 0 and 1 are set aside in star, in sorted
            // order, and used only after the whole-unit pass.
            foreach (t_rm_saleflow item in items)
            {
                if (item.sale_qnty > 0 && item.sale_qnty < 1)
                {
                    star.Add(item);
                }
            }
            foreach (t_rm_saleflow item in items)
            {
                if (!(item.sale_qnty > 0 && item.sale_qnty < 1))
                {
                    int i;
                    // Takes units one at a time until count reaches promotionQty. Only whole units
                    // are counted: a line of 2.5 adds 2 to count, yet if the target is not reached
                    // it is added whole, so result can overshoot by a fraction. Zero or negative
                    // quantities run no iterations and are added with nothing counted.
                    for (i = 1; i <= item.sale_qnty; i++)
                    {
                        count += 1;
                        price += item.sale_price;
                        // At the target, if the units taken cost no more than promotionAmt, i
                        // becomes -1 and the whole pass is abandoned, with lines already added
                        // left in result; otherwise i is the number of units used from this line.
                        if (count == promotionQty)
                        {
                            //解决特殊商品组合 数量减一后临界的问题
                            if (price <= promotionAmt)
                            {
                                i = -1;
                                break;
                            }
                            break;

                        }

                    }
                    if (i == -1)
                    { 
                        break;
                    }
                    // i equal to or past the line's quantity means the whole line is used; it is
                    // added as it stands, and the pass ends if the target was reached on it.
                    if (i >= item.sale_qnty)
                    {
                        result.Add(item);
                        if (count == promotionQty)
                        {
                            break;
                        }
                    }
                    else if (i < item.sale_qnty)
                    {
                        // Target reached part-way through a line: the first i units become a new
                        // row (flow_id 0) in result and listSaleFlow, and the original keeps the
                        // rest. E.g. target 3 at amount 100 with sorted lines A (1 at 20) and B (4
                        // at 45): A is taken whole, two units of B reach 3 units and 110, so B
                        // splits into a row of 2 (90) and a remainder of 2.
                        t_rm_saleflow model = item.Clone() as t_rm_saleflow;
                        model.flow_id = 0;
                        model.sale_qnty = i;
                        model.sale_money = model.sale_qnty * model.sale_price;
                        model.source_money = model.sale_qnty * model.source_price;
                        model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                        result.Add(model);
                        listSaleFlow.Add(model);
                        item.sale_qnty = item.sale_qnty - model.sale_qnty;
                        item.sale_money = item.sale_qnty * item.sale_price;
                        item.source_money = item.sale_qnty * item.source_price;
                        item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);
                        break;
                    }
                }

            }

            //数量刚刚好满足
            if (result.Count > 0)
            {
                // An exact quantity with money at least promotionAmt is accepted (>= here, against
                // the strict test of the exact search). An overshoot between 0 and 1 with enough
                // money is also accepted: under 0.1 as it is, otherwise after trimming the
                // overshoot from the largest line when enough money remains.
                decimal saleQty = result.Sum(a => a.sale_qnty);
                decimal saleAmt = result.Sum(a => a.sale_money);
                if (saleQty == promotionQty && saleAmt >= promotionAmt)
                {
                    return result;
                }
                //这里数量满足而金额不满足，比如满300送礼，123单赠送餐具，赠送的货品价格很小，数量拆分为299，123,因金额你不够300返回空
                else if (saleQty - promotionQty > 0 && saleQty - promotionQty < 1 && saleAmt >= promotionAmt)
                {
                    //拆分数量比较小，则默认满足条件
                    if (saleQty - promotionQty < 0.1M)
                    {
                        LogWriter.WriteLog(string.Format("促销计算条件1->数量减促销数量差值:{0}在[0-0.1]之间不做拆分," +"促销数量:{1},促销金额:{2},数量:{3},金额:{4}", 
                            saleQty - promotionQty, promotionQty, promotionAmt, saleQty, saleAmt));
                        return result;
                    }
                    else //否则拆分出来一个，将多余id存入值集独立拆分促销
                    {
                        // The trim comes off the line with the largest quantity: with target 3 and
                        // lines of 1 and 2.5, the overshoot 0.5 is cut from the 2.5 line into a
                        // new row in listSaleFlow only, leaving 2 in result, provided the
                        // remaining money is still at least promotionAmt.
                        t_rm_saleflow item = result.OrderByDescending(a => a.sale_qnty).First();
                        if(item.sale_qnty  > saleQty - promotionQty && saleAmt - (saleQty - promotionQty) * item.sale_price >= promotionAmt)
                        {
                            t_rm_saleflow model = item.Clone() as t_rm_saleflow;
                            model.flow_id = 0;
                            model.sale_qnty = saleQty - promotionQty;
                            model.sale_money = model.sale_qnty * model.sale_price;
                            model.source_money = model.sale_qnty * model.source_price;
                            model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                            listSaleFlow.Add(model);
                            item.sale_qnty = item.sale_qnty - model.sale_qnty;
                            item.sale_money = item.sale_qnty * item.sale_price;
                            item.source_money = item.sale_qnty * item.source_price;
                            item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);
                            LogWriter.WriteLog(string.Format("促销计算条件3->数量减促销数量差值:{0},做拆分,促销数量:{1},促销金额:{2}," + 
                                "数量:{3},金额:{4},拆分商品:{5}",saleQty - promotionQty, promotionQty, promotionAmt, 
                                saleQty, saleAmt, item.item_no));
                            return result;
                        }
                        else
                        {
                            LogWriter.WriteLog(string.Format("促销计算条件2->数量减促销数量差值:{0}在[0-1]之间不做拆分,促销数量:{1},促销金额:{2},数量:{3},金额:{4}",
                                saleQty - promotionQty, promotionQty, promotionAmt, saleQty, saleAmt));
                        }
                    }
                    // Every path in this branch returns result, including the untrimmed case
                    // logged just above.
                    return result;
                }

            }

            //小数满足
            if (star.Count > 0)
            {
                // Fractional lines top up whatever whole lines result already holds, in sorted
                // order; the sums are recomputed for each one because result grows.
                foreach (t_rm_saleflow item in star)
                {
                    decimal saleQty = result.Sum(a => a.sale_qnty);
                    decimal saleAmt = result.Sum(a => a.sale_money);

                    //数量不够
                    if (saleQty + item.sale_qnty < promotionQty)
                    {
                        // Still short of the target: the fraction is taken whole and the next one
                        // tried.
                        result.Add(item);
                        continue;
                    }
                    else if (saleQty + item.sale_qnty == promotionQty)
                    {
                        //判断金额是否满足
                        if (saleAmt + item.sale_money >= promotionAmt)
                        {
                            result.Add(item);
                        }
                        else
                        {
                            // Exactly on target but short of money: everything collected,
                            // including whole lines from the first pass, is dropped.
                            result.Clear();
                        }
                        break;
                    }
                    //满足数量，不满足金额，结果只有一个数量是0.?的情况才会进此处
                    else
                    {
                        //满300减50，123折水杯被分摊为1个，123=0.111
                        //在满足数量和总金额时考虑用小数补偿(除去的金额后下面会分摊)
                        if (promotionQty - saleQty > 0 && saleAmt + (promotionQty - saleQty) * item.sale_price >= promotionAmt)
                        {
                            // Overshoot: only the missing quantity is cut from this fraction into
                            // a new row, provided the money then reaches promotionAmt. E.g. result
                            // at 2.4 units and 290, next fraction 0.8 at price 50, target 3 and
                            // 300: 0.6 is cut off (30), giving 3 units and 320.
                            t_rm_saleflow model = item.Clone() as t_rm_saleflow;
                            model.flow_id = 0;
                            model.sale_qnty = promotionQty - saleQty;
                            model.sale_money = model.sale_qnty * model.sale_price;
                            model.source_money = model.sale_qnty * model.source_price;
                            model.pref_amt = model.sale_qnty * (model.source_price - model.sale_price);
                            result.Add(model);
                            listSaleFlow.Add(model);
                            item.sale_qnty = item.sale_qnty - model.sale_qnty;
                            item.sale_money = item.sale_qnty * item.sale_price;
                            item.source_money = item.sale_qnty * item.source_price;
                            item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);
                            break;
                        }
                        // Otherwise this attempt is abandoned and result emptied.
                        result.Clear();
                        break;
                    }
                }
                if (result.Count > 0)
                {
                    // Final check on the combined set; only an exact quantity with enough money is
                    // returned, anything else falls through to the retry.
                    decimal saleQty = result.Sum(a => a.sale_qnty);
                    decimal saleAmt = result.Sum(a => a.sale_money);
                    if (saleQty == promotionQty && saleAmt >= promotionAmt)
                    {
                        return result;
                    }
                }
            }
            //单价升序改降序再次循环查找
            if (asc)
            {
                // The descending retry re-sorts the same list; lines reduced by the first pass
                // keep their reduced quantities.
                return SplitItem(items, promotionQty, promotionAmt, listSaleFlow, false);
            }
            // Both price orders failed; null tells the caller that no group exists.
            return null;
        }

    }
}
