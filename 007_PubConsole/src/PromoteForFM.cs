/*
 * Takes a fixed money reduction off the eligible lines of a sale by scaling every line's price
 * with one common ratio, then settles the rounding difference on the first lines that can absorb
 * it. The reduction is master.Result_Price, multiplied by the times earned when Multiple_Flag is
 * 1. The eligibility checks appear twice, once for pricing and once for the tail settlement, so a
 * change to one must be mirrored in the other. The special-price check already differs slightly
 * between the two.
 */
using System;

using System.Collections.Generic;

using PubConsole;

namespace PubConsole
{
    public class PromoteForFM
    {
        private SpContext spCont = SpContext.GetMcContext();        
        public bool ExecResultFM(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            // inMoney starts as the reduction for one time; inside the loop it is reused for each
            // line's new price.
            decimal inMoney = master.Result_Price;
            decimal y = 0;
            decimal x = 0;
            decimal sumOver = 0;
            decimal AllSaleAmt = master.AllSaleAmt;

            decimal SaleAmt = 0;
            // SaleAmt is the base the ratio comes from: the source amount under the source-price
            // condition, otherwise the current sale amount. A base of 0 or less returns false
            // before any line changes.
            if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute)))
            {
                SaleAmt = master.SourceAmt;
            }
            else
            {
                SaleAmt = master.SaleAmt;
            }
            decimal AddInMoney = inMoney;

            decimal t = 0;
            int intTate = 1;
            if (SaleAmt <= 0)
            {
                return false;
            }

            //判断是否是多数量情形:积分是转换后结果
            if (master.Multiple_Flag == "1")
            {
                // Times earned is counted on master.SaleQty rather than money; for example SaleQty
                // 7 against Buy_Qty_Money 3 gives 2. When VipNew_Flag is 1 it is capped at
                // VipnewInqty. If it comes out 0, the reduction stays at one Result_Price.
                intTate = (int)(master.SaleQty / master.Buy_Qty_Money);
                if (master.VipNew_Flag == "1" && master.VipnewInqty > 0 &&
                    intTate > 0 && intTate > master.VipnewInqty)
                {
                    intTate = Decimal.ToInt32(master.VipnewInqty);
                }
            }
            if (intTate > 0)
            {
                AddInMoney = AddInMoney * intTate;
            }
            // 增加多数量情形


            t = 1 - AddInMoney / SaleAmt;
            // t is the share of each price that is kept; a base of 200 and a reduction of 20 give
            // t = 0.9. A reduction of 0 or less makes t at least 1 and returns false. A reduction
            // above the base makes t negative, which is clamped to 0 so eligible lines go to zero.
            if (t >= 1)
            {
                return false;
            }
            else
            {
                if (t < 0)
                {
                    t = 0;
                }
            }
            foreach (t_rm_saleflow item in listSaleFlow)
            {
                // Lines with sell_way C or B and gift lines are left out. Special-price lines join
                // only as IsSpePriceJoinFull and IsSpePriceJoinFullex allow.
                if (item.sell_way == "C") continue;
                if (item.sell_way == "B") continue;
                if (item.is_sale_gift)
                {
                    continue;
                }//赠送商品不参与活动
                if (item.IsPrefer && !spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && item.sale_price < item.source_price)//特价
                {
                    continue;
                }
                // With only IsSpePriceJoinFullex on, a discounted line may join only when its
                // spec_flag is pv.
                if (!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex && item.spec_flag != "pv" && item.sale_price < item.source_price)//特价
                {
                    continue;
                }
                // For one specific ProductId, with IsSpePriceJoinFull off, full-price lines
                // already tagged by a ps, pt or pm plan are kept out.
                if ((spCont.SParam.ProductId.ToLower() == "sxposflag10") && (!spCont.SParam.IsSpePriceJoinFull) && (item.sale_price == item.source_price) && (
                    item.spec_flag.ToLower() == "ps" || item.spec_flag.ToLower() == "pt" || item.spec_flag.ToLower() == "pm") && !string.IsNullOrEmpty(item.plan_no))
                {
                    continue;
                }

                if (item.promote_flag.Equals("N"))
                {
                    continue;
                }//促销标志

                // OnlItems acts as an allow-list and ExtItems as a deny-list, both compared with
                // the trimmed item_no. An empty list imposes no restriction.
                if (master.OnlItems.Count > 0 && !master.OnlItems.Contains(item.item_no.Trim()))
                {
                    continue;
                }//存在可参数商品列表且商品不存在则不再考虑(467数据有商品编码空格)
                if (master.ExtItems.Count > 0 && master.ExtItems.Contains(item.item_no.Trim()))
                {
                    continue;
                }//存不参与商品列表且存在则不在考虑

                ////判断是否在参与范围
                //参与活动范围
                if (master.range_flag == "A") //全场
                {
                }
                else if (master.range_flag == "B") //品牌
                {
                    // Brand match is exact or prefix depending on UseEqualForPP. Category is a
                    // prefix match and a single item an exact match, all case-insensitive. A, and
                    // any value not listed, applies no range check.
                    if (spCont.SParam.UseEqualForPP)
                    {
                        //匹配条件
                        if (item.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()) == false)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (item.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()) == false)
                        {
                            continue;
                        }
                    }
                }
                else if (master.range_flag == "C") //分类
                {
                    //匹配条件
                    if (item.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()) == false)
                    {
                        continue;
                    }
                }
                else if (master.range_flag == "I") //单品
                {
                    if (item.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()) == false)
                    {
                        continue;
                    }
                }
                else if (master.range_flag == "M") //混编
                {
                    //匹配条件
                    if (master.cross_flag == "1")
                    {
                        // Mixed range checks category and brand against DtMixRange, using the
                        // cross helper when cross_flag is 1.
                        if (PromotionHelper.IsExistsForCrossCB(master.DtMixRange, item.item_clsno, item.item_brand, spCont.SParam.UseEqualForPP) == false)
                        {
                            continue;
                        }
                    }
                    else if (PromotionHelper.IsExists(master.DtMixRange, item.item_clsno, item.item_brand, spCont.SParam.UseEqualForPP) == false)
                    {
                        continue;
                    }

                }
                if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute)))
                {
                    // The new price is the chosen base price times t. y is read before
                    // SetResultToSaleflow changes the line, so y - x is the money this line gave
                    // up.
                    y = item.source_money;
                    inMoney = item.source_price * t;
                }
                else
                {
                    y = item.sale_money;
                    inMoney = item.sale_price * t;
                }

                PromotionHelper.SetResultToSaleflow(item, inMoney, master.plan_no, 2);
                item.spec_flag = master.rule_no.ToLower();
                x = item.sale_money;
                sumOver = sumOver + y - x;
            }



            //处理尾差
            {
                // t1 is the part of the intended reduction not yet given because of rounding; for
                // example, an intended 20 with lines that lost 19.99 leaves 0.01 to take off.
                decimal t1 = AddInMoney - sumOver;
                if (t1 != 0)
                {
                    foreach (t_rm_saleflow item in listSaleFlow)
                    {
                        if (item.sell_way == "C") continue;
                        if (item.sell_way == "B") continue;
                        if (item.is_sale_gift)
                        {
                            continue;
                        }//赠送商品不参与活动
                        if (item.IsPrefer && !spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && item.sale_price < item.source_price)//特价
                        {
                            continue;
                        }
                        // Unlike the pricing pass, this check also lets ^pv lines through, as well
                        // as lines whose plan_no is already this plan.
                        if (!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex && item.spec_flag != "pv" && item.spec_flag != "^pv" && item.plan_no != master.plan_no && item.sale_price < item.source_price)//特价
                        {
                            continue;
                        }

                        if ((spCont.SParam.ProductId.ToLower() == "sxposflag10") && (!spCont.SParam.IsSpePriceJoinFull) && (item.sale_price == item.source_price) && (
                            item.spec_flag.ToLower() == "ps" || item.spec_flag.ToLower() == "pt" || item.spec_flag.ToLower() == "pm") && !string.IsNullOrEmpty(item.plan_no))
                        {
                            continue;
                        }
                        if (item.promote_flag.Equals("N"))
                        {
                            continue;
                        }//促销标志

                        if (master.OnlItems.Count > 0 && !master.OnlItems.Contains(item.item_no.Trim()))
                        {
                            continue;
                        }//存在可参数商品列表且商品不存在则不再考虑(467数据有商品编码空格)
                        if (master.ExtItems.Count > 0 && master.ExtItems.Contains(item.item_no.Trim()))
                        {
                            continue;
                        }//存不参与商品列表且存在则不在考虑
                        ////判断是否在参与范围
                        //参与活动范围
                        if (master.range_flag == "A") //全场
                        {
                        }
                        else if (master.range_flag == "B") //品牌
                        {
                            if (spCont.SParam.UseEqualForPP)
                            {
                                //匹配条件
                                if (item.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()) == false)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (item.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()) == false)
                                {
                                    continue;
                                }
                            }
                        }
                        else if (master.range_flag == "C") //分类
                        {
                            //匹配条件
                            if (item.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()) == false)
                            {
                                continue;
                            }
                        }
                        else if (master.range_flag == "I") //单品
                        {
                            if (item.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()) == false)
                            {
                                continue;
                            }
                        }
                        else if (master.range_flag == "M") //混编
                        {
                            //匹配条件
                            if (master.cross_flag == "1")
                            {
                                if (PromotionHelper.IsExistsForCrossCB(master.DtMixRange, item.item_clsno, item.item_brand, spCont.SParam.UseEqualForPP) == false)
                                {
                                    continue;
                                }
                            }
                            else if (PromotionHelper.IsExists(master.DtMixRange, item.item_clsno, item.item_brand, spCont.SParam.UseEqualForPP) == false)
                            {
                                continue;
                            }

                        }

                        // The first eligible line holding more money than t1 absorbs all of it and
                        // ends the loop, so a negative t1 is added to the first line with positive
                        // money. A line holding less is zeroed, its money comes off t1, and the
                        // loop moves on; zero-money lines are skipped.
                        if (item.sale_money > t1)//应该不会为负数
                        {
                            item.sale_money -= t1;
                            item.sale_price = item.sale_money / item.sale_qnty;
                            item.pref_amt = (item.source_price - item.sale_price) * item.sale_qnty;
                            item.spec_flag = master.rule_no.ToLower();
                            break;
                        }
                        else if (item.sale_money == 0)
                        {
                            continue;
                        }
                        else
                        {//存在等于0的情形,继续处理后面商品
                            t1 -= item.sale_money;
                            item.sale_money = 0;
                            item.sale_price = item.sale_money / item.sale_qnty;
                            item.pref_amt = (item.source_price - item.sale_price) * item.sale_qnty;
                            item.spec_flag = master.rule_no.ToLower();
                            if (t1 <= 0) break;
                        }
                    }
                }
                // Reaching this point returns true even when no line was eligible.
                return true;
            }
        }

    }
}
