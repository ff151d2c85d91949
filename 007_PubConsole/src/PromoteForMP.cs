/*
 * Applies two kinds of multi-item promotion plans to a list of sale-flow lines. It changes prices,
 * quantities and flags on the lines in place, and appends new lines to the same list whenever a
 * line has to be split. ExecResultFR prices a number of the cheapest qualifying units at their
 * price times LowPriceItemDec. ExecResultMT prices a bundle of LowPriceItemDec units at a single
 * total Result_Price. Both filter lines by the plan's range, excluded-item and only-item rules and
 * return false when the plan does not apply. ExecResultMT chooses its bundle through
 * GetPromotionItems, which falls back to SplitItem, scales the chosen prices by one rate and then
 * moves any rounding gap onto one line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Keeps no state besides the context read when it is created; every call works on, and
    /// mutates, the lists it is given.
    /// </summary>
    public class PromoteForMP
    {
            /// <summary>
            /// Read once per instance. SParam.UseEqualForPP is passed to the brand and mixed-range
            /// lookups. For published plans (pub_flag), SParam.IsPromotionSourceCx selects
            /// source_price over sale_price as the base of new prices; for other plans,
            /// orgi_compute makes that choice. In those tests &amp;&amp; binds tighter than ||.
            /// </summary>
            SpContext spCont = SpContext.GetMcContext();

        /// <summary>
        /// 买M送N,送品牌最优惠商品
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="master"></param>
        /// <returns></returns>
        public bool ExecResultFR(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            //选择优惠商品
            List<t_rm_saleflow> items = new List<t_rm_saleflow>();
            //符合促销的普通商品,升序,以便优先赠送便宜的商品
            foreach (var t in listSaleFlow)
            {
                //C为赠送商品,不做计算,B为t_rm_promotion_gift_detail中数据,正常参与计算
                if (!t.promote_flag.Equals("N") && t.sell_way != "C" && t.sell_way != "B" && !t.is_sale_gift)
                {
                    //判断商品是否符合促销条件
                    if (master.range_flag == "B" && !PromotionHelper.IsExists(t.item_brand, master.Buy_Item, spCont.SParam.UseEqualForPP))
                        continue;
                    else if (master.range_flag == "C" && !PromotionHelper.IsExists(t.item_clsno, master.Buy_Item, false))
                        continue;
                    //非指定品牌,不计
                    else if (master.range_flag == "M")
                    {
                        //指定商品跨品牌促销
                        if (master.cross_flag == "1" && !PromotionHelper.IsExistsForCrossCB(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            continue;
                        //非指定商品跨品牌促销
                        else if (master.cross_flag != "1" && !PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            continue;
                    }
                    //形式为满M送N,赠送商品不能排除主商品
                    //排除商品
                    if (master.ExtItems.Count <= 0 || !master.ExtItems.Contains(t.item_no.Trim()))
                    {
                        // Precedence makes this read "listed in OnlItems, or OnlItems is empty",
                        // so an empty only-list admits every line that passed the range and
                        // exclusion checks.
                        if (master.OnlItems.Count > 0 && master.OnlItems.Contains(t.item_no.Trim()) || master.OnlItems.Count == 0)
                        {
                            //恢复流水信息,可参与此次计算
                            //促销来源价格为线下,恢复初始值
                            if (master.pub_flag && spCont.SParam.IsPromotionSourceCx || !master.pub_flag && master.orgi_compute)
                                PromotionHelper.ResetSaleflow(t, true);

                            // Insertion by sale_price, ascending: the line goes before the first
                            // strictly dearer one, so equal prices keep their input order.
                            // Example: [2, 5] plus a new 5 gives [2, 5, 5(new)]; plus a new 3
                            // gives [2, 3, 5].
                            int insert = 0;
                            for (; insert < items.Count; insert++)
                            {
                                if (t.sale_price < items[insert].sale_price)
                                    break;
                            }
                            items.Insert(insert, t);
                        }
                    }
                }
            }

            // The plan fails when no line qualifies, when the counted quantity SaleQty is below
            // the threshold Buy_Qty_Money, or when the number of units to discount (Result_Price
            // in this method) is under 1. Lines may already have been reset by the filter above
            // even when this returns false.
            if (items.Count == 0 || master.Buy_Qty_Money > master.SaleQty || master.Result_Price < 1)
                return false;

            decimal discountQty = 0;
            // Without the multiple flag the plan fires once; with it, it fires once per full
            // threshold. Example: SaleQty 7, Buy_Qty_Money 3, Result_Price 1 gives (int)(7/3) = 2,
            // times 1 = 2 discounted units. The cast truncates toward zero.
            if (master.Multiple_Flag != "1")
            {
                discountQty = master.Result_Price;
            }
            else
            {
                discountQty = (int)(master.SaleQty / master.Buy_Qty_Money) * master.Result_Price;
            }

            LogWriter.WriteLog("num:" + discountQty.ToString() + " SaleQty:" + master.SaleQty.ToString() + " Buy_Qty_Money:" + master.Buy_Qty_Money.ToString(), false);

            decimal price = 0;
            // Walks lines cheapest first, so the budget discountQty is spent on the lowest-priced
            // units. Whole lines are discounted while the budget covers them, and the first line
            // it does not cover is split.
            foreach (var t in items)
            {
                // Once the budget is spent, a line is only touched if some line in items already
                // carries this rule's spec_flag, for example one discounted whole earlier in this
                // loop. It is then passed to SetResultToSaleflow at its own sale_price with mode 2
                // and takes the flag.
                if (discountQty == 0)
                {
                    if (items.Exists(t1 => { return t1.spec_flag == master.rule_no.ToLower(); }))
                    {
                        PromotionHelper.SetResultToSaleflow(t, t.sale_price, master.plan_no, 2);
                        t.spec_flag = master.rule_no.ToLower();
                    }
                }
                else
                {
                    //最优惠商品按线上计算仍需优惠控制线下计算
                    if (master.pub_flag && spCont.SParam.IsPromotionSourceCx || !master.pub_flag && master.orgi_compute)
                        price = t.source_price * master.LowPriceItemDec;
                    else
                        price = t.sale_price * master.LowPriceItemDec;

                    //促销后价格不能大于促销前
                    if (price >= t.sale_price)
                        continue;

                    //商品拆分
                    if (discountQty >= t.sale_qnty)
                    {
                        // The whole line fits the remaining budget, so all its units get the new
                        // price. Example: a budget of 2 and a qty 1 line leave a budget of 1 for
                        // the next line.
                        discountQty -= t.sale_qnty;
                        //按线上或线下分别计算
                        PromotionHelper.SetResultToSaleflow(t, price, master.plan_no, 2);
                        t.spec_flag = master.rule_no.ToLower();

                        // A zero price marks the line as sell_way C, which both methods' filters
                        // skip on any later pass.
                        if (t.sale_price == 0)
                        {
                            t.sell_way = "C";
                        }
                    }
                    else
                    {
                        //原有记录一改为优惠
                        t_rm_saleflow other = t.Clone() as t_rm_saleflow;
                        // flow_id 0 marks the clone as a new line. It takes the discounted
                        // quantity while the original keeps the rest at its own price. Example: a
                        // qty 3 line with discountQty 1 becomes a discounted qty 1 line plus an
                        // undiscounted qty 2 line.
                        other.flow_id = 0;
                        other.sale_qnty = discountQty;
                        //按线上或线下分别计算
                        PromotionHelper.SetResultToSaleflow(other, price, master.plan_no, 2);
                        other.spec_flag = master.rule_no.ToLower();

                        if (other.sale_price == 0)
                        {
                            other.sell_way = "C";
                        }

                        //新增一条记录
                        listSaleFlow.Add(other);

                        t.sale_qnty -= discountQty;
                        t.plan_no = master.plan_no;

                        // The remaining part is reset, and discountQty becomes 0, so no later line is
                        // discounted further.
                        PromotionHelper.ResetSaleflow(t, false);

                        discountQty = 0;
                    }
                }
            }

            // Returns true whenever the preconditions held, even if every line was skipped because
            // its new price was not lower.
            return true;
        }

        /// <summary>
        /// 组合促销,指定件数按指定金额计算
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="master"></param>
        /// <returns></returns>
        public bool ExecResultMT(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            // Same eligibility filter as ExecResultFR, but lines are appended unsorted and no
            // reset happens. Lines with a quantity strictly between 0 and 1 are dropped;
            // quantities of 1 or more stay in, fractional or not.
            List<t_rm_saleflow> items = new List<t_rm_saleflow>();
            //符合促销的普通商品,升序,以便优先赠送便宜的商品
            foreach (var t in listSaleFlow)
            {
                //C为赠送商品,不做计算,B为t_rm_promotion_gift_detail中数据,正常参与计算
                if (!t.promote_flag.Equals("N") && t.sell_way != "C" && t.sell_way != "B" && !t.is_sale_gift)
                {
                    //判断商品是否符合促销条件
                    if (master.range_flag == "B" && !PromotionHelper.IsExists(t.item_brand, master.Buy_Item, spCont.SParam.UseEqualForPP))
                        continue;
                    else if (master.range_flag == "C" && !PromotionHelper.IsExists(t.item_clsno, master.Buy_Item, false))
                        continue;
                    //非指定品牌,不计
                    else if (master.range_flag == "M")
                    {
                        //指定商品跨品牌促销
                        if (master.cross_flag == "1" && !PromotionHelper.IsExistsForCrossCB(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            continue;
                        //非指定商品跨品牌促销
                        else if (master.cross_flag != "1" && !PromotionHelper.IsExists(master.DtMixRange, t.item_clsno, t.item_brand, spCont.SParam.UseEqualForPP))
                            continue;
                    }
                    //形式为满M送N,赠送商品不能排除主商品
                    //排除商品
                    if (master.ExtItems.Count <= 0 || !master.ExtItems.Contains(t.item_no.Trim()))
                    {
                        //排除称重商品
                        if ((t.sale_qnty > 0 && t.sale_qnty < 1))
                        {
                            continue;
                        }
                        else
                        {
                            if (master.OnlItems.Count > 0 && master.OnlItems.Contains(t.item_no.Trim()) || master.OnlItems.Count == 0)
                            {
                                items.Add(t);
                            }
                        }
                    }
                }
            }

            // In this method LowPriceItemDec is the bundle size in units and Result_Price the
            // bundle's total price. A bundle size under 1 rejects the plan, as does SaleQty below
            // the threshold Buy_Qty_Money.
            if (items.Count == 0 || master.Buy_Qty_Money > master.SaleQty || master.LowPriceItemDec < 1)
                return false;

            //按商品单价升序,拆分套餐
            items.Sort((x, y) => x.sale_price.CompareTo(y.sale_price));
            // count is the total eligible quantity; a bundle needing more units than this is
            // rejected below.
            decimal count = items.Sum(t => t.sale_qnty);
            decimal bundleQty = 0;

            // Example: LowPriceItemDec 3, multiple flag 1, SaleQty 7, Buy_Qty_Money 3 gives
            // (int)(7/3) * 3 = 6 units; without the flag it is 3 units.
            if (master.Multiple_Flag != "1")
            {
                bundleQty = master.LowPriceItemDec;

            }
            else
            {
                bundleQty = (int)(master.SaleQty / master.Buy_Qty_Money) * master.LowPriceItemDec;

            }

            LogWriter.WriteLog("num:" + bundleQty.ToString() + " SaleQty:" + master.SaleQty.ToString() + " Buy_Qty_Money:" + master.Buy_Qty_Money.ToString() + " Add_Qty_Money:" + master.Add_Qty_Money.ToString() + " Result_Price:" + master.Result_Price.ToString(), false);

            if (bundleQty < 1)
                return false;

            //赠送数量不能大于商品买满比例数量
            if (bundleQty > count)
            {
                LogWriter.WriteLog(string.Format("赠送数量{0}大于满足条件的商品销售数量{1},不执行促销方案[{2}]计算!", bundleQty.ToString(), count.ToString(), master.plan_no), false);
                return false;
            }
            //找出组合促销装商品
            List<t_rm_saleflow> items1 = GetPromotionItems(items, bundleQty, master.Result_Price,listSaleFlow);
            // null means no combination of lines and no split reached bundleQty units with enough
            // money. By then SplitItem may already have split lines and appended clones to
            // listSaleFlow.
            if (items1 == null)
                return false;

            decimal totalAmt = 0;
            //线下计算
            if (master.pub_flag && spCont.SParam.IsPromotionSourceCx || !master.pub_flag && master.orgi_compute)
                totalAmt = items1.Sum(t => t.source_money);
            else
                totalAmt = items1.Sum(t => t.sale_money);
            string spec_flag = master.rule_no.ToLower();

            decimal price = 0;
            //按比例拆分商品
            decimal rate = master.Result_Price / totalAmt;

            // rate scales the chosen lines so they total Result_Price; a rate of 1 or more would
            // not make the bundle cheaper, so nothing is priced. Example: Result_Price 10 over
            // lines totalling 12.5 gives rate 0.8, so a 5.00 unit price becomes 4.00.
            if (rate >= 1)
                return false;

            for (int i = 0; i < items1.Count; i++)
            {
                //按线上或线下分别计算
                if (master.pub_flag && spCont.SParam.IsPromotionSourceCx || !master.pub_flag && master.orgi_compute)
                    price = items1[i].source_price * rate;
                else
                    price = items1[i].sale_price * rate;
                // A bundle of one line goes to SetResultToSaleflow with mode 4; a bundle of
                // several lines uses mode 2.
                if (items1.Count == 1)
                {
                    PromotionHelper.SetResultToSaleflow(items1[i], price, master.plan_no, 4);
                }
                else
                {
                    PromotionHelper.SetResultToSaleflow(items1[i], price, master.plan_no, 2);
                }

                items1[i].spec_flag = master.rule_no.ToLower();

                if (items1[i].sale_price == 0)
                {
                    items1[i].sell_way = "C";
                }
            }

            // listItem is the same list object as items, not a copy, so the fallback steps below
            // can edit eligible lines that are not in the bundle.
            List<t_rm_saleflow> listItem = items;
            // saleAmt is the bundle total after repricing. Price times rate seldom sums back to
            // Result_Price exactly, and the difference is put onto a single line below.
            decimal saleAmt = items1.Sum(t => t.sale_money);
            if (saleAmt != master.Result_Price)
            {
                LogWriter.WriteLog("微调开始,微调金额：" + (master.Result_Price - saleAmt) + ",plan_no:" + master.plan_no + ",Result_Price:" + master.Result_Price + ",saleAmt:" + saleAmt, false);
                bool isAdj = false;
                //如果只有1条记录，则尝试其是否有匹配的中间结果，如果没有则强行调整 如苹果多件套促销
                if (Math.Abs(saleAmt - master.Result_Price) < (decimal)0.01 && items1.Count == 1)
                {
                    // With one bundle line and a gap under 0.01, the whole gap goes onto its
                    // sale_money and pref_amt; sale_price stays as set above. Example: saleAmt
                    // 9.996 against 10 adds 0.004.
                    decimal diff = master.Result_Price - saleAmt;
                    for (int i = 0; i < items1.Count; i++)
                    {
                        if (Math.Abs(items1[i].sale_money + diff) > 0)
                        {
                            items1[i].sale_money = items1[i].sale_money + diff;
                            items1[i].pref_amt = items1[i].source_money - items1[i].sale_money;
                            isAdj = true;
                            break;
                        }
                    }
                }

                // Fallback order: a bundle line of exactly 1 unit takes the gap; else one unit is
                // split off a bundle line with more than 1. Else an eligible line of 1 unit takes
                // it, or one unit is split off an eligible line with more; those two must be worth
                // more than the gap. Else the first bundle line is forced.
                if (!isAdj)
                {
                    int index = -1;
                    for (int i = 0; i < items1.Count; i++)
                    {
                        if (items1[i].sale_qnty == 1)
                        {
                            index = i;
                            break;
                        }
                    }

                    // On a single-unit line sale_price equals sale_money, so the gap is absorbed
                    // exactly. Example: a gap of -0.02 on a 3.34 line gives 3.32.
                    if (index != -1)
                    {
                        items1[index].sale_money += master.Result_Price - saleAmt;
                        items1[index].sale_price = items1[index].sale_money / items1[index].sale_qnty;
                        items1[index].pref_amt = (items1[index].source_price - items1[index].sale_price) * items1[index].sale_qnty;
                        LogWriter.WriteLog("标识1：货号," + items1[index].item_no, false);
                    }
                    else
                    {
                        index = items1.FindIndex(a => { return a.sale_qnty > 1; });
                        if (index != -1)
                        {
                            // One unit becomes a new line (flow_id 0) that carries the gap, while
                            // the original keeps one unit less at its unchanged price, so no unit
                            // price needs rounding. Example: qty 3 at 3.33 with gap 0.01 becomes
                            // qty 1 at 3.34 plus qty 2 at 3.33, totalling 10.00.
                            t_rm_saleflow flow = items1[index].Clone() as t_rm_saleflow;
                            flow.flow_id = 0;
                            flow.sale_qnty = 1;
                            flow.sale_money = flow.sale_qnty * flow.sale_price + (master.Result_Price - saleAmt);
                            flow.sale_price = flow.sale_money;
                            flow.source_money = flow.sale_qnty * flow.source_price;
                            flow.pref_amt = flow.sale_qnty * (flow.source_price - flow.sale_price);

                            listSaleFlow.Add(flow);
                            items1[index].sale_qnty--;
                            items1[index].sale_money = items1[index].sale_qnty * items1[index].sale_price;
                            items1[index].source_money = items1[index].sale_qnty * items1[index].source_price;
                            items1[index].pref_amt = items1[index].sale_qnty * (items1[index].source_price - items1[index].sale_price);

                            LogWriter.WriteLog("标识2：货号," + items1[index].item_no, false);
                        }
                        else
                        {
                            // Reached only when no bundle line has a quantity of 1 or more, so a
                            // line found here is outside the bundle. Its money must exceed the
                            // absolute gap, so a negative gap cannot take it to zero or below.
                            index = listItem.FindIndex(a => { return a.sale_qnty == 1 && a.sale_money - Math.Abs(master.Result_Price - saleAmt) > 0; });
                            if (index != -1)
                            {
                                listItem[index].sale_money += master.Result_Price - saleAmt;
                                listItem[index].sale_price = listItem[index].sale_money / listItem[index].sale_qnty;
                                listItem[index].source_money = listItem[index].sale_qnty * listItem[index].source_price;
                                listItem[index].pref_amt = (listItem[index].source_price - listItem[index].sale_price) * listItem[index].sale_qnty;

                                // The line takes this plan's number and rule flag only if no plan
                                // number is set on it yet.
                                if (String.IsNullOrEmpty(listItem[index].plan_no))
                                {
                                    listItem[index].plan_no = master.plan_no;
                                    listItem[index].spec_flag = spec_flag;
                                }

                                LogWriter.WriteLog("标识3：货号,"+ listItem[index].item_no,false);
                            }
                            else
                            {

                                // Same one-unit split as for bundle lines, but on an eligible line
                                // outside the bundle. The split-off unit is always stamped with
                                // this plan and rule flag.
                                index = listItem.FindIndex(a => { return a.sale_qnty > 1 &&a.sale_money - Math.Abs(master.Result_Price - saleAmt) > 0; });
                                if (index != -1)
                                {
                                    t_rm_saleflow flow = listItem[index].Clone() as t_rm_saleflow;
                                    flow.flow_id = 0;
                                    flow.sale_qnty = 1;
                                    flow.sale_money = flow.sale_qnty * flow.sale_price + (master.Result_Price - saleAmt);
                                    flow.sale_price = flow.sale_money;
                                    flow.source_money = flow.sale_qnty * flow.source_price;
                                    flow.pref_amt = flow.sale_qnty * (flow.source_price - flow.sale_price);
                                    flow.plan_no = master.plan_no;
                                    flow.spec_flag = spec_flag;

                                    listSaleFlow.Add(flow);
                                    listItem[index].sale_qnty--;
                                    listItem[index].sale_money = listItem[index].sale_qnty * listItem[index].sale_price;
                                    listItem[index].source_money = listItem[index].sale_qnty * listItem[index].source_price;
                                    listItem[index].pref_amt = listItem[index].sale_qnty * (listItem[index].source_price - listItem[index].sale_price);

                                    LogWriter.WriteLog("标识4：货号,"+ listItem[index].item_no,false);
                                }
                                else
                                {
                                    //强行调整第一条记录  解决类似N件套促销在临界值或最后一项拆分问题
                                    LogWriter.WriteLog("标识5：" + items1[0].sale_money + "," + items1[0].sale_price + "," + items1[0].sale_qnty, false);
                                    // Last resort on the first bundle line: the price is rounded
                                    // to 4 decimals, away from zero, and sale_money is rebuilt
                                    // from it. With a fractional quantity the total can still miss
                                    // Result_Price by the rounding. Example: money 1.00 plus gap
                                    // 0.01 over qty 0.3 gives price 3.3667 and money 1.01001.
                                    items1[0].sale_money +=  master.Result_Price - saleAmt;
                                    items1[0].sale_price = Math.Round(items1[0].sale_money / items1[0].sale_qnty, 4, MidpointRounding.AwayFromZero);
                                    items1[0].sale_money = items1[0].sale_price * items1[0].sale_qnty;
                                    items1[0].source_money = items1[0].sale_qnty * items1[0].source_price;
                                    items1[0].pref_amt = (items1[0].source_price - items1[0].sale_price) * items1[0].sale_qnty;

                                    LogWriter.WriteLog("标识5：货号," + items1[0].item_no + "," + items1[0].sale_money + "," + items1[0].sale_price, false);
                                }
                            }
                        }
                    }

                }
                LogWriter.WriteLog("微调结束", false);
            }

            // Returns true once prices are set, whether or not the gap was closed exactly.
            return true;
        }

        /// <summary>
        /// 把总数等于促销数量金额大于促销金额的商品排除,分割剩余数量组合
        /// </summary>
        /// <param name="items"></param>
        /// <param name="promotionQty">赠送数量</param>
        /// <param name="promotionAmt">赠送金额</param>
        /// <returns></returns>
        private List<t_rm_saleflow> GetPromotionItems(List<t_rm_saleflow> items, decimal promotionQty, decimal promotionAmt,List<t_rm_saleflow> listSaleFlow)
        {
            //总副数
            decimal totalQty = 0;
            //总销售金额
            decimal totalPrice = 0;

            // If all eligible lines together have fewer units or less money than the bundle needs,
            // no combination can work, and null is returned without calling SplitItem.
            foreach (t_rm_saleflow item in items)
            {
                totalQty += item.sale_qnty;
                totalPrice += item.sale_money;
            }

            //总副数小于促销数量
            if (totalQty < promotionQty || totalPrice < promotionAmt)
                return null;

            List<t_rm_saleflow> items1 = new List<t_rm_saleflow>();
            List<t_rm_saleflow> items2 = new List<t_rm_saleflow>();//临时数据容器 用于带计算容器

            int i = 0;
            int j = 0;
            int start = 0;
            bool found = false;
            // Searches combinations of whole lines whose quantities add up to exactly promotionQty
            // and whose sale_money is strictly above promotionAmt, and takes the first one found.
            // i is the first line of the combination and j its size.
            for (i = 0; i < items.Count; i++)   //总记录数
            {

                for (j = 1; j <= items.Count; j++) //总记录数内依次取 的记录数外层循环
                {

                    for (start = i; start < items.Count; start++)   //总记录数
                    {
                        //当条件取前两条 第二条数量不为0时 可以直接退出不进行循环
                        if (j == 2 && start > i)
                            break;
                        if (j == 1)
                        {
                            // A single line qualifies only with exactly promotionQty units. The
                            // break leaves the start loop, so for size 1 the start index is never
                            // varied.
                            if (items[i].sale_qnty == promotionQty && items[i].sale_money > promotionAmt)
                            {
                                items1.Add(items[i]);
                                found = true;
                            }
                            break;
                        }

                        // For size 2 and up the candidate is items[i], the j-2 lines right after
                        // start, and one more line at copyColumn, which then moves forward; not
                        // every subset is tried. Example: with j 3 and i 0, start 0 tries {0,1,2},
                        // {0,1,3}, ... and start 1 tries {0,2,3}, {0,2,4}, ...
                        items2.Add(items[i]);
                        int copyColumn = start + 1;

                        for (int k = 0; (k < j - 2) && (copyColumn < items.Count); k++)
                        {
                            items2.Add(items[copyColumn]);
                            copyColumn += 1;
                        }

                        while (copyColumn < items.Count)
                        {
                            items1.AddRange(items2);

                            for (int k = copyColumn; k < items.Count && items1.Count < j; k++)
                            {
                                items1.Add(items[k]);
                            }

                            // A candidate needs exactly j lines, a quantity sum equal to
                            // promotionQty and money strictly above promotionAmt. On success
                            // items1 stays filled and the found flag unwinds every loop.
                            if (items1.Count == j)
                            {
                                if (items1.Sum(t1 => { return t1.sale_qnty; }) == promotionQty)
                                {
                                    if (items1.Sum(t1 => { return t1.sale_money; }) > promotionAmt)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            items1.Clear();
                            copyColumn += 1;
                        }

                        items2.Clear();

                        if (found)
                            break;
                    }

                    if (found)
                        break;
                }

                if (found)
                    break;
            }

            // items1 is non-empty only on a match, and it then holds the caller's own line
            // objects, unchanged. Otherwise SplitItem builds the bundle from single units.
            if (items1.Count > 0)
                return items1;
            else
            {
                //循环结果查出来没有则进行拆单
                return SplitItem(items, promotionQty, promotionAmt,listSaleFlow,true);
            }

        }

        /// <summary>
        /// Builds a bundle unit by unit from the cheapest lines (asc true) or the dearest (asc
        /// false), splitting the line on which the count reaches promotionQty. It then tries to
        /// complete the bundle with fractional lines, and returns the bundle lines or null.
        /// </summary>
        private List<t_rm_saleflow> SplitItem(List<t_rm_saleflow> items, decimal promotionQty, decimal promotionAmt,List<t_rm_saleflow> listSaleFlow,bool asc)
        {
            //总金额
            decimal price = 0;
            //总数量
            decimal totalQty = 0;
            //组合促销装商品
            List<t_rm_saleflow> items2 = new List<t_rm_saleflow>();
            //称重商品
            List<t_rm_saleflow> items3 = new List<t_rm_saleflow>();

            // Sorts the caller's list in place, so the order of items in ExecResultMT changes as
            // well.
            if (asc)
                items.Sort((a, b) => { return (a.sale_price > b.sale_price) ? 1 : ((a.sale_price < b.sale_price) ? -1 : 0); });
            else
                items.Sort((a, b) => { return (a.sale_price > b.sale_price) ? -1 : ((a.sale_price < b.sale_price) ? 1 : 0); });

            // Lines with a quantity strictly between 0 and 1 are set aside and used only after the
            // whole-unit pass.
            foreach (t_rm_saleflow item in items)
            {
                if (item.sale_qnty > 0 && item.sale_qnty < 1)
                {
                    items3.Add(item);
                }
            }

            int i;
            foreach (t_rm_saleflow item in items)
            {
                if (item.sale_qnty > 0 && item.sale_qnty < 1)
                    continue;

                // Counts units one at a time, adding sale_price each time, until the count equals
                // promotionQty. If the total by then is not above promotionAmt, i becomes -1 and
                // the build stops; otherwise i is the number of units taken from this line. If the
                // line runs out first, i ends past its last unit and the whole line is added.
                // Example: promotionQty 3 with lines of qty 2 then 4 takes the first whole and
                // stops the second at i 1.
                for (i = 1; i <= item.sale_qnty; i++)
                {
                    totalQty++;
                    price += item.sale_price;

                    if (totalQty == promotionQty)
                    {
                        if (price <= promotionAmt)
                        {
                            //如果在n件之内做不到促销,跳出循环
                            i = -1;
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                //如果在n件之内做不到促销,跳出循环
                if (i == -1)
                    break;


                //组合到促销装里
                if (i >= item.sale_qnty)
                {
                    //添加整条项目
                    items2.Add(item);
                }
                else if (i < item.sale_qnty)
                {
                    //添加部分项目
                    t_rm_saleflow o = item.Clone() as t_rm_saleflow;
                    // The first i units move to a new line (flow_id 0) that joins both the bundle
                    // and listSaleFlow. The original keeps the rest, with money, source money and
                    // pref_amt recomputed from its prices. In the example above, the qty 4 line
                    // becomes a bundle line of 1 and a remaining line of 3.
                    o.flow_id = 0;
                    o.sale_qnty = i;
                    o.sale_money = o.sale_qnty * o.sale_price;
                    o.source_money = o.sale_qnty * o.source_price;
                    o.pref_amt = o.sale_qnty * (o.source_price - o.sale_price);

                    items2.Add(o);

                    listSaleFlow.Add(o);

                    item.sale_qnty = item.sale_qnty - o.sale_qnty;
                    item.sale_money = item.sale_qnty * item.sale_price;
                    item.source_money = item.sale_qnty * item.source_price;
                    item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);

                    break;
                }
            }

            if (items2.Count > 0)
            {
                decimal qnty = items2.Sum(a => { return a.sale_qnty; });
                decimal saleMony = items2.Sum(a => { return a.sale_money; });
                // The bundle is done with exactly promotionQty units and money of at least
                // promotionAmt, while GetPromotionItems requires money strictly above it.
                if (qnty == promotionQty && saleMony >= promotionAmt)  //是否已达到数量 且金额大于等于促销金额
                {
                    return items2;
                }
                else
                {
                    //得到差额部分 且第一条为非整数时
                    if ((qnty - promotionQty) > 0 && (qnty - promotionQty) < 1 && saleMony >= promotionAmt)
                    {
                        //尾差小于0.1时不拆分 由微调解决
                        if ((qnty - promotionQty) < (decimal)0.1)
                        {
                            // An excess under 0.1 unit is kept, and the bundle is returned
                            // slightly over promotionQty units.
                            LogWriter.WriteLog("促销计算条件1->数量减促销数量差值:" + (qnty - promotionQty).ToString() + "在[0-0.1]之间不做拆分,促销数量:" + promotionQty.ToString() + ",促销金额:" + promotionAmt.ToString() + ",数量:" + qnty.ToString() + ",金额:" + saleMony.ToString(), false);
                            return items2;
                        }
                        else
                        {
                            // For a larger fractional excess, the line with the most units gives
                            // up exactly the excess as a new line outside the bundle. This needs
                            // that line to hold more than the excess and the bundle money to stay
                            // at or above promotionAmt. Example: 3.4 units for a 3-unit bundle
                            // splits 0.4 off that line.
                            t_rm_saleflow first = items2.OrderByDescending(a => { return a.sale_qnty; }).First();
                            if (first.sale_qnty > (qnty - promotionQty) && saleMony - (qnty - promotionQty) * first.sale_price >= promotionAmt)
                            {
                                t_rm_saleflow flow = first.Clone() as t_rm_saleflow;
                                flow.flow_id = 0;
                                flow.sale_qnty = (qnty - promotionQty);
                                flow.sale_money = flow.sale_qnty * flow.sale_price;
                                flow.source_money = flow.sale_qnty * flow.source_price;
                                flow.pref_amt = flow.sale_qnty * (flow.source_price - flow.sale_price);

                                listSaleFlow.Add(flow);

                                first.sale_qnty = first.sale_qnty - flow.sale_qnty;
                                first.sale_money = first.sale_qnty * first.sale_price;
                                first.source_money = first.sale_qnty * first.source_price;
                                first.pref_amt = first.sale_qnty * (first.source_price - first.sale_price);

                                LogWriter.WriteLog("促销计算条件3->数量减促销数量差值:" + (qnty - promotionQty) + ",做拆分,促销数量:" + promotionQty.ToString() + ",促销金额:" + promotionAmt.ToString() + ",数量:" + qnty.ToString() + ",金额:" + saleMony.ToString() + ",拆分商品:" + first.item_no, false);
                                return items2;
                            }
                            else
                            {
                                LogWriter.WriteLog("促销计算条件2->数量减促销数量差值:" + (qnty - promotionQty) + "在[0-1]之间不做拆分,促销数量:" + promotionQty.ToString() + ",促销金额:" + promotionAmt.ToString() + ",数量:" + qnty.ToString() + ",金额:" + saleMony.ToString(), false);
                                return items2;
                            }
                        }
                    }
                }
            }

            // Reached when whole units alone gave no finished bundle. Fractional lines, cheapest
            // first, make up the missing quantity. Below the target they are added whole. Landing
            // exactly on it ends the pass, keeping the bundle only with enough money. Overshooting
            // takes just the missing part of the line.
            decimal power = 0, promotionTotal = 0;
            //如果有非整数数量商品 单条记录大于1 如去除的商品为计价秤的商品num=2 但散装秤里猜数量为2.2个  仅做散装秤赠送,不在计价秤赠送
            if (items3.Count > 0)
            {
                foreach (t_rm_saleflow item in items3)
                {
                    // Recomputed on every pass because items2 may have grown on the previous one.
                    power = items2.Sum(a => { return a.sale_qnty; });
                    promotionTotal = items2.Sum(a => { return a.sale_money; });

                    //如果非整数商品加个小件商品小于赠送件数则小件商品加入计算  如促销3件套,选择的商品无法满3件时
                    if (power + item.sale_qnty < promotionQty)
                    {
                        items2.Add(item);

                    }
                    //如果非整数商品加个小件商品等于赠送件数则小件商品加入计算  如促销3件套,选择的商品无法满3件时
                    else if (power + item.sale_qnty == promotionQty)
                    {
                        if (promotionTotal + item.sale_money >= promotionAmt)
                        {
                            items2.Add(item);
                            break;
                        }
                        else
                        {
                            items2.Clear();
                            break;
                        }
                    }
                    
                    else
                    {
                        //如果促销3件套,加上尾巴小件的商品发现总价已超出3件赠送的商品差多少然后组合(如选择的商品无法满3件时的尾差,二合一,类似于促销3减0.6,若3件商品分别为1,1，1.2，则显示为1，1，0.4)
                        if (promotionQty - power > 0 && promotionTotal + (promotionQty - power) * item.sale_price >= promotionAmt)
                        {
                            // Example: a bundle at 2.6 units for a target of 3 and a 0.7 line: 0.4
                            // is split off into the bundle and listSaleFlow, and 0.3 stays on the
                            // original line.
                            t_rm_saleflow o = item.Clone() as t_rm_saleflow;
                            o.flow_id = 0;
                            o.sale_qnty = promotionQty - power;
                            o.sale_money = o.sale_qnty * o.sale_price;
                            o.source_money = o.sale_qnty * o.source_price;
                            o.pref_amt = o.sale_qnty * (o.source_price - o.sale_price);
                            items2.Add(o);
                            listSaleFlow.Add(o);

                            item.sale_qnty = item.sale_qnty - o.sale_qnty;
                            item.sale_money = item.sale_qnty * item.sale_price;
                            item.source_money = item.sale_qnty * item.source_price;
                            item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);
                            break;
                        }
                        //金额不足,不做促销
                        else
                        {
                            // Clearing items2 makes the final check fail, so null is returned.
                            items2.Clear();
                            break;
                        }
                    }
                }

                if (items2.Count > 0)
                {
                    decimal item1Qnty = items2.Sum(a => { return a.sale_qnty; });

                    decimal item1SaleMony = items2.Sum(a => { return a.sale_money; });
                    // Only an exact quantity match with enough money is returned; anything else
                    // falls through to null.
                    if (item1Qnty == promotionQty && item1SaleMony >= promotionAmt)  //是否已达到数量 且金额大于等于促销金额
                    {
                        return items2;
                    }
                }
            }

            // null also results when there are no fractional lines and the whole-unit pass did not
            // finish a bundle.
            return null;
        }

    }
}
