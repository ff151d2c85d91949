/*
 * Takes a money reduction off the eligible lines of a sale by scaling their prices with one common
 * ratio, then settles the rounding difference on the first lines that can take it. Eligible lines
 * are first collected into exc while their source_money is totalled into ss. That total drives the
 * multiple count and, under the source-price condition, the ratio. It returns false before any
 * price changes when the base is 0 or less or the ratio falls outside 0 to below 1.
 */
using System;
using System.Collections.Generic;

namespace PubConsole
{
    public class PromoteForFR
    {
        private SpContext spCont = SpContext.GetMcContext();        
        public bool ExecResultFR(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            decimal inMoney = master.Result_Price;
            decimal y = 0;
            decimal x = 0;
            decimal inPrice = 0;
            decimal sumOver = 0;
            decimal AllSaleAmt = master.AllSaleAmt;

            // SaleAmt is the ratio's base outside the source-price condition and must be positive
            // in every case.
            decimal SaleAmt = master.SaleAmt;
            decimal t = 0;
            decimal ss = 0;
            //临时保存适用商品
            List<t_rm_saleflow> exc = new List<t_rm_saleflow>();



            // sell_way B lines pass this filter and are counted in ss, but both pricing loops skip
            // them.
            foreach (t_rm_saleflow item in listSaleFlow)
            {
                if (item.sell_way == "C") continue;
                if (item.is_sale_gift)
                {
                    continue;
                }//赠送商品不参与活动
                if (item.IsPrefer && !spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && item.sale_price < item.source_price)//特价
                {
                    continue;
                }
                // With only IsSpePriceJoinFullex on, a discounted line may join only when its
                // spec_flag is pv or ^pv.
                if (!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex && item.spec_flag != "pv" && item.spec_flag != "^pv" && item.sale_price < item.source_price)//特价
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
                    // For MR and MS rules, brand and category go through PromotionHelper.IsExists,
                    // and category is checked without the equality option. Other rules use exact
                    // or prefix matching on the upper-cased values.
                    if (master.rule_no.Equals("MR") || master.rule_no.Equals("MS"))
                    {
                        if (PromotionHelper.IsExists(item.item_brand, master.Buy_Item, spCont.SParam.UseEqualForPP) == false)
                        {
                            continue;
                        }
                    }
                    else if (spCont.SParam.UseEqualForPP)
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
                    if (master.rule_no.Equals("MR") || master.rule_no.Equals("MS"))
                    {
                        if (PromotionHelper.IsExists(item.item_clsno, master.Buy_Item, false) == false)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        //匹配条件
                        if (item.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()) == false)
                        {
                            continue;
                        }
                    }
                }
                else if (master.range_flag == "I") //单品
                {
                    if (item.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()) == false)
                    {
                        continue;
                    }
                }
                else if (master.range_flag == "S") //供应商
                {
                    // Range S matches the supplier number exactly, case-insensitive.
                    if (item.sup_no.ToUpper().Equals(master.Buy_Item.ToUpper()) == false)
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


                // ss is summed in source terms whatever the pricing mode, and becomes the base
                // when the source-price condition holds.
                ss = ss + item.source_money;

                exc.Add(item);
            }
            // 计算多数量情况
            int intTate = 1;
            // Multiple counting applies to FS and MS rules and to any plan with Multiple_Flag 1.
            // Times is the whole number of thresholds in AllSaleAmt, or in ss under the
            // source-price condition; for example 350 against 100 gives 3 and triples the
            // reduction. Zero times leave a single reduction.
            if (master.rule_no == "FS" || master.rule_no == "MS" || master.Multiple_Flag.Trim().Equals("1"))
            {
                intTate = (int)(AllSaleAmt / master.Buy_Qty_Money);
                if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute)))
                {
                    intTate = (int)(ss / master.Buy_Qty_Money);
                }
                if (intTate > 0)
                {
                    inMoney = inMoney * intTate;
                }
            }
            // 增加多数量情形

            if (SaleAmt <= 0)
            {
                return false;
            }
            if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute)))
            {
                if (ss == 0)
                {
                    return false;
                }
                // Under the source-price condition the ratio uses ss; a reduction of 30 on ss of
                // 300 gives t = 0.9.
                t = 1 - inMoney / ss;
            }
            else
            {
                t = 1 - inMoney / SaleAmt;
            }
            // A reduction above the base makes t negative and returns false. A reduction of 0 or
            // less makes t at least 1 and also returns false.
            if (t < 0)
            {

                return false;
            }
            else
            {
                if (t >= 1)
                {
                    return false;
                }
            }
            // The lower-cased rule_no is stamped as spec_flag on every repriced or adjusted line.
            string x1 = master.rule_no.ToLower();
            foreach (t_rm_saleflow item in exc)
            {
                if (item.sell_way == "B")
                {
                    continue;
                }

                if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute)))
                {
                    y = item.source_money;
                    inPrice = item.source_price * t;
                }
                else
                {
                    y = item.sale_money;
                    inPrice = item.sale_price * t;
                }

                PromotionHelper.SetResultToSaleflow(item, inPrice, master.plan_no, 2);
                item.spec_flag = x1;
                x = item.sale_money;
                // sumOver totals the money the lines gave up, measured against source or sale
                // money to match the base used for t.
                sumOver = sumOver + y - x;
            }


            //处理尾差
            {
                // t1 is the reduction still owed after rounding. The first non-B line in exc
                // holding more than t1 takes all of it; a line holding less is zeroed and t1
                // reduced, and lines already at 0 are passed over.
                decimal t1 = inMoney - sumOver;
                if (t1 != 0)
                {
                    foreach (t_rm_saleflow item in exc)
                    {
                        if (item.sell_way == "B")
                        {
                            continue;
                        }
                        if (item.sale_money > t1)//应该不会为负数
                        {
                            item.sale_money -= t1;
                            item.sale_price = item.sale_money / item.sale_qnty;
                            item.pref_amt = (item.source_price - item.sale_price) * item.sale_qnty;
                            item.spec_flag = x1;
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
                            item.spec_flag = x1;
                            if (t1 <= 0) break;
                        }
                    }
                }
            }
           
            // Reaching this point returns true once the ratio was valid, even if exc held no line
            // to price.
            return true;
        }

    }
}
