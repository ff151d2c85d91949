/*
 * Applies a discount plan to each eligible sale line by multiplying a price by the plan's
 * Result_Price and writing the lower price back to the line. Lines are filtered in order by sell
 * way, gift status, special-price settings from the shared context parameters, the plan's excluded
 * and only-item lists, the promote flag and the plan's range. Lines are changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubConsole
{
    /// <summary>
    /// 满打折
    /// </summary>
    public class PromoteForDA
    {
        /// <summary>
        /// Its SParam settings drive the special-price, brand-match and price-basis choices below.
        /// </summary>
        private SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// Always returns true, whether or not any line was discounted.
        /// </summary>
        public bool ExecResultDA(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            decimal result = 0;
            foreach (t_rm_saleflow item in listSaleFlow)
            {
                // Lines with sell way C or B, and gift lines, are never discounted.
                if (item.sell_way == "C" || item.sell_way == "B" || item.is_sale_gift)
                {
                    continue;
                }

                //优惠
                if (item.IsPrefer && !spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && item.sale_price < item.source_price)
                {
                    // A preferential line already below its source price is skipped unless one of
                    // the two join-full settings is on.
                    continue;
                }
                //特价
                if ((!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex && item.spec_flag != "pv" && item.spec_flag != "^pv") && item.sale_price < item.source_price)
                {
                    // With only the Fullex setting on, a line below source price is skipped unless
                    // its spec_flag is pv or ^pv.
                    continue;
                }

                if (spCont.SParam.ProductId.ToLower() == "sxposflag10" && !spCont.SParam.IsSpePriceJoinFull &&
                    item.sale_price == item.source_price && (item.spec_flag.ToLower() == "ps" || item.spec_flag.ToLower() == "pt" || item.spec_flag.ToLower() == "pm") && !string.IsNullOrEmpty(item.plan_no))
                {
                    continue;
                }

                // An empty list means no restriction; item_no is trimmed before matching.
                if (master.ExtItems.Count > 0 && master.ExtItems.Contains(item.item_no.Trim()))
                {
                    continue;
                }
                if (master.OnlItems.Count > 0 && !master.OnlItems.Contains(item.item_no.Trim()))
                {
                    continue;
                }

                //检查该商品是否允许促销
                if (item.promote_flag.Equals("N"))
                {
                    continue;
                }

                if (!(master.range_flag == "A"))
                {
                    if (master.range_flag == "B")
                    {
                        //品牌
                        if (spCont.SParam.UseEqualForPP)
                        {
                            // UseEqualForPP switches brand matching from prefix to exact equality.
                            if (!item.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()))
                            {
                                //开启所以品牌等于才促销的配置，判断这句话在同一段代码不变，将下面修改为相等判断
                                continue;
                            }
                        }
                        else
                        {
                            if (!item.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                            {
                                continue;
                            }
                        }
                    }
                    else if (master.range_flag == "C")
                    {
                        //类别
                        if (!item.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                        {
                            continue;
                        }
                    }
                    else if (master.range_flag == "I")
                    {
                        if (!item.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                        {
                            continue;
                        }
                    }

                }

                // && binds before ||, so source price is the base for a public plan with
                // IsPromotionSourceCx, or a non-public plan with orgi_compute.
                if (master.pub_flag && spCont.SParam.IsPromotionSourceCx || !master.pub_flag && master.orgi_compute)
                {
                    //按照进价促销
                    result = item.source_price * master.Result_Price;
                }
                else
                {
                    //按照售价促销
                    result = item.sale_price * master.Result_Price;
                }
                // E.g. sale_price 10 and Result_Price 0.8 give 8, which is applied; a factor of 1
                // or more leaves the line unchanged.
                if (result < item.sale_price)
                {
                    PromotionHelper.SetResultToSaleflow(item, result, master.plan_no, 2);
                    item.spec_flag = "dm";
                }
            }//loop end

            return true;
        }
    }
}
